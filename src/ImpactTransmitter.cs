/*
 * Relays a projectile impact received on this object to target through SendMessage.
 */
using UnityEngine;

namespace Metro2
{
    public class ImpactTransmitter : MonoBehaviour
    {
        public GameObject target;

        void Start()
        {
        
        }
        
        void Update()
        {
        
        }

        public void ProjectileImpact(ProjectileImpactProperties impact)
        {
            // With DontRequireReceiver, a target lacking a ProjectileImpact method ignores the
            // message.
            target.SendMessage("ProjectileImpact", impact, SendMessageOptions.DontRequireReceiver);            
        }
    }
}
