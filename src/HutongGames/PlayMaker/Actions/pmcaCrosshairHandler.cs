/*
 * A PlayMaker state action that raises events to show or hide a crosshair, following the weapon's
 * Animator. If the selected weapon is not the type this action watches, it sends finishEvent and
 * finishes. Otherwise the current base-layer state's "Crosshair" tag decides between
 * enableCrosshair and disableCrosshair. The Animator is fetched in OnEnter before the first check.
 */
using HutongGames.PlayMaker;
using UnityEngine;

using Metro2;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Fennorex")]
	public class pmcaCrosshairHandler : FsmStateAction
	{
		[RequiredField, CheckForComponent(typeof(Animator))]
		public FsmGameObject weapon;
        [RequiredField]
        public FsmGameObject crosshair;
        [RequiredField]
        public FsmEnum weaponType;
        [RequiredField]
        public FsmEnum currentWeapon;
        [RequiredField]
        public FsmFloat crosshairAlpha;
        public FsmEvent finishEvent, enableCrosshair, disableCrosshair;

        Animator animator;

		public bool everyFrame;
		public override void Reset()
		{
			weapon = null;
            weaponType = null;
            crosshair = null;
            currentWeapon = null;
            crosshairAlpha = null;
        }
		
		public override void OnEnter()
		{
            animator = weapon.Value.GetComponent<Animator>();
            DoAction();
			
			if (!everyFrame)
			{
				Finish();
			}
		}
		
		public override void OnUpdate()
		{
			if (everyFrame)
			{
				DoAction();
			}
		}

        public override void OnExit()
        {
           
        }

        void DoAction()
        {
            // The two enums are compared by name through ToString, so they need not share an enum
            // type, only value names.
            if (currentWeapon.Value.ToString() != weaponType.Value.ToString())
            {
                Fsm.Event(finishEvent);
                Finish();
            }
            else
            {
                if (animator.GetCurrentAnimatorStateInfo(0).IsTag("Crosshair"))
                {
                    // Events fire only while the alpha has room to change: enable while below 1,
                    // disable while above 0.
                    if (crosshairAlpha.Value < 1)
                        Fsm.Event(enableCrosshair);
                }
                else
                {
                    if (crosshairAlpha.Value > 0)
                        Fsm.Event(disableCrosshair);
                }
            }
        }
    }
}
