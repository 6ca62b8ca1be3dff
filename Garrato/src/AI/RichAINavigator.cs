/*
 * Attaches A* Pathfinding components (Seeker, RichAI, and optionally an RVOController and path
 * modifiers) plus a Rigidbody or CharacterController to the owner's GameObject, then exposes them
 * through the Navigator API. Init must run before anything else. If the owner starts farther than
 * disableOnStartDistance from the nearest graph point, Init returns early and leaves richAI null,
 * so most members quietly do nothing and Teleport moves the transform directly instead. Every
 * frame, Update pushes the owner's gravity into RichAI. FixedUpdate refreshes the grounded flag
 * and applies decaying knockback to CharacterController bodies. Off-mesh links are crossed by a
 * coroutine that flies the transform along a ballistic arc, or along a straight line when no arc
 * exists.
 */
using System;
using System.Collections;
using Garrato.Questing;
using Garrato.UI;
using Garrato.Utility;
using Pathfinding;
using Pathfinding.RVO;
using UnityEngine;

namespace Garrato.AI {

[CreateAssetMenu(menuName = "Garrato/AI/Navigator/RichAI")]
public class RichAINavigator : Navigator
{
	/// <summary>
	/// Half-width in X and Z of the ground box that FixedUpdate tests. With the defaults, the box
	/// is 0.6 by 0.06 by 0.6 and is centered 0.03 below the transform.
	/// </summary>
	public float groundedRadius = 0.3f;

	public float groundedOffset = 0.03f;

	public float groundedDepth = 0.03f;

	/// <summary>
	/// The Speed setter multiplies by this value and the getter divides by it, so callers see an
	/// unscaled speed. For example, setting Speed to 2 with a multiplier of 1.5 stores maxSpeed 3,
	/// and reading Speed returns 2.
	/// </summary>
	public float speedMultiplier = 1f;

	public float rotationSpeed = 1f;

	public float acceleration = 1f;

	/// <summary>
	/// Velocity reports RichAI's velocity times this value, so with the default of 3 the reported
	/// speed is three times the agent's own.
	/// </summary>
	public float velocityMultiplier = 3f;

	/// <summary>
	/// Launch speed given to the ballistic solver, and also the constant speed of the straight-line
	/// fallback.
	/// </summary>
	public float jumpSpeed = 1f;

	/// <summary>
	/// Scales gravity during off-mesh jumps, both in the solver and in the step-by-step flight.
	/// </summary>
	public float jumpMass = 1f;

	public float endReachedDistance;

	public float slowdownTime = 0.1f;

	/// <summary>
	/// Applied to the Rigidbody in Init and again in Enable. When set, RichAI's ground mask becomes
	/// kinimaticRaycastLayer, and its gravity depends on useKinimaticGravity.
	/// </summary>
	public bool isKinematic;

	[Header("Physics")]
	public float knockbackMultiplier = 1f;

	public RigidbodyInterpolation rigidBodyInterpolation;

	public CollisionDetectionMode rigidBodyCollisionDetectionMode;

	public LayerMask groundLayerMask;

	/// <summary>
	/// Also adds a capsule for CharacterController owners; Init marks that capsule as a trigger.
	/// </summary>
	public bool enableColliderIfCharacterController;

	public bool useKinimaticGravity;

	public LayerMask kinimaticRaycastLayer;

	public bool enableControllerPushing = true;

	public float characterControllerSkinWidth = 0.01f;

	[Header("Avoidance")]
	public bool enableAvoidance;

	[Header("Layer Stay")]
	public bool enableLayerStay;

	[Header("Layer Stay")]
	public LayerMask layerMask;

	[Header("Layer Stay")]
	public float layerStaySphereRadius = 0.1f;

	[Header("Modifiers")]
	public bool enableRadiusModifier;

	public bool enableFunnelModifier;

	[Header("Other")]
	public float disableOnStartDistance = 50f;

	/// <summary>
	/// Optional marker shown above an owner that Init gave up on. Destroy removes it again.
	/// </summary>
	public SceneMarkerData markerOnDisableOnStartDistance;

	private Rigidbody rigidBody;

	private CapsuleCollider collider;

	private CharacterController characterController;

