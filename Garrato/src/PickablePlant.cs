/*
 * Makes a harvestable plant that, on interaction, adds its item to the interactor's inventory,
 * plays the item's pickup sound, posts an inventory message, optionally grants the player
 * experience, and switches to its picked visual. SetPicked holds the picked state and chooses
 * which renderer the interaction outline uses. The picked flag is the plant's saved state:
 * CreateState starts it unpicked and LoadState restores it from the boxed bool written by
 * SaveState.
 */
using UnityEngine;
using Garrato;
using Garrato.Item;
using Garrato.UI;
using Garrato.RecordSystem;
using Drawing;

namespace Garrato
{
	[RequireComponent(typeof(StaticSaveComponent))]
	public class PickablePlant : MonoBehaviour, IInteractable, IComponentSaver
	{
		[Tooltip("The item to recieve when picking")]
		public ItemData item;
		[Tooltip("The count the player will recieve on pickup")]
		public int itemCount = 1;
		[Tooltip("How long to wait until this plant regrows - 0 means never regrowing back")]
		public int regrowDays;
		[Tooltip("The xp the player will recieve on pickup")]
		public int giveXP;

		public string pickupText = "Pick";

		[Header("Non-Picked up")]
		public GameObject nonPickedVisual;
		public MeshRenderer nonPickedRenderer;
		[Header("Picked up")]
		public GameObject pickedVisual;
		public MeshRenderer pickedRenderer;


		private bool isPicked;

		/// <summary>
		/// The renderer GetBaseInteractionData outlines; it is kept in step with the visible state
		/// by SetPicked.
		/// </summary>
		private MeshRenderer currentRenderer;

		/// <summary>
		/// Shows one visual and hides the other, then picks the outline renderer, preferring the
		/// explicit renderer over a MeshRenderer on the visual object; once picked, it also removes
		/// the AddToOutline component from the non-picked visual, or from this object when no
		/// non-picked visual is set.
		/// </summary>
		private void SetPicked (bool picked)
		{
			isPicked = picked;

			if (pickedVisual != null)
				pickedVisual.SetActive (picked);

			if (pickedRenderer != null)
				pickedRenderer.enabled = picked;

			if (nonPickedVisual != null)
				nonPickedVisual.SetActive (!picked);

			if (nonPickedRenderer != null)
				nonPickedRenderer.enabled = !picked;

			if (picked)
			{
				if (pickedRenderer != null)
					currentRenderer = pickedRenderer;
				else if (pickedVisual != null)
					currentRenderer = pickedVisual.GetComponent<MeshRenderer> ();
				else
					currentRenderer = null;

				AddToOutline alreadyOutlined = null;
				if (nonPickedRenderer != null)
					alreadyOutlined = nonPickedRenderer.GetComponent<AddToOutline>();
				else if (nonPickedVisual != null)
					alreadyOutlined = nonPickedVisual.GetComponent<AddToOutline>();
				else
					alreadyOutlined = transform.GetComponent<AddToOutline>();

				if (alreadyOutlined != null)
					Destroy(alreadyOutlined);
			}
			else
			{
				if (nonPickedRenderer != null)
					currentRenderer = nonPickedRenderer;
				else if (nonPickedVisual != null)
					currentRenderer = nonPickedVisual.GetComponent<MeshRenderer> ();
				else
					currentRenderer = null;
			}
		}

        // Saving
        public void Init()
        {
        }

        public void CreateState ()
		{
			SetPicked(false);
		}

		/// <summary>
		/// The bool is boxed into basicdata, and LoadState casts it straight back, so the saved
		/// data must hold a bool.
		/// </summary>
		public ComponentState SaveState (SaveReason reason)
		{
			return new ComponentState { basicdata = isPicked};
		}

		public void LoadState (ComponentState saveData, SaveReason reason)
		{
			SetPicked((bool)saveData.basicdata);
		}

		public float GetAsyncCost (SceneSaver.StackMode mode)
		{
			return 0;
		}

		// IInteractable
		GameObject IInteractable.GameObject => gameObject;
		InteractionBaseData IInteractable.GetBaseInteractionData (CharacterBase interactor)
		{
			var data = new InteractionBaseData();

			data.enabled = true;
			data.name = item.itemName.Get();
			data.outlineRenderer = currentRenderer;
			data.outlineColor = InteractionOutlineColor.white;


			return data;
		}
		InteractionData IInteractable.GetInteractionData (CharacterBase interactor)
		{
			InteractionData data = new InteractionData();

			// A picked plant returns data with enabled left false, so no pickup action is offered.
			if (isPicked) return data;

			data.enabled = true;
			data.value = pickupText;
			// The items go to whoever interacts, but the experience always goes to the player
			// character.
			data.onInteract += (CharacterBase inter) =>
			{
				inter.Inventory.AddItemData(item, itemCount, false, true);
				SoundManager.PlayAudioAtPoint(item.pickupSounds.Get(), transform.position, MixerGroup.sfx);
				MessagingSystem.SendLegacyMessage(new InventoryChangeMessage(item, itemCount));
				SetPicked(true);
				if(giveXP > 0)
                {
					PlayerCharacter.instance.Stats.AddExperiencePoints(giveXP);
				}
			};

			return data;
		}
		InteractionData IInteractable.GetAltInteractionData (CharacterBase interactor)
		{
			// NOTE: No alt interact
			return new InteractionData();
		}
	}
}
