/*
 * Track switch toggled by shooting it. Each hit, at most once per cooldown, triggers the "Switch"
 * animation and points baseNode.nextNode at whichever of d1Node and d2Node was not current. Once a
 * player passes its remote trigger, the switch is locked in its current position.
 */
using Metro2.Player;
using UnityEngine;

namespace Metro2.Level
{
    public class RailSwitch : MonoBehaviour
    {
        [SerializeField]
        private Animator animator;

        public PathNode baseNode;
        public PathNode d1Node;
        public PathNode d2Node;

        [SerializeField]
        private float cooldown = 1f;

        private PathNode currentNode;

        private float timer;
        private bool isActive;

        //--------------------------------------------------------------------------------------------------------------------------------------------

        // Use this for initialization
        private void Start()
        {
            isActive = true;
            // d1Node is treated as the current branch; baseNode.nextNode is not changed until the
            // first hit.
            currentNode = d1Node;
        }

        //--------------------------------------------------------------------------------------------------------------------------------------------

        // Update is called once per frame
        private void Update()
        {

        }

        //--------------------------------------------------------------------------------------------------------------------------------------------

        public void ProjectileImpact(ProjectileImpactProperties impact)
        {
            // timer holds the earliest time of the next allowed toggle. With cooldown 1, a hit at
            // 10.0 s blocks further hits until 11.0 s.
            if(timer > Time.time || !isActive)
            {
                return;
            }

            timer = Time.time + cooldown;
            
            animator.SetTrigger("Switch");
            if(currentNode == d1Node)
            {
                currentNode = d2Node;
            }
            else
            {
                currentNode = d1Node;
            }

            baseNode.nextNode = currentNode;
        }

        public void RemotedTriggerEnter(GameObject other)
        {
            if(!isActive)
            {
                return;
            }

            if (other.tag == "Player")
            {
                isActive = false;
            }
        }
    }
}
