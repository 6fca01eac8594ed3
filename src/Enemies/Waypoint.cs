/*
 * Registers itself in Awake with the scene's WaypointHandler so other code can look it up by
 * waypointTag. In the editor it draws a small wire sphere at its position unless drawGizmo is off.
 */
using UnityEngine;

namespace Metro2.Enemies
{
	public class Waypoint : MonoBehaviour
	{
        public string waypointTag;

        //--------------------------------------------------------------------------------------------------------------------------------------------

        [Header("Debug")]

        [SerializeField]
        private bool drawGizmo = true;

        [SerializeField]
        private Color gizmoColor = Color.blue;
        //--------------------------------------------------------------------------------------------------------------------------------------------

        private void Awake()
        {
            // WaypointHandler.instance must find a handler in the scene; AddWaypoint ignores a
            // waypoint that is already registered.
            WaypointHandler.instance.AddWaypoint(this);
        }

        //--------------------------------------------------------------------------------------------------------------------------------------------

        private void OnDrawGizmos()
        {
            if (!drawGizmo)
            {
                return;
            }

            Gizmos.color = gizmoColor;
            Gizmos.DrawWireSphere(transform.position, 0.2f);
        }
    }
}
