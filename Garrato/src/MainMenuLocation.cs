/*
 * Editor asset holding one main-menu camera placement: position, size and rotation, an optional
 * player spawn pose, and depth-of-field settings with default focus distance, focal length and
 * aperture.
 */
using UnityEngine;

namespace Garrato
{
	[CreateAssetMenu(menuName = "Garrato/Editor/Main Menu Location")]
	public class MainMenuLocation : ScriptableObject
	{
		public Vector3 position;

		public Vector3 size;
		public Quaternion rotation;

		public bool enablePlayerSpawn;
		public Vector3 playerPosition;
		public Quaternion playerRotation;

		public bool enableDOF;
		public bool guassenMode;
		public float dofMin;
		public float dofMax;

		public float focusDistance = 11.74f;
		public float focalLength = 85;
		public float aperchure = 3.9f;
	}
}
