// Stand-in for the Unity engine's animation state machine (UnityEngine.Animator,
// AnimatorStateInfo): own code written from the callers in src/, not the engine. The animator
// holds its parameters and one current state per layer; the host reads the parameters and moves
// the states (Play), and sends clip events itself.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        private readonly string stateName;
        private readonly string stateTag;

        internal AnimatorStateInfo(string name, string tag)
        {
            stateName = name;
            stateTag = tag;
        }

        // A default AnimatorStateInfo has no state: it matches no name and no tag.
        public bool IsName(string name)
        {
            return stateName != null && stateName == name;
        }

        public bool IsTag(string tag)
        {
            return stateTag != null && stateTag == tag;
        }
    }

    /// <summary>An animator controller asset; what its states do is the host's part.</summary>
    public class RuntimeAnimatorController : Object
    {
    }

    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;

        // Lists rather than dictionaries, so that Instantiate gives each copy its own.
        private List<string> boolsOn = new List<string>();
        private List<string> triggersSet = new List<string>();
        private List<string> layerStates = new List<string>();
        private List<string> taggedStates = new List<string>();
        private List<string> stateTags = new List<string>();

        public float speed { get; set; } = 1f;

        public void SetTrigger(string name)
        {
            if (!triggersSet.Contains(name))
            {
                triggersSet.Add(name);
            }
            EngineHost.Report("animator", this, name);
        }

        public void SetBool(string name, bool value)
        {
            boolsOn.Remove(name);
            if (value)
            {
                boolsOn.Add(name);
            }
            EngineHost.Report("animator", this, name + "=" + (value ? "true" : "false"));
        }

        public bool GetBool(string name)
        {
            return boolsOn.Contains(name);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer)
        {
            string state = GetCurrentStateName(layer);
            if (state == null)
            {
                return new AnimatorStateInfo();
            }
            int tagIndex = taggedStates.IndexOf(state);
            return new AnimatorStateInfo(state, tagIndex >= 0 ? stateTags[tagIndex] : null);
        }

        // Makes stateName the current state of the layer (the host calls it to move the machine).
        public void Play(string stateName, int layer = 0)
        {
            if (layer < 0)
            {
                layer = 0;
            }
            while (layerStates.Count <= layer)
            {
                layerStates.Add(null);
            }
            layerStates[layer] = stateName;
        }

        // Host's side (not engine API): the current state's name, or null before any Play.
        public string GetCurrentStateName(int layer = 0)
        {
            return layer >= 0 && layer < layerStates.Count ? layerStates[layer] : null;
        }

        // Host's side: takes a set trigger, as a transition would; false when it was not set.
        public bool ConsumeTrigger(string name)
        {
            return triggersSet.Remove(name);
        }

        // Host's side: gives a state the tag that IsTag answers to (null removes it).
        public void SetStateTag(string stateName, string tag)
        {
            int index = taggedStates.IndexOf(stateName);
            if (index >= 0)
            {
                taggedStates.RemoveAt(index);
                stateTags.RemoveAt(index);
            }
            if (tag != null)
            {
                taggedStates.Add(stateName);
                stateTags.Add(tag);
            }
        }
    }
}