	private SceneMarkerData markerInstance;

	/// <summary>
	/// Knockback accumulated by Knockback for CharacterController owners and decayed in
	/// FixedUpdate.
	/// </summary>
	private Vector3 knockbackImpact = Vector3.zero;

	protected RichAI richAI;

	protected RVOController rvoController;

	protected Seeker seeker;

	/// <summary>
	/// Owner's gravity setting, cached in Init so that EnablePhysics and Enable can restore it.
	/// </summary>
	private bool enableGravity;

	/// <summary>
	/// Cleared by DisablePhysics. While false, Update stops feeding gravity and FixedUpdate skips
	/// knockback.
	/// </summary>
	private bool enablePhysics;

	/// <summary>
	/// Set when Init returned early. Teleport and the debugger check it.
	/// </summary>
	private bool initTooFar;

	/// <summary>
	/// True while the off-mesh coroutine is flying; it forces IsGrounded to false.
	/// </summary>
	private bool isJumpingOffMesh;

	private bool isGrounded;

	public RichAI RichAI => richAI;

	public override bool EnableFallDamage => true;

	/// <summary>
	/// Returns 0 when richAI is null, and the setter ignores writes in that case.
	/// </summary>
	public override float Speed
	{
		get
		{
			return (richAI?.maxSpeed / speedMultiplier).GetValueOrDefault();
		}
		set
		{
			if (richAI != null)
			{
				richAI.maxSpeed = value * speedMultiplier;
			}
		}
	}

	public override Vector3 Velocity => (richAI?.velocity * velocityMultiplier).GetValueOrDefault(Vector3.zero);

	public override bool IsStopped
	{
		get
		{
			return richAI?.isStopped ?? false;
		}
		set
		{
			if (richAI != null)
			{
				richAI.isStopped = value;
			}
		}
	}

	public override bool UpdateRotation
	{
		get
		{
			return richAI?.updateRotation ?? false;
		}
		set
		{
			if (richAI != null)
			{
				richAI.updateRotation = value;
			}
		}
	}

	public override float RemainingDistance => richAI?.remainingDistance ?? 0f;

	/// <summary>
	/// Reports false during either this class's off-mesh flight or RichAI's own link traversal,
	/// whatever the box check found.
	/// </summary>
	public override bool IsGrounded
	{
		get
		{
			if (!isJumpingOffMesh && !(richAI != null && richAI.traversingOffMeshLink))
			{
				return isGrounded;
			}
			return false;
		}
	}

	public override Vector3 Destination => richAI?.destination ?? Vector3.zero;

	public override bool CanNavigate => richAI?.isActiveAndEnabled ?? false;

	public override bool SlowWhenNotFacingTarget
	{
		get
		{
			return richAI?.slowWhenNotFacingTarget ?? false;
		}
		set
		{
			if (richAI != null)
			{
				richAI.slowWhenNotFacingTarget = value;
			}
		}
	}

	/// <summary>
	/// The ray starts 0.15 above the point and reaches 0.45 down, so it finds ground from 0.15
	/// above to 0.30 below. For a point at y 10 with ground at 9.8, the transform lands at 9.85.
	/// With no hit, it goes to 10.05.
	/// </summary>
	private void MoveToSurface(Vector3 point)
	{
		if (Physics.Raycast(point + Vector3.up * 0.15f, Vector3.down, out var hitInfo, 0.45f, groundLayerMask, QueryTriggerInteraction.Ignore))
		{
			base.Transform.position = hitInfo.point + new Vector3(0f, 0.05f, 0f);
			return;
		}
		base.Transform.position = point + new Vector3(0f, 0.05f, 0f);
	}

