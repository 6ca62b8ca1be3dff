/*
 * Marks interior areas for weather and sound. On enable, each volume caches its box and sphere
 * collider shapes in local space. It then makes those colliders solid on the weather layer or
 * destroys them, and registers with the interior manager. Every frame it tests whether the current
 * camera lies inside any cached shape and keeps a shared static list of volumes that contain the
 * camera. When that list flips between empty and non-empty, one shared coroutine fades a lowpass
 * weight and writes it to the audio mixer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Tracing;
using Garrato;
using Garrato.Sky;
using Garrato.Utility;
using UnityEngine;

namespace Garrato
{
	[ScanClassForReload]
	public class InteriorVolume : MonoBehaviour
	{
		[Tooltip("Causes rain and snow to collide")]
		public bool enableWeatherCollision = true;

		[Tooltip("Applies lowpass to rain sounds")]
		public bool enableInteriorFilter = true;

		/// <summary>
		/// Shared by all volumes: the volumes that currently contain the camera. It is created
		/// lazily in Update, and whether it is empty decides the fade target.
		/// </summary>
		[ClearOnReload]
		private static List<InteriorVolume> overlappedVolumes;
		
		[ClearOnReload]
		private static float targetEffectWeight = 0;

		[ClearOnReload]
		private static float currentEffectWeight = 0;
		
		[ClearOnReload]
		private static Coroutine effectFaderCoroutine;

		/// <summary>
		/// Cached (center, size) of each box collider in local space, so containment checks keep
		/// working after the colliders are destroyed.
		/// </summary>
		internal List<System.Tuple<Vector3, Vector3>> boxColliders;
		private List<System.Tuple<Vector3, float>> sphereColliders;

		private void OnEnable()
		{
			// Colliders removed on an earlier enable leave only their cached shapes, so keep those.
			if (boxColliders != null && GetComponent<Collider>() == null)
			{
				InteriorManager.Instance.RegisterVolume(this);
				return;
			}

			boxColliders = new List<System.Tuple<Vector3, Vector3>>();
			sphereColliders = new List<System.Tuple<Vector3, float>>();
			foreach (Collider col in GetComponents<Collider>())
			{
				if (col is BoxCollider bc)
				{
					boxColliders.Add(new System.Tuple<Vector3, Vector3>(bc.center, bc.size));
				}
				else if (col is SphereCollider sc)
				{
					sphereColliders.Add(new System.Tuple<Vector3, float>(sc.center, sc.radius));
				}
				else
				{
					Debug.LogError(string.Format("InteriorVolume: Collider type {0} is not supported", col.GetType()));
				}

				if(enableWeatherCollision)
				{
					// Made solid and moved to the weather collision layer so rain and snow
					// particles hit them.
					col.isTrigger = false;
					col.gameObject.layer = GarratoGame.weatherCollisionLayer;
				}
				else
				{
					// Without weather collision the collider is only needed for its shape, which
					// is already cached above.
					Destroy(col);
				}
			}
			InteriorManager.Instance.RegisterVolume(this);
		}

		private void OnDisable()
		{
			InteriorManager.Instance.UnregisterVolume(this);
			if (!enableInteriorFilter)
				return;
			
			// A disabled volume leaves the shared list, which can start a fade out.
			if (overlappedVolumes != null)
			{
				overlappedVolumes.Remove(this);
				UpdateFilter();
			}
		}

		private void Update()
		{
			if (!enableInteriorFilter)
				return;

			if (overlappedVolumes == null)
				overlappedVolumes = new List<InteriorVolume>();



			bool overlapping = false;
			for (int i = 0; i < boxColliders.Count; i++)
			{
				if (PointInOABB(CameraManager.CurrentCamera.transform.position, boxColliders[i]))
				{
					overlapping = true;
					break;
				}
			}

			for (int i = 0; i < sphereColliders.Count; i++)
			{
				// Spheres are tested in local space with <=, while boxes use strict bounds, so a
				// point exactly on a sphere's surface counts as inside.
				if ((transform.InverseTransformPoint(CameraManager.CurrentCamera.transform.position) - sphereColliders[i].Item1).magnitude <= sphereColliders[i].Item2)
				{
					overlapping = true;
					break;
				}
			}

			// Only a change in containment reaches UpdateFilter. The two early returns cover the
			// unchanged cases.
			if (overlappedVolumes.Contains(this) & overlapping)
				return;

			if (!overlappedVolumes.Contains(this) && !overlapping)
				return;

			if (overlappedVolumes.Contains(this) && !overlapping)
				overlappedVolumes.Remove(this);
			else if (!overlappedVolumes.Contains(this) & overlapping)
				overlappedVolumes.Add(this);

			UpdateFilter();
		}

		private bool PointInSphere(Vector3 point, SphereCollider sphere)
		{
			point = sphere.transform.InverseTransformPoint(point) - sphere.center;
			return point.magnitude < sphere.radius;
		}

		private bool PointInOABB(Vector3 point, System.Tuple<Vector3, Vector3> collider)
		{
			// The point is moved into local space relative to the box center and compared with
			// half the size on each axis. For example, size (4,2,4) means inside when |x|<2, |y|<1
			// and |z|<2.
			point = transform.InverseTransformPoint(point) - collider.Item1;
			float hlf_x = collider.Item2.x * .5f;
			float hlf_y = collider.Item2.y * .5f;
			float hlf_z = collider.Item2.z * .5f;
			if (point.x < hlf_x && point.x > -hlf_x && point.y < hlf_y && point.y > -hlf_y && point.z < hlf_z && point.z > -hlf_z)
			{
				return true;
			}

			return false;
		}

		private void UpdateFilter()
		{
			// Nothing fades until the GarratoMaster singleton exists.
			if (MonoBehaviourSingleton<GarratoMaster>.Instance == null)
				return;

			float target = 0;
			if (overlappedVolumes.Count > 0)
				target = 1;


			// A fade restarts only when the target flips, so several volumes changing in one frame
			// start a single fade.
			if (target != targetEffectWeight)
			{
				CoroutineManager.StopACoroutine(effectFaderCoroutine);
				effectFaderCoroutine = CoroutineManager.RunExternalCoroutine(Fade(target));
			}
		}

		private System.Collections.IEnumerator Fade(float target)
		{
			targetEffectWeight = target;
			WeatherManager manager = WeatherManager.instance;
			bool fadeIn = currentEffectWeight < target;
			bool exit = false;
			while (true)
			{
				if (fadeIn)
				{
					// The weight moves weatherLowpassFadeSpeed per second. For example, a speed of
					// 2 takes 0.5 s to go from 0 to 1.
					currentEffectWeight += Time.deltaTime * manager.weatherLowpassFadeSpeed;
					if (currentEffectWeight >= target)
						exit = true;
				}
				else
				{
					currentEffectWeight -= Time.deltaTime * manager.weatherLowpassFadeSpeed;
					if (currentEffectWeight <= target)
						exit = true;
				}

				currentEffectWeight = Mathf.Clamp(currentEffectWeight, 0, 1);

				// Linear blend: weight 0 gives the disabled value and weight 1 the enabled value.
				// For example, disabled 20, enabled 10 and weight 0.5 give 15.
				float effect = manager.weatherLowpassDisabled -
				               (manager.weatherLowpassDisabled - manager.weatherLowpassEnabled) * currentEffectWeight;
				
				DefaultGameSettingsAsset.Instance.mixer.SetFloat(manager.weatherLowpassParameterID, effect);
				// Stops after the frame that reaches the target. Otherwise it waits one frame.
				if (exit)
					yield break;
				else
					yield return 0;
			}
		}
	}
}
