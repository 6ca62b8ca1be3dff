/*
 * A ladder between two local-space end points that characters mount through the interaction
 * system. Getting on calls EnterClimbing and snaps the character to the nearest point on the
 * ladder's line, trimmed by half a unit at each end. While the character climbs, MoveOn proposes
 * each new position. A position that reaches an end returns that end point and queues the
 * character. The next Update makes each queued character leave, with true for the top and false
 * for the bottom. Jumping calls LeaveClimbing with false, the same as the bottom end.
 */
using System.Collections.Generic;
using Garrato;
using UnityEngine;

public class Ladder : MonoBehaviour, IClimbable, IInteractable
{
	Vector3 IClimbable.TopPoint => transform.TransformPoint(topLocation);
	Vector3 IClimbable.BottomPoint => transform.TransformPoint(bottomLocation);
	Vector3 IClimbable.Direction => transform.forward;
	
	[SerializeField]
	private Vector3 bottomLocation;

	[SerializeField]
	private Vector3 topLocation;

	[SerializeField]
	private string objectName = "Ladder";

	[SerializeField]
	private string climbMessage = "Climb";

	GameObject IInteractable.GameObject => gameObject;

	/// <summary>
	/// Characters that hit the top or bottom end during MoveOn calls. Update drains these lists, so
	/// leaving happens outside the move call itself.
	/// </summary>
	List<CharacterBase> topCharacters = new List<CharacterBase>();
	List<CharacterBase> botCharacters = new List<CharacterBase>();

	private void Update()
	{
		if (topCharacters.Count > 0)
		{
			for (int i = 0; i < topCharacters.Count; i++)
			{
				topCharacters[i].LeaveClimbing(this, true);
			}

			// Replaced with a new list instead of cleared. MoveOn already keeps duplicates out.
			topCharacters = new List<CharacterBase>();
		}

		if (botCharacters.Count > 0)
		{
			for (int i = 0; i < botCharacters.Count; i++)
			{
				botCharacters[i].LeaveClimbing(this, false);
			}

			botCharacters = new List<CharacterBase>();
		}
	}


	void IClimbable.OnTryJump(CharacterBase interactor)
	{
		GetOff(interactor);
	}

	/// <summary>
	/// The direction points from top to bottom, so a positive deltaY moves the character down. The
	/// character's own position is offset, not projected onto the line. Example: with the top at
	/// y=3 and the bottom at y=0, a character at y=2.8 with deltaY=-0.5 on a vertical ladder lands
	/// at y=3.3, so topPoint is returned and the character is queued for the top.
	/// </summary>
	public Vector3 MoveOn(CharacterBase character, float deltaY)
	{
		
		Vector3 topPoint = transform.TransformPoint(topLocation);
		Vector3 botPoint = transform.TransformPoint(bottomLocation);
		var direction = (botPoint - topPoint).normalized;

		Vector3 interactorPosition = character.transform.position + (direction * deltaY);

		if (interactorPosition.y >= topPoint.y)
		{
			if(!topCharacters.Contains(character))
				topCharacters.Add(character);
			
			return topPoint;
		}

		if (interactorPosition.y <= botPoint.y)
		{
			if(!botCharacters.Contains(character))
				botCharacters.Add(character);
			
			return botPoint;
		}
		
		return interactorPosition;
	}

	InteractionBaseData IInteractable.GetBaseInteractionData(CharacterBase interactor)
	{
		InteractionBaseData data = new InteractionBaseData();
		data.enabled = true;
		data.name = objectName;

		// The name is still filled in, but interaction is turned off while climbing or swimming.
		if (interactor.IsClimbing || interactor.IsSwimming)
		{
			data.enabled = false;
			return data;
		}

		return data;
	}

	InteractionData IInteractable.GetInteractionData(CharacterBase interactor)
	{
		InteractionData data = new InteractionData();
		if (interactor.IsClimbing || interactor.IsSwimming)
		{
			data.enabled = false;
			return data;
		}

		data.enabled = true;
		data.value = climbMessage;
		// GetOn is attached to the returned data, so performing the interaction mounts the ladder.
		data.onInteract += GetOn;
		return data;
	}

	InteractionData IInteractable.GetAltInteractionData(CharacterBase interactor)
	{
		return new InteractionData();
	}

	private void GetOff(CharacterBase interactor)
	{
		interactor.LeaveClimbing(this, false);
	}

	private void GetOn(CharacterBase interactor)
	{
		interactor.EnterClimbing(this);
		Vector3 topPoint = transform.TransformPoint(topLocation);
		Vector3 botPoint = transform.TransformPoint(bottomLocation);

		var direction = (botPoint - topPoint).normalized;
		
		// Both ends are pulled half a unit toward the middle. On a 3-unit vertical ladder the
		// character snaps somewhere between 0.5 and 2.5 above the bottom.
		var closestPoint = GetClosestPointOnLineSegment(botPoint - direction * .5f, topPoint + direction * .5f, interactor.transform.position);
		interactor.TeleportClose(closestPoint);
	}


	private void OnDrawGizmosSelected()
	{
		Gizmos.DrawWireSphere(transform.TransformPoint(topLocation), .1f);
		Gizmos.DrawWireSphere(transform.TransformPoint(bottomLocation), .1f);
		// The arrow shows transform.forward, which is the Direction the ladder reports to
		// climbers.
		DebugExtension.DebugArrow(transform.TransformPoint(bottomLocation), transform.forward);

	}
	
	//https://stackoverflow.com/a/3122532
	private Vector3 GetClosestPointOnLineSegment( Vector3 A, Vector3 B, Vector3 P )
	{
		Vector3 AP = P - A;
		Vector3 AB = B - A;
		
		float magnitudeAB = AB.magnitude;     
		// Projection parameter of P on AB: 0 at A and 1 at B. For example, A=(0,0,0), B=(0,2,0)
		// and P=(1,1,0) give 0.5 and return (0,1,0).
		float distance = Vector3.Dot( AP, AB ) / (magnitudeAB * magnitudeAB);  
		
		if (distance < 0)     
			return A;
		
		if (distance > 1) 
			return B;                   
		
		return A + AB * distance;
	}
	
}
