// Stand-in for the Oculus Platform SDK (Oculus.Platform: Core, Entitlements, Request, Message): own
// code written from the callers in src/, not the SDK. It stands for a licence server that cannot
// be reached here: the platform core never finishes initializing, and every request, the
// entitlement check included, completes with an error on a later frame. Nothing can make the
// entitlement check pass: there is no setting, host switch or key for it, by design.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Oculus.Platform
{
    public static class Core
    {
        public static bool IsInitialized()
        {
            return false;
        }

        public static Request AsyncInitialize(string appId)
        {
            EngineHost.Report("oculus", null, "AsyncInitialize " + appId);
            return new Request("AsyncInitialize");
        }
    }

    public static class Entitlements
    {
        public static Request IsUserEntitledToApplication()
        {
            EngineHost.Report("oculus", null, "IsUserEntitledToApplication");
            return new Request("IsUserEntitledToApplication");
        }
    }

    public class Message
    {
        public delegate void Callback(Message message);

        internal Message()
        {
        }

        /// <summary>Always true: the licence server is not reachable.</summary>
        public bool IsError
        {
            get { return true; }
        }
    }

    /// <summary>A request to the platform. It completes, with an error, at the end of the frame
    /// after the one it was made (or its callback was added) in.</summary>
    public class Request
    {
        private static readonly List<Request> pending = new List<Request>();

        private readonly string what;
        private Message.Callback callback;
        private int readyFrame;

        static Request()
        {
            EngineHost.FrameEnded += Deliver;
        }

        internal Request(string what)
        {
            this.what = what;
            readyFrame = EngineHost.frameCount + 1;
            pending.Add(this);
        }

        public Request OnComplete(Message.Callback callback)
        {
            this.callback += callback;
            if (!pending.Contains(this))
            {
                readyFrame = EngineHost.frameCount + 1;
                pending.Add(this);
            }
            return this;
        }

        private static void Deliver()
        {
            foreach (Request request in pending.ToArray())
            {
                if (EngineHost.frameCount < request.readyFrame)
                    continue;
                pending.Remove(request);
                Message.Callback handler = request.callback;
                request.callback = null;
                EngineHost.Report("oculus", null, request.what + " failed");
                if (handler == null)
                    continue;
                try
                {
                    handler(new Message());
                }
                catch (Exception e)
                {
                    EngineHost.errors.Add(e);
                    Console.Error.WriteLine(e);
                }
            }
        }
    }
}
