/*
 * Turns Daydream controller input into the device events ControllerHandler attaches to, but only
 * while that handler reports a Daydream hand as current, so the component raises nothing while
 * another device is in use. Each frame it raises the button events on their press frame and runs
 * swipe detection. It also copies orientation and touch state for the handler to read.
 */
using System;
using UnityEngine;

namespace Metro2.Controller
{
    public class DaydreamController : MonoBehaviour
    {
        public event EventHandler OnTrigger;
        public event EventHandler OnBtnOne;
        public event EventHandler OnSwipeUp;
        public event EventHandler OnSwipeDown;
        public event EventHandler OnSwipeLeft;
        public event EventHandler OnSwipeRight;
        public event EventHandler OnTouch;
        public event EventHandler OnBack;

        public Quaternion orientation { get; private set; }
        public bool getTouch { get; private set; }

        /// <summary>
        /// Seconds allowed between touch down and touch up for a swipe; a slower stroke raises
        /// nothing.
        /// </summary>
        private float swipeTime = 0.65f;
        /// <summary>
        /// Minimum straight-line distance between the start and end touch positions, in
        /// GvrControllerInput.TouchPos units.
        /// </summary>
        private float swipeDistance = 0.2f;

        /// <summary>
        /// Start position and time of the current touch, written on TouchDown and read on TouchUp.
        /// </summary>
        private Vector2 touchPos;
        private float touchTime;
        private static DaydreamController _instance;

        public static DaydreamController instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<DaydreamController>();
                }

                return _instance;
            }
        }

        private void Update()
        {
            // A missing handler, or another device being current, skips everything, including the
            // orientation and getTouch updates, which then keep their last values.
            if (ControllerHandler.instance != null)
            {
                if (ControllerHandler.instance.currentController == ControllerType.DaydreamLeft ||
                    ControllerHandler.instance.currentController == ControllerType.DaydreamRight)
                {
                    if (OnTrigger != null && GvrControllerInput.ClickButtonDown)
                    {
                        OnTrigger(gameObject, null);
                    }

                    if (OnBtnOne != null && GvrControllerInput.AppButtonDown)
                    {
                        OnBtnOne(gameObject, null);
                    }

                    if (OnBack != null && GvrControllerInput.HomeButtonDown)
                    {
                        OnBack(gameObject, null);
                    }

                    SwipeHandler();

                    orientation = GvrControllerInput.Orientation;
                    getTouch = GvrControllerInput.IsTouching;
                }
            }
        }


        /// <summary>
        /// Judges only the start and end points of a touch, not its path. Example: down at (0.2,
        /// 0.5), up 0.3 s later at (0.8, 0.4) gives a distance of about 0.61, which is at least
        /// 0.2. Then |xDiff| 0.6 exceeds |yDiff| 0.1 and xDiff is positive, so OnSwipeRight is
        /// raised. Equal |xDiff| and |yDiff| go to the vertical branch, where a negative yDiff
        /// raises OnSwipeUp.
        /// </summary>
        private void SwipeHandler()
        {
            if (GvrControllerInput.TouchDown)
            {
                touchTime = Time.time;
                touchPos = GvrControllerInput.TouchPos;
            }
            else if (GvrControllerInput.TouchUp)
            {
                float time = Time.time - touchTime;
                float dist = Vector2.Distance(GvrControllerInput.TouchPos, touchPos);

                // Both limits are inclusive.
                if (time <= swipeTime && dist >= swipeDistance)
                {
                    Vector2 touchPosition = GvrControllerInput.TouchPos;
                    float xDiff = touchPosition.x - touchPos.x;
                    float yDiff = touchPosition.y - touchPos.y;

                    if (Math.Abs(xDiff) > Math.Abs(yDiff))
                    {
                        if (xDiff < 0)
                        {
                            if (OnSwipeLeft != null)
                            {
                                OnSwipeLeft(gameObject, null);
                            }
                        }
                        else
                        {
                            if (OnSwipeRight != null)
                            {
                                OnSwipeRight(gameObject, null);
                            }
                        }
                    }
                    else
                    {
                        if (yDiff < 0)
                        {
                            if (OnSwipeUp != null)
                            {
                                OnSwipeUp(gameObject, null);
                            }
                        }
                        else
                        {
                            if (OnSwipeDown != null)
                            {
                                OnSwipeDown(gameObject, null);
                            }
                        }
                    }
                }
            }
        }
    }
}
