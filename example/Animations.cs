// The host's animator controllers: what the engine's animator assets would do. Each frame, a
// controller takes the triggers and bools the code set, moves its Animator to the state they lead
// to, sends that state's clip events by SendMessage as the clip plays, and moves on when it ends.
using System.Collections.Generic;
using UnityEngine;

namespace Metro2.Example
{
    public sealed class AnimatorController : RuntimeAnimatorController
    {
        public sealed class Clip
        {
            public string name;
            public float length;
            public string next;
            public bool loop;
            public string tag;
            public readonly List<(float time, string method, string argument)> events = new List<(float, string, string)>();
        }

        private sealed class Transition
        {
            public string parameter;
            public bool? value;
            public string[] from;
            public string to;
        }

        private readonly Dictionary<string, Clip> states = new Dictionary<string, Clip>();
        private readonly List<Transition> transitions = new List<Transition>();
        private readonly string entry;

        public AnimatorController(string name, string entry)
        {
            this.name = name;
            this.entry = entry;
            State(entry);
        }

        /// <summary>A state: its clip's length, the state that follows when it ends (or loop), and its clip events as (time, method[, argument]).</summary>
        public AnimatorController State(string stateName, float length = 0f, string next = null, bool loop = false, string tag = null,
            params (float time, string method, string argument)[] events)
        {
            Clip s = new Clip { name = stateName, length = length, next = next, loop = loop, tag = tag };
            s.events.AddRange(events);
            s.events.Sort((a, b) => a.time.CompareTo(b.time));
            states[stateName] = s;
            return this;
        }

        /// <summary>A trigger leads to a state, from any state or from the listed ones.</summary>
        public AnimatorController Trigger(string parameter, string to, params string[] from)
        {
            transitions.Add(new Transition { parameter = parameter, to = to, from = from });
            return this;
        }

        /// <summary>A bool's value leads to a state, from any state or from the listed ones.</summary>
        public AnimatorController Bool(string parameter, bool value, string to, params string[] from)
        {
            transitions.Add(new Transition { parameter = parameter, value = value, to = to, from = from });
            return this;
        }

        private sealed class Playing
        {
            public Clip state;
            public float elapsed;
            public int nextEvent;
        }

        private static readonly Dictionary<Animator, Playing> playing = new Dictionary<Animator, Playing>();

        public static void Attach()
        {
            EngineHost.FrameEnded += Tick;
        }

        private static void Tick()
        {
            foreach (Animator a in new List<Animator>(playing.Keys))
            {
                if (a == null)
                    playing.Remove(a);
            }
            foreach (Animator a in Object.FindObjectsOfType<Animator>())
            {
                if (!a.enabled || !(a.runtimeAnimatorController is AnimatorController c))
                    continue;
                if (!playing.TryGetValue(a, out Playing p) || a.GetCurrentStateName() != p.state.name)
                    p = c.Enter(a, a.GetCurrentStateName() ?? c.entry);
                p = c.Follow(a, p);
                p.elapsed += Time.deltaTime * a.speed;
                while (p.nextEvent < p.state.events.Count && p.state.events[p.nextEvent].time <= p.elapsed)
                {
                    var e = p.state.events[p.nextEvent++];
                    if (e.argument == null)
                        a.gameObject.SendMessage(e.method, SendMessageOptions.DontRequireReceiver);
                    else
                        a.gameObject.SendMessage(e.method, e.argument, SendMessageOptions.DontRequireReceiver);
                    if (a == null || a.GetCurrentStateName() != p.state.name)
                        break;
                }
                if (a != null && p.state.length > 0f && p.elapsed >= p.state.length && a.GetCurrentStateName() == p.state.name)
                {
                    if (p.state.loop)
                    {
                        p.elapsed = 0f;
                        p.nextEvent = 0;
                    }
                    else if (p.state.next != null)
                        c.Enter(a, p.state.next);
                }
            }
        }

        private Playing Follow(Animator a, Playing p)
        {
            foreach (Transition t in transitions)
            {
                if (t.from.Length > 0 && System.Array.IndexOf(t.from, p.state.name) < 0)
                    continue;
                bool fires = t.value.HasValue
                    ? a.GetBool(t.parameter) == t.value.Value && t.to != p.state.name
                    : a.ConsumeTrigger(t.parameter);
                if (fires)
                    return Enter(a, t.to);
            }
            return p;
        }

        private Playing Enter(Animator a, string stateName)
        {
            if (!states.ContainsKey(stateName))
                State(stateName);
            Clip s = states[stateName];
            a.Play(stateName);
            a.SetStateTag(stateName, s.tag);
            Playing p = new Playing { state = s };
            playing[a] = p;
            return p;
        }
    }
}
