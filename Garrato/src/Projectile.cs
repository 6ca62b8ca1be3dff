/*
 * Moves a projectile on a kinematic rigidbody and resolves what it hits. Set settings before the
 * shot, as CreateSimpleProjectile does; the Enable methods only store options that are read at hit
 * time. Each physics step works out the next position from the previous displacement, a one-time
 * impulse and gravity, then lets the movement modifiers adjust it. It then sweeps a sphere along
 * the path and passes hits to OnHitObject, which raises OnHit, applies knockback or force, and may
 * leave behind a pickup, a visual or an inventory item. A lifetime timer and the isDestroyed and
 * hasHit flags end the projectile and stop it from resolving a hit twice.
 */
using System.Collections;
using System.Collections.Generic;
using Garrato.Item;
using Garrato.Utility;
using UnityEngine;
using Garrato.UI;
namespace Garrato
{

	public class Projectile : MonoBehaviour, IDamagable
	{
		/// <summary>
		/// On a non-damagable surface, position is the projectile's own position and damageble and
		/// character are null; character is set only for a body part whose avatar yields one.
		/// </summary>
		public delegate void OnHitAction(Vector3 position, IDamagable damageble, CharacterBase character);
		public event OnHitAction OnHit;

		public ProjectileSettings settings;
		public CharacterBase owner;
		public List<RaltadexAudioClip> onHitSounds;


	

		private bool spawnMeshVisualOnHit;
		private bool spawnVisualOnHitCharacter;
		private GameObject meshVisualToSpawn;
		private bool addItemToInventoryOnHit;
		private float addItemToInventoryChance = 1;
		private BaseItem itemToAddToInventory;
		private bool spawnPickupItemOnHit;
		private float spawnPickupChance = 1;
		private BaseItem pickupToSpawn;
		private float followSpeed;
		private System.Func<Vector3> followTarget;

		private Vector3 shootDirection;
		private bool isShooting;
		private Rigidbody rigidBodyComp;

		private Vector3 rotationOffset;
		/// <summary>
		/// Applied only on the first physics step and then zeroed; after that, the speed is carried
		/// by the difference between positions.
		/// </summary>
		private Vector3 impulse;
		private Vector3 lastPosition;
		private ProjectilePrefab prefabSettings;
		private ProjectileMovementModifier[] movementModifiers;
		private bool isDestroyed = false;
		/// <summary>
		/// Set by the first accepted damagable hit; after that, OnHitObject ignores every collider,
		/// surfaces included.
		/// </summary>
		private bool hasHit;

		/// <summary>
		/// Uses the given object itself rather than a copy, so callers pass an instance that
		/// already exists.
		/// </summary>
		public static Projectile CreateSimpleProjectile(GameObject gameObject, ProjectileSettings settings, Vector3 position, Vector3 direction, CharacterBase owner =null)
		{
			var inst = gameObject;
			inst.transform.position = position; // leave duplication for abilities (need to position before projectile start)
			inst.AddComponent<Rigidbody>();
			var projectile = inst.AddComponent<Projectile>();
			projectile.settings = settings;
			projectile.owner = owner;
			projectile.ShootWithDirection(direction);

			return projectile;
		}

		public void EnableSpawnMeshVisualOnHit(bool spawnOnCharacter, GameObject meshVisual)
		{
			spawnMeshVisualOnHit = true;
			spawnVisualOnHitCharacter = spawnOnCharacter;
			meshVisualToSpawn = meshVisual;
		}

		public void EnableAddToInventory(BaseItem pickupToAdd, float chanceToAdd)
		{
			addItemToInventoryOnHit = true;
			addItemToInventoryChance = chanceToAdd;
			itemToAddToInventory = pickupToAdd;
		}

		public void EnablePickupSpawning(BaseItem pickupToSpawn, float chanceToSpawnPickup)
		{
			spawnPickupItemOnHit = true;
			spawnPickupChance = chanceToSpawnPickup;
			this.pickupToSpawn = pickupToSpawn;
		}

		public void EnableFollowTarget(System.Func<Vector3> followPosition, float followSpeed)
		{
			followTarget = followPosition;
			this.followSpeed = followSpeed;
		}

		/// <summary>
		/// Scales the direction by settings.speed. Example: speed 20 at a fixed step of 0.02 s
		/// moves 0.4 units on the first step.
		/// </summary>
		public void ShootWithDirection(Vector3 direction)
		{
			this.ShootWithImpulse(direction * settings.speed);
		}


