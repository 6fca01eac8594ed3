/*
 * Relays animation events to another GameObject. Each public method calls SendMessage on
 * eventTarget with its own name and argument, which reaches every matching method on that object's
 * components. DontRequireReceiver means a target without a given handler is skipped without error.
 */
using UnityEngine;

namespace Metro2
{
    public class AnimatorEventTransmitter : MonoBehaviour
    {
        /// <summary>
        /// Must be assigned before any event fires, because every relay method uses it directly.
        /// </summary>
        public GameObject eventTarget; 
        
        // Use this for initialization
        void Start ()
        {
        
        }
        
        // Update is called once per frame
        void Update ()
        {
        
        }

        public void AnimEnable(string param)
        {
            eventTarget.SendMessage("AnimEnable", param, SendMessageOptions.DontRequireReceiver);
        }

        public void AnimDisable(string param)
        {
            eventTarget.SendMessage("AnimDisable", param, SendMessageOptions.DontRequireReceiver);
        }

        public void AnimLand()
        {
            // Sent with no argument, so AnimLand handlers take no parameter.
            eventTarget.SendMessage("AnimLand", SendMessageOptions.DontRequireReceiver);
        }

        public void AnimPlaySound(string audioBankUnit)
        {
            // The unit name is passed on unchanged for the receiver to resolve.
            eventTarget.SendMessage("AnimPlaySound", audioBankUnit, SendMessageOptions.DontRequireReceiver);
        }

        public void AnimPlaySoundLocal(string audioBankUnit)
        {
            eventTarget.SendMessage("AnimPlaySoundLocal", audioBankUnit, SendMessageOptions.DontRequireReceiver);
        }

    }
}
