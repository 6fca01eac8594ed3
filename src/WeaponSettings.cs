/*
 * Shows and toggles the "Weapon" PlayerPrefs value, where 0, the default, means automatic handling
 * and 1 means manual.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Metro2
{
    public class WeaponSettings : MonoBehaviour
    {
        [SerializeField]
        private Text text;

        /// <summary>
        /// The label is set only here in Start, not when the object is re-enabled.
        /// </summary>
        private void Start()
        {
            int val = PlayerPrefs.GetInt("Weapon", 0);
            if(val == 0)
            {
                text.text = "WEAPON HANDLING-AUTO";
            }
            else
            {
                text.text = "WEAPON HANDLING-MAN.";
            }
        }

        public void ChangeSettings()
        {
            int val = PlayerPrefs.GetInt("Weapon", 0);
            // Every nonzero value becomes 0, so each call flips between auto and manual.
            val = val == 0 ? 1 : 0;
            if(val == 0)
            {
                text.text = "WEAPON HANDLING-AUTO";
            }
            else
            {
                text.text = "WEAPON HANDLING-MAN.";
            }

            PlayerPrefs.SetInt("Weapon", val);
            PlayerPrefs.Save();
        }
    }
}