		public void ShootWithImpulse(Vector3 impulse)
		{
			if(settings == null)
			{
				Debug.LogError("Missile requires settings to be set");
				return;
			}

			rotationOffset = gameObject.transform.rotation.eulerAngles; // we cache this so any rotation on the prefab has a 0 rotation for shooting
			this.isShooting = true;

			this.rigidBodyComp = this.GetComponent<Rigidbody>();

			if (this.rigidBodyComp == null)
			{
				this.rigidBodyComp = this.gameObject.AddComponent<Rigidbody>();
			}


			this.impulse = impulse;
			this.shootDirection = impulse.normalized;
			this.rigidBodyComp.useGravity = false;
			
				this.rigidBodyComp.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
			// Kinematic, so the solver does not move it; FixedUpdate works out the motion itself.
			this.rigidBodyComp.isKinematic = true;

			

			prefabSettings = this.GetComponent<ProjectilePrefab>();

			StartCoroutine(nameof(StartLifetime));

			if (settings.enableDestructable)
			{
				gameObject.layer = GarratoGame.doorLayer; // door layer, providing bullets can't pass trough
				var simple = gameObject.AddComponent<SimpleDestructable>();
				simple.health = settings.destructableHealth;
				simple.onDamageVisualEffect = settings.destructableOnDamageVisualEffect;
				simple.onDestroyVisualEffect = settings.destructableOnDestroyVisualEffect;
			}


			// With lastPosition equal to the current position, the first step inherits no
			// displacement and moves only by impulse * dt.
			lastPosition = transform.position;

			transform.rotation = Quaternion.LookRotation(impulse.normalized) * Quaternion.Euler(rotationOffset);
			if (prefabSettings != null)
			{
				foreach (var transform in prefabSettings.enableTransformsIfProjectile)
				{
					transform?.gameObject.SetActive(true);
				}

				foreach (var component in prefabSettings.enableComponentsIfProjectile)
				{
					if (component != null)
					{
						component.enabled = true;
					}
				}
			}

			movementModifiers = GetComponentsInChildren<ProjectileMovementModifier>();
		}

		/// <summary>
		/// DestroyMissile ignores repeat calls, so it does not matter whether a hit or this timer
		/// ends the projectile first.
		/// </summary>
		IEnumerator StartLifetime() {

			yield return new WaitForSeconds(settings.lifetime);
			if(this.gameObject != null) {

				DestroyMissile();
			}
		}

		/// <summary>
		/// The explosion is centred forceOffset units ahead on the forward axis. The rigidbody is
		/// looked up on the collider's object first, then on its direct parent only.
		/// </summary>
		private void ApplyForce(Collider hitCollider) {
			if(!settings.enableForce) {
				return;
			}

			Vector3 forcePos = this.transform.position + settings.forceOffset * this.transform.forward;
			float amount = settings.forceAmount;
			float range = settings.forceRange;

			if(settings.onlyApplyForceToHitObject) {
				if(hitCollider == null) {
					return;
				}

				var hitObject = hitCollider.gameObject;
				var rb = hitObject.GetComponent<Rigidbody>();
				if(rb == null && hitObject.transform.parent != null) {
					rb = hitObject.transform.parent.GetComponent<Rigidbody>();
				}
				if(rb != null) {
					rb.AddExplosionForce(amount,forcePos,range);
				}
			} else {
				var colliders = Physics.OverlapSphere(forcePos, range);
				foreach (var coll in colliders)
				{
					var rb = coll.GetComponent<Rigidbody>();
					if(rb == null && coll.transform.parent != null) {
						rb = coll.transform.parent.GetComponent<Rigidbody>();
					}
					if(rb != null) {
						rb.AddExplosionForce(amount, forcePos, range);
					}
				}
			}
		}

		/// <summary>
		/// Works in priority order. On a character, a successful inventory roll adds the item and
		/// nothing else happens. Otherwise characters are skipped unless spawnVisualOnHitCharacter
		/// is set; then a successful pickup roll spawns a pickup, or else a mesh visual is spawned
		/// if that is enabled. Each roll draws a fresh Random.value.
		/// </summary>
		private void TryToStickToObject(Collider hitObject, Vector3 position, bool isCharacter) {

			if(isCharacter && addItemToInventoryOnHit && Random.value < addItemToInventoryChance) {

				var character = hitObject.GetComponentInParent<CharacterBase>();

				AddItemToInventory(character);
			} else {

				if(isCharacter && !spawnVisualOnHitCharacter) {
					return;
				}

				if (spawnPickupItemOnHit && Random.value < spawnPickupChance) {
					SpawnPickup(hitObject.transform, position, false);
				}
				else if (spawnMeshVisualOnHit)
				{
					SpawnVisual(hitObject.transform, position);
				}
				

			}
		}

