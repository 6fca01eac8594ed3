/*
 * Applies the saved graphics setting when the scene wakes. A stored "Graphics" value of 0 means
 * High, and any other value means Low. On Low, every listed high-quality object is deactivated.
 * This class never re-enables them, so a changed setting takes effect when a scene loads again.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Metro2
{
    public enum GraphicsQuality
    {
        High,
        Low
    }

    public class GraphicsQualityControl : MonoBehaviour
    {
        public GraphicsQuality Quality;

        public List<GameObject> highQualityObjects;

        #region instance
        private static GraphicsQualityControl _instance;
        public static GraphicsQualityControl instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<GraphicsQualityControl>();
                }

                return _instance;
            }
        }
        #endregion

        private void Awake()
        {
            // An unset pref reads as 0, so the default is High.
            int graphics = PlayerPrefs.GetInt("Graphics", 0);
            Quality = graphics == 0 ? GraphicsQuality.High : GraphicsQuality.Low;
            SetQualityObjects();
        }

        private void SetQualityObjects()
        {            
            // On High, or with nothing listed, objects keep their scene state.
            if(Quality == GraphicsQuality.High || highQualityObjects == null || highQualityObjects.Count == 0)
            {
                return;
            }

            foreach(GameObject highQualityObject in highQualityObjects)
            {
                highQualityObject.SetActive(false);
            }
        }
    }
}
