/*
 * Toggles a developer mode saved in PlayerPrefs after a rapid series of Click calls, then loads
 * the menu scene. Turning it on writes unlock values for UnlockedLevel and the per-level video and
 * _safe keys. Turning it off writes the opposite values, and both paths save before loading
 * menuScene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Metro2
{
    public class DevMode : MonoBehaviour
    {
        private float timer;
        private int clickCounter;
        [SerializeField] private float resetTime = 2.0f;
        [SerializeField] private int clickCount = 5;
        [SerializeField] private string menuScene = "MainMenu";

        private void Start()
        {
            ResetState();
        }

        void ResetState()
        {
            // clickCounter equal to clickCount marks that no series is in progress, which Click
            // checks to restart the deadline.
            clickCounter = clickCount;
            timer = Time.time + resetTime;
        }

        /// <summary>
        /// Example with clickCount 5 and resetTime 2: a first click at t = 10 sets the deadline to
        /// 12 and leaves 4, and clicks at 10.5, 11, 11.5 and 11.9 reach 0 and toggle. A click
        /// arriving after the deadline only resets, so it is not counted and the next click starts
        /// a new series.
        /// </summary>
        public void Click()
        {
            if (clickCount == clickCounter)
            {
                timer = Time.time + resetTime;
            }
            else if (clickCounter != clickCount && timer < Time.time)
            {
                ResetState();
                return;
            }

            clickCounter--;

            if (clickCounter <= 0)
            {
                ResetState();

                int dev = PlayerPrefs.GetInt("DevMode", 0);
                // Any stored value other than 0 becomes 0, so only a stored 0 switches the mode
                // on.
                dev = dev == 0 ? 1 : 0;
                PlayerPrefs.SetInt("DevMode", dev);

                if (dev == 1)
                {
                    PlayerPrefs.SetInt("UnlockedLevel", 10);
                    PlayerPrefs.SetString("level1_video", bool.TrueString);
                    PlayerPrefs.SetString("level2_video", bool.TrueString);
                    PlayerPrefs.SetString("level6_video", bool.TrueString);
                    PlayerPrefs.SetString("level9_video", bool.TrueString);
                    PlayerPrefs.SetString("level1_safe", bool.TrueString);
                    PlayerPrefs.SetString("level2_safe", bool.TrueString);
                    PlayerPrefs.SetString("level3_safe", bool.TrueString);
                    PlayerPrefs.SetString("level4_safe", bool.TrueString);
                    PlayerPrefs.SetString("level5_safe", bool.TrueString);
                    PlayerPrefs.SetString("level6_safe", bool.TrueString);
                    PlayerPrefs.SetString("level7_safe", bool.TrueString);
                    PlayerPrefs.SetString("level8_safe", bool.TrueString);
                    PlayerPrefs.SetString("level9_safe", bool.TrueString);
                }
                else
                {
                    PlayerPrefs.SetInt("UnlockedLevel", 0);
                    PlayerPrefs.SetString("level1_video", bool.FalseString);
                    PlayerPrefs.SetString("level2_video", bool.FalseString);
                    PlayerPrefs.SetString("level6_video", bool.FalseString);
                    PlayerPrefs.SetString("level9_video", bool.FalseString);
                    PlayerPrefs.SetString("level1_safe", bool.FalseString);
                    PlayerPrefs.SetString("level2_safe", bool.FalseString);
                    PlayerPrefs.SetString("level3_safe", bool.FalseString);
                    PlayerPrefs.SetString("level4_safe", bool.FalseString);
                    PlayerPrefs.SetString("level5_safe", bool.FalseString);
                    PlayerPrefs.SetString("level6_safe", bool.FalseString);
                    PlayerPrefs.SetString("level7_safe", bool.FalseString);
                    PlayerPrefs.SetString("level8_safe", bool.FalseString);
                    PlayerPrefs.SetString("level9_safe", bool.FalseString);
                }

                PlayerPrefs.Save();
                // Loading happens after Save, so the new values are written before the scene
                // changes.
                SceneManager.LoadScene(menuScene);
            }
        }
    }
}
