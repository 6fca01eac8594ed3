/*
 * Emits a single footprint particle each time the object has moved footprintDistance since the
 * last one, alternating feet and starting with the right. Each print is rotated to the object's
 * current yaw, converted to radians.
 */
using UnityEngine;

namespace Metro2
{
    public class FootprintHandler : MonoBehaviour
    {
        [SerializeField] private ParticleSystem leftFootEmitter;
        [SerializeField] private ParticleSystem rightFootEmitter;
        [SerializeField] private float footprintDistance;

        public bool enableFootprints;

        private Vector3 lastPosition;
        private bool footSwitch;

        void Start()
        {
            lastPosition = transform.position;
        }

        void Update()
        {
            // While disabled, lastPosition is not updated, so the first check after re-enabling
            // measures from the last print.
            if (!enableFootprints) return;

            // A footprintDistance of 0 emits a print every frame.
            if (Vector3.Distance(transform.position, lastPosition) >= footprintDistance)
            {
                lastPosition = transform.position;
                if (footSwitch)
                {
                    var main = leftFootEmitter.main;
                    main.startRotation = Mathf.Deg2Rad * transform.rotation.eulerAngles.y;
                    leftFootEmitter.Emit(1);
                }
                else
                {
                    var main = rightFootEmitter.main;
                    main.startRotation = Mathf.Deg2Rad * transform.rotation.eulerAngles.y;
                    rightFootEmitter.Emit(1);
                }

                footSwitch = !footSwitch;
            }
        }
    }
}
