// Stand-in for the Unity engine's navigation (UnityEngine.AI.NavMeshAgent, OffMeshLink,
// OffMeshLinkData): own code written from the callers in src/ and the example, not the engine.
// There is no navigation mesh: an agent walks in a straight line toward its destination, and an
// off-mesh link puts an agent near its start on it.
namespace UnityEngine.AI
{
    public struct OffMeshLinkData
    {
        private readonly Vector3 start;
        private readonly Vector3 end;

        internal OffMeshLinkData(Vector3 startPos, Vector3 endPos)
        {
            start = startPos;
            end = endPos;
        }

        public Vector3 startPos
        {
            get { return start; }
        }

        public Vector3 endPos
        {
            get { return end; }
        }
    }

    public class NavMeshAgent : Behaviour
    {
        private Vector3 target;
        private bool hasTarget;
        private bool onLink;
        private Vector3 linkStart;
        private Vector3 linkEnd;

        public float speed { get; set; } = 3.5f;
        public float stoppingDistance { get; set; }
        public float height { get; set; } = 2f;
        public bool updatePosition { get; set; } = true;
        public bool updateRotation { get; set; } = true;

        // Straight paths need no computing, so none is ever pending.
        public bool pathPending
        {
            get { return false; }
        }

        // An enabled agent on an active object is bound to the (implied) mesh.
        public bool isOnNavMesh
        {
            get { return enabled && gameObject != null && gameObject.activeInHierarchy; }
        }

        public bool isOnOffMeshLink
        {
            get { return onLink; }
        }

        public OffMeshLinkData currentOffMeshLinkData
        {
            get { return onLink ? new OffMeshLinkData(linkStart, linkEnd) : new OffMeshLinkData(); }
        }

        // Until a destination is given, the agent's destination is where it stands.
        public Vector3 destination
        {
            get { return hasTarget ? target : transform.position; }
            set
            {
                target = value;
                hasTarget = true;
            }
        }

        // The OffMeshLink component puts the agent on its link. The agent then crosses it in a
        // straight line at its speed and leaves it on reaching endPos.
        internal void SetOffMeshLink(Vector3 startPos, Vector3 endPos)
        {
            onLink = true;
            linkStart = startPos;
            linkEnd = endPos;
        }

        // Moves the transform toward the link's end or the destination (stopping at
        // stoppingDistance) at speed, and turns it to face its motion on the horizontal plane.
        internal override void EngineUpdate()
        {
            if (!updatePosition || (!onLink && !hasTarget))
            {
                return;
            }
            Vector3 from = transform.position;
            Vector3 goal = onLink ? linkEnd : target;
            float stopAt = onLink ? 0f : stoppingDistance;
            float distance = Vector3.Distance(from, goal);
            float step = System.Math.Min(speed * Time.deltaTime, distance - stopAt);
            if (step > 0f)
            {
                Vector3 to = Vector3.MoveTowards(from, goal, step);
                transform.position = to;
                Vector3 heading = new Vector3(to.x - from.x, 0f, to.z - from.z);
                if (updateRotation && heading.sqrMagnitude > 1e-10f)
                {
                    transform.rotation = Quaternion.LookRotation(heading);
                }
                distance = Vector3.Distance(to, goal);
            }
            if (onLink && distance <= 1e-4f)
            {
                onLink = false;
            }
        }
    }

    /// <summary>
    /// An off-mesh link: an agent whose way to its destination crosses the link from its start is
    /// put on it and jumps to its end. The stand-in agent has no path, so here: an agent within
    /// width of the start whose destination is nearer the end.
    /// </summary>
    public sealed class OffMeshLink : MonoBehaviour
    {
        public Transform startTransform;
        public Transform endTransform;
        public float width = 1f;

        private void Update()
        {
            Vector3 start = startTransform.position;
            Vector3 end = endTransform.position;
            foreach (NavMeshAgent agent in FindObjectsOfType<NavMeshAgent>())
            {
                if (!agent.enabled || !agent.updatePosition || agent.isOnOffMeshLink || agent.speed <= 0f)
                    continue;
                if (Flat(agent.transform.position, start) <= width && Flat(agent.destination, end) < Flat(agent.destination, start))
                    agent.SetOffMeshLink(start, end);
            }
        }

        private static float Flat(Vector3 a, Vector3 b)
        {
            return Vector2.Distance(new Vector2(a.x, a.z), new Vector2(b.x, b.z));
        }
    }
}
