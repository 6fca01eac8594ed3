/*
 * Draws a laser line from the weapon's muzzle while both the weapon and its crosshair are active,
 * and hides the line otherwise.
 */
using UnityEngine;

namespace Metro2.Player
{
	public class Lasersight : MonoBehaviour
	{
		private Weapon weapon;
		private LineRenderer line;
		
		void Start()
		{
			weapon = GetComponent<Weapon>();
			line = GetComponent<LineRenderer>();
		}
		
		void LateUpdate()
		{
			if (weapon.isActive && weapon.crosshair.isActive)
			{
				if (!line.enabled)
				{
					line.enabled = true;
				}
				
				Ray shootRay = new Ray(weapon.muzzle.position, weapon.muzzle.forward);
				RaycastHit hit;
				// With no hit, the line ends 15 units ahead. The raycast reaches 20 units, so a
				// hit between 15 and 20 draws a longer line.
				Vector3 endPos = shootRay.GetPoint(15f);
				
				if (Physics.Raycast(shootRay, out hit, 20f))
				{
					endPos = hit.point;
				}
				
				line.SetPosition(0, weapon.muzzle.position);
				line.SetPosition(1, endPos);
			}
			else
			{
				if (line.enabled)
				{
					line.enabled = false;
				}
			}
		}
	}
}