	public override void Init(INavigatorOwner owner, GameObject gameObject)
	{
		base.Init(owner, gameObject);
		// With no active graph, the distance check and the snapping are both skipped, and setup
		// goes ahead at the current position.
		if (AstarPath.active != null)
		{
			NNInfo nearest = AstarPath.active.GetNearest(gameObject.transform.position);
			if (Vector3.Distance(gameObject.transform.position, nearest.position) > disableOnStartDistance)
			{
				Debug.Log("RichAINavigator (" + gameObject.name + ") too far from navmesh, disabling");
				initTooFar = true;
				// The early return leaves richAI, seeker and all physics components unset.
				if (markerOnDisableOnStartDistance != null)
				{
					markerInstance = markerOnDisableOnStartDistance.CreateMarkerInstance();
					markerInstance.SetTarget(gameObject.transform, WorldManager.instance.currentMap.id, new Vector3(0f, owner.ColliderHeight + 0.25f, 0f));
					WorldSingleton<QuestManager>.Instance.AddMarker(markerInstance);
				}
				return;
			}
			MoveToSurface(nearest.position);
		}
		// Physics starts enabled, and Update begins feeding gravity from the next frame.
		enableGravity = owner.EnableGravity;
		enablePhysics = true;
		seeker = gameObject.AddComponent<Seeker>();
		seeker.detailedGizmos = false;
		seeker.drawGizmos = false;
		richAI = gameObject.AddComponent<RichAI>();
		richAI.acceleration = acceleration;
		richAI.rotationSpeed = rotationSpeed;
		richAI.endReachedDistance = endReachedDistance;
		richAI.slowdownTime = slowdownTime;
		richAI.enableGizmos = false;
		// RichAI calls this coroutine for each special link, in place of its own link handling.
		richAI.onTraverseOffMeshLink = OnTraverseOffMeshLink;
		richAI.groundMask = groundLayerMask;
		if (enableAvoidance)
		{
			rvoController = gameObject.AddComponent<RVOController>();
			rvoController.debug = false;
		}
		// Exactly one of the Rigidbody or CharacterController branches runs, chosen by the owner's
		// physics type. Existing components are reused before new ones are added.
		if (owner.PhysicsType == NavigatorPhysicsType.RigidBody)
		{
			rigidBody = gameObject.GetComponent<Rigidbody>();
			if (rigidBody == null)
			{
				rigidBody = gameObject.AddComponent<Rigidbody>();
			}
			rigidBody.constraints = RigidbodyConstraints.FreezeRotation;
			rigidBody.mass = owner.RigidBodyMass;
			rigidBody.isKinematic = isKinematic;
			rigidBody.interpolation = rigidBodyInterpolation;
			rigidBody.collisionDetectionMode = rigidBodyCollisionDetectionMode;
			// A kinematic body gets its falling from RichAI, so gravity and the ground mask are
			// set on RichAI instead.
			if (isKinematic)
			{
				richAI.gravity = (useKinimaticGravity ? Physics.gravity : Vector3.zero);
				richAI.groundMask = kinimaticRaycastLayer;
			}
			rigidBody.useGravity = enableGravity;
		}
		if (owner.PhysicsType == NavigatorPhysicsType.CharacterController)
		{
			characterController = gameObject.GetComponent<CharacterController>();
			if (characterController == null)
			{
				characterController = gameObject.AddComponent<CharacterController>();
			}
			characterController.height = owner.ColliderHeight;
			characterController.radius = owner.ColliderRadius;
			characterController.center = owner.ColliderCenter;
			characterController.skinWidth = characterControllerSkinWidth;
			characterController.minMoveDistance = 0f;
			// Feeds the controller radius to a RadiusModifier on the same Seeker, so paths are
			// offset by the body width.
			if (enableRadiusModifier)
			{
				RadiusModifier radiusModifier = gameObject.AddComponent<RadiusModifier>();
				radiusModifier.radius = characterController.radius;
				radiusModifier.seeker = seeker;
			}
			if (enableControllerPushing)
			{
				gameObject.AddComponent<CharacterControllerPusher>();
			}
			gameObject.AddComponent<CharacterControllerEmitter>();
		}
		// A Rigidbody owner always gets a capsule when the owner enables colliders. A
		// CharacterController owner gets one only with enableColliderIfCharacterController.
		if (owner.EnableCollider && (owner.PhysicsType == NavigatorPhysicsType.RigidBody || enableColliderIfCharacterController))
		{
			collider = gameObject.GetComponent<CapsuleCollider>();
			if (collider == null)
			{
				collider = gameObject.AddComponent<CapsuleCollider>();
			}
			collider.height = owner.ColliderHeight;
			collider.radius = owner.ColliderRadius;
			collider.center = owner.ColliderCenter;
			if (enableRadiusModifier && owner.PhysicsType == NavigatorPhysicsType.RigidBody)
			{
				RadiusModifier colliderRadiusModifier = gameObject.AddComponent<RadiusModifier>();
				colliderRadiusModifier.radius = collider.radius;
				colliderRadiusModifier.seeker = seeker;
			}
			// As a trigger, the extra capsule still reports overlaps without blocking the
			// CharacterController's own collision.
			if (owner.PhysicsType == NavigatorPhysicsType.CharacterController)
			{
				collider.isTrigger = true;
			}
		}
		if (enableFunnelModifier)
		{
			gameObject.AddComponent<FunnelModifier>().seeker = seeker;
		}
	}

