using UnityEngine;


namespace Garrato {
	/// <summary>
	/// Race groups are used to group races.
	/// </summary>
	[CreateAssetMenu(menuName = "Garrato/Character/Race Group")]
	public class RaceGroup : ScriptableObject {
		
		/// <summary>
		/// Identifier for the group. Nothing in this class checks it for uniqueness.
		/// </summary>
		public string groupID;
		public string groupName;
		public Sprite icon;

		/// <summary>
		/// Gets if the specific character is in the specific group.
		/// </summary>
		public bool IsInGroup(CharacterBase character) {
			// Compares against the group asset by reference. Requires character, its characterData
			// and Race to be non-null.
			return character.characterData.Race.raceGroups.Get().Contains(this);
		}
    }
}