		private void DestroyMissile()
		{
			// Unity destroys the object only at the end of the frame, so this flag keeps a hit and
			// the timer from both playing the effect.
			if(isDestroyed) {
				return;
			}

			settings.onDestroyVisualEffect.PlayEffect(transform.position, null); 

			if (prefabSettings != null)
			{
				foreach (var obj in prefabSettings.dontDestroyOnProjectileDestroy)
				{
					obj.transform.SetParent(null);
				}
			}

			isDestroyed = true;
			Destroy(gameObject);
		}

		private void FixedUpdate()
		{
			if(GarratoGame.instance.IsLoadingOrTimeStopped) return;

			var currentPos = transform.position;
			if (isShooting && this.rigidBodyComp != null)
			{
				var gravity = Physics.gravity * settings.mass;
				var dt = Time.fixedDeltaTime;

				// Position step: the last displacement carries the speed, the impulse is added
				// once, and gravity * mass adds g * dt² each step. Example: mass 1, g -9.81, dt
				// 0.02 adds about -0.0039 to the y displacement per step; mass 0 gives a straight
				// path.
				var newPosition = currentPos + (currentPos - lastPosition) + this.impulse * dt + gravity * dt * dt;

				// Every ModifyMovement call runs before any ModifyMovementNoRotation call, and
				// each one receives the previous modifier's result.
				foreach (var modifier in movementModifiers)
				{
					newPosition = modifier.ModifyMovement(newPosition, currentPos);
				}

				foreach (var modifier in movementModifiers)
				{
					newPosition = modifier.ModifyMovementNoRotation(newPosition, currentPos, shootDirection);
				}

				var moveDirection = (newPosition - currentPos).normalized;

				this.rigidBodyComp.MovePosition(newPosition);
				// Setting the transform directly makes the new position visible at once to the
				// sweep below.
				transform.position = newPosition;
				this.impulse = Vector3.zero;

				if(moveDirection != Vector3.zero)
				{
					transform.rotation = Quaternion.LookRotation(moveDirection) * Quaternion.Euler(rotationOffset);
				}



			}

			if (isShooting )
			{
				// The sweep runs from lastPosition, the position before the previous step, to the
				// new position, so consecutive sweeps overlap by one step.
				var moveDirection = (transform.position - lastPosition).normalized;
				var moveRange = (transform.position - lastPosition).magnitude;
				var origin = transform.position - transform.TransformPoint(settings.offset) + lastPosition;
				var hits = Physics.SphereCastAll(origin, settings.radius, moveDirection, moveRange, GarratoGame.GetStaticAndDamagableLayers());

				Debug.DrawRay(origin, moveDirection, Color.red, 1f);

				// add IDamageable hits to list first
				var orderedHitList = new List<RaycastHit>();
				// Damagable colliders go ahead of plain surfaces, in reverse cast order, so a
				// target just in front of a wall is resolved first.
				foreach (var item in hits)
				{
					if (item.collider.GetComponent<IDamagable>() != null)
					{
						orderedHitList.Insert(0, item);
					} else
					{
						orderedHitList.Add(item);
					}
				}
				
				foreach (var hit in orderedHitList)
				{
					var hitPos = hit.point;
					// SphereCastAll reports a zero point for colliders that already overlap at the
					// start of the sweep. A ray then supplies the point; if the ray hits nothing,
					// the midpoint of the step is used.
					if (hitPos == Vector3.zero)
					{
						var ray = new Ray(origin, moveDirection);
						if (Physics.Raycast(ray, out var secondHitInfo, moveRange, GarratoGame.GetStaticAndDamagableLayers()))
						{
							hitPos = secondHitInfo.point;

						}
						else
						{
							hitPos = (this.transform.position + currentPos) / 2;
						}
			
					}

					var hitObject = OnHitObject(hit.collider, hitPos);

					// Only an accepted damagable hit stops the loop; after a surface hit destroys
					// the projectile, the remaining hits return false through isDestroyed.
					if (hitObject) break;
				}

			}

			// Stores the position from before the step, which is why the next sweep starts one
			// step back.
			lastPosition = currentPos;
		}

