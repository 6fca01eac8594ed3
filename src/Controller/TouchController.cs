/*
 * Turns Oculus controller input into C# events, but only while ControllerHandler reports Touch as
 * the current controller. Other scripts subscribe through the scene instance. Each frame, Update
 * polls OVRInput for the active controller and raises an event only when it has subscribers. Taps
 * and swipes fire on the frame the button goes down, while OnBack fires on the frame it is
 * released.
 */
using UnityEngine;

namespace Metro2.Controller
{
    public class TouchController : MonoBehaviour
    {
        private static TouchController _instance;
        /// <summary>
        /// Found by FindObjectOfType on first access and then cached. While no TouchController
        /// exists in the scene it returns null and searches again on every access.
        /// </summary>
        public static TouchController instance
        {
            get
            {
                if (_instance == null)
                    _instance = FindObjectOfType<TouchController>();

                return _instance;
            }
        }

        public event System.EventHandler OnTouchpadTap;

        private void Update()
        {
            // If ControllerHandler is missing or another controller is current, no event is raised
            // this frame.
            if(ControllerHandler.instance != null && ControllerHandler.instance.currentController == ControllerType.Touch)
            {
                if (OnTouchpadTap != null && OVRInput.GetDown(OVRInput.Button.One, OVRInput.Controller.Active))
                    OnTouchpadTap(gameObject, null);

                if (OnTouchpadSwipeUp != null && OVRInput.GetDown(OVRInput.Button.Up, OVRInput.Controller.Active))
                    OnTouchpadSwipeUp(gameObject, null);

                if (OnTouchpadSwipeDown != null && OVRInput.GetDown(OVRInput.Button.Down, OVRInput.Controller.Active))
                    OnTouchpadSwipeDown(gameObject, null);

                if (OnTouchpadSwipeRight != null && OVRInput.GetDown(OVRInput.Button.Right, OVRInput.Controller.Active))
                    OnTouchpadSwipeRight(gameObject, null);

                if (OnTouchpadSwipeLeft != null && OVRInput.GetDown(OVRInput.Button.Left, OVRInput.Controller.Active))
                    OnTouchpadSwipeLeft(gameObject, null);

                // GetUp, unlike the checks above, so OnBack fires when the button is released
                // rather than pressed.
                if (OnBack != null && OVRInput.GetUp(OVRInput.Button.Back, OVRInput.Controller.Active))
                    OnBack(gameObject, null);
            }
        }

        public event System.EventHandler OnTouchpadSwipeLeft;
        public event System.EventHandler OnTouchpadSwipeRight;
        public event System.EventHandler OnTouchpadSwipeUp;
        public event System.EventHandler OnTouchpadSwipeDown;

        public event System.EventHandler OnBack;
    }
}
