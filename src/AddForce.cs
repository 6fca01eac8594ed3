/*
 * Gives this object's Rigidbody one push and one spin when the component starts, both using the
 * same ForceMode. Update is empty, so they are never applied again.
 */
using UnityEngine;

namespace Metro2
{
    [RequireComponent (typeof(Rigidbody))]
    public class AddForce : MonoBehaviour
    {
        [SerializeField]ForceMode mode;
        [SerializeField]bool isLocal;

        [SerializeField]Vector3 force;
        [SerializeField]Vector3 torque;

        // Use this for initialization
        void Start ()
        {
            Rigidbody rb = GetComponent<Rigidbody>();
            // With isLocal set, force and torque are read in the body's own axes, so the push
            // turns with its rotation.
            if (!isLocal) {
                rb.AddForce (force, mode);
                rb.AddTorque (torque, mode);
            } else {
                rb.AddRelativeForce (force, mode);
                rb.AddRelativeTorque (torque, mode);
            }
        }

        // Update is called once per frame
        void Update ()
        {
        
        }

    }
}
