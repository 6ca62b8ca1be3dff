/*
 * Quick-saves the game and shows a message when the player enters the trigger, once per visit.
 */
using UnityEngine;

namespace Garrato
{
public class SavePoint : MonoBehaviour {
	
	private bool hasOverlapped = false;
	
  	private void OnTriggerEnter(Collider other){
     
		if(!other.GetComponent<PlayerCharacter>()) return;
		if(hasOverlapped) return;
		hasOverlapped = true;
		
		MonoBehaviourSingleton<GlobalSaveManager>.Instance.QuickSave();
		MessagingSystem.SendLegacyMessage(new Garrato.UI.GenericMessage { content = "Autosaved Game" });

        
  	}

	private void OnTriggerExit(Collider other)
	{
		if (!other.GetComponent<PlayerCharacter>()) return;
		// Leaving the trigger re-arms it, so the next entry saves again.
		hasOverlapped = false;
	}

}
}
