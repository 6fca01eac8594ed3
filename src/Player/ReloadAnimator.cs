/*
 * Moves a weapon part toward a destination transform and back to show a reload, with speed taken
 * from a curve whose last key sets the duration. One mode goes out and back in a single coroutine;
 * the other splits this into a start leg that stays at the destination and a finish leg that
 * returns. The inProgress flag turns each start call into a no-op while any leg is running.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Metro2.Player {
    public class ReloadAnimator : MonoBehaviour {
        [SerializeField]
        private Transform destination;
        [SerializeField]
        private AnimationCurve speedCurve;

        private bool inProgress = false;
        private bool inited = false;
        /// <summary>
        /// Rest position, recorded on the first enable and restored on later enables, so a
        /// coroutine cut short by disabling cannot leave the part displaced.
        /// </summary>
        private Vector3 localPos;

        public void OnEnable() {
            if (!inited) {
                localPos = transform.localPosition;
                inited = true;
            } else {
                transform.localPosition = localPos;
            }

            // Disabling the object stops its coroutines without running their closing lines, so
            // the flag is reset here.
            inProgress = false;
        }

        public void StartReloadAnimator() {
            if (inProgress) {
                return;
            }
            StartCoroutine(ReloadAnimation());
        }

        public void StartOneByOneReloadAnimator() {
            if (inProgress) {
                return;
            }
            StartCoroutine(OneByOneReloadAnimationStart());
        }

        /// <summary>
        /// Because of the inProgress guard, calling this while the start leg is still moving does
        /// nothing, and the part stays at the destination.
        /// </summary>
        public void FinishOneByOneReloadAnimator() {
            if (inProgress) {
                return;
            }
            StartCoroutine(OneByOneReloadAnimationFinish());
        }

        private System.Collections.IEnumerator ReloadAnimation() {
            inProgress = true;
            float time = 0f;
            // The duration is the time of the curve's last key, so the curve needs at least one
            // key or this indexing fails.
            float length = speedCurve.keys[speedCurve.length - 1].time;
            // The curve value is a speed in units per second. The first half of the duration moves
            // out and the second half moves back; a 1 s curve spends 0.5 s on each.
            while (time <= length / 2) {
                // Steps by fixedDeltaTime and waits for each physics step, so the motion follows
                // the fixed timestep rather than frame rate; MoveTowards never overshoots its
                // target.
                transform.localPosition = Vector3.MoveTowards(transform.localPosition, destination.localPosition, Time.fixedDeltaTime * speedCurve.Evaluate(time));
                time += Time.fixedDeltaTime;
                yield return new WaitForFixedUpdate();
            }
            while (time <= length) {
                transform.localPosition = Vector3.MoveTowards(transform.localPosition, localPos, Time.fixedDeltaTime * speedCurve.Evaluate(time));
                time += Time.fixedDeltaTime;
                yield return new WaitForFixedUpdate();
            }

            // Snaps home in case the curve's speed was too low to cover the whole way back.
            transform.localPosition = localPos;
            inProgress = false;
        }

        /// <summary>
        /// Leaves the object at the destination; FinishOneByOneReloadAnimator brings it
        /// back.
        /// </summary>
        private System.Collections.IEnumerator OneByOneReloadAnimationStart() {
            inProgress = true;
            float time = 0f;
            float length = speedCurve.keys[speedCurve.length - 1].time;
            while (time <= length) {
                transform.localPosition = Vector3.MoveTowards(transform.localPosition, destination.localPosition, Time.fixedDeltaTime * speedCurve.Evaluate(time));
                time += Time.fixedDeltaTime;
                yield return new WaitForFixedUpdate();
            }

            inProgress = false;
        }

        private System.Collections.IEnumerator OneByOneReloadAnimationFinish() {
            inProgress = true;
            float time = 0f;
            float length = speedCurve.keys[speedCurve.length - 1].time;
            while (time <= length) {
                transform.localPosition = Vector3.MoveTowards(transform.localPosition, localPos, Time.fixedDeltaTime * speedCurve.Evaluate(time));
                time += Time.fixedDeltaTime;
                yield return new WaitForFixedUpdate();
            }

            transform.localPosition = localPos;
            inProgress = false;
        }
    }
}
