/*
 * Menu toggle for the "Graphics" pref: flips it between 0 (high) and 1 (low), saves it at once and
 * updates the label. GraphicsQualityControl reads the same key in Awake.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Metro2
{
    public class GraphicsSettings : MonoBehaviour
    {
        [SerializeField]
        private Text text;
        
        private void Start()
        {
            int graphics = PlayerPrefs.GetInt("Graphics", 0);
            if (graphics == 0)// high
            {
                text.text = "GRAPHICS QUALITY-HIGH";
            }
            else//low
            {
                text.text = "GRAPHICS QUALITY-LOW";
            }
        }

        public void ChangeSettings()
        {
            int graphics = PlayerPrefs.GetInt("Graphics", 0);
            // Any nonzero stored value flips to 0, so after a toggle the pref always holds 0 or 1;
            // for example, 1 becomes 0 and the label reads HIGH.
            graphics = graphics == 0 ? 1 : 0;
            if(graphics == 0)
            {
                text.text = "GRAPHICS QUALITY-HIGH";
            }
            else
            {
                text.text = "GRAPHICS QUALITY-LOW";
            }

            PlayerPrefs.SetInt("Graphics", graphics);
            PlayerPrefs.Save();
        }
    }
}
