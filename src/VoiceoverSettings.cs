/*
 * Shows and toggles the "Voiceover" PlayerPrefs value, where 1, the default, means enabled and 0
 * means disabled. The label is refreshed on every enable.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Metro2
{
    public class VoiceoverSettings : MonoBehaviour
    {
        [SerializeField]
        private Text text;

        private void OnEnable()
        {
            Init();
        }

        public void Init()
        {
            int val = PlayerPrefs.GetInt("Voiceover", 1);
            if (val == 1)
            {
                text.text = "VOICEOVER-ENABLED";
            }
            else
            {
                text.text = "VOICEOVER-DISABLED";
            }
        }

        public void ChangeSettings()
        {
            int val = PlayerPrefs.GetInt("Voiceover", 1);
            // Every value other than 0 becomes 0. A stored 1 becomes 0, the label reads disabled,
            // and the value is saved at once.
            val = val == 0 ? 1 : 0;
            if (val == 1)
            {
                text.text = "VOICEOVER-ENABLED";
            }
            else
            {
                text.text = "VOICEOVER-DISABLED";
            }

            PlayerPrefs.SetInt("Voiceover", val);
            PlayerPrefs.Save();
        }
    }
}
