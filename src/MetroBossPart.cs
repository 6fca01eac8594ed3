/*
 * Boss section with its own hit points. Each ProjectileImpact subtracts the hit's damage. At zero
 * or below, the part swaps its intact model for the destroyed one and sets isDestroyed, and later
 * hits are ignored.
 */
using UnityEngine;

namespace Metro2
{
    public class MetroBossPart : MonoBehaviour
    {
        public bool isDestroyed { get; private set; }

        [SerializeField]
        private int hp;

        [SerializeField]
        private GameObject intactPart;

        [SerializeField]
        private GameObject destroyedPart;

        private int currentHP;

        //--------------------------------------------------------------------------------------------------------------------------------------------

        // Use this for initialization
        private void Start()
        {
            currentHP = hp;
            isDestroyed = false;

            intactPart.SetActive(true);
            destroyedPart.SetActive(false);
        }

        //--------------------------------------------------------------------------------------------------------------------------------------------

        public void ProjectileImpact(ProjectileImpactProperties impact)
        {
            if (isDestroyed)
            {
                return;
            }

            // Example: with hp 100, hits of 60 and 50 leave 40 and then -10; the -10 is clamped to
            // 0 and the part is destroyed.
            currentHP -= impact.damage;
            if (currentHP <= 0)
            {
                currentHP = 0;

                isDestroyed = true;

                intactPart.SetActive(false);
                destroyedPart.SetActive(true);
            }
        }
    }
}
