// Stand-in for the Oculus Utilities (OVRInput, OVRManager, OVRScreenFade, OVRPlugin and the native
// call OVRP_TEST.ovrp_SetAppCPUPriority): own code written from the callers in src/, not the SDK.
// No Gear VR remote is connected and the headset is never put on or taken off here; the members
// marked "host side" are the host's. Nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>The Gear VR remotes: the host connects none, so none is found and nothing reads as
/// pressed. The end of a frame (EngineHost.FrameEnded) clears the "Down"/"Up" edges.</summary>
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

    /// <summary>Host side: no remote connected.</summary>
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
}

/// <summary>The headset.</summary>
public static class OVRManager
{
    /// <summary>The headset is never put on or taken off here, so the handlers are not kept.</summary>
    public static event Action HMDMounted { add { } remove { } }
    public static event Action HMDUnmounted { add { } remove { } }

    /// <summary>The CPU and GPU clock levels the game asked for.</summary>
    public static int cpuLevel { get; set; }
    public static int gpuLevel { get; set; }
}

/// <summary>The screen fade, which in the headset fades the view in from black when it starts.
/// Nothing is drawn.</summary>
public class OVRScreenFade : MonoBehaviour
{
    public float fadeTime = 2.0f;
    public Color fadeColor = new Color(0f, 0f, 0f, 1f);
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
    public static void ovrp_SetAppCPUPriority(Bool priority)
    {
        EngineHost.Report("ovr", null, "ovrp_SetAppCPUPriority " + priority);
    }
}