	/// <summary>
	/// The collider is turned off for the whole flight and turned back on at both exits. The
	/// CharacterBase jump animation flag is set here but is never cleared in this coroutine.
	/// </summary>
	private IEnumerator OnTraverseOffMeshLink(RichSpecial link)
	{
		if (collider != null)
		{
			collider.enabled = false;
		}
		isJumpingOffMesh = true;
		if (owner is CharacterBase characterBase)
		{
			characterBase.avatar.characterAnimator.isJumping = true;
			characterBase.Voice.PlayVoice(CharacterVoices.CharacterVoice.jump);
		}
		// The gravity magnitude passed to the solver is -gravity.y times jumpMass. A return of 0
		// means no launch velocity reaches link.second at jumpSpeed.
		if (BallisticTrajectory.solve_ballistic_arc(link.first.position, jumpSpeed, link.second.position, 0f - Physics.gravity.y * jumpMass, out var launchVelocity, out var _) == 0)
		{
			Debug.Log("No Solutions, doing linear");
			// Straight-line duration is distance over speed. A 6 unit gap at jumpSpeed 3 takes 2
			// seconds. A jumpSpeed of 0 falls back to 1 second.
			float linearDuration = ((jumpSpeed > 0f) ? (Vector3.Distance(link.second.position, link.first.position) / jumpSpeed) : 1f);
			float linearStartTime = Time.time;
			while (true)
			{
				// InverseLerp clamps to 0..1, so the last frame lands exactly on link.second.
				base.Transform.position = Vector3.Lerp(link.first.position, link.second.position, Mathf.InverseLerp(linearStartTime, linearStartTime + linearDuration, Time.time));
				if (Time.time >= linearStartTime + linearDuration)
				{
					break;
				}
				yield return null;
			}
			isJumpingOffMesh = false;
			if (collider != null)
			{
				collider.enabled = true;
			}
			yield break;
		}
		Vector3 impulse = launchVelocity;
		// With jumpMass 1 and gravity -9.81, a launch velocity with y 4.905 gives a duration of 2
		// * 4.905 / 9.81 = 1 second, the time for the vertical speed to rise and come back.
		float duration = 2f * impulse.y / (0f - Physics.gravity.y) * jumpMass;
		float startTime = Time.time;
		while (true)
		{
			Vector3 acceleration = Physics.gravity * jumpMass;
			float deltaTime = Time.deltaTime;
			Vector3 previousPosition = base.Transform.position;
			// Each step adds acceleration times dt to the velocity, then moves by that velocity
			// times dt. The loop ends on the timer, not on reaching link.second.
			impulse += acceleration * deltaTime;
			Vector3 nextPosition = (base.Transform.position = previousPosition + impulse * deltaTime);
			Debug.DrawLine(previousPosition, nextPosition, Color.blue, 3f);
			if (nextPosition != previousPosition)
			{
				// Turns toward the direction of travel by at most deltaTime * rotationSpeed
				// degrees per frame, and keeps only the yaw so the body stays upright.
				float yaw = Quaternion.RotateTowards(base.Transform.rotation, Quaternion.LookRotation(nextPosition - previousPosition), deltaTime * richAI.rotationSpeed).eulerAngles.y;
				base.Transform.rotation = Quaternion.Euler(new Vector3(0f, yaw, 0f));
			}
			if (Time.time >= startTime + duration)
			{
				break;
			}
			yield return null;
		}
		if (collider != null)
		{
			collider.enabled = true;
		}
		isJumpingOffMesh = false;
	}

