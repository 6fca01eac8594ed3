/*
 * Chooses the active input device in Update and republishes that device's input as one set of
 * device-independent events. On GearVR the choice depends on which remote is connected, and
 * elsewhere on Daydream handedness. SetController then attaches the private relay handlers to the
 * new device's events, removing them from the old device on a switch, shows that device's scene
 * objects and raises OnControllerChanged. The relays forward to Fire, Reload, Up, Down, Left,
 * Right and Back only while GlobalEventsAndFlags input is enabled, and Update copies orientation
 * and getTouch from the chosen device.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Metro2.Controller
{
    /// <summary>
    /// Touch is the first member and therefore the default value of currentController, which is
    /// what the first Update compares against.
    /// </summary>
    public enum ControllerType
    {
        Touch,
        GearVrLeft,
        GearVrRight,
        DaydreamLeft,
        DaydreamRight,
        Gamepad
    }

    public class ControllerHandler : MonoBehaviour
    {
        /// <summary>
        /// Backs the instance property; because Unity's overloaded == treats a destroyed object as
        /// null, the property searches again after the handler is destroyed.
        /// </summary>
        private static ControllerHandler _instance;

        /// <summary>
        /// Found lazily with FindObjectOfType and cached; with no ControllerHandler in the scene it
        /// returns null and repeats the search on every access, which is why the device classes
        /// null-check it before use.
        /// </summary>
        public static ControllerHandler instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<ControllerHandler>();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Written only in Update and Init, always before SetController, which reads it to decide
        /// which device to attach to and which elements to show; OnDisable also reads it to find
        /// which device to detach from.
        /// </summary>
        public ControllerType currentController { get; private set; }
        /// <summary>
        /// Identity, with getTouch false, while the touchpad is active; otherwise the chosen
        /// remote's values as of the last Update.
        /// </summary>
        public Quaternion orientation { get; private set; }
        public bool getTouch { get; private set; }
        /// <summary>
        /// Each public event is raised with this handler's GameObject as sender and null args, not
        /// the device's sender and args.
        /// </summary>
        public event EventHandler Fire;
        public event EventHandler Reload;
        public event EventHandler Up;
        public event EventHandler Down;
        public event EventHandler Left;
        public event EventHandler Right;
        /// <summary>
        /// Raised by every SetController call that gets past the touchpad null check, including the
        /// first subscription, so listeners also learn the starting device.
        /// </summary>
        public event EventHandler OnControllerChanged;
        public event EventHandler Back;
        /// <summary>
        /// One list per device except Gamepad; SetControllerElements loops over all five, so each
        /// must be non-null, since foreach over a null list throws.
        /// </summary>
        public List<GameObject> touchControllerElements;
        public List<GameObject> gearLControllerElements;
        public List<GameObject> gearRControllerElements;
        public List<GameObject> daydreamLControllerElements;
        public List<GameObject> daydreamRControllerElements;
        /// <summary>
        /// Inspector field only. Nothing in the project reads or writes it.
        /// </summary>
        [Header("Debug")] public ControllerType newController;
        /// <summary>
        /// False until the first subscription: either a switch in Update, or the first frame
        /// finding the controller already matching currentController, which subscribes with init
        /// true.
        /// </summary>
        private bool inited;

        private void Start()
        {
        }


        /// <summary>
        /// Not called anywhere. It mirrors Update but always subscribes with init true,
        /// so it never unsubscribes a previous device first.
        /// </summary>
        private void Init()
        {
            if (PlatformSettings.instance.platform == Platform.GearVR)
            {
                if (OVRInput.IsControllerConnected(OVRInput.Controller.LTrackedRemote))
                {
                    if (currentController != ControllerType.GearVrLeft)
                    {
                        currentController = ControllerType.GearVrLeft;
                        SetController(true);
                    }

                    orientation = GearVrController.instance.orientation;
                    getTouch = GearVrController.instance.getTouch;
                }
                else if (OVRInput.IsControllerConnected(OVRInput.Controller.RTrackedRemote))
                {
                    if (currentController != ControllerType.GearVrRight)
                    {
                        currentController = ControllerType.GearVrRight;
                        SetController(true);
                    }

                    orientation = GearVrController.instance.orientation;
                    getTouch = GearVrController.instance.getTouch;
                }
                else
                {
                    currentController = ControllerType.Touch;
                    SetController(true);
                    orientation = Quaternion.identity;
                    getTouch = false;
                }
            }
            else if (GvrSettings.Handedness == GvrSettings.UserPrefsHandedness.Right)
            {
                if (currentController != ControllerType.DaydreamRight)
                {
                    currentController = ControllerType.DaydreamRight;
                    SetController(true);
                }

                orientation = DaydreamController.instance.orientation;
                getTouch = DaydreamController.instance.getTouch;
            }
            else if (GvrSettings.Handedness == GvrSettings.UserPrefsHandedness.Left)
            {
                if (currentController != ControllerType.DaydreamLeft)
                {
                    currentController = ControllerType.DaydreamLeft;
                    SetController(true);
                }

                orientation = DaydreamController.instance.orientation;
                getTouch = DaydreamController.instance.getTouch;
            }
        }


        /// <summary>
        /// Unity calls this when the component is disabled or destroyed, and SetController also
        /// calls it after currentController has already changed to the new device. Either way it
        /// detaches the relays from the device currentController names. Removing a handler that is
        /// not attached leaves a field-like C# event unchanged, so an extra call has no effect.
        /// Re-enabling does not reattach anything: inited stays true and Update only calls
        /// SetController on a device change.
        /// </summary>
        private void OnDisable()
        {
            if (currentController == ControllerType.Touch)
            {
                // Each null check returns before touching the events, for a device component that
                // no longer exists.
                if (TouchController.instance == null) return;
                TouchController.instance.OnTouchpadTap -= OnFire;
                TouchController.instance.OnTouchpadSwipeDown -= OnReload;
                TouchController.instance.OnTouchpadSwipeUp -= OnUp;
                TouchController.instance.OnTouchpadSwipeDown -= OnDown;
                TouchController.instance.OnTouchpadSwipeLeft -= OnLeft;
                TouchController.instance.OnTouchpadSwipeRight -= OnRight;
                TouchController.instance.OnBack -= OnBack;
            }
            else if (currentController == ControllerType.GearVrLeft || currentController == ControllerType.GearVrRight)
            {
                if (GearVrController.instance == null) return;
                GearVrController.instance.OnTrigger -= OnFire;
                GearVrController.instance.OnBtnOne -= OnReload;
                GearVrController.instance.OnSwipeUp -= OnUp;
                GearVrController.instance.OnSwipeDown -= OnDown;
                GearVrController.instance.OnSwipeLeft -= OnLeft;
                GearVrController.instance.OnSwipeRight -= OnRight;
                GearVrController.instance.OnBack -= OnBack;
            }
            else if (currentController == ControllerType.DaydreamLeft || currentController == ControllerType.DaydreamRight)
            {
                if (DaydreamController.instance == null) return;
                DaydreamController.instance.OnTrigger -= OnFire;
                DaydreamController.instance.OnBtnOne -= OnReload;
                DaydreamController.instance.OnSwipeUp -= OnUp;
                DaydreamController.instance.OnSwipeDown -= OnDown;
                DaydreamController.instance.OnSwipeLeft -= OnLeft;
                DaydreamController.instance.OnSwipeRight -= OnRight;
                DaydreamController.instance.OnBack -= OnBack;
            }
        }

        /// <summary>
        /// Polls every frame. Left remote wins over right when both report connected. With no
        /// remote, the touchpad is the fallback, but only on GearVR.
        /// </summary>
        private void Update()
        {
            // On GearVR the connected remote decides the device; every other platform is treated
            // as Daydream and goes by handedness.
            if (PlatformSettings.instance.platform == Platform.GearVR)
            {
                if (OVRInput.IsControllerConnected(OVRInput.Controller.LTrackedRemote))
                {
                    // Pattern for every branch: a different device calls SetController(false),
                    // which removes the old device's relays, while the first frame that finds the
                    // default already matching calls SetController(true), which only adds them.
                    // Example: on GearVR with no remote at start, the default Touch already
                    // matches, so the touchpad is attached once through the inited branch. With a
                    // left remote, Update instead switches from Touch with SetController(false).
                    if (currentController != ControllerType.GearVrLeft)
                    {
                        currentController = ControllerType.GearVrLeft;
                        SetController(false);
                    }
                    else if (!inited)
                    {
                        // Runs at most once in the component's life, because nothing resets
                        // inited.
                        inited = true;
                        currentController = ControllerType.GearVrLeft;
                        SetController(true);
                    }

                    // Copied on every frame this branch runs, not only on a switch;
                    // GearVrController refreshes these only while a GearVR remote is current.
                    orientation = GearVrController.instance.orientation;
                    getTouch = GearVrController.instance.getTouch;
                }
                else if (OVRInput.IsControllerConnected(OVRInput.Controller.RTrackedRemote))
                {
                    if (currentController != ControllerType.GearVrRight)
                    {
                        currentController = ControllerType.GearVrRight;
                        SetController(false);
                    }
                    else if (!inited)
                    {
                        inited = true;
                        currentController = ControllerType.GearVrRight;
                        SetController(true);
                    }

                    orientation = GearVrController.instance.orientation;
                    getTouch = GearVrController.instance.getTouch;
                }
                else
                {
                    // No remote connected: the touchpad is used, and as it has no orientation the
                    // published values are identity and false.
                    if (currentController != ControllerType.Touch)
                    {
                        currentController = ControllerType.Touch;
                        SetController(false);
                    }
                    else if (!inited)
                    {
                        inited = true;
                        currentController = ControllerType.Touch;
                        SetController(true);
                    }

                    orientation = Quaternion.identity;
                    getTouch = false;
                }
            }
            else if (GvrSettings.Handedness == GvrSettings.UserPrefsHandedness.Left)
            {
                // Left handedness is tested before Right; a handedness that is neither matches no
                // branch, so nothing is switched or attached and orientation and getTouch keep
                // their last values.
                if (currentController != ControllerType.DaydreamLeft)
                {
                    currentController = ControllerType.DaydreamLeft;
                    SetController(false);
                }
                else if (!inited)
                {
                    inited = true;
                    currentController = ControllerType.DaydreamLeft;
                    SetController(true);
                }

                // Both hands read the same DaydreamController, which refreshes these only while a
                // Daydream hand is current.
                orientation = DaydreamController.instance.orientation;
                getTouch = DaydreamController.instance.getTouch;
            }
            else if (GvrSettings.Handedness == GvrSettings.UserPrefsHandedness.Right)
            {
                if (currentController != ControllerType.DaydreamRight)
                {
                    currentController = ControllerType.DaydreamRight;
                    SetController(false);
                }
                else if (!inited)
                {
                    inited = true;
                    currentController = ControllerType.DaydreamRight;
                    SetController(true);
                }

                orientation = DaydreamController.instance.orientation;
                getTouch = DaydreamController.instance.getTouch;
            }
        }

        /// <summary>
        /// Shows only the current device's objects: the matching list is activated and the other
        /// four deactivated. Gamepad has no list and no case, so it changes nothing. An object
        /// placed in two lists ends in the state set by the later loop of the case.
        /// </summary>
        private void SetControllerElements()
        {
            switch (currentController)
            {
                case ControllerType.Touch:
                    foreach (var item in touchControllerElements)
                    {
                        item.SetActive(true);
                    }

                    foreach (var item in gearLControllerElements)
                    {
                        item.SetActive(false);
                    }

                    foreach (var item in gearRControllerElements)
                    {
                        item.SetActive(false);
                    }

                    foreach (var item in daydreamRControllerElements)
                    {
                        item.SetActive(false);
                    }

                    foreach (var item in daydreamLControllerElements)
                    {
                        item.SetActive(false);
                    }

                    break;
                case ControllerType.GearVrLeft:
                    foreach (var item in touchControllerElements)
                    {
                        item.SetActive(false);
                    }

                    foreach (var item in gearLControllerElements)
                    {
                        item.SetActive(true);
                    }

                    foreach (var item in gearRControllerElements)
                    {
                        item.SetActive(false);
                    }

                    foreach (var item in daydreamRControllerElements)
                    {
                        item.SetActive(false);
                    }

                    foreach (var item in daydreamLControllerElements)
                    {
                        item.SetActive(false);
                    }

                    break;
                case ControllerType.GearVrRight:
                    foreach (var item in touchControllerElements)
                    {
                        item.SetActive(false);
                    }

                    foreach (var item in gearLControllerElements)
                    {
                        item.SetActive(false);
                    }

                    foreach (var item in gearRControllerElements)
                    {
                        item.SetActive(true);
                    }

                    foreach (var item in daydreamRControllerElements)
                    {
                        item.SetActive(false);
                    }

                    foreach (var item in daydreamLControllerElements)
                    {
                        item.SetActive(false);
                    }

                    break;
                case ControllerType.DaydreamLeft:
                    foreach (var item in touchControllerElements)
                    {
                        item.SetActive(false);
                    }

                    foreach (var item in gearLControllerElements)
                    {
                        item.SetActive(false);
                    }

                    foreach (var item in gearRControllerElements)
                    {
                        item.SetActive(false);
                    }

                    foreach (var item in daydreamRControllerElements)
                    {
                        item.SetActive(false);
                    }

                    foreach (var item in daydreamLControllerElements)
                    {
                        item.SetActive(true);
                    }

                    break;
                case ControllerType.DaydreamRight:
                    foreach (var item in touchControllerElements)
                    {
                        item.SetActive(false);
                    }

                    foreach (var item in gearLControllerElements)
                    {
                        item.SetActive(false);
                    }

                    foreach (var item in gearRControllerElements)
                    {
                        item.SetActive(false);
                    }

                    foreach (var item in daydreamRControllerElements)
                    {
                        item.SetActive(true);
                    }

                    foreach (var item in daydreamLControllerElements)
                    {
                        item.SetActive(false);
                    }

                    break;
            }
        }

        /// <summary>
        /// init true only adds the relays. With false, it first removes those of the previous
        /// device, which is not stored but implied by the new one. A switch to Touch removes GearVR
        /// relays, and a switch to a GearVR remote removes the touchpad's and, through OnDisable,
        /// the GearVR ones. A Daydream switch removes the Daydream ones before adding them back.
        /// inited is set first, so a switch also counts as the first subscription for Update.
        /// </summary>
        private void SetController(bool init)
        {
            inited = true;
            if (PlatformSettings.instance.platform == Platform.GearVR)
            {
                if (currentController == ControllerType.Touch)
                {
                    // Without a TouchController this returns before SetControllerElements and
                    // OnControllerChanged, so scene objects and listeners still reflect the
                    // previous device, while inited is already true.
                    if (TouchController.instance == null) return;

                    // On GearVR a switch to the touchpad can only come from a remote, so only
                    // GearVR relays are removed.
                    if (!init)
                    {
                        GearVrController.instance.OnTrigger -= OnFire;
                        GearVrController.instance.OnBtnOne -= OnReload;
                        GearVrController.instance.OnSwipeUp -= OnUp;
                        GearVrController.instance.OnSwipeDown -= OnDown;
                        GearVrController.instance.OnSwipeLeft -= OnLeft;
                        GearVrController.instance.OnSwipeRight -= OnRight;
                        GearVrController.instance.OnBack -= OnBack;
                    }

                    TouchController.instance.OnTouchpadTap += OnFire;
                    TouchController.instance.OnTouchpadSwipeDown += OnReload;
                    TouchController.instance.OnTouchpadSwipeUp += OnUp;
                    TouchController.instance.OnTouchpadSwipeDown += OnDown;
                    TouchController.instance.OnTouchpadSwipeLeft += OnLeft;
                    TouchController.instance.OnTouchpadSwipeRight += OnRight;
                    TouchController.instance.OnBack += OnBack;
                }
                else if (currentController == ControllerType.GearVrLeft)
                {
                    if (!init)
                    {
                        // A switch from the other remote removes its handlers too, as OnDisable
                        // does for the current one, since both remotes are the same device.
                        OnDisable();
                        TouchController.instance.OnTouchpadTap -= OnFire;
                        TouchController.instance.OnTouchpadSwipeDown -= OnReload;
                        TouchController.instance.OnTouchpadSwipeUp -= OnUp;
                        TouchController.instance.OnTouchpadSwipeDown -= OnDown;
                        TouchController.instance.OnTouchpadSwipeLeft -= OnLeft;
                        TouchController.instance.OnTouchpadSwipeRight -= OnRight;
                        TouchController.instance.OnBack -= OnBack;
                    }

                    // Adding after the removals above keeps a single copy of each relay on the
                    // GearVR events when switching between the two remotes, since a C# event calls
                    // a handler once per time it was added.
                    GearVrController.instance.OnTrigger += OnFire;
                    GearVrController.instance.OnBtnOne += OnReload;
                    GearVrController.instance.OnSwipeUp += OnUp;
                    GearVrController.instance.OnSwipeDown += OnDown;
                    GearVrController.instance.OnSwipeLeft += OnLeft;
                    GearVrController.instance.OnSwipeRight += OnRight;
                    GearVrController.instance.OnBack += OnBack;
                    // Recenters the active remote on every GearVR subscription, including a swap
                    // between left and right.
                    OVRInput.RecenterController(OVRInput.Controller.Active);
                }
                else if (currentController == ControllerType.GearVrRight)
                {
                    if (!init)
                    {
                        OnDisable();
                        TouchController.instance.OnTouchpadTap -= OnFire;
                        TouchController.instance.OnTouchpadSwipeDown -= OnReload;
                        TouchController.instance.OnTouchpadSwipeUp -= OnUp;
                        TouchController.instance.OnTouchpadSwipeDown -= OnDown;
                        TouchController.instance.OnTouchpadSwipeLeft -= OnLeft;
                        TouchController.instance.OnTouchpadSwipeRight -= OnRight;
                        TouchController.instance.OnBack -= OnBack;
                    }

                    GearVrController.instance.OnTrigger += OnFire;
                    GearVrController.instance.OnBtnOne += OnReload;
                    GearVrController.instance.OnSwipeUp += OnUp;
                    GearVrController.instance.OnSwipeDown += OnDown;
                    GearVrController.instance.OnSwipeLeft += OnLeft;
                    GearVrController.instance.OnSwipeRight += OnRight;
                    GearVrController.instance.OnBack += OnBack;
                    OVRInput.RecenterController(OVRInput.Controller.Active);
                }
            }
            else if (currentController == ControllerType.DaydreamLeft ||
                     currentController == ControllerType.DaydreamRight)
            {
                if (!init)
                {
                    // Both hands are the same device, so a switch first removes the other hand's
                    // handlers, as OnDisable does for the current one.
                    OnDisable();
                }

                DaydreamController.instance.OnTrigger += OnFire;
                DaydreamController.instance.OnBtnOne += OnReload;
                DaydreamController.instance.OnSwipeUp += OnUp;
                DaydreamController.instance.OnSwipeDown += OnDown;
                DaydreamController.instance.OnSwipeLeft += OnLeft;
                DaydreamController.instance.OnSwipeRight += OnRight;
                DaydreamController.instance.OnBack += OnBack;
            }

            // Runs after attaching, so OnControllerChanged listeners find the new device's objects
            // already active.
            SetControllerElements();

            if (OnControllerChanged != null)
            {
                OnControllerChanged(gameObject, null);
            }
        }

        /// <summary>
        /// Relay for Fire: the device's sender and args are dropped and nothing is forwarded while
        /// GlobalEventsAndFlags input is disabled, so input can be gated in one place for every
        /// device.
        /// </summary>
        private void OnFire(object sender, EventArgs args)
        {
            if (GlobalEventsAndFlags.instance.InputEnabled && Fire != null)
            {
                Fire(gameObject, null);
            }
        }

        /// <summary>
        /// Bound to the touchpad's swipe down and to button one on either remote; gated like
        /// OnFire.
        /// </summary>
        private void OnReload(object sender, EventArgs args)
        {
            if (GlobalEventsAndFlags.instance.InputEnabled && Reload != null)
            {
                Reload(gameObject, null);
            }
        }

        /// <summary>
        /// Bound to the up swipe of whichever device is current.
        /// </summary>
        private void OnUp(object sender, EventArgs args)
        {
            if (GlobalEventsAndFlags.instance.InputEnabled && Up != null)
            {
                Up(gameObject, null);
            }
        }

        private void OnDown(object sender, EventArgs args)
        {
            if (GlobalEventsAndFlags.instance.InputEnabled && Down != null)
            {
                Down(gameObject, null);
            }
        }

        private void OnLeft(object sender, EventArgs args)
        {
            if (GlobalEventsAndFlags.instance.InputEnabled && Left != null)
            {
                Left(gameObject, null);
            }
        }

        private void OnRight(object sender, EventArgs args)
        {
            if (GlobalEventsAndFlags.instance.InputEnabled && Right != null)
            {
                Right(gameObject, null);
            }
        }

        /// <summary>
        /// Bound to each device's back event and gated like the others, so back presses are also
        /// ignored while input is disabled.
        /// </summary>
        private void OnBack(object sender, EventArgs args)
        {
            if (GlobalEventsAndFlags.instance.InputEnabled && Back != null)
            {
                Back(gameObject, null);
            }
        }
    }
}
