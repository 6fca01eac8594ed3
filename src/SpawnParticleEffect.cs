/*
 * Each time this object is enabled, it spawns a copy of particleEffect at holder, or at this
 * object when there is no holder, activates it and destroys it after lifeTime seconds.
 */
using UnityEngine;

namespace Metro2
{
    public class SpawnParticleEffect : MonoBehaviour
    {
        [SerializeField]
        private GameObject particleEffect;
        [SerializeField]
        private float lifeTime;
        [SerializeField]
        private Transform holder;
        [SerializeField]
        private bool asChild;

        private void OnEnable()
        {
            if(holder != null)
            {
                var obj = Instantiate(particleEffect, holder.position, holder.rotation);
                // Parenting applies only with a holder; without one the copy is always left
                // unparented.
                if(asChild)
                    obj.transform.parent = holder;
                obj.SetActive(true);
                Destroy(obj, lifeTime);
            }
            else
            {
                var obj = Instantiate(particleEffect, transform.position, transform.rotation);
                obj.SetActive(true);
                Destroy(obj, lifeTime);
            }
        }
    }
}