	/// <summary>
	/// For CharacterController owners, this also zeroes RichAI's gravity and stops the controller
	/// from taking part in collisions.
	/// </summary>
	public override void DisablePhysics()
	{
		if (rigidBody != null)
		{
			rigidBody.useGravity = false;
		}
		if (characterController != null)
		{
			characterController.detectCollisions = false;
			richAI.gravity = Vector3.zero;
		}
		enablePhysics = false;
	}

	/// <summary>
	/// Restores the Init-time gravity choice. For CharacterBase owners, Update overwrites RichAI's
	/// gravity on the next frame.
	/// </summary>
	public override void EnablePhysics()
	{
		if (rigidBody != null)
		{
			rigidBody.useGravity = enableGravity;
		}
		if (characterController != null)
		{
			characterController.detectCollisions = true;
			richAI.gravity = Physics.gravity;
		}
		enablePhysics = true;
	}

	public override void Enable()
	{
		base.Enable();
		if (richAI != null)
		{
			richAI.enabled = true;
		}
		if (rigidBody != null)
		{
			rigidBody.isKinematic = isKinematic;
			rigidBody.useGravity = enableGravity;
		}
		if (characterController != null)
		{
			characterController.enabled = true;
		}
		if (collider != null)
		{
			collider.enabled = true;
		}
	}

	/// <summary>
	/// The Rigidbody is made kinematic so it holds still. Enable later puts back the configured
	/// isKinematic and gravity values.
	/// </summary>
	public override void Disable()
	{
		base.Disable();
		if (richAI != null)
		{
			richAI.enabled = false;
		}
		if (rigidBody != null)
		{
			rigidBody.isKinematic = true;
			rigidBody.useGravity = false;
		}
		if (characterController != null)
		{
			characterController.enabled = false;
		}
		if (collider != null)
		{
			collider.enabled = false;
		}
	}

	/// <summary>
	/// RichAI is only disabled here, and the Seeker, RVOController and modifiers are left attached.
	/// Only the physics components and the marker are removed.
	/// </summary>
	public override void Destroy()
	{
		if (richAI != null)
		{
			richAI.enabled = false;
		}
		if (rigidBody != null)
		{
			UnityEngine.Object.Destroy(rigidBody);
		}
		if (collider != null)
		{
			UnityEngine.Object.Destroy(collider);
		}
		if (characterController != null)
		{
			UnityEngine.Object.Destroy(characterController);
		}
		if (markerInstance != null)
		{
			WorldSingleton<QuestManager>.Instance.RemoveMarker(markerInstance);
		}
	}

	/// <summary>
	/// While physics is enabled, this replaces RichAI's gravity every frame with the
	/// CharacterBase's own gravity. Owners of other types keep whatever gravity was last set.
	/// </summary>
	public override void Update()
	{
		base.Update();
		if (enablePhysics && richAI != null)
		{
			CharacterBase characterBase = owner as CharacterBase;
			if (characterBase != null)
			{
				richAI.gravity = characterBase.GetGravity();
			}
		}
	}

	public override void FixedUpdate()
	{
		if (richAI == null)
		{
			return;
		}
		// The ground test uses the game's static layers rather than groundLayerMask, and it
		// ignores triggers.
		isGrounded = Physics.CheckBox(base.Transform.position - new Vector3(0f, groundedOffset, 0f), new Vector3(groundedRadius, groundedDepth, groundedRadius), Quaternion.identity, GarratoGame.GetStaticLayers(), QueryTriggerInteraction.Ignore);
		if (enablePhysics && characterController != null)
		{
			Vector3 move = Vector3.zero;
			// Knockback moves the body only while its strength is above 0.2. The lerp factor is 5
			// * fixedDeltaTime, so at 0.02 s the impact keeps 90% per step: 1, 0.9, 0.81, and so
			// on.
			if (knockbackImpact.magnitude > 0.2f)
			{
				move = knockbackImpact * Time.fixedDeltaTime;
			}
			knockbackImpact = Vector3.Lerp(knockbackImpact, Vector3.zero, 5f * Time.fixedDeltaTime);
			if (knockbackImpact.magnitude > 0f)
			{
				// Syncs transforms first so that Move sees positions RichAI wrote this frame. Move
				// keeps being called with a zero delta until the impact decays to exactly zero.
				Physics.SyncTransforms();
				characterController.Move(move);
			}
		}
	}

