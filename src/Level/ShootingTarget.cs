/*
 * Target destroyed by its first projectile hit. It leaves an optional effect that is removed after
 * 2 seconds.
 */
using UnityEngine;

namespace Metro2.Level
{
    public class ShootingTarget : MonoBehaviour
    {
        public GameObject destructionEffect;

        /// <summary>
        /// Guards against several hits in one frame, because Destroy takes effect only at the end
        /// of the frame.
        /// </summary>
        bool destroyed;

        //--------------------------------------------------------------------------------------------------------------------------------------------

        public void ProjectileImpact(ProjectileImpactProperties impact)
        {
            if (destroyed)
            {
                return;
            }

            destroyed = true;
            if(destructionEffect != null)
            {
                var go = Instantiate(destructionEffect, transform.position, Quaternion.identity);
                Destroy(go, 2f);
            }
            Destroy(gameObject);
        }
    }
}
