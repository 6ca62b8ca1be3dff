/*
 * A climbable path between top and bottom points; MoveOn takes a delta and returns a Vector3.
 */
using UnityEngine;

namespace Garrato {
	public interface IClimbable {
		Vector3 TopPoint { get; }
		Vector3 BottomPoint { get; }

		Vector3 Direction { get; }

		Vector3 MoveOn(CharacterBase character, float deltaValue);
		void OnTryJump(CharacterBase interactor);
	}
}