	/// <summary>
	/// A Rigidbody gets an explosion centered one unit behind it along the direction, with radius
	/// 10. A controller instead accumulates direction times force, divided by the balance mass
	/// multiplier.
	/// </summary>
	public override void Knockback(Vector3 direction, float force)
	{
		if (richAI == null)
		{
			return;
		}
		if (rigidBody != null)
		{
			rigidBody.AddExplosionForce(force * knockbackMultiplier, base.Transform.position - direction.normalized, 10f);
		}
		if ((bool)characterController)
		{
			float characterControllerMassMultiplier = RPGBalance.Instance.characterControllerMassMultiplier;
			knockbackImpact += direction.normalized * force / characterControllerMassMultiplier;
		}
	}

	/// <summary>
	/// After an early-return Init, the transform is moved directly. Otherwise RichAI teleports, and
	/// its vertical speed is zeroed so that a fall does not carry over.
	/// </summary>
	public override void Teleport(Vector3 position)
	{
		if (initTooFar)
		{
			Debug.LogError("RichAI :: NPC was too far from navmesh point, but was teleported. Teleporting anyways.");
			base.Transform.position = position;
			Physics.SyncTransforms();
		}
		else if (!(richAI == null))
		{
			richAI.Teleport(position);
			richAI.SetVerticalVelocity(0f);
			Physics.SyncTransforms();
		}
	}

