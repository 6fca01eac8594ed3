/*
 * Shows and toggles a difficulty preference stored in PlayerPrefs under Difficulty, where 0 is
 * shown as normal and any other value as easy.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Metro2
{
    public class DifficultySettings : MonoBehaviour
    {
        [SerializeField] private Text text;

        private void OnEnable()
        {
            Init();
        }

        public void Init()
        {
            int saved = PlayerPrefs.GetInt("Difficulty", 0);

            if (saved == 0)
            {
                text.text = "DIFFICULTY-NORMAL";
            }
            else
            {
                text.text = "DIFFICULTY-EASY";
            }
        }

        public void ChangeSettings()
        {
            int saved = PlayerPrefs.GetInt("Difficulty", 0);
            // Flips 0 to 1 and any other stored value to 0; the label is updated before the value
            // is saved.
            saved = saved == 0 ? 1 : 0;
            if (saved == 0)
            {
                text.text = "DIFFICULTY-NORMAL";
            }
            else
            {
                text.text = "DIFFICULTY-EASY";
            }

            PlayerPrefs.SetInt("Difficulty", saved);
            PlayerPrefs.Save();
        }
    }
}
