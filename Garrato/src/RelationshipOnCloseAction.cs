/*
 * Never finishes. Every frame it finds characters within radius and changes this character's
 * relationship with each one whose current value lies in the inclusive range minRelationship to
 * maxRelationship. Each change also plays the trigger effect at this character.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
	[CreateAssetMenu(menuName = "Garrato/Character/Actions/Modify Relationship when Close")]
	public class RelationshipOnCloseAction : CharacterAction
	{
		[SerializeField]
		private List<CharacterData> characterFilter;
		[SerializeField]
		private float radius = 3;
		[SerializeField]
		private float modifyRelationship = -2;
		[SerializeField]
		private float minRelationship = -2;
		[SerializeField]
		private float maxRelationship = 0;
		[SerializeField]
		private bool modifyOtherCharacterRelationship;
		[SerializeField]
		private VisualEffect onRelationshipTriggerVFX;

		/// <summary>
		/// Reused by the non-allocating area query each frame.
		/// </summary>
		private CharacterBase[] characterBuffer = new CharacterBase[10];

		public override bool Update()
		{
			int hits = WorldSingleton<CharacterManager>.Instance.GetCharactersInAreaNonAloc(characterBuffer, character.transform.position, radius, true);
			for(int i = 0; i < hits; i++)
			{
				if(characterBuffer[i] == character)
				{
					continue;
				}
				float relationship = character.Relationships.CalculateRelationship(characterBuffer[i], false);
				// The range test uses the value before modification, so the same neighbour keeps
				// being changed on later frames until its relationship leaves the range.
				if(relationship >= minRelationship)
				{
					if(relationship <= maxRelationship)
					{
						character.Relationships.ModifyRelationshipWith(characterBuffer[i], modifyRelationship, modifyOtherCharacterRelationship);
						onRelationshipTriggerVFX.PlayEffect(character.transform.position, character);
					}
				}
			}
			return false;
		}
	}
}
