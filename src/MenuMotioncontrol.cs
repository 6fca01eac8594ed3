/*
 * Places a GearVR remote model in front of the player and draws its laser. Update copies the
 * remote's rotation. LateUpdate swings the model around the camera to follow head yaw, then draws
 * the laser to the first hit within 5 units, or 3 units ahead on a miss. MainMenu aims with
 * GetPointer.
 */
namespace Metro2 {
	using UnityEngine;

	public class MenuMotioncontrol : MonoBehaviour {
		[SerializeField] private Transform pointer;
		[SerializeField] private LineRenderer laser;
		private Vector3 baseDir;
		private Vector3 hookPos;
		private Transform hook;

		private void Awake() {
			// The hook is a helper transform under the camera's parent, starting at the model's
			// position. hookPos is its resting local position.
			this.baseDir = this.transform.position - new Vector3(Camera.main.transform.position.x,
						this.transform.position.y, Camera.main.transform.position.z);
			GameObject hookObject = new GameObject();
			hookObject.transform.position = this.transform.position;
			hookObject.transform.parent = Camera.main.transform.parent;
			this.hook = hookObject.transform;
			this.hookPos = this.hook.localPosition;
		}

		private void Update() {
			Quaternion realRot = OVRInput.GetLocalControllerRotation(OVRInput.GetActiveController());
			this.transform.localRotation = realRot;
		}

		private void LateUpdate() {
			Quaternion yawOnly = Quaternion.Euler(
				0f,
				Camera.main.transform.localRotation.eulerAngles.y,
				0f);

			Vector3 globalPos = yawOnly * this.baseDir;

			this.hook.localPosition = this.hookPos; // reset the pos so we won't stack rotations

			// do the actual look rot
			this.hook.RotateAround(
				Camera.main.transform.position,
				Vector3.up,
				Camera.main.transform.localRotation.eulerAngles.y);

			this.transform.position = this.hook.position;

			Ray ray = new Ray(this.pointer.position, this.pointer.forward);
			// The laser defaults to 3 units long, while the raycast reaches 5, so a hit between 3
			// and 5 units lengthens it.
			Vector3 rayEnd = ray.GetPoint(3f);
			RaycastHit hit;
			if (Physics.Raycast(ray, out hit, 5.0f)) {
				rayEnd = hit.point;
			}

			this.laser.SetPosition(0, this.pointer.position);
			this.laser.SetPosition(1, rayEnd);
		}

		public Ray GetPointer() {
			return new Ray(this.pointer.position, this.pointer.forward);
		}
	}
}
