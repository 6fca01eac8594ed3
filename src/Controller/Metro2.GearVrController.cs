/*
 * Turns GearVR remote input from OVRInput into the device events ControllerHandler attaches to,
 * only while the handler reports a GearVR remote as current. Every query uses the active
 * controller, so left and right remotes are read the same way. Orientation and touch state are
 * copied each frame for the handler to read.
 */
using System;
using UnityEngine;

namespace Metro2.Controller
{
    public class GearVrController : MonoBehaviour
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

        private static GearVrController _instance;

        public static GearVrController instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<GearVrController>();
                }

                return _instance;
            }
        }


        private void Update()
        {
            if (ControllerHandler.instance != null)
            {
                if (ControllerHandler.instance.currentController == ControllerType.GearVrLeft ||
                    ControllerHandler.instance.currentController == ControllerType.GearVrRight)
                {
                    // Trigger and button one use GetDown, so they fire once on the press frame.
                    if (OnTrigger != null && OVRInput.GetDown(OVRInput.Button.PrimaryIndexTrigger, OVRInput.Controller.Active))
                    {
                        OnTrigger(gameObject, null);
                    }
                    if (OnBtnOne != null &&OVRInput.GetDown(OVRInput.Button.One, OVRInput.Controller.Active))
                    {
                        OnBtnOne(gameObject, null);
                    }
                    // The directions use Get, so each fires on every frame it stays held, not once
                    // per swipe.
                    if (OnSwipeUp != null && OVRInput.Get( OVRInput.Button.Up,OVRInput.Controller.Active ))
                    {
                        OnSwipeUp(gameObject, null);
                    }
                    if (OnSwipeDown != null && OVRInput.Get(OVRInput.Button.Down,OVRInput.Controller.Active))
                    {
                        OnSwipeDown(gameObject, null);
                    }
                    if (OnSwipeLeft != null && OVRInput.Get(OVRInput.Button.Left,OVRInput.Controller.Active))
                    {
                        OnSwipeLeft(gameObject, null);
                    }
                    if (OnSwipeRight != null && OVRInput.Get( OVRInput.Button.Right,OVRInput.Controller.Active))
                    {
                        OnSwipeRight(gameObject, null);
                    }
                    // Back uses GetUp and fires on release.
                    if (OnBack != null && OVRInput.GetUp(OVRInput.Button.Back, OVRInput.Controller.Active))
                    {
                        OnBack(gameObject, null);
                    }

                    // orientation comes from the controller OVRInput reports as active; getTouch
                    // is true while a finger rests on the primary touchpad, with no press needed.
                    orientation = OVRInput.GetLocalControllerRotation(OVRInput.GetActiveController());
                    getTouch = OVRInput.Get(OVRInput.Touch.PrimaryTouchpad, OVRInput.Controller.Active);
                }
            }
        }
    }
}
