/*
 * Arms and disarms the end-of-level prompt. SetState(true) shows the event objects and the path
 * tracker, fades in the UI elements, picks the swipe sprite for the current controller, sets the
 * global LevelCompletionEnabled flag and subscribes CompleteLevel to the controller's Up event.
 * SetState(false) undoes these steps. Start disarms the prompt, so it stays off until something
 * calls SetState(true). When Up fires while the weapon HUD is off, CompleteLevel unsubscribes and
 * sends LevelCompleted to the PlayMaker state machine.
 */
using Metro2.Controller;
using Metro2.Player;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Metro2
{
    public class LevelCompletionHandler : MonoBehaviour
    {
        [SerializeField]
        private PathTracker path;

        [SerializeField]
        private GameObject eventObjects;

        [SerializeField]
        private List<MaskableGraphic> uiElements;

        [SerializeField]
        private AnimationCurve fadeCurve;

        [SerializeField]
        private Image swipeImage;

        [SerializeField]
        private Sprite touchpad;

        [SerializeField]
        private Sprite joystick;

        public PlayMakerFSM fsm;

        public bool isActive { get; private set; }

        private void Start()
        {            
            SetState(false);
        }

        public void SetState(bool isActive)
        {
            if (isActive)
            {
                // A repeated activation returns early, so CompleteLevel is not subscribed twice
                // and the fade does not restart.
                if (this.isActive)
                {
                    return;
                }

                // The touchpad sprite is used for Touch, and the joystick sprite for any other
                // controller type.
                swipeImage.sprite = ControllerHandler.instance.currentController == ControllerType.Touch ? touchpad : joystick;

                if (eventObjects != null)
                {
                    eventObjects.SetActive(true);                    
                }

                if(path != null)
                {
                    path.SetState(true);
                }

                if (uiElements != null && uiElements.Count > 0)
                {                    
                    StartCoroutine(AnimateImages());
                }

                ControllerHandler.instance.Up += CompleteLevel;
                GlobalEventsAndFlags.instance.LevelCompletionEnabled = true;
            }
            else
            {
                // Unsubscribes only if the prompt was active. If CompleteLevel has already
                // unsubscribed, removing the handler again does nothing to a C# event.
                if (this.isActive)
                {
                    ControllerHandler.instance.Up -= CompleteLevel;
                }
                // The flag, path and objects are switched off even when already inactive, which
                // Start relies on for the initial state.
                GlobalEventsAndFlags.instance.LevelCompletionEnabled = false;

                if (path != null)
                {
                    path.SetState(false);
                }

                if (eventObjects != null)
                {
                    eventObjects.SetActive(false);
                }
            }

            this.isActive = isActive;
        }

        IEnumerator AnimateImages()
        {
            float time = 0f;
            // Advances by fixedDeltaTime once per physics step, so the fade follows the curve's
            // own timing. With a last key at 1 s and a step of 0.02 s, it takes about 51 steps.
            while(time <= fadeCurve.keys[fadeCurve.length - 1].time)
            {
                foreach(MaskableGraphic graphic in uiElements)
                {
                    graphic.color = new Color(graphic.color.r, graphic.color.g, graphic.color.b, fadeCurve.Evaluate(time));
                }

                time += Time.fixedDeltaTime;
                yield return new WaitForFixedUpdate();
            }

            foreach (MaskableGraphic graphic in uiElements)
            {
                // Sets the value of the last key exactly, since the loop can stop just short of
                // it.
                graphic.color = new Color(graphic.color.r, graphic.color.g, graphic.color.b, fadeCurve.Evaluate(fadeCurve.keys[fadeCurve.length - 1].time));
            }
        }

        private void CompleteLevel(object sender, System.EventArgs e)
        {
            // While the weapon HUD is on, Up is ignored but the handler stays subscribed, so a
            // later Up can still complete the level.
            if(GlobalEventsAndFlags.instance.WeaponHudEnabled)
            {
                return;
            }

            // Unsubscribes so the level completes only once; isActive remains true afterwards.
            ControllerHandler.instance.Up -= CompleteLevel;
            if(fsm != null)
            {
                fsm.SendEvent("LevelCompleted");
            }            
        }
    }
}
