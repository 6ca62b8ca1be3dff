/*
 * Drives a RichAI agent back and forth along the x axis whenever it arrives, with an on-screen
 * pause toggle.
 */
using Pathfinding;
using UnityEngine;

namespace Garrato
{
    public class NavigationTest : MonoBehaviour
    {
        public RichAI richAI;
        public float distance;

        private bool stepB;

        private void Start()
        {
            GoToSpot();
        }

        private void Update()
        {
            if (richAI.reachedDestination)
            {
                GoToSpot();
            }
        }

        private void GoToSpot()
        {
            // stepB starts false, so the first target is distance units toward negative x, then
            // positive, alternating.
            richAI.destination = transform.position + new Vector3(stepB ? distance : -distance, 0.0f, 0.0f);
            stepB = !stepB;
        }

        private bool paused;

        private void OnGUI()
        {
            if (GUI.Button(new Rect(10, 10, 150, 100), paused ? "Unpause" : "Pause"))
            {
                paused = !paused;
                // OnGUI still runs at timeScale 0, so the button can unpause.
                Time.timeScale = paused ? 0 : 1;
            }
        }
    }
}
