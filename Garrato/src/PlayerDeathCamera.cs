/*
 * On the player's death, spawns a camera prefab at the current camera's pose and makes it the
 * current camera. Each frame after that, it glides the camera toward a target point, turns it
 * toward a look point, and keeps depth of field focused on the player's eyes.
 */
using UnityEngine;

namespace Garrato
{
	[RequireComponent(typeof(PlayerCharacter))]
	public class PlayerDeathCamera : MonoBehaviour
	{
		[SerializeField] private GameObject cameraPrefab;

		[SerializeField] private Transform targetPosition;
		[SerializeField] private Transform lookPosition;
		[SerializeField] private float rotationSpeed = 10;
		/// <summary>
		/// Defaults to 0, and at 0 the spawned camera never moves toward its target.
		/// </summary>
		[SerializeField] private float moveToTargetSpeed;
		[SerializeField] private float moveMaxSpeed = 2f;

		private PlayerCharacter player;
		private GameObject spawnedPrefab;
		private DOFFocus focuser;

		private void Awake()
		{
			player = GetComponent<PlayerCharacter>();
			player.OnDeathEvent += OnDeath;
		}

		private void OnDeath(DamageContext context)
		{
			// The new camera copies the live camera's position and rotation, so the view does not
			// jump when the switch happens.
			spawnedPrefab = Instantiate(cameraPrefab);
			spawnedPrefab.transform.position = CameraManager.CurrentCamera.transform.position;
			spawnedPrefab.transform.rotation = CameraManager.CurrentCamera.transform.rotation;
			focuser = spawnedPrefab.GetComponentInChildren<DOFFocus>();
			CameraManager.SetCurrentCamera(spawnedPrefab.GetComponentInChildren<Camera>());
		}

		private void Update()
		{
			if (spawnedPrefab != null)
			{
				// The step is speed times the remaining distance, capped at moveMaxSpeed, so the
				// camera slows as it closes in. With moveMaxSpeed 2 and speed 1, a 5-unit gap
				// moves 2 units per real second and a 0.5-unit gap moves 0.5.
				float distanceToTarget = Mathf.Clamp(Vector3.Distance(spawnedPrefab.transform.position, targetPosition.transform.position), 0, moveMaxSpeed);

				// move to target
				spawnedPrefab.transform.position = Vector3.MoveTowards(spawnedPrefab.transform.position, targetPosition.transform.position,
					Time.unscaledDeltaTime * moveToTargetSpeed * distanceToTarget);

				// rotate to look at
				Vector3 directionTowardsLook = lookPosition.position - spawnedPrefab.transform.position;
				// Unscaled time keeps the glide and the turn at full pace even while
				// Time.timeScale is lowered.
				spawnedPrefab.transform.rotation = Quaternion.RotateTowards(spawnedPrefab.transform.rotation, Quaternion.LookRotation(directionTowardsLook),
					rotationSpeed * Time.unscaledDeltaTime);

				if (focuser != null)
				{
					focuser.SetFocus(PlayerCharacter.instance.EyePosition);
				}
			}
		}
	}
}
