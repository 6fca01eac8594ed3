// Stand-in for the Oculus Utilities (OVRInput, OVRManager, OVRScreenFade, OVRPlugin and the native
// call OVRP_TEST.ovrp_SetAppCPUPriority): own code written from the callers in src/, not the SDK.
// No Gear VR remote is connected and the headset is never put on or taken off here; the members
// marked "host side" are the host's. Nothing is drawn.
using System;
using UnityEngine;

/// <summary>The Gear VR remotes: none is connected here, so none is found, nothing reads as
/// pressed and a rotation is the identity.</summary>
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

    public static bool IsControllerConnected(Controller controller)
    {
        return false;
    }

    /// <summary>With no remote there is nothing to recenter.</summary>
    public static void RecenterController(Controller controller)
    {
    }

    public static bool GetDown(Button button, Controller controller)
    {
        return false;
    }

    public static bool Get(Button button, Controller controller)
    {
        return false;
    }

    public static bool GetUp(Button button, Controller controller)
    {
        return false;
    }

    public static bool Get(Touch touch, Controller controller)
    {
        return false;
    }

    public static Quaternion GetLocalControllerRotation(Controller controller)
    {
        return Quaternion.identity;
    }

    public static Controller GetActiveController()
    {
        return Controller.None;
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
