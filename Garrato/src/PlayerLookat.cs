/*
 * Each frame, unless a target is forced, casts a ray from the player's camera and picks the
 * nearest enabled interactable in reach. It drops that pick if something on the blocking layer
 * stands in front of it, and otherwise makes it the current target and adds an outline component.
 * Clearing the target removes that outline. A forced target stops the per-frame updates until it
 * is released by the same target. GetCurrentLookatInteractData reports the target's base, primary
 * and secondary interactions, merging quick loot into a slot while the quick-loot menu is shown.
 */
using Cinemachine;
using Unity.Profiling;
using UnityEngine;

namespace Garrato
{
	public class PlayerLookat : MonoBehaviour
	{
		/// <summary>
		/// Reach is measured from the camera pivot: the pivot-to-camera distance is added on top,
		/// so a third-person camera offset does not shorten it.
		/// </summary>
		[SerializeField] private float lookAtDistance = 2.8f;

		public IInteractable currentLookAt { get; private set; }
		
		/// <summary>
		/// While this is set, Update skips the raycast and the forced target stays until
		/// UnForceLookAt.
		/// </summary>
		private bool lookAtForced;
		private PlayerCharacter player;
		private bool isLookingAt;
		/// <summary>
		/// RaycastNonAlloc drops any hits beyond the 20 this buffer holds.
		/// </summary>
		private RaycastHit[] lookAtHits = new RaycastHit[20];
		private static readonly ProfilerMarker getTargetInteractionDataMarker = new ProfilerMarker("GetBaseInteractionData");

		private void Awake()
		{
			player = GetComponent<PlayerCharacter>();
		}

		private void Update()
		{
			if (!lookAtForced)
			{
				UpdateLookAt();
			}
		}

		public void GetCurrentLookatInteractData(out InteractionBaseData baseInteraction, out InteractionData primaryInteraction, out InteractionData secondaryInteraction)
		{
			if (currentLookAt == null)
			{
				baseInteraction = new InteractionBaseData();
				primaryInteraction = new InteractionData();
				secondaryInteraction = new InteractionData();
				return;
			}

			baseInteraction = currentLookAt.GetBaseInteractionData(player);
			primaryInteraction = currentLookAt.GetInteractionData(player);
			secondaryInteraction = currentLookAt.GetAltInteractionData(player);

			// quickloot
			IQuickLootable quickLootable = currentLookAt as IQuickLootable;
			bool quickLootVisible = GarratoGame.instance.gameUI.hudLayer.lookAtUI.QuickLootVisible();

			// Enabling all three actions at once is rejected with an error, and primary and
			// secondary are returned unchanged, without quick loot.
			if (quickLootable != null && primaryInteraction.enabled && secondaryInteraction.enabled && quickLootVisible)
			{
				Debug.LogError("Interactable cannot have interaction, alt interaction, and quickloot enabled at once");
				return;
			}

			if (quickLootable != null && quickLootVisible)
			{
				InteractionData quickLootData = new InteractionData
				{
					enabled = true,
					value = quickLootable.QuickLootInteractionText,
					illegal = quickLootable.QuickLootIlligal,
					onInteract = delegate(CharacterBase c)
					{
						// Visibility is checked again at interaction time, since the menu may have
						// closed after this data was built.
						if (GarratoGame.instance.gameUI.hudLayer.lookAtUI.QuickLootVisible())
						{
							GarratoGame.instance.gameUI.hudLayer.lookAtUI.quickLootMenu.OnSelectItem();
						}
					}
				};

				// Priority is Primary -> if disabled Alt -> if disable discard
				if (quickLootable.QuickLootPrimary && primaryInteraction.enabled)
				{
					secondaryInteraction = primaryInteraction;
					primaryInteraction = quickLootData;
				}
				else if (quickLootable.QuickLootPrimary && secondaryInteraction.enabled)
				{
					primaryInteraction = quickLootData;
				}
				else if (!quickLootable.QuickLootPrimary && primaryInteraction.enabled)
				{
					secondaryInteraction = quickLootData;
				}
				else if (!quickLootable.QuickLootPrimary && secondaryInteraction.enabled)
				{
					// The secondary action moves up to primary so that quick loot can take the
					// secondary slot.
					primaryInteraction = secondaryInteraction;
					secondaryInteraction = quickLootData;
				}
			}
		}
		
