/*
 * A PlayMaker action that sets the ScreenOverlay image effect on the owner object. On entry it
 * assigns the overlay texture and intensity. With everyFrame the action stays unfinished, so
 * OnUpdate keeps copying intensity and an animated variable takes effect. With resetOnExit, the
 * intensity found on entry is restored when the state exits.
 */
using HutongGames.PlayMaker;
using UnityEngine;

using UnityStandardAssets.ImageEffects;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Fennorex")]
	public class pmcaScreenOverlay : FsmStateAction
	{
		[RequiredField, CheckForComponent(typeof(ScreenOverlay))]
		public FsmOwnerDefault gameObject;
		public FsmBool resetOnExit;
		public bool everyFrame;
        [RequiredField]
        public FsmTexture texture;
        public FsmFloat intensity;

        ScreenOverlay screenOverlay;

        float originalIntensity;

		public override void Reset()
		{
			gameObject = null;
			resetOnExit = null;
			everyFrame = false;
            texture = null;
            intensity = null;
        }
		
		public override void OnEnter()
		{
            GameObject gameObjectTarget = Fsm.GetOwnerDefaultTarget(gameObject);

            if (gameObjectTarget != null)
            {
                screenOverlay = gameObjectTarget.GetComponent<ScreenOverlay>();
            }

            screenOverlay.texture = (Texture2D)texture.Value;

            if(resetOnExit.Value)
            {
                // Saved before the new intensity is written below, so the exit restore returns to
                // the value from before this state.
                originalIntensity = screenOverlay.intensity;
            }

            screenOverlay.intensity = intensity.Value;

			if (!everyFrame)
			{
				Finish();
			}
		}
		
		public override void OnUpdate()
		{
            screenOverlay.intensity = intensity.Value;
		}

        public override void OnExit()
        {
            if(resetOnExit.Value)
            {
                screenOverlay.intensity = originalIntensity;
            }
        }
    }
}