		private bool OnHitObject(Collider collider, Vector3 position)
		{
			if(isDestroyed || !isShooting || hasHit)
			{
				return false;
			}

			// no hit logic for self
			if (collider.GetComponent<CharacterBase>() != null)
			{
				return false; // disable self hit collision for now
			}

			var damagable = collider.GetComponent<IDamagable>();

			// A plain surface stops the projectile only when destroyOnHit is set and the collider
			// is not a trigger. Force is applied only on this path.
			if (damagable == null)
			{
				if (settings.destroyOnHit)
				{
					
					
					if (collider.isTrigger) return false;
				
					SoundManager.PlayAudioAtPoint(onHitSounds, transform.position, MixerGroup.sfx);
					ApplyForce(collider);
					OnHit?.Invoke(transform.position, null, null);
					TryToStickToObject(collider, position, false);
					DestroyMissile();
				}

				return false;
			}

			var otherProjectile = collider.GetComponent<Projectile>();
			// Projectiles are damagable, so shots from one owner pass each other; with no owner
			// set, this check never applies.
			if (otherProjectile != null && owner != null && otherProjectile.owner == owner)
			{
				return false; // do not collide with projectils that have the same owner
			}


			var bodyPart = collider.GetComponent<Garrato.Avatar.CharacterBodyPart>();
			CharacterBase character = null;

			if (bodyPart != null)
			{
				character = bodyPart.Avatar.TryGetCharacter();
			}
		
			// no hit on self
			if (character != null && character == owner) return false;

			TryToStickToObject(collider, position, true);

			if(settings.knockbackForce > 0 && character != null && character.Navigator != null) {
				// Velocity stays zero on a kinematic body, so the direction comes from the
				// displacement of the current step.
				var dir = (transform.position - lastPosition).normalized;
				if (dir == Vector3.zero) dir = shootDirection;
				character.Navigator?.Knockback(dir, settings.knockbackForce);
			}

			OnHit?.Invoke(position, damagable, character);

			// Set after OnHit, so with destroyOnHit off the projectile still resolves just one
			// damagable target.
			hasHit = true;

			SoundManager.PlayAudioAtPoint(onHitSounds, transform.position, MixerGroup.sfx);

			if (settings.destroyOnHit)
			{
				DestroyMissile();

				return true;
			}
			
			return true;
		}

		private void AddItemToInventory(CharacterBase characterBase)
		{
			// The null check runs inside the callback, at the time it executes.
			CoroutineManager.RunFrameCoroutine(() =>
			{
				if (characterBase?.Inventory != null)
				{
					characterBase.Inventory.AddItem(this.itemToAddToInventory);
				}
			});
		}

		/// <summary>
		/// Parents the projectile to the hit object and can pull it back along its path. Example:
		/// hit point (0,0,10), projectile at (0,0,10.5), lastPosition (0,0,8) and offset 0.2 give
		/// (0,0,9.8). It destroys the projectile without DestroyMissile's effect.
		/// </summary>
		private void SpawnPickup(Transform parent, Vector3 position, bool physics = true)
		{
			this.transform.parent = parent.transform;

			if (settings.enableSpawnFallback)
			{
				transform.position = position + (lastPosition - transform.position).normalized * settings.spawnFallbackOffset;
				
			}
			var pickup = BaseItem.SpawnPickupItem(pickupToSpawn, parent, physics);
			pickup.transform.position = this.transform.position;
			pickup.transform.rotation = transform.rotation;
			var cell = WorldManager.instance.currentMap.GetClosestCellByGlobalPosition(transform.position, false);

			if (cell != null)
			{
				if (UnityEngine.SceneManagement.SceneManager.GetSceneByName("cell_" + cell.id).IsValid() && parent == null)
				{
					UnityEngine.SceneManagement.SceneManager.MoveGameObjectToScene(pickup.gameObject, UnityEngine.SceneManagement.SceneManager.GetSceneByName("cell_" + cell.id));
				}
			}
			if (prefabSettings != null)
			{
				foreach (var obj in prefabSettings.dontDestroyOnProjectileDestroy)
				{
					obj.transform.SetParent(null);
				}
			}

			isDestroyed = true;
			Destroy(gameObject);
		}

		private void SpawnVisual(Transform attach, Vector3 position) {
			// Assigning parent keeps the world scale, so the local scale then makes up for the
			// parent's scale and is copied to the visual.
			transform.localScale = Vector3.one;
			this.transform.parent = attach;

			if (settings.enableSpawnFallback) {
				transform.position = position + (lastPosition - transform.position).normalized * settings.spawnFallbackOffset;
			}

			var inst = Instantiate(meshVisualToSpawn, attach);
			inst.transform.position = transform.position;
			inst.transform.rotation = transform.rotation;
			inst.transform.localScale = transform.localScale;
			inst.AddComponent<TimedObjectDestructorv2>().timeOut = 30;


			if (prefabSettings != null)
			{
				foreach (var obj in prefabSettings.dontDestroyOnProjectileDestroy)
				{
					obj.transform.SetParent(null);
				}
			}

			isDestroyed = true;
			Destroy(gameObject);
		}

		/// <summary>
		/// Other sweeps treat projectiles as damagable, but they take no damage here.
		/// </summary>
		public float Damage(float damage, DamageContext context)
		{
			return 0;
		}

		public float DamagePoint(float damage, Vector3 position, DamageContext context)
		{
			return Damage(damage, context);
		}

		public HealthbarUIData GetHealthbarData()
		{
			return null;
		}
	}
}
