/*
 * Deactivates its own GameObject delay seconds after every enable, scheduled by Invoke with the
 * method name as a string.
 */
using UnityEngine;

namespace Metro2
{
    public class DelayedDeactivator : MonoBehaviour
    {
        [SerializeField] private float delay = 0.1f;

        private void OnEnable()
        {
            Invoke("DeActivate", delay);
        }

        private void Update()
        {
        }

        void DeActivate()
        {
            gameObject.SetActive(false);
        }
    }
}
