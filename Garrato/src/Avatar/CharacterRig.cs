/*
 * Holds references to the character's animation helpers and measures how visible the character is
 * from a point. The cheap check casts one ray to cheapVisibilityTransform. The expensive check
 * casts one ray per VisibilityTransform as a batched job and sums the normalized importance
 * weights of the unblocked points; it falls back to a single ray when fewer than two points are
 * set. Both checks return a value from 0, hidden, to 1, fully visible.
 */
using System.Collections.Generic;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Garrato.Avatar
{
	public class CharacterRig : MonoBehaviour
	{
		[Tooltip("HeadLookController that only affects the head")]
		public HeadLookController headLookController;
		[Tooltip("HeadLookController that affects the head, upper body, and arms")]
		public HeadLookController upperBodyLookController;
		public BoneScaler boneScaler;
		public EyeMovement eyeMovement;
		public ExpressionAnimator expressionAnimator;
		public LipsyncAnimator lipSyncAnimator;
		public AvatarBlinking avatarBlinking;
		public AimController aimController;

		[Tooltip("Transforms that is checked during a cheap visibility check")]
		public Transform cheapVisibilityTransform;
		[Tooltip("List of transforms that are checked during a visibility check")]
		public List<VisibilityTransform> visibilityTransforms = new List<VisibilityTransform>();
		
		void OnEnable()
		{
		}

		void OnDisable()
		{
		}
		
		/// <summary>
		/// Returns 0 with a log message when no transform is set, the same value a blocked line
		/// gives.
		/// </summary>
		public float CheckVisibilityCheap(Vector3 eyePosition, LayerMask layerMask, QueryTriggerInteraction triggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			if (cheapVisibilityTransform == null)
			{
				Debug.Log("Cannot run cheap visibility check without cheapVisibilityTransform being defined");
				return 0;
			}
			Debug.DrawLine(eyePosition, cheapVisibilityTransform.position);
			return CheckVisibilitySingle(cheapVisibilityTransform, eyePosition, layerMask, triggerInteraction);
		}

		/// <summary>
		/// Binary result: any hit on layerMask before the target gives 0, otherwise 1.
		/// </summary>
		float CheckVisibilitySingle(Transform visibilityTransform, Vector3 eyePosition, LayerMask layerMask, QueryTriggerInteraction triggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			Ray ray = new Ray();
			ray.direction = visibilityTransform.position - eyePosition;
			ray.origin = eyePosition;
            				
			// Limits the ray to the target's distance, so colliders beyond the target do not
			// count.
			float distance = Vector3.Distance(ray.origin, visibilityTransform.position);
            				
			if (Physics.Raycast(ray.origin, ray.direction, distance, layerMask, triggerInteraction))
			{
				return 0;
			}
            				
			return 1; // Just add the full importance weight since if we have nothing in the way, we should see it fully
		}

		public float CheckVisibilityExpensive(Vector3 eyePosition, LayerMask layerMask, QueryTriggerInteraction triggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			if (visibilityTransforms.Count == 0 && cheapVisibilityTransform == null)
			{
				Debug.LogError("Cannot run expensive visibility check without cheapVisibilityTransform or at least one visibilityTransform being defined");
				return 0;
			}
			// The single-ray paths ignore importanceWeight and return only 0 or 1.
			if (visibilityTransforms.Count == 0)
			{
				return CheckVisibilitySingle(cheapVisibilityTransform, eyePosition, layerMask, triggerInteraction);
			}
			if (visibilityTransforms.Count == 1)
			{
				return CheckVisibilitySingle(visibilityTransforms[0].transform, eyePosition, layerMask, triggerInteraction);
			}
			
			// TempJob allocations must be disposed; both arrays are disposed after the job
			// completes below.
			NativeArray<RaycastHit> results = new NativeArray<RaycastHit>(visibilityTransforms.Count, Allocator.TempJob);
			NativeArray<RaycastCommand> commands = new NativeArray<RaycastCommand>(visibilityTransforms.Count, Allocator.TempJob);

			float totalWeight = 0;
			for (int i = 0; i < visibilityTransforms.Count; i++)
			{
				totalWeight += visibilityTransforms[i].importanceWeight;
				
				Vector3 direction = visibilityTransforms[i].transform.position - eyePosition;
				float distance = Vector3.Distance(eyePosition, visibilityTransforms[i].transform.position);
				// The batched rays take only origin, direction, distance and layer mask.
				// triggerInteraction applies only to the single-ray paths.
				commands[i] = new RaycastCommand(eyePosition, direction, distance, layerMask.value);
			}

			var handle = RaycastCommand.ScheduleBatch(commands, results, 1);
			// Blocks until every ray has finished, so the results can be read on this thread.
			handle.Complete();
            
			float visibilityResult = 0;
            
			for (int i = 0; i < visibilityTransforms.Count; i++)
			{
				// No collider means nothing was in the way. With weights 2, 1 and 1 (total 4) and
				// the first and third points clear, the result is 0.5 + 0.25 = 0.75.
				if (results[i].collider == null)
				{
					// If all weights are zero, totalWeight is zero and each point counts equally.
					visibilityResult += totalWeight != 0 ? visibilityTransforms[i].importanceWeight / totalWeight : 1f / visibilityTransforms.Count;
				}
			}

			results.Dispose();
			commands.Dispose();
            
			return visibilityResult;
		}

		/// <summary>
		/// True when either look controller exists with an effect above 0.
		/// </summary>
		public bool LookAtEnabled
		{
			get
			{
				if (headLookController != null && headLookController.effect > 0)
				{
					return true;
				}
				
				if (upperBodyLookController != null && upperBodyLookController.effect > 0)
				{
					return true;
				}
				
				return false;
			}
		}
		
		[System.Serializable]
		public class VisibilityTransform
		{
			public Transform transform;
			public float importanceWeight;
		}
	}
}
