/*
 * When the effect starts, it finds its character and sizes and offsets this particle object from
 * the race's avatar scale and the rig's bounds component.
 */
using UnityEngine;

namespace Garrato
{
	public class ParticleBoundsCharacterAvatar : MonoBehaviour
	{
		private CharacterBase character;

		private ParticleSystem.ShapeModule shapeModule;
		private ParticleSystem system;

		private void Start()
		{
			character = GetComponentInParent<CharacterBase>();
			SetScale();
		}

		private void SetScale()
		{
			// Nothing changes without an avatar. The bounds component is searched for from the rig
			// upward.
			if (character.avatar != null)
			{
				var scale = character.characterData.Race.avatarScale.Get();
				var component = character.avatar.rigObject.gameObject.GetComponentInParent<CharacterBoundsComponent>();
				if (component == null)
				{
					Debug.LogError("Cannot find bounds component to scale particles");
					return;
				}

				// Example: a radius of 0.5 with a race X scale of 2 gives 1.
				Vector3 particleSize = new Vector3(
					component.ParticleRadius * scale.x,
					component.ParticleHeight * scale.y,
					component.ParticleRadius * scale.z);
				Vector3 offset = new Vector3(
					component.ParticleOffset.x * scale.x,
					component.ParticleOffset.y * scale.y,
					component.ParticleOffset.z * scale.z);
				// Multiplies the existing local scale, so each call to SetScale compounds it.
				gameObject.transform.localScale = Vector3.Scale(particleSize, gameObject.transform.localScale);
				gameObject.transform.position += offset;
			}
		}
	}
}
