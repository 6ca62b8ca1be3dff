/*
 * Keeps a two-point line renderer drawn between two transforms, rewriting the positions only on
 * frames where either transform has moved since the last write.
 */
using UnityEngine;

namespace Garrato
{
	public class LineRendererConnector : MonoBehaviour
	{
		[SerializeField]
		private LineRenderer lineRenderer;
		
		[SerializeField]
		private Transform transformA;
		
		[SerializeField]
		private Transform transformB;

		private Vector3[] lastPositions;
		
		void Update()
		{
			if (lineRenderer == null)
				return;

			// lastPositions is null until the first write, which forces the initial update.
			if (lastPositions == null || lastPositions[0] != transformA.position || lastPositions[1] != transformB.position)
			{
				lastPositions = new[] { transformA.position, transformB.position };
				lineRenderer.positionCount = 2;
				lineRenderer.SetPositions(lastPositions);
			}
		}
	}
}
