/*
 * Lists the objects to detach on destroy, and the transforms and components to enable once the
 * projectile is shot.
 */
using System.Collections.Generic;
using UnityEngine;
namespace Garrato
{
	public class ProjectilePrefab : MonoBehaviour
	{
		public List<GameObject> dontDestroyOnProjectileDestroy;
		public List<Transform> enableTransformsIfProjectile;
		public List<MonoBehaviour> enableComponentsIfProjectile;
	}
}
