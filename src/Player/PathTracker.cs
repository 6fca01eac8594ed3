/*
 * Moves its object along a chain of PathNode curves at a fixed speed, turning it toward its
 * direction of travel. It asks the current node for successive waypoints and listens to that
 * node's EndOfNode event, which moves it to the next node or marks the end of the path. With loop
 * set, it then jumps back to the first node and starts over.
 */
using System;

using UnityEngine;

namespace Metro2.Player
{
    public class PathTracker : MonoBehaviour 
    {
        [SerializeField]
        private PathNode firstNode;

        public float speed = 5f;
        public float angularSpeed = 10f;

        public bool trackPath;
        public bool loop;
        public bool endOfPath { get; private set; }

        // Local variables
        private PathNode currentNode;
        private Vector3 waypoint;


        // Setup
        private void Start()
        {
            currentNode = firstNode;
            currentNode.EndOfNode += NextNode;
            waypoint = currentNode.GetNextPoint(transform.position, this);
        }


        // Called once per frame
        private void Update()
        {
            TrackPath();
        }


        // Set the next node after the end of the path is reach for the current node
        private void NextNode(object sender, EventArgs e)
        { 
            if (!ReferenceEquals(sender, this)) { return; }
            // Only the current node's EndOfNode reaches this tracker, because it leaves the
            // finished node's event before joining the next one's.
            currentNode.EndOfNode -= NextNode;
            if(currentNode.nextNode == null) {
                endOfPath = true;
            }
            else {
                currentNode = currentNode.nextNode;
                currentNode.EndOfNode += NextNode;
            }
        }

        // Move using the Bezier path
        private void TrackPath()
        {
            if (trackPath == false || endOfPath) { return; }

            Vector3 prevPos = transform.position;

            // Move along the path
            float moveDist = speed * Time.deltaTime;
            // Several waypoints can be used up in one frame, since any waypoint within 1.1 × this
            // frame's step is replaced. Example: speed 5 at 60 fps gives a step of about 0.083, so
            // waypoints nearer than about 0.092 are skipped. GetNextPoint can raise NextNode
            // synchronously, changing currentNode or setting endOfPath inside this loop.
            while (Vector3.Distance(transform.position, waypoint) <= moveDist * 1.1f && !endOfPath) {
                waypoint = currentNode.GetNextPoint(waypoint, this);
            }

            if(endOfPath)
            {
                if(loop) {
                    endOfPath = false;
                    transform.position = firstNode.transform.position;
                    currentNode = firstNode;
                    currentNode.EndOfNode += NextNode;
                    waypoint = currentNode.GetNextPoint(transform.position, this);
                }

                return;
            }

            transform.position = Vector3.MoveTowards(transform.position, waypoint, moveDist);
            // Skipped when the object did not move, since LookRotation needs a non-zero direction.
            if(transform.position != prevPos)
            {
                // Face in the direction the enemy is moving
               transform.rotation = Quaternion.Lerp(transform.rotation, 
                   Quaternion.LookRotation(transform.position - prevPos), Time.deltaTime * angularSpeed);
            }
        }


        // Update the tracker state
        public void SetState(bool enable)
        {
            // After the end of the path, enable requests also turn tracking off.
            if(endOfPath) 
            { 
                trackPath = false;
                return;
            }

            trackPath = enable;
        }
    }
}
