/*
 * Keeps a HUD list with one CompanionHUDItemUI per spawned companion of the player. While enabled,
 * it listens to the player's relationship events and rebuilds the whole list on each one. Adding
 * or removing a companion rebuilds at once, while spawn and despawn events hand the rebuild to
 * CoroutineManager.RunFrameCoroutine.
 */
using UnityEngine;

namespace Garrato.UI
{
    public class CompanionHUDUI : MonoBehaviour
    {
        [SerializeField] GameObject companionObject;
        [SerializeField] Transform listTransform;

        private void OnEnable()
        {
            PlayerCharacter.instance.Relationships.OnAddCompanion += OnAddCompanion;
            PlayerCharacter.instance.Relationships.OnRemoveCompanion += OnRemoveCompanion;
            PlayerCharacter.instance.Relationships.OnCompanionDespawnEvent += OnCompanionSpawnChange;
            PlayerCharacter.instance.Relationships.OnCompanionSpawnEvent += OnCompanionSpawnChange;
            UpdateVisual();
        }

        private void OnDisable()
        {
            PlayerCharacter.instance.Relationships.OnAddCompanion -= OnAddCompanion;
            PlayerCharacter.instance.Relationships.OnRemoveCompanion -= OnRemoveCompanion;
            PlayerCharacter.instance.Relationships.OnCompanionDespawnEvent -= OnCompanionSpawnChange;
            PlayerCharacter.instance.Relationships.OnCompanionSpawnEvent -= OnCompanionSpawnChange;
        }

        private void OnAddCompanion(RecordSystem.CharacterRecord record)
        {
            UpdateVisual();
        }

        private void OnRemoveCompanion(RecordSystem.CharacterRecord record)
        {
            UpdateVisual();
        }

        private void OnCompanionSpawnChange(CharacterBase character)
        {
            Utility.CoroutineManager.RunFrameCoroutine(UpdateVisual);
        }

        void UpdateVisual()
        {
            //Remove all items
            for (int i = 0; i < listTransform.childCount; i++)
            {
                // Unity's Destroy takes effect at the end of the frame, so childCount stays the
                // same while this loop runs and every old entry is reached.
                Destroy(listTransform.GetChild(i).gameObject);
            }

            foreach (var pair in PlayerCharacter.instance.Relationships.Companions)
            {
                // Companions with no spawned character, or whose character is not a
                // NonPlayerCharacter, get no entry.
                var c = pair.Key.GetRecord<RecordSystem.CharacterRecord>().SpawnedCharacter as NonPlayerCharacter;
                if (c == null)
                    continue;


                // Initialize is called right after Instantiate, before the new item's first
                // Update.
                Instantiate(companionObject.gameObject, listTransform).GetComponent<CompanionHUDItemUI>().Initialize(c);
                

            }
        }

    }
}
