/*
 * Places the weapon for the four GearVr and Daydream controller types in LateUpdate, which runs
 * after every Update. It yaws the neck to the head's heading and copies the controller orientation
 * to the weapon's local rotation. It pulls the weapon toward the elbow with hysteresis: following
 * starts when they are more than maxDistance apart and stops once they are closer than
 * minDistance.
 */
using UnityEngine;

using Metro2.Controller;

namespace Metro2.Player
{
    public class WeaponMotioncontrol : MonoBehaviour
    {
        [SerializeField]
        Transform head;
        [SerializeField]
        Transform neck;
        [SerializeField]
        Transform elbow;

        [SerializeField]
        float maxDistance = 0.5f;
        [SerializeField]
        float minDistance = 0.1f;
        [SerializeField]
        float reposSpeed = 3f;

        bool reposShoulder;

        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        void LateUpdate()
        {
            if (ControllerHandler.instance.currentController == ControllerType.GearVrLeft
                 || ControllerHandler.instance.currentController == ControllerType.GearVrRight
                || ControllerHandler.instance.currentController == ControllerType.DaydreamLeft
                || ControllerHandler.instance.currentController == ControllerType.DaydreamRight
                )
            {
                neck.rotation = Quaternion.Euler(0, Quaternion.LookRotation(head.forward).eulerAngles.y, 0);
                transform.localRotation = ControllerHandler.instance.orientation;
                if (Vector3.Distance(transform.position, elbow.position) > maxDistance)
                    reposShoulder = true;
                else if (Vector3.Distance(transform.position, elbow.position) < minDistance)
                    reposShoulder = false;

                if (reposShoulder)
                {
                    // The step grows with the gap, so large gaps close fast. For example, at 0.6
                    // apart with speed 3 and 1/60 s, the lerp covers 3% of the gap.
                    transform.position = Vector3.Lerp(transform.position, elbow.position, Time.deltaTime * Vector3.Distance(transform.position, elbow.position) * reposSpeed);
                }
            }
        }
    }
}
