/*
 * A PlayMaker state action that sends one chosen command (play, one-shot, pause, resume or stop)
 * for a named bank unit to the shared AudioHandler instance. OnEnter issues the command once and
 * finishes, unless everyFrame is set; then OnUpdate repeats it every frame. When the state exits,
 * stopOnExit can stop the same bank unit.
 */
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
	public enum AudioEvent
	{
		Play,
		PlayOneShot,
		Pause,
		Resume,
		Stop
	}

	[ActionCategory("Fennorex")]
	public class pmcaAudioEvent : FsmStateAction
	{
		[RequiredField]
		public FsmString bankUnit;
		public AudioEvent audioEvent;

		public FsmBool stopOnExit;

		public bool everyFrame;
		public override void Reset()
		{
			bankUnit = null;
			stopOnExit = null;
			everyFrame = false;
		}
		
		public override void OnEnter()
		{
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
            if(stopOnExit.Value)
            {
                Metro2.AudioHandler.instance.Stop(bankUnit.Value);
            }
        }
		void DoAction()
        {
			// Reset leaves audioEvent unchanged, so the enum keeps whatever value it was given in
			// the inspector.
			switch (audioEvent)
			{
			case AudioEvent.Play:
                Metro2.AudioHandler.instance.Play(bankUnit.Value);
				break;

			case AudioEvent.PlayOneShot:
                Metro2.AudioHandler.instance.PlayOneShot(bankUnit.Value);
				break;

			case AudioEvent.Pause:
                Metro2.AudioHandler.instance.Pause(bankUnit.Value);
				break;

            case AudioEvent.Resume:
                Metro2.AudioHandler.instance.Resume(bankUnit.Value);
                break;

            case AudioEvent.Stop:
                Metro2.AudioHandler.instance.Stop(bankUnit.Value);
                break;
			}
        }
	}
}
