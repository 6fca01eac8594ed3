/*
 * Makes the weapon lag behind head movement: a smoothed camera direction chases the real one,
 * faster for larger turns, and each frame the weapon eases toward that smoothed direction with its
 * roll held at zero.
 */
using UnityEngine;

namespace Metro2.Player {
    public class WeaponInertia : MonoBehaviour {
        [SerializeField]
        private float inertia = 10f;
        [SerializeField]
        private float followSpeed = 1f;

        private Vector3 cameraDirection;
        private Camera cam;

        private void Start() {
            cam = LevelManager.instance.player.GetComponentInChildren<Camera>();
            cameraDirection = cam.transform.forward;
        }

        private void Update() {
            Quaternion targetRotation = Quaternion.LookRotation(Vector3.Slerp(transform.forward, cameraDirection, Time.deltaTime * inertia));

            // Converts the world rotation into the parent's space so it can be written to
            // localRotation; a parent is required.
            targetRotation = Quaternion.Inverse(transform.parent.rotation) * targetRotation;
            transform.localRotation = Quaternion.Euler(targetRotation.eulerAngles.x, targetRotation.eulerAngles.y, 0f);

            // The follow rate grows with the turn angle, so large turns catch up quickly and small
            // ones drift slowly.
            float angle = Vector3.Angle(cameraDirection, cam.transform.forward);
                cameraDirection = Vector3.Slerp(cameraDirection, cam.transform.forward, Time.deltaTime * angle * followSpeed);
        }
    }
}
