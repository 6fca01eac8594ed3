/*
 * Shows one randomly chosen hint on the attached Text at start, or clears the text when no hints
 * are set.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Metro2
{
    [RequireComponent(typeof(Text))]
    public class HintHandler : MonoBehaviour
    {
        [SerializeField]
        private List<string> hints;

        private Text hintText;

        void Start()
        {
            hintText = GetComponent<Text>();

            if(hints == null || hints.Count == 0)
            {
                hintText.text = string.Empty;
            }
            else
            {
                // The int overload of Random.Range excludes its max, so every index from 0 to
                // Count-1 can be picked.
                hintText.text = hints[Random.Range(0, hints.Count)];
            }
        }
    }
}
