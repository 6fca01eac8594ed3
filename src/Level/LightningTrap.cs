/*
 * Hazard whose lightning particles, highlight and sound switch on through StartLightning, or at
 * start when playOnStart is set. While active, Update pauses the effect and sound whenever an
 * enemy from GlobalEventsAndFlags.instance.Enemies is within 5 units, and resumes them once none
 * are. A player reported through RemotedTriggerEnter while the trap is active starts the
 * "DebrisKill" action. A projectile hit on a destroyable trap whose highlight is showing destroys
 * it for good.
 */
using UnityEngine;

namespace Metro2.Level
{
	public class LightningTrap : MonoBehaviour
	{
		[SerializeField]
		private GameObject explosion;

		[SerializeField]
		private bool destroyable = true;

		[SerializeField]
		private string soundEffect;

		[SerializeField]
		private GameObject trap;

		[SerializeField]
		private GameObject highlight;

		[SerializeField]
		private ParticleSystem lightning;

		[SerializeField]
		private bool playOnStart;
			
		/// <summary>
		/// isActive means running and dangerous. isFunctional turns false when the trap is
		/// destroyed, and from then on StartLightning and Update do nothing.
		/// </summary>
		private bool isActive;

		private bool isFunctional;

		//--------------------------------------------------------------------------------------------------------------------------------------------

		// Use this for initialization
		private void Start()
		{
			isActive = false;
			isFunctional = true;

			trap.SetActive(true);
			if(highlight != null)
			{
				highlight.SetActive(false);
			}

			lightning.Stop();
			lightning.Clear();

			if (playOnStart)
			{
				StartLightning();
			}
		}

		//--------------------------------------------------------------------------------------------------------------------------------------------

		public void Update()
		{
			if(!isFunctional || !isActive)
			{
				return;
			}

			// Strict less-than: an enemy at 4.9 units silences the trap, one at 5 or more does
			// not.
			if(GlobalEventsAndFlags.instance.Enemies.Exists(i => Vector3.Distance(transform.position, i.transform.position) < 5f))
			{
				// The isPlaying checks mean pause and resume run only when the state changes, not
				// every frame.
				if (lightning.isPlaying)
				{
					lightning.Stop();
					AudioHandler.instance.Pause(soundEffect, gameObject);
				}
			}
			else if(!lightning.isPlaying)
			{
				lightning.Play();
				AudioHandler.instance.Resume(soundEffect, gameObject);
			}
		}

		//--------------------------------------------------------------------------------------------------------------------------------------------

		public void StartLightning()
		{
			if(!isFunctional)
			{
				return;
			}

			isActive = true;

			lightning.Play();

			if(highlight != null)
			{
				highlight.SetActive(true);
			}

			AudioHandler.instance.Play(soundEffect, gameObject);
		}

		//--------------------------------------------------------------------------------------------------------------------------------------------

		public void RemotedTriggerEnter(GameObject other)
		{
			if(other.tag == "Player" && isActive)
			{
				// Clearing isActive makes the kill fire only once, and it also stops Update from
				// pausing or resuming the effect afterwards.
				isActive = false;
				var shootingPosition = new GameObject();
				shootingPosition.transform.position = LevelManager.instance.player.GetComponentInChildren<Camera>(true).transform.position;
				shootingPosition.transform.rotation = LevelManager.instance.player.GetComponentInChildren<Camera>(true).transform.rotation;
				LevelManager.instance.playersHandler.SwitchToActionPlayer("DebrisKill", shootingPosition.transform);
			}
		}

		//--------------------------------------------------------------------------------------------------------------------------------------------

		public void ProjectileImpact(ProjectileImpactProperties impact)
		{
			if (!destroyable)
			{
				return;
			}

			// A trap that has a highlight can be destroyed only while the highlight is visible,
			// which in this class happens after StartLightning; a trap without one can be
			// destroyed at any time.
			if (!isFunctional || (highlight != null && !highlight.activeInHierarchy))
			{
				return;
			}

			isActive = false;
			isFunctional = false;

			var go = Instantiate(explosion, transform.position, transform.rotation);
			Destroy(go, 2f);

			trap.SetActive(false);	
			if(highlight != null)
			{
				highlight.SetActive(false);
			}

			lightning.Stop();

			AudioHandler.instance.Stop(GetComponent<AudioSource>());
		}
	}
}
