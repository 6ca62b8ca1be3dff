/*
 * Each time the component is enabled, switches on the attached particle system's collision module,
 * colliding with the world at high quality.
 */
using UnityEngine;

namespace Garrato
{

	[RequireComponent(typeof(ParticleSystem))]
	public class InteriorCollisionParticles : MonoBehaviour
	{
		private ParticleSystem particleSystem;

		private void OnEnable()
		{
			particleSystem = GetComponent<ParticleSystem>();
			var module = particleSystem.collision;
			module.enabled = true;
			module.type = ParticleSystemCollisionType.World;
			module.quality = ParticleSystemCollisionQuality.High;
		}
		
		private void OnDisable()
		{
		}

		int lastCount = -1;

		void UpdatePlanes()
		{
			var module = particleSystem.collision;
			module.type = ParticleSystemCollisionType.Planes;

			Transform[] transforms = WeatherPlanesManager.Instance.Transforms;

			for (int i = 0; i < transforms.Length; i++)
			{
				module.SetPlane(i, transforms[i]);
			}

			// Plane slots left over from a longer earlier list are cleared. For example, a drop
			// from 5 transforms to 3 nulls slots 3 and 4.
			if (lastCount > transforms.Length)
			{
				for (int i = transforms.Length; i < lastCount; i++)
				{
					module.SetPlane(i, null);
				}
			}

			lastCount = transforms.Length;
		}
	}
}
