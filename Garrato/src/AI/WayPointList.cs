using UnityEngine;
using System.Collections.Generic;

namespace Garrato.AI
{
    //Defines a list of waypoints which define the paths an AI should take during its idle state
    public class WayPointList : MonoBehaviour
    {
        /// <summary>
        /// Offsets relative to this object's position, not world coordinates.
        /// </summary>
        public List<Vector3> points; //List of waypoints which form a chain of targets to go to one after the other
        public bool startAtNearest = true; //Whether a character should start at the nearest waypoint and then proceed to other points in order of creation
        public bool randomize; // Whether each time the character arrives at a point it should go to a random waypoint instead of the next
    
        private void DrawWaypoints(Color color, bool selected)
        {
            if (points.Count == 0)
            {
                return;
            }

            Gizmos.color = color;
            // With random order every point can follow any other, so all pairs are connected when
            // selected.
            if (randomize)
            {
                foreach (var point in points)
                {
                    Gizmos.DrawWireSphere(transform.position + point, 0.5f);
                    if (selected)
                    {
                        foreach (var point2 in points)
                        {
                            Gizmos.DrawLine(transform.position + point, transform.position + point2);
                        }
                    }
                }
            }
            else
            {
                Vector3 previous; previous = new Vector3();
                // Starts from the last point so the loop also draws the closing segment back to
                // the first.
                previous = points[points.Count - 1];
                foreach(var point in points)
                {
                    Gizmos.DrawLine(transform.position + point, transform.position + previous);
                    Gizmos.DrawWireSphere(transform.position + point, 0.5f);
                    previous = point;
                }
            }
        }
    
        //Shows the characters path whilst you have the object selected
        void OnDrawGizmosSelected()
        {
            DrawWaypoints(Color.red, true);
        }

        void OnDrawGizmos()
        {
            DrawWaypoints(Color.grey, false);
        }
    }
}
