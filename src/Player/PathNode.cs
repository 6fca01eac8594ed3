/*
 * Defines one cubic Bezier segment of a node chain, running from this node's position, pulled by
 * its handle2, to the next node's position, pulled by that node's handle1. GetNextPoint samples it
 * in steps of resolution to give a path follower its next point, passing on to the next node and
 * raising EndOfNode when the end is reached.
 */
using UnityEngine;
using System;

namespace Metro2.Player
{
    public class PathNode : MonoBehaviour 
    {
        // Points
        public Transform handle1;
        public Transform handle2;
        public PathNode nextNode;

        // Raised with the tracker that asked for the point as sender, so that only that tracker
        // moves on when trackers share a node.
        public event EventHandler EndOfNode;

        public float length;
        /// <summary>
        /// Step in t between samples; 0.01 gives about 100 samples per segment for drawing,
        /// searching and measuring.
        /// </summary>
        [Range(0.001f, 0.999f)]
        public float resolution = 0.01f;

        // Debug
        [Header("Debug")]
        [SerializeField] private bool drawGizmo = true;
        [SerializeField] private Color gizmoColor = Color.red;


        // Draw the path using Gizmos
        private void OnDrawGizmos()
        {
            if (drawGizmo == false) {
                return;
            }

            Gizmos.color = gizmoColor;

            Gizmos.DrawWireSphere(transform.position, 0.2f);
            if(handle1 != null) Gizmos.DrawWireSphere(handle1.position, 0.1f);
            if(handle2 != null) Gizmos.DrawWireSphere(handle2.position, 0.1f);

            // GetPoint reads handle2 and the next node's handle1, so the curve is only sampled
            // once the handles and the next node are set.
            if(handle1 == null || handle2 == null || nextNode == null) { return; }
            
            Vector3 prevPoint = GetPoint(0);

            for(float t = resolution; t <= 1f; t += resolution)
            {
                Vector3 point = GetPoint(t);
                Gizmos.DrawLine(prevPoint, point);
                prevPoint = point;
            }
        }


        // Get the next point
        public Vector3 GetNextPoint(Vector3 currentPoint, object tracker)
        {
            // Walks t up from 0 while samples get no farther from currentPoint and returns the
            // first sample that is farther, which is the point just past the nearest one. Example:
            // with currentPoint at the segment start and resolution 0.01, the sample at t = 0.01
            // is returned. When the nearest sample lies in the last step, the search moves on to
            // the next node from the same position, or returns the zero vector at the chain's end.
            float shortestDist = Vector3.Distance(GetPoint(0), currentPoint);

            for (float t = 0f; t < 1f; t += resolution)
            {
                Vector3 point = GetPoint(t);
                float dist = Vector3.Distance(point, currentPoint);

                if (dist <= shortestDist)
                {
                    shortestDist = dist;

                    if (t >= (1f - resolution))
                    {
                        if (EndOfNode != null) {
                            EndOfNode(tracker, null);
                        }

                        if(nextNode != null) {
                            return nextNode.GetNextPoint(currentPoint, tracker);
                        }

                        // If there is no next node, return zero
                        return Vector3.zero;
                    }
                }
                else
                {
                    return point;
                }
            }

            if(EndOfNode != null) {
                EndOfNode(tracker, null);
            }

            // End of the path reached, return zero
            return Vector3.zero;
        }

        // Retrive the length of the Bezier path
        public float GetLength()
        {
            // Sums straight chords between samples, so it approaches the arc length as resolution
            // shrinks; t values past 1 are clamped by GetPoint, so the loop's final step stays on
            // the curve.
            Vector3 prevPoint = GetPoint(0f);
            float pathLength = 0f;

            for(float t = resolution; t < 1f + resolution; t += resolution)
            {
                Vector3 nextpoint = GetPoint(t);
                pathLength += Vector3.Distance(prevPoint, nextpoint);
                prevPoint = nextpoint;
            }

            return pathLength;
        }

        // Return the point on the path
        private Vector3 GetPoint(float t)
        {
            t = Mathf.Clamp(t, 0f, 1f);
            Vector3 p = new Vector3();

            if (nextNode != null)
            { 
                // The Bernstein weights (1−t)³, 3(1−t)²t, 3(1−t)t² and t³ sum to 1, so t = 0 gives
                // this node's position and t = 1 the next node's; without a next node the zero
                // vector is returned.
                p =
                    Mathf.Pow(1f - t, 3f) * transform.position +
                    3f * Mathf.Pow(1f - t, 2f) * t * handle2.position +
                    3f * (1f - t) * Mathf.Pow(t, 2f) * nextNode.handle1.position +
                    Mathf.Pow(t, 3f) * nextNode.transform.position;
            }

            return p;
        }
    }
}
