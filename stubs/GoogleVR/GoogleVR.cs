// Stand-in for the Google VR SDK (GvrControllerInput, GvrSettings, GvrPermissionsRequester,
// GvrDaydreamApi): own code written from the callers in src/, not the SDK. The Daydream controller,
// the phone's settings and the Android permission dialog are devices: the host sets their state
// through the members marked "host side", and the statics report it.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum GvrConnectionState
{
    Error,
    Disconnected,
    Connecting,
    Connected
}

/// <summary>The Daydream controller. "Down"/"Up" edges are seen by exactly one frame: the host
/// presses between frames, the next frame's scripts see the edge, and the end of that frame
/// (EngineHost.FrameEnded) clears it.</summary>
public static class GvrControllerInput
{
    private static bool clickHeld, appHeld, homeHeld;

    static GvrControllerInput()
    {
        EngineHost.FrameEnded += EndFrame;
    }

    public static bool ClickButtonDown { get; private set; }
    public static bool AppButtonDown { get; private set; }
    public static bool HomeButtonDown { get; private set; }
    public static bool TouchDown { get; private set; }
    public static bool TouchUp { get; private set; }
    public static bool IsTouching { get; private set; }
    public static Vector2 TouchPos { get; private set; }

    /// <summary>Host side sets it too.</summary>
    public static Quaternion Orientation { get; set; } = Quaternion.identity;

    /// <summary>Host side sets it too.</summary>
    public static GvrConnectionState State { get; set; } = GvrConnectionState.Disconnected;

    /// <summary>Host side: holds (true) or releases (false) the touchpad click button. Pressed and
    /// released before a frame, it is one click, seen by that frame.</summary>
    public static void SetClickButton(bool held)
    {
        ClickButtonDown |= held && !clickHeld;
        clickHeld = held;
    }

    /// <summary>Host side: holds or releases the app button.</summary>
    public static void SetAppButton(bool held)
    {
        AppButtonDown |= held && !appHeld;
        appHeld = held;
    }

    /// <summary>Host side: holds or releases the home button.</summary>
    public static void SetHomeButton(bool held)
    {
        HomeButtonDown |= held && !homeHeld;
        homeHeld = held;
    }

    /// <summary>Host side: a finger on the touchpad at position (0..1 each way), or lifted from
    /// it there. Touch and lift on separate frames: both before one frame give TouchDown and
    /// TouchUp together.</summary>
    public static void SetTouch(bool touching, Vector2 position)
    {
        TouchDown |= touching && !IsTouching;
        TouchUp |= !touching && IsTouching;
        IsTouching = touching;
        TouchPos = position;
    }

    /// <summary>Host side: back to a disconnected controller at rest, nothing pressed.</summary>
    public static void Reset()
    {
        clickHeld = appHeld = homeHeld = false;
        IsTouching = false;
        TouchPos = new Vector2(0f, 0f);
        Orientation = Quaternion.identity;
        State = GvrConnectionState.Disconnected;
        EndFrame();
    }

    private static void EndFrame()
    {
        ClickButtonDown = AppButtonDown = HomeButtonDown = false;
        TouchDown = TouchUp = false;
    }
}

public static class GvrSettings
{
    public enum UserPrefsHandedness
    {
        Right,
        Left,
        Error
    }

    /// <summary>The user's handedness from the phone's settings; host side sets it too.</summary>
    public static UserPrefsHandedness Handedness { get; set; } = UserPrefsHandedness.Right;
}

/// <summary>The Android permission dialog, always installed (Instance is not null); the host
/// says which permissions are held and what the user answers to a request.</summary>
public class GvrPermissionsRequester
{
    public class PermissionStatus
    {
        public PermissionStatus(string name, bool granted)
        {
            Name = name;
            Granted = granted;
        }

        public string Name { get; private set; }
        public bool Granted { get; private set; }
    }

    private static readonly HashSet<string> granted = new HashSet<string>();
    private static readonly HashSet<string> denied = new HashSet<string>();

    public static GvrPermissionsRequester Instance { get; } = new GvrPermissionsRequester();

    /// <summary>Host side: what the user answers to the next requests (true: allow).</summary>
    public static bool UserGrants { get; set; } = true;

    /// <summary>Host side: back to the start: nothing granted or denied, the user allows.</summary>
    public static void Reset()
    {
        granted.Clear();
        denied.Clear();
        UserGrants = true;
    }

    /// <summary>Host side: sets a permission as held or not, as if from the system settings.</summary>
    public static void SetGranted(string permission, bool isGranted)
    {
        if (isGranted)
            granted.Add(permission);
        else
            granted.Remove(permission);
        denied.Remove(permission);
    }

    public bool IsPermissionGranted(string permission)
    {
        return granted.Contains(permission);
    }

    /// <summary>True once the user has denied the permission, as Android asks for a rationale
    /// then.</summary>
    public bool ShouldShowRational(string permission)
    {
        return !granted.Contains(permission) && denied.Contains(permission);
    }

    /// <summary>The dialog takes focus, the user answers as the host set, the callback gets the
    /// statuses, and focus returns to the app.</summary>
    public void RequestPermissions(string[] permissions, Action<PermissionStatus[]> callback)
    {
        EngineHost.Report("permission", null, "request " + string.Join(",", permissions) + (UserGrants ? ": granted" : ": denied"));
        SendFocus(false);
        PermissionStatus[] results = new PermissionStatus[permissions.Length];
        for (int i = 0; i < permissions.Length; i++)
        {
            if (UserGrants)
            {
                granted.Add(permissions[i]);
                denied.Remove(permissions[i]);
            }
            else if (!granted.Contains(permissions[i]))
            {
                denied.Add(permissions[i]);
            }
            results[i] = new PermissionStatus(permissions[i], granted.Contains(permissions[i]));
        }
        if (callback != null)
            callback(results);
        SendFocus(true);
    }

    // The system dialog takes the focus from the app while it shows, and gives it back.
    private static void SendFocus(bool focus)
    {
        HashSet<GameObject> sent = new HashSet<GameObject>();
        foreach (MonoBehaviour mb in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
        {
            if (sent.Add(mb.gameObject))
                mb.gameObject.SendMessage("OnApplicationFocus", focus, SendMessageOptions.DontRequireReceiver);
        }
    }
}

public static class GvrDaydreamApi
{
    /// <summary>Host side: whether launching VR home succeeds (default true).</summary>
    public static bool LaunchSucceeds { get; set; } = true;

    public static void LaunchVrHomeAsync(Action<bool> callback)
    {
        EngineHost.Report("gvr", null, "LaunchVrHome");
        if (callback != null)
            callback(LaunchSucceeds);
    }
}
