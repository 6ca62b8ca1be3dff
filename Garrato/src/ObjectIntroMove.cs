/*
 * Moves the object at a constant velocity from where it stood at Start. It stops either after
 * movementTime seconds or once it is targetDistance away, then stays where it stopped.
 */
using UnityEngine;

namespace Garrato
{
	public class ObjectIntroMove : MonoBehaviour
	{
		public Vector3 speed;
		public bool enableMovementTime;
		public float movementTime;

		public float targetDistance;

		private float startTime;
		private Vector3 startPosition;
		private void Start()
		{
			startTime = Time.time;
			startPosition = transform.position;
		}

		private void Update()
		{
			if (enableMovementTime)
			{
				if (Time.time < (startTime + movementTime))
					transform.position += speed * Time.deltaTime;
			}
			else
			{
				if (Vector3.Distance(transform.position, startPosition) < targetDistance)
				{
					transform.position += speed * Time.deltaTime;
					if (Vector3.Distance(transform.position, startPosition) > targetDistance)
					{
						// Pulls an overshoot back onto the path; with speed (0,0,2) and target 1,
						// a step ending 1.04 away is set to start plus (0,0,1).
						transform.position = startPosition + (speed.normalized * targetDistance);
					}
				}
			}
		}
	}
}
