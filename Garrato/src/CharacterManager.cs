/*
 * Keeps a registry of spawned characters, raises spawn, despawn and death events for them, and
 * answers nearest, box and sphere queries over them. PlayerCharacter.instance is handled apart
 * from the registry: each query appends it when playerIncluded is set and it passes the same test.
 * The list-returning queries allocate new lists. The NonAloc variants write into a caller's buffer
 * and return how many slots they filled, leaving any later slots unchanged. The AI sound and
 * visual broadcasts reuse the shared aiCharBuffer and deliver messages only to NonPlayerCharacter
 * sensors.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace Garrato{
    [ScanClassForReload]
    public class CharacterManager : WorldSingleton<CharacterManager>
    {
        /// <summary>
        /// Registered characters. Queries skip null entries here and add the player on top when
        /// asked.
        /// </summary>
        List<CharacterBase> characters = new List<CharacterBase>();

        public System.Action<CharacterBase> OnSpawn;
        public System.Action<CharacterBase> OnDespawn;
        public System.Action<CharacterBase, DamageContext> OnDeath;

        void OnCharacterDeath(CharacterBase character, DamageContext context)
        {
            OnDeath?.Invoke(character, context);
        }

        public int CharacterCount()
        {
            return characters.Count;
        }

        public void AddCharacter(CharacterBase character)
        {
            // Duplicates are ignored, so one add subscribes and announces a character only once.
            if (characters.Contains(character))
            {
                return;
            }

            // The lambda captures the character so OnDeath listeners learn who died along with the
            // damage context.
            character.OnDeathEvent += (c) => OnCharacterDeath(character, c);

            characters.Add(character);

            OnSpawn?.Invoke(character);
        }

        public void RemoveCharacter(CharacterBase character)
        {
            if (!characters.Contains(character))
            {
                return;
            }

            // OnDespawn fires only for characters that were registered.
            characters.Remove(character);

            OnDespawn?.Invoke(character);
        }

        /// <summary>
        /// Counts registered characters whose data has characterType in its parent chain; the
        /// player is not counted.
        /// </summary>
        public int GetCharacterCount(CharacterData characterType)
        {
            var count = 0;

            foreach(var c in characters)
            {
                if (c.characterData.HasParentInChain(characterType))
                {
                    count++;
                }
            }

            return count;
        }

        public List<CharacterBase> GetCharacters(bool playerIncluded = true)
        {
            // A copy, so callers can change the returned list without touching the registry.
            var returnCharacters = new List<CharacterBase>(characters);

            if (playerIncluded && PlayerCharacter.instance != null)
            {
                returnCharacters.Add(PlayerCharacter.instance);
            }

            return returnCharacters;
        }

        /// <summary>
        /// Shared scratch buffer for AI broadcasts, sized by GarratoGame.maxCharacters. Filling it
        /// from more characters than that throws.
        /// </summary>
        CharacterBase[] aiCharBuffer = new CharacterBase[GarratoGame.maxCharacters];

        /// <summary>
        /// List.CopyTo throws if the buffer is shorter than the list. The player is added only when
        /// a slot is left after the copy.
        /// </summary>
        public int GetCharactersNonAloc(CharacterBase[] characterBuffer, bool playerIncluded = true)
        {
            var currentCount = characters.Count;

            characters.CopyTo(characterBuffer);

            if (playerIncluded && characterBuffer.Length > currentCount && PlayerCharacter.instance != null)
            {
                characterBuffer[currentCount] = PlayerCharacter.instance;
                currentCount++;
            }

            return currentCount;
        }

        public CharacterBase GetNearestCharacter(Vector3 point, bool playerIncluded = true)
        {
            // -1 marks that no candidate has been found yet, since real distances are never
            // negative.
            float nearestDist = -1;
            CharacterBase nearest = null;

            foreach (var c in characters)
            {
                if(c == null)
                {
                    continue;
                }

                var dist = Vector3.Distance(point, c.transform.position);

                // The strict less-than keeps the earlier character when two are equally near.
                if (nearestDist == -1 || dist < nearestDist)
                {
                    nearestDist = dist;
                    nearest = c;
                }
            }

            if (playerIncluded && PlayerCharacter.instance != null)
            {
                var dist = Vector3.Distance(point, PlayerCharacter.instance.transform.position);

                // The player wins only when strictly nearer, or when no registered character was
                // found.
                if (nearestDist == -1 || dist < nearestDist)
                {
                    return PlayerCharacter.instance;
                }
            }

            return nearest;
        }

        public List<CharacterBase> GetCharactersInVolume(Vector3 center, Vector3 size, bool playerIncluded = true)
        {
            var chars = new List<CharacterBase>();

            // Axis-aligned box: a point is inside when it lies within half of size from center on
            // every axis. For example, size (4,2,4) around the origin spans -2 to 2 on x and z and
            // -1 to 1 on y.
            var b = new Bounds(center, size);

            foreach (var c in characters)
            {
                if(c == null)
                {
                    continue;
                }

                if (b.Contains(c.transform.position))
                {
                    chars.Add(c);
                }
            }

            if (playerIncluded && 
                PlayerCharacter.instance != null && 
                b.Contains(PlayerCharacter.instance.transform.position))
            {
                chars.Add(PlayerCharacter.instance);
            }

            return chars;
        }

        /// <summary>
        /// Matches are written from index 0 and their count is returned; the buffer must be long
        /// enough for every match plus the player.
        /// </summary>
        public int GetCharactersInVolumeNonAloc(CharacterBase[] characterBuffer, Vector3 center, Vector3 size, bool playerIncluded = true)
        {
            var b = new Bounds(center, size);

            int index = 0;

            foreach (var c in characters)
            {
                if (c == null)
                {
                    continue;
                }

                if (b.Contains(c.transform.position))
                {
                    characterBuffer[index] = c;
                    index++;
                }
            }

            if (playerIncluded &&
                PlayerCharacter.instance != null &&
                b.Contains(PlayerCharacter.instance.transform.position))
            {
                characterBuffer[index] = PlayerCharacter.instance;
                index++;
            }

            return index;
        }

        /// <summary>
        /// Fills the buffer exactly as GetCharactersNonAloc does; no volume test is made.
        /// </summary>
        public int GetCharactersInVolumeNonAloc(CharacterBase[] characterBuffer, bool playerIncluded = true)
        {
            var currentCount = characters.Count;

            characters.CopyTo(characterBuffer);

            if (playerIncluded && characterBuffer.Length > currentCount && PlayerCharacter.instance != null)
            {
                characterBuffer[currentCount] = PlayerCharacter.instance;
                currentCount++;
            }

            return currentCount;
        }

        public List<CharacterBase> GetCharactersInArea(Vector3 center, float distance, bool playerIncluded = true)
        {
            var chars = new List<CharacterBase>();

            foreach (var c in characters)
            {
                if (c == null)
                {
                    continue;
                }

                // The test is inclusive, so a character exactly distance away is included.
                if(Vector3.Distance(center, c.transform.position) <= distance)
                {
                    chars.Add(c);
                }
            }

            if (playerIncluded &&
                PlayerCharacter.instance != null &&
                Vector3.Distance(center, PlayerCharacter.instance.transform.position) <= distance)
            {
                chars.Add(PlayerCharacter.instance);
            }

            return chars;
        }

        /// <summary>
        /// Uses the same filter as GetCharactersInArea but writes into the caller's buffer; entries
        /// past the returned count are whatever was there before.
        /// </summary>
        public int GetCharactersInAreaNonAloc(CharacterBase[] characterBuffer, Vector3 center, float distance, bool playerIncluded = true)
        {
            int count = 0;

            foreach (var c in characters)
            {
                if (c == null)
                {
                    continue;
                }

                if (Vector3.Distance(center, c.transform.position) <= distance)
                {
                    characterBuffer[count] = c;
                    count++;
                }
            }

            if (playerIncluded &&
                PlayerCharacter.instance != null &&
                Vector3.Distance(center, PlayerCharacter.instance.transform.position) <= distance)
            {
                characterBuffer[count] = PlayerCharacter.instance;
                count++;
            }
            
            return count;
        }

        /// <summary>
        /// Rebuilds the registry without null entries, keeping the order of the rest.
        /// </summary>
        void CleanCharacterList()
        {
            var newList = new List<CharacterBase>();

            foreach(var c in characters)
            {
                if (c == null)
                {
                    continue;
                }

                newList.Add(c);
            }

            characters = newList;
        }

        /// <summary>
        /// The radius is the strength scaled by the current map's hearing multiplier; for example,
        /// strength 10 with multiplier 1.5 gives 15.
        /// </summary>
        float AISoundToRadius(float strength)
        {
            strength *= WorldManager.instance.currentMap.mapSettings.aiHearingMultiplier;

            return strength;
        }

        public void PlayAISound(Vector3 position, float strength, CharacterBase owner, AIMessage data)
        {
            var radius = AISoundToRadius(strength);

            // The player is included by default, but only entries that are NonPlayerCharacter are
            // notified below.
            var count = GetCharactersInAreaNonAloc(aiCharBuffer, position, radius);

            DebugExtension.DebugCircle(position, Vector3.up, Color.black, radius);

            for (int i = 0; i < count; i++)
            {
                // The owner is skipped, so it never hears its own sound.
                if (owner != null && aiCharBuffer[i] == owner)
                {
                    continue;
                }

                var npc = aiCharBuffer[i] as NonPlayerCharacter;
                if (npc != null)
                {
                    // NPCs receive the raw strength, not the scaled radius.
                    npc.sensorsController.OnAISoundDetect(strength, position, owner, data);
                }
            }
        }


        public void SendVisualAIMessage(CharacterBase causer, Vector3 position, AIMessage data)
        {
            // The player is left out. Each remaining entry must pass its sensors' CanSeeLocation
            // check before it gets the message.
            var count = GetCharactersNonAloc(aiCharBuffer, false);

            for (int i = 0; i < count; i++)
            {
                if(causer != null && aiCharBuffer[i] == causer)
                {
                    continue;
                }

                var npc = (NonPlayerCharacter)aiCharBuffer[i];

                if (npc == null)
                    continue;

                if (npc.sensorsController.CanSeeLocation(position, false))
                {
                    npc.sensorsController.TriggerVisualMessage(causer, position, data);
                }
            }
        }
    }
}