	/// <summary>
	/// The hit is filled in even when the method returns false. Its distance is measured from the
	/// agent, not from the requested position. A maxPosition of 0 or less skips the range check.
	/// </summary>
	public override bool SamplePosition(Vector3 position, float maxPosition, out NavigatorHit hit)
	{
		hit = new NavigatorHit();
		if (AstarPath.active == null || richAI == null)
		{
			return false;
		}
		NNInfo nearest = AstarPath.active.GetNearest(position);
		hit.position = nearest.position;
		hit.distance = Vector3.Distance(richAI.position, hit.position);
		if (maxPosition > 0f && Vector3.Distance(hit.position, position) > maxPosition)
		{
			return false;
		}
		if (enableLayerStay && !Physics.CheckSphere(position, layerStaySphereRadius, layerMask, QueryTriggerInteraction.Collide))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Tries 4 points evenly spaced on a circle of radius minPosition, starting at a random angle,
	/// and snaps each one to the graph. A snapped point is kept if it is at least minPosition from
	/// the center and within maxPosition, or if maxPosition is exactly -1. Among kept points, the
	/// one nearest the agent wins. For example, minPosition 5 with offset 0 samples center plus
	/// (5,0,0), (0,0,5), (-5,0,0) and (0,0,-5).
	/// </summary>
	public override bool SamplePosition(Vector3 centerPosition, float minPosition, float maxPosition, out NavigatorHit hit)
	{
		if (AstarPath.active == null || richAI == null)
		{
			hit = new NavigatorHit();
			return false;
		}
		if (minPosition <= 0f)
		{
			return SamplePosition(centerPosition, maxPosition, out hit);
		}
		int sampleCount = 4;
		Vector3 bestPosition = default(Vector3);
		float bestDistance = -1f;
		float angleOffset = UnityEngine.Random.value * MathF.PI * 2f;
		for (int i = 0; i < sampleCount; i++)
		{
			float angle = (float)i / (float)sampleCount * (MathF.PI * 2f) + angleOffset;
			Vector3 samplePoint = centerPosition + new Vector3(minPosition * Mathf.Cos(angle), 0f, minPosition * Mathf.Sin(angle));
			Vector3 nearestPoint = AstarPath.active.GetNearest(samplePoint).position;
			float distance = Vector3.Distance(richAI.position, nearestPoint);
			if (Vector3.Distance(centerPosition, nearestPoint) >= minPosition && (Vector3.Distance(centerPosition, nearestPoint) <= maxPosition || maxPosition == -1f) && (bestDistance == -1f || distance < bestDistance))
			{
				bestPosition = nearestPoint;
				bestDistance = distance;
			}
		}
		hit = new NavigatorHit();
		hit.position = bestPosition;
		hit.distance = bestDistance;
		// A bestDistance still at -1 means no sample passed, and hit then holds the zero position.
		if (bestDistance == -1f)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Computes the path synchronously, so the caller waits for the pathfinder. Failures after the
	/// graph check return a null hit.
	/// </summary>
	public override bool SamplePath(Vector3 position, float maxPosition, out NavigatorHit hit, bool allowPartial = false, Vector3? overrideCurrentPosition = null)
	{
		if (AstarPath.active == null || richAI == null)
		{
			hit = new NavigatorHit();
			return false;
		}
		NNInfo nearest = AstarPath.active.GetNearest(position);
		if (Vector3.Distance(position, nearest.position) > maxPosition && maxPosition > 0f)
		{
			hit = null;
			return false;
		}
		ABPath abPath = ABPath.Construct(overrideCurrentPosition.HasValue ? overrideCurrentPosition.Value : base.Transform.position, nearest.position);
		AstarPath.StartPath(abPath);
		AstarPath.BlockUntilCalculated(abPath);
		// Only a Complete path passes. allowPartial just relaxes the later endpoint distance test.
		if (abPath.CompleteState != PathCompleteState.Complete)
		{
			hit = null;
			return false;
		}
		hit = new NavigatorHit();
		hit.position = abPath.endPoint;
		hit.distance = Vector3.Distance(richAI.position, hit.position);
		if (!allowPartial)
		{
			// Without allowPartial, a maxPosition of 0 or less always fails here, even though it
			// disabled the snap check above.
			return maxPosition > 0f && Vector3.Distance(abPath.endPoint, position) < maxPosition;
		}
		return true;
	}

	/// <summary>
	/// The target comes from the ring SamplePosition. hit.distance keeps that sample's distance to
	/// the agent and is not updated from the path.
	/// </summary>
	public override bool SamplePath(Vector3 position, float minPosition, float maxPosition, out NavigatorHit hit, bool allowPartial = false, Vector3? overrideCurrentPosition = null)
	{
		if (minPosition <= 0f)
		{
			// The partial flag and the position override are passed on to this overload.
			return SamplePath(position, maxPosition, out hit, allowPartial, overrideCurrentPosition);
		}
		if (!SamplePosition(position, minPosition, maxPosition, out hit))
		{
			return false;
		}
		ABPath abPath = ABPath.Construct(overrideCurrentPosition.HasValue ? overrideCurrentPosition.Value : base.Transform.position, hit.position);
		AstarPath.StartPath(abPath);
		AstarPath.BlockUntilCalculated(abPath);
		// Partial paths are accepted here unless allowPartial is false.
		if (!abPath.IsDone())
		{
			return false;
		}
		hit.position = abPath.endPoint;
		if (abPath.CompleteState == PathCompleteState.Partial && !allowPartial)
		{
			return false;
		}
		return allowPartial || (maxPosition > 0f && Vector3.Distance(abPath.endPoint, position) < maxPosition);
	}

	/// <summary>
	/// Unlike SamplePath, a maxPosition of 0 or less is not treated as unlimited for the snap
	/// check. The path always starts at the transform.
	/// </summary>
	public override void SamplePathAsync(Vector3 position, float maxPosition, Action<bool, NavigatorHit> onComplete, bool allowPartial = false)
	{
		if (AstarPath.active == null || richAI == null)
		{
			onComplete?.Invoke(arg1: false, null);
			return;
		}
		NNInfo nearest = AstarPath.active.GetNearest(position);
		if (Vector3.Distance(position, nearest.position) > maxPosition)
		{
			onComplete?.Invoke(arg1: false, null);
			return;
		}
		// This callback runs when the pathfinder finishes, not during this call.
		ABPath abPath = ABPath.Construct(base.Transform.position, nearest.position, delegate(Path npath)
		{
			ABPath path = npath as ABPath;
			if (path.CompleteState != PathCompleteState.Complete)
			{
				onComplete?.Invoke(arg1: false, null);
			}
			else
			{
				NavigatorHit pathHit = new NavigatorHit();
				pathHit.position = path.endPoint;
				pathHit.distance = Vector3.Distance(richAI.position, pathHit.position);
				bool success = allowPartial || (maxPosition > 0f && Vector3.Distance(path.endPoint, position) < maxPosition);
				onComplete?.Invoke(success, pathHit);
			}
		});
		AstarPath.StartPath(abPath);
	}

	/// <summary>
	/// The fallback for minPosition of 0 or less does not forward allowPartial, so it behaves as
	/// false there.
	/// </summary>
	public override void SamplePathAsync(Vector3 position, float minPosition, float maxPosition, Action<bool, NavigatorHit> onComplete, bool allowPartial = false)
	{
		if (AstarPath.active == null || richAI == null)
		{
			onComplete?.Invoke(arg1: false, null);
			return;
		}
		if (minPosition <= 0f)
		{
			SamplePathAsync(position, maxPosition, onComplete);
			return;
		}
		if (!SamplePosition(position, minPosition, maxPosition, out var hit))
		{
			onComplete?.Invoke(arg1: false, null);
			return;
		}
		AstarPath.StartPath(ABPath.Construct(base.Transform.position, hit.position, delegate(Path npath)
		{
			ABPath path = npath as ABPath;
			if (path.CompleteState != PathCompleteState.Complete)
			{
				onComplete?.Invoke(arg1: false, null);
			}
			else
			{
				// The closure updates the hit captured from SamplePosition; its distance still
				// refers to the sampled point.
				hit.position = path.endPoint;
				bool success = allowPartial || (maxPosition > 0f && Vector3.Distance(path.endPoint, position) < maxPosition);
				onComplete?.Invoke(success, hit);
			}
		}));
	}

	/// <summary>
	/// Snaps the target to the nearest graph point before asking RichAI for a new path.
	/// </summary>
	public override void SetDestination(Vector3 destination)
	{
		if (richAI == null)
		{
			return;
		}
		NNInfo nearest = AstarPath.active.GetNearest(destination);
		richAI.destination = nearest.position;
		richAI.SearchPath();
	}

	public override void Move(Vector3 delta)
	{
		if (!(richAI == null))
		{
			richAI.Move(delta);
		}
	}

	/// <summary>
	/// A jump is just an upward delta passed through RichAI's Move.
	/// </summary>
	public override void Jump(float amount)
	{
		if (!(richAI == null))
		{
			richAI.Move(new Vector3(0f, amount, 0f));
		}
	}

	/// <summary>
	/// Draws only while the agent is moving, lifted 0.4 so the line clears the ground.
	/// </summary>
	public override void DrawRuntimeGizmos()
	{
		if (!(richAI == null) && !richAI.isStopped)
		{
			Vector3 offset = new Vector3(0f, 0.4f, 0f);
			Drawing.Draw.ingame.WireSphere(richAI.destination + offset, 0.1f, Color.green);
			Drawing.Draw.ingame.Line(base.Transform.position + offset, richAI.destination + offset, Color.green);
		}
	}

	/// <summary>
	/// An early-return Init shows a single line, because there is no RichAI state to report.
	/// </summary>
	public override void DrawDearDebugger()
	{
		if (initTooFar)
		{
			ImGuiNET.ImGui.Text("Init Too Far: TRUE");
		}
		else
		{
			if (richAI == null)
			{
				return;
			}
			ImGuiNET.ImGui.Text("Component Active: " + richAI.isActiveAndEnabled);
			ImGuiNET.ImGui.Text("Navigator Enabled: " + IsEnabled);
			ImGuiNET.ImGui.Text("Is Stopped: " + IsStopped);
			ImGuiNET.ImGui.Text("Is Grounded: " + IsGrounded);
			ImGuiNET.ImGui.Text("Update Rotation: " + UpdateRotation);
			ImGuiNET.ImGui.Text("Remaining Distance: " + RemainingDistance);
			ImGuiNET.ImGui.Text("Path Pending: " + richAI.pathPending);
			ImGuiNET.ImGui.Text("Has Path: " + richAI.hasPath);
		}
	}
}
}
