// Stand-in for the Oculus Utilities (OVRInput, OVRManager, OVRScreenFade, OVRPlugin and the native
// call OVRP_TEST.ovrp_SetAppCPUPriority): own code written from the callers in src/, not the SDK.
// The Gear VR remotes and the headset are devices: the host sets their state through the members
// marked "host side", and the statics report it. Nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>The Gear VR remotes. "Down"/"Up" edges are seen by exactly one frame: the host presses
/// between frames, the next frame's scripts see the edge, and the end of that frame
/// (EngineHost.FrameEnded) clears it.</summary>
public static class OVRInput
{
    public enum Controller
    {
        None,
        LTrackedRemote,
        RTrackedRemote,
        Active
    }

    public enum Button
    {
        One,
        Back,
        PrimaryIndexTrigger,
        Up,
        Down,
        Left,
        Right
    }

    public enum Touch
    {
        PrimaryTouchpad
    }

    private class Remote
    {
        public readonly HashSet<Button> held = new HashSet<Button>();
        public readonly HashSet<Button> down = new HashSet<Button>();
        public readonly HashSet<Button> up = new HashSet<Button>();
        public readonly HashSet<Touch> touched = new HashSet<Touch>();
        public Quaternion rotation = Quaternion.identity;
        public float recenterYaw;
    }

    private static readonly Dictionary<Controller, Remote> connected = new Dictionary<Controller, Remote>();
    private static Controller active = Controller.None;

    static OVRInput()
    {
        EngineHost.FrameEnded += EndFrame;
    }

    public static bool IsControllerConnected(Controller controller)
    {
        return Find(controller) != null;
    }

    /// <summary>From now on the remote's rotation is measured from its present heading (yaw).</summary>
    public static void RecenterController(Controller controller)
    {
        EngineHost.Report("ovr", null, "RecenterController " + Resolve(controller));
        Remote remote = Find(controller);
        if (remote != null)
            remote.recenterYaw = remote.rotation.eulerAngles.y;
    }

    public static bool GetDown(Button button, Controller controller)
    {
        Remote remote = Find(controller);
        return remote != null && remote.down.Contains(button);
    }

    public static bool Get(Button button, Controller controller)
    {
        Remote remote = Find(controller);
        return remote != null && remote.held.Contains(button);
    }

    public static bool GetUp(Button button, Controller controller)
    {
        Remote remote = Find(controller);
        return remote != null && remote.up.Contains(button);
    }

    public static bool Get(Touch touch, Controller controller)
    {
        Remote remote = Find(controller);
        return remote != null && remote.touched.Contains(touch);
    }

    public static Quaternion GetLocalControllerRotation(Controller controller)
    {
        Remote remote = Find(controller);
        if (remote == null)
            return Quaternion.identity;
        return Quaternion.Euler(0f, -remote.recenterYaw, 0f) * remote.rotation;
    }

    public static Controller GetActiveController()
    {
        return active;
    }

    /// <summary>Host side: connects (true) or disconnects a remote (LTrackedRemote or
    /// RTrackedRemote). A remote connected becomes the active one; when the active one goes, the
    /// other connected remote, if any, takes over.</summary>
    public static void SetConnected(Controller controller, bool isConnected)
    {
        if (controller != Controller.LTrackedRemote && controller != Controller.RTrackedRemote)
            throw new ArgumentException("Connect LTrackedRemote or RTrackedRemote", "controller");
        if (isConnected)
        {
            if (!connected.ContainsKey(controller))
                connected[controller] = new Remote();
            active = controller;
        }
        else
        {
            connected.Remove(controller);
            if (active == controller)
            {
                active = Controller.None;
                foreach (Controller other in connected.Keys)
                    active = other;
            }
        }
    }

    /// <summary>Host side: holds (true) or releases (false) a button of a connected remote
    /// (Active: the active one).</summary>
    public static void SetButton(Controller controller, Button button, bool held)
    {
        Remote remote = Require(controller);
        if (held && remote.held.Add(button))
            remote.down.Add(button);
        else if (!held && remote.held.Remove(button))
            remote.up.Add(button);
    }

    /// <summary>Host side: a finger on (true) or off the remote's touchpad.</summary>
    public static void SetTouch(Controller controller, Touch touch, bool touching)
    {
        Remote remote = Require(controller);
        if (touching)
            remote.touched.Add(touch);
        else
            remote.touched.Remove(touch);
    }

    /// <summary>Host side: the remote's orientation, before any recentering.</summary>
    public static void SetRotation(Controller controller, Quaternion rotation)
    {
        Require(controller).rotation = rotation;
    }

    /// <summary>Host side: no remote connected, no recentering counted.</summary>
    public static void Reset()
    {
        connected.Clear();
        active = Controller.None;
    }

    private static void EndFrame()
    {
        foreach (Remote remote in connected.Values)
        {
            remote.down.Clear();
            remote.up.Clear();
        }
    }

    private static Controller Resolve(Controller controller)
    {
        return controller == Controller.Active ? active : controller;
    }

    private static Remote Find(Controller controller)
    {
        Remote remote;
        connected.TryGetValue(Resolve(controller), out remote);
        return remote;
    }

    private static Remote Require(Controller controller)
    {
        Remote remote = Find(controller);
        if (remote == null)
            throw new InvalidOperationException("OVRInput: " + controller + " is not connected");
        return remote;
    }
}

/// <summary>The headset.</summary>
public static class OVRManager
{
    public static event Action HMDMounted;
    public static event Action HMDUnmounted;

    /// <summary>The CPU and GPU clock levels the game asked for.</summary>
    public static int cpuLevel { get; set; }
    public static int gpuLevel { get; set; }

    /// <summary>Host side: the user puts the headset on (true) or takes it off (false).</summary>
    public static void SetMounted(bool mounted)
    {
        EngineHost.Report("ovr", null, mounted ? "HMDMounted" : "HMDUnmounted");
        Action handler = mounted ? HMDMounted : HMDUnmounted;
        if (handler != null)
            handler();
    }
}

/// <summary>Fades the view in from black when it starts: its fade level goes from 1 to 0 over
/// fadeTime seconds. Nothing is drawn.</summary>
public class OVRScreenFade : MonoBehaviour
{
    public float fadeTime = 2.0f;
    public Color fadeColor = new Color(0f, 0f, 0f, 1f);

    /// <summary>1 is fully covered, 0 clear.</summary>
    public float currentAlpha { get; private set; } = 1f;

    private void Update()
    {
        if (currentAlpha <= 0f)
            return;
        currentAlpha = fadeTime > 0f ? Mathf.Clamp01(currentAlpha - Time.deltaTime / fadeTime) : 0f;
    }
}

public static class OVRPlugin
{
    /// <summary>Host side: the frame rate the headset's compositor reports (default 60).</summary>
    public static float AppFramerate { get; set; } = 60f;

    public static float GetAppFramerate()
    {
        return AppFramerate;
    }
}

public enum Bool
{
    False,
    True
}

/// <summary>A direct call into the native Oculus plug-in.</summary>
public static class OVRP_TEST
{
    /// <summary>Host side: the last value the game passed, null if none.</summary>
    public static Bool? AppCPUPriority { get; private set; }

    public static void ovrp_SetAppCPUPriority(Bool priority)
    {
        AppCPUPriority = priority;
        EngineHost.Report("ovr", null, "ovrp_SetAppCPUPriority " + priority);
    }
}
