/*
 * Keeps one scene-wide list of Waypoint components and answers lookups by tag. Waypoints add
 * themselves through AddWaypoint, and callers ask GetWaypoints for every entry whose waypointTag
 * matches. The handler is not assigned anywhere; the static instance property finds it in the
 * scene on demand. The list is created on the first add, so a lookup made before any registration
 * returns an empty list instead of failing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Metro2.Enemies
{
    public class WaypointHandler : MonoBehaviour
    {
        public List<Waypoint> waypoints { get; private set; }

        /// <summary>
        /// Cached after the first successful scene search; while no handler exists it stays null
        /// and the search runs again on every access.
        /// </summary>
        private static WaypointHandler _instance;
        //--------------------------------------------------------------------------------------------------------------------------------------------

        public static WaypointHandler instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<WaypointHandler>();
                }

                return _instance;
            }
        }

        //--------------------------------------------------------------------------------------------------------------------------------------------

        /// <summary>
        /// Adauga un waypoint la lista de waypoints, daca nu exista inca
        /// </summary>
        /// <param name="newWaypoint"></param>
        public void AddWaypoint(Waypoint newWaypoint)
        {
            if (waypoints == null)
            {
                waypoints = new List<Waypoint>();
            }

            // Contains compares references, so the same component registering twice is stored only
            // once.
            if (waypoints.Contains(newWaypoint))
            {
                return;
            }

            waypoints.Add(newWaypoint);
        }

        //--------------------------------------------------------------------------------------------------------------------------------------------

        /// <summary>
        /// Intoarce o lista cu toate waypointurile care au un anumit tag
        /// </summary>
        /// <param name="tag"></param>
        /// <returns></returns>
        public List<Waypoint> GetWaypoints(string tag)
        {
            if (waypoints == null)
            {
                return new List<Waypoint>();
            }

            // The tag must match exactly. FindAll builds a new list, so callers can change the
            // result without touching the registry.
            var result = waypoints.FindAll(i => i.waypointTag == tag);

            if (result == null)
            {
                return new List<Waypoint>();
            }

            return result;
        }
    }
}