		public void UpdateLookAt()
		{
			// currentcamera can be off when player is being talked to
			if (CameraManager.CurrentCamera != player.cameraController.currentCamera)
			{
				if (isLookingAt)
				{
					ClearLookAt();
				}

				return;
			}

			var origin = CameraManager.CurrentCamera.transform.position;
			var direction = CameraManager.CurrentCamera.transform.forward;
			int mask = GarratoGame.LookAtLayers();

			var ray = new Ray(origin, direction);
			// For example, a camera 3 units behind the pivot gives a 5.8-unit ray with the default
			// reach.
			float dist = Vector3.Distance(player.cameraController.CurrentCameraPivot.transform.position, origin) + lookAtDistance;

			int hitCount = Physics.RaycastNonAlloc(ray, lookAtHits, dist, mask);
			
			if (hitCount == 0)
			{
				if (isLookingAt)
				{
					ClearLookAt();
				}

				return;
			}

			if (isLookingAt && currentLookAt == null)
			{
				// something intervened so clear out the lookat
				ClearLookAt();
			}
			
			IInteractable closestHit = null;
			float closestDistance = -1;

			// loop through overlap hits to find the closest Lookat thats enabled
			for (int i = 0; i < hitCount; i++)
			{
				// RaycastNonAlloc returns hits in no set order, so the nearest one is found by
				// hand, with -1 marking that none has been found yet.
				RaycastHit hit = lookAtHits[i];
				IInteractable component = hit.collider.gameObject.GetComponentInParent<IInteractable>();
				
				// GetComponentInParent lets a hit on any child collider count for the interactable
				// above it; disabled interactables are skipped.
				if (component == null || !component.GetBaseInteractionData(player).enabled)
				{
					continue;
				}

				if (currentLookAt == component)
				{
					var tmpDistance = Vector3.Distance(origin, hit.point);

					if (closestDistance == -1)
					{
						closestHit = component;
						closestDistance = tmpDistance;
						continue;
					}
					
					if (tmpDistance < closestDistance)
					{
						closestHit = component;
						closestDistance = tmpDistance;
					}
				}
				else
				{
					// Other candidates are skipped when they belong to this player's own object,
					// while the current target bypasses that check.
					if (component.GameObject != gameObject)
					{
						var tmpDistance = Vector3.Distance(origin, hit.point);

						if (closestDistance == -1)
						{
							closestHit = component;
							closestDistance = tmpDistance;
							continue;
						}
					
						if (tmpDistance < closestDistance)
						{
							closestHit = component;
							closestDistance = tmpDistance;
						}				
					}
				}
			}

			if (closestHit == null)
			{
				if (isLookingAt)
				{
					ClearLookAt();
				}

				return;
			}
			
			// clear lookat if new one, and not in same object
			if (currentLookAt != closestHit && currentLookAt != null)
			{
				// Switching targets removes the old target's outline first.
				ClearLookAt();
			}
			
			// check if there is something blocking the lookat		
			var blockingIgnore = 1;
			// Mask 1 checks layer 0 only, ignoring triggers, up to the target's hit distance. A
			// hit on anything other than the target or its children means the target is blocked.
			if (Physics.Raycast(ray.origin, ray.direction, out var blockingIHit, closestDistance, blockingIgnore, QueryTriggerInteraction.Ignore))
			{
				if (blockingIHit.collider.gameObject != closestHit.GameObject && !blockingIHit.collider.transform.IsChildOf(closestHit.GameObject.transform))
				{
					// object is in front
					if (isLookingAt)
					{
						ClearLookAt();
					}

					return;
				}
			}

			// nothing to do because its the same object
			if (currentLookAt == closestHit)
			{
				// The target is unchanged, so it is kept without adding the outline again.
				return;
			}

			SetLookAt(closestHit, true);
		}

		public void ClearLookAt()
		{
			// Casting to MonoBehaviour uses Unity's null check, so a destroyed target, or one that
			// is not a MonoBehaviour, is simply dropped without touching outlines.
			if (currentLookAt == null || currentLookAt as MonoBehaviour == null)
			{
				isLookingAt = false;
				currentLookAt = null;
				return;
			}

			var currentDataOnExit = currentLookAt.GetBaseInteractionData(PlayerCharacter.instance);

			if (currentDataOnExit.enabled && currentDataOnExit.outlineRenderer != null)
			{
				var addToOutlines = currentDataOnExit.outlineRenderer.GetComponents<AddToOutline>();
				foreach (var outline in addToOutlines)
				{
					if (outline != null)
					{
						// Every AddToOutline on the outline renderer's object is removed, undoing
						// what SetLookAt added.
						Destroy(outline);
					}
				}
			}

			isLookingAt = false;
			currentLookAt = null;
		}
		
		// Can be forced or normal lookat system via a Raycast etc...
		public void SetLookAt(IInteractable lookAt, bool enableOutline)
		{
			var currentData = lookAt.GetBaseInteractionData(PlayerCharacter.instance);
			
			// addtooutline
			if (currentData.enabled && currentData.outlineRenderer != null && enableOutline)
			{
				// An outlineColor of 0 yields -1, meaning no outline; a value of 3, for example,
				// becomes layer 2.
				var outlineLayer = (int)currentData.outlineColor - 1;
				// An existing AddToOutline is left alone, so repeated calls do not stack outlines.
				if (outlineLayer != -1 && currentData.outlineRenderer.GetComponent<AddToOutline>() == null)
				{
					var addToOutline = currentData.outlineRenderer.gameObject.AddComponent<AddToOutline>();
					if (addToOutline != null)
					{
						addToOutline.SetLayer(outlineLayer);
					}
				}
			}

			// The target is recorded even when no outline is added.
			isLookingAt = true;
			currentLookAt = lookAt;
		}

		public void ForceLookAt(IInteractable lookAt, bool enableOutline)
		{
			// Forcing the same target again keeps it; forcing a different one clears the old
			// target's outline first.
			if (currentLookAt != lookAt)
			{
				ClearLookAt();
			}

			SetLookAt(lookAt, enableOutline);
			lookAtForced = true;
		}

		/// <summary>
		/// Forces the target without an outline, as for an object the player is sitting in.
		/// </summary>
		public void ForceLookAt(IInteractable lookAt)
		{
			ForceLookAt(lookAt, false);
		}

		public void UnForceLookAt(IInteractable lookAt)
		{
			// Only the target that was forced can release it; any other call is ignored and
			// forcing stays on.
			if (currentLookAt != lookAt)
			{
				return;
			}
			
			ClearLookAt();
			lookAtForced = false;
		}
	}
}
