/*
 * A PlayMaker action that moves the owner object along a chain of PathNode objects. OnEnter
 * subscribes to the first node's EndOfNode event and asks it for the first waypoint. Each update
 * skips waypoints the object is about to reach, steps toward the current one at speed, and turns
 * toward its direction of travel. When a node raises EndOfNode for this action, the handler moves
 * the subscription to nextNode; at the last node it clears trackPath and finishes. Clearing
 * trackPath from outside also ends tracking.
 */
using System;
using HutongGames.PlayMaker;
using UnityEngine;

using Metro2.Player;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Fennorex")]
	public class pmcaPathTracker : FsmStateAction
	{
		[RequiredField]
        public FsmOwnerDefault gameObject;
        [RequiredField, CheckForComponent(typeof(PathNode))]
        public FsmGameObject firstNode;
        public FsmFloat speed;
        public FsmFloat angularSpeed;
        public FsmBool trackPath;
        public FsmEvent finishEvent;

        bool endOfPath;

        Transform target;

        PathNode currentNode;
        Vector3 waypoint;

		public override void Reset()
		{
			gameObject = null;
			firstNode = null;
            speed = null;
            angularSpeed = null;
            finishEvent = null;
            trackPath = null;
            currentNode = null;
		}
		
		public override void OnEnter()
		{
            GameObject gameObjectTarget = Fsm.GetOwnerDefaultTarget(gameObject);
            if(gameObjectTarget != null)
            {
                target = gameObjectTarget.transform;
            }

            endOfPath = false;
            currentNode = firstNode.Value.GetComponent<PathNode>();
            currentNode.EndOfNode += NextNode;
			waypoint = currentNode.GetNextPoint(target.position, this);
		}
		
		public override void OnUpdate()
		{
            TrackPath();
		}

        public override void OnExit()
        {
            currentNode.EndOfNode -= NextNode;
        }

        void NextNode(object sender, EventArgs e)
        {
            // Events whose sender is not this action are ignored; this action passes itself to
            // GetNextPoint as the sender.
            if (!ReferenceEquals(sender, this))
                return;
            currentNode.EndOfNode -= NextNode;
            if (currentNode.nextNode == null && !endOfPath)
            {
                endOfPath = true;
                trackPath.Value = false;
                Finish();
                if (finishEvent != null)
                    Fsm.Event(finishEvent);
            }
            else
            {
                currentNode = currentNode.nextNode;
                currentNode.EndOfNode += NextNode;
            }
        }

        void TrackPath()
        {
            if (endOfPath)
                return;

            if (!trackPath.Value && !endOfPath)
            {
                endOfPath = true;
                Finish();
                if (finishEvent != null)
                    Fsm.Event(finishEvent);
                return;
            }

            Vector3 previousPosition = target.position;
            
            float moveStep = speed.Value * Time.deltaTime;
            // Waypoints within 1.1 steps are passed over so the object does not jitter on a point
            // it would overshoot. For example, speed 2 at 0.05 s gives a 0.1 step, so points
            // within 0.11 are skipped. endOfPath is rechecked on each pass so the loop stops once
            // NextNode has ended the path.
            while(Vector3.Distance(target.position, waypoint) <= moveStep *1.1f && !endOfPath)
            {
                waypoint = currentNode.GetNextPoint(waypoint, this);
            }
            if (endOfPath)
                return;
            target.position = Vector3.MoveTowards(target.position, waypoint, moveStep);
            // Faces the direction just moved, smoothed at a rate of angularSpeed per second.
            target.rotation = Quaternion.Lerp(target.rotation, Quaternion.LookRotation(target.position - previousPosition), Time.deltaTime * angularSpeed.Value);
        }
	}
}
