/*
 * Holds one faction's authored settings and its per-save runtime state: bounties, reputation and
 * free-form variables per character record, plus overrides of its relationships with other
 * factions. A save/load owner must call CreateState or LoadState before any runtime method,
 * because the state dictionaries are null until then. Writes to bounty and reputation are gated by
 * enableBounty and enableReputation. Reads never create entries, while writes add an entry for a
 * record the first time it is touched. Changes that affect the player send a bounty or
 * PlayerFactionChangedMessage notification.
 */
using Garrato;
using Garrato.RecordSystem;
using Garrato.UI;
using NodeCanvas.Framework;
using NodeCanvas.Tasks.Actions;
using NodeCanvas.Tasks.Conditions;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    /// <summary>
    /// Asset type created from the editor menu; each instance is one faction, and its runtime
    /// dictionaries live on the asset object itself.
    /// </summary>
    [CreateAssetMenu(menuName = "Garrato/Faction/Faction Asset")]
    public class Faction : ScriptableObject
    {
        public string id;
        public string title;
        public string description;
        public Sprite icon;

        public bool alliable;

        /// <summary>
        /// Gates AddRelationshipMod, RemoveRelationshipMod and AddRelationship; when false they
        /// return without touching state.
        /// </summary>
        public bool enableReputation;

        /// <summary>
        /// Gates SetBounty, AddBounty and SetLastBountyRefusal, but not SetPlayerBounty or any of
        /// the getters.
        /// </summary>
        public bool enableBounty;

        public bool canBeDisguised;

        /// <summary>
        /// Entries are searched in order by HasAutoAddFaction, and the first entry for a faction
        /// wins.
        /// </summary>
        public List<AutoAddFaction> autoAddFactions;

        /// <summary>
        /// Authored default relationships toward other factions; runtime overrides in
        /// modifiedFactionRelationships take precedence over these.
        /// </summary>
        [SerializeField]
        List<InterFactionRelationship> interFactionRelationships = new List<InterFactionRelationship>();

        /// <summary>
        /// Reputation of one character record with this faction: a permanent base value plus named,
        /// optionally expiring modifiers.
        /// </summary>
        [Serializable]
        public class FactionRelationshipState
        {
            [SerializeField]
            float baseRelationship;

            /// <summary>
            /// Sums the base value and every modifier that has not expired at the current world
            /// date. Example: base 1, a +0.5 mod with filter -1 and a +1 mod expiring at 10, read
            /// at world date 12, gives 1.5.
            /// </summary>
            public float GetRelationship()
            {
                float sum = baseRelationship;
                foreach (var item in relationshipMods)
                {
                    // A filter of -1 means the modifier never expires; otherwise it still counts
                    // while the world date has not passed it.
                    if (item.Value.expirationTimeFilter == -1 || item.Value.expirationTimeFilter >= TimeManager.Instance.GetWorldDateFloat())
                    {
                        sum += item.Value.relationship;
                    }
                }
                return sum;

            }

            public void AddBaseRelationship(float relationship)
            {
                baseRelationship += relationship;
            }


            /// <summary>
            /// A named reputation adjustment; the default filter of -1 makes it permanent.
            /// </summary>
            [Serializable]
            public class RelationshipMod
            {
                public float relationship;
                public double expirationTimeFilter = -1;
            }

            /// <summary>
            /// Keyed by modifier ID, so each ID can be present once per record.
            /// </summary>
            public Dictionary<string, RelationshipMod> relationshipMods = new Dictionary<string, RelationshipMod>();
        }

        [Serializable]
        public class BountyState
        {
            public int bounty;
            /// <summary>
            /// -1 means no refusal has been recorded; GetLastBountyRefusal returns the same value
            /// when the record has no state.
            /// </summary>
            public double lastRefusalTime = -1;
        }


        
        /// <summary>
        /// Runtime reputation per character record, filled lazily by GetRelationshipState.
        /// </summary>
        Dictionary<RecordReference, FactionRelationshipState> characterRelationships;

        Dictionary<RecordReference, BountyState> characterBounties;

        /// <summary>
        /// Free-form per-record values read and written through GetVariable and SetVariable.
        /// </summary>
        Dictionary<RecordReference, Dictionary<string, object>> variables;

        /// <summary>
        /// Runtime overrides keyed by the other faction; GetInterFactionRelationship checks these
        /// before the authored list.
        /// </summary>
        Dictionary<Faction, InterFactionRelationship> modifiedFactionRelationships;

        /// <summary>
        /// Hashes of bounty changes already applied, so a nonzero hash changes a bounty only once;
        /// the list is not saved, and CreateState and LoadState both clear it.
        /// </summary>
        List<int> usedBountyHashes = new List<int>();

        [Serializable]
        public class AutoAddFaction
        {
            public Faction faction;
            /// <summary>
            /// Read by HasAutoAddFaction and handed back through its out parameter.
            /// </summary>
            public bool removeOnRemoveFaction = true;
        }


        /// <summary>
        /// Maps a reputation value to a label on whole-number bands. Example: -2.5 is Hated, -1 is
        /// Disliked, 0.9 is Neutral, 1 is Accepted, and 3 or more is Idolized.
        /// </summary>
        public static string GetFactionReputationString(float relationshipValue)
        {
            if (relationshipValue <= -3)
            {
                return "Vilified";
            }

            if (relationshipValue <= -2)
            {
                return "Hated";
            }

            if (relationshipValue <= -1)
            {
                return "Disliked";
            }

            if (relationshipValue < 1)
            {
                return "Neutral";
            }

            if (relationshipValue < 2)
            {
                return "Accepted";
            }

            if (relationshipValue < 3)
            {
                return "Liked";
            }

            if (relationshipValue >= 3)
            {
                return "Idolized";
            }

            // Reached only for NaN, since every comparison with NaN is false.
            return null;
        }


        /// <summary>
        /// Starts a new game's state with empty containers; it must run before any bounty,
        /// reputation or variable call.
        /// </summary>
        public void CreateState()
        {
            characterRelationships = new Dictionary<RecordReference, FactionRelationshipState>();
            characterBounties = new Dictionary<RecordReference, BountyState>();
            variables = new Dictionary<RecordReference, Dictionary<string, object>>();
            modifiedFactionRelationships = new Dictionary<Faction, InterFactionRelationship>();
            usedBountyHashes = new List<int>();
        }

        /// <summary>
        /// Adopts the saved dictionaries as they are, so the faction and the FactionState share the
        /// same instances.
        /// </summary>
        public void LoadState(FactionState state)
        {
            modifiedFactionRelationships = state.modifiedFactionRelationships;
            characterRelationships = state.characterRelationships;
            characterBounties = state.characterBounties;
            variables = state.variables;
            usedBountyHashes = new List<int>();
        }

        /// <summary>
        /// Packs the live dictionaries without copying them; used-bounty hashes are left out of the
        /// save.
        /// </summary>
        public FactionState SaveState()
        {
            return new FactionState()
            {
                modifiedFactionRelationships = modifiedFactionRelationships,
                characterRelationships = characterRelationships,
                characterBounties = characterBounties,
                variables = variables
            };
        }

        /// <summary>
        /// Save payload for one faction. FactionManager stores these keyed by the faction asset.
        /// </summary>
        [Serializable]
        public class FactionState
        {
            public Dictionary<RecordReference, FactionRelationshipState> characterRelationships;
            public Dictionary<RecordReference, BountyState> characterBounties;
            public Dictionary<RecordReference, Dictionary<string, object>> variables;

            public Dictionary<Faction, InterFactionRelationship> modifiedFactionRelationships;
        }


        /// <summary>
        /// Returns overrides first, then the authored entries for factions that have no override,
        /// so each overridden faction appears once, with its runtime value.
        /// </summary>
        public List<InterFactionRelationship> GetAllInterFactionRelationships()
        {
            List<InterFactionRelationship> relationships = new List<InterFactionRelationship>();
            List<Faction> modifiedFactions = new List<Faction>();

            foreach (var item in modifiedFactionRelationships)
            {
                relationships.Add(item.Value);
                modifiedFactions.Add(item.Key);
            }

            foreach (var item in interFactionRelationships)
            {
                if (!modifiedFactions.Contains(item.faction))
                {
                    relationships.Add(item);
                }
            }
            return relationships;
        }

        /// <summary>
        /// Returns 0 for a null record or a record with no bounty state, without creating state.
        /// </summary>
        public int GetBounty(CharacterRecord record)
        {
            if (record == null)
            {
                return 0;
            }

            return GetBountyState(record.GetReference(), false)?.bounty ?? 0;
        }

        public int GetBounty(RecordReference recordReference)
        {
            if (recordReference == null)
            {
                return 0;
            }

            return GetBountyState(recordReference, false)?.bounty ?? 0;
        }

        /// <summary>
        /// Replaces the bounty. A nonzero bountyHash that was already used makes the call do
        /// nothing, while hash 0 always applies.
        /// </summary>
        public void SetBounty(CharacterRecord record, int bounty, int bountyHash = 0)
        {
            if (record == null)
            {
                return;
            }

            if (!enableBounty)
            {
                return;
            }

            if (bountyHash != 0 && usedBountyHashes.Contains(bountyHash))
            {
                return;
            }

            var state = GetBountyState(record.GetReference());
            state.bounty = bounty;
            // Hash 0 is recorded too, but the check above never skips a call whose hash is 0.
            usedBountyHashes.Add(bountyHash);

            // Only a spawned player character triggers the UI notification, which carries the
            // absolute value with isSet true.
            if (record.SpawnedCharacter is PlayerCharacter)
            {
                MessagingSystem.SendLegacyMessage(new BountyChangeMessage()
                {
                    bounty = bounty,
                    faction = this,
                    isSet = true
                });
            }
        }

        /// <summary>
        /// Adds to the bounty, creating state at 0 first if needed. Duplicate nonzero hashes are
        /// ignored in the same way as in SetBounty.
        /// </summary>
        public void AddBounty(CharacterRecord record, int bountyAdd, int bountyHash = 0)
        {
            if (record == null)
            {
                return;
            }

            if (!enableBounty)
            {
                return;
            }

            if (bountyHash != 0 && usedBountyHashes.Contains(bountyHash))
            {
                return;
            }

            var state = GetBountyState(record.GetReference());
            state.bounty += bountyAdd;
            usedBountyHashes.Add(bountyHash);

            // The message carries the change, not the total, and is sent only for a nonzero change
            // on a spawned player.
            if (bountyAdd != 0 && record.SpawnedCharacter is PlayerCharacter)
            {
                MessagingSystem.SendLegacyMessage(new BountyChangeMessage()
                {
                    bounty = bountyAdd,
                    faction = this,
                    isSet = false
                });
            }
        }

        public double GetLastBountyRefusal(CharacterRecord record)
        {
            if (record == null)
            {
                return -1;
            }

            return GetBountyState(record.GetReference(), false)?.lastRefusalTime ?? -1;
        }

        /// <summary>
        /// Creates bounty state if needed, so the refusal time is kept even while the bounty is 0.
        /// </summary>
        public void SetLastBountyRefusal(CharacterRecord record, double bountyRefusalTime)
        {
            if (record == null)
            {
                return;
            }

            if (!enableBounty)
            {
                return;
            }

            BountyState state = GetBountyState(record.GetReference());
            state.lastRefusalTime = bountyRefusalTime;
        }

        /// <summary>
        /// Readers pass autoCreate false so that queries never add entries. Requires CreateState or
        /// LoadState to have run first, because characterBounties starts as null.
        /// </summary>
        BountyState GetBountyState(RecordReference recordReference, bool autoCreate = true)
        {
            if (characterBounties.ContainsKey(recordReference))
            {
                return characterBounties[recordReference];
            }

            if (autoCreate)
            {
                var neoState = new BountyState();
                characterBounties[recordReference] = neoState;
                return neoState;
            }

            return null;
        }

        /// <summary>
        /// Returns null when there is no variable store, the character has no data, or the key is
        /// absent.
        /// </summary>
        public object GetVariable(CharacterBase character, string data_id)
        {
            if (variables == null)
            {
                return null;
            }

            var characterData = GetCharacterData(character);
            if (characterData == null)
            {
                return null;
            }

            if (!characterData.ContainsKey(data_id))
            {
                return null;
            }

            return characterData[data_id];
        }

        /// <summary>
        /// Typed read that returns default(T) in the same absent cases and logs an error when the
        /// stored value is not a T.
        /// </summary>
        public T GetVariable<T>(CharacterBase character, string data_id)
        {
            if (variables == null)
            {
                return default;
            }

            var characterData = GetCharacterData(character);
            if (characterData == null)
            {
                return default;
            }

            if (!characterData.ContainsKey(data_id))
            {
                return default;
            }

            if (characterData[data_id] is T castVal)
            {
                return castVal;
            }

            Debug.LogError("Trying to get faction variable of type " + typeof(T).Name + " and of ID " + data_id);
            return default;
        }

        /// <summary>
        /// Creates the store and the character's entry on first write, keyed by the character's
        /// record reference, then overwrites any existing value.
        /// </summary>
        public void SetVariable(CharacterBase character, string data_id, object data_value)
        {
            if (variables == null)
            {
                variables = new Dictionary<RecordReference, Dictionary<string, object>>();
            }

            var characterData = GetCharacterData(character);
            if (characterData == null)
            {
                characterData = new Dictionary<string, object>();
                variables[character.Record.GetReference()] = characterData;
            }

            characterData[data_id] = data_value;
        }


        /// <summary>
        /// Matches by the live spawned character of each stored record through a linear scan, so a
        /// character whose record has no spawned match returns null.
        /// </summary>
        Dictionary<string, object> GetCharacterData(CharacterBase character)
        {
            foreach (var item in variables)
            {
                if (item.Key.GetRecord<CharacterRecord>()?.SpawnedCharacter == character)
                {
                    return item.Value;
                }
            }

            return null;

        }

        /// <summary>
        /// Reports whether the faction is listed for auto-adding and passes back its removal flag;
        /// when it is not listed, the out value is false.
        /// </summary>
        public bool HasAutoAddFaction(Faction faction, out bool removeOnRemoveSelf)
        {
            foreach (var item in autoAddFactions)
            {
                if (item.faction == faction)
                {
                    removeOnRemoveSelf = item.removeOnRemoveFaction;
                    return true;
                }
            }
            removeOnRemoveSelf = false;
            return false;
        }

        /// <summary>
        /// Adds a permanent named modifier; an ID that already exists is ignored, not updated.
        /// </summary>
        public void AddRelationshipMod(CharacterRecord target, string modID, float relationshipAdd)
        {
            if (target == null)
            {
                return;
            }

            if (!enableReputation)
            {
                return;
            }

            var state = GetRelationshipState(target);
            if (state.relationshipMods.ContainsKey(modID))
            {
                // Not allowed to overwrite relationship mod since we can just use remove/re-add.
                return;
            }

            FactionRelationshipState.RelationshipMod mod = new FactionRelationshipState.RelationshipMod();
            mod.relationship = relationshipAdd;

            state.relationshipMods.Add(modID, mod);

            // Only PlayerRecord targets notify listeners, unlike bounty messages, which test the
            // spawned character.
            if (target is PlayerRecord)
            {
                MessagingSystem.SendMessage(typeof(PlayerFactionChangedMessage), this);
            }
        }

        /// <summary>
        /// Same as the float overload, but stores the given mod object, so its expiration filter is
        /// kept.
        /// </summary>
        public void AddRelationshipMod(CharacterRecord target, string modID, FactionRelationshipState.RelationshipMod mod)
        {
            if (target == null)
            {
                return;
            }

            if (!enableReputation)
            {
                return;
            }

            var state = GetRelationshipState(target);
            if (state.relationshipMods.ContainsKey(modID))
            {
                // Not allowed to overwrite relationship mod since we can just use remove/re-add.
                return;
            }

            state.relationshipMods.Add(modID, mod);

            if (target is PlayerRecord)
            {
                MessagingSystem.SendMessage(typeof(PlayerFactionChangedMessage), this);
            }
        }

        /// <summary>
        /// Does nothing for an unknown ID, though it still creates an empty state for a record that
        /// had none. Listeners are notified only when a modifier was removed.
        /// </summary>
        public void RemoveRelationshipMod(CharacterRecord target, string modID)
        {
            if (target == null)
            {
                return;
            }

            if (!enableReputation)
            {
                return;
            }

            var state = GetRelationshipState(target);
            if (state.relationshipMods.ContainsKey(modID))
            {
                state.relationshipMods.Remove(modID);

                if (target is PlayerRecord)
                {
                    MessagingSystem.SendMessage(typeof(PlayerFactionChangedMessage), this);
                }
            }
        }

        /// <summary>
        /// Changes the permanent base value, which no modifier removal undoes. mute suppresses the
        /// player notification.
        /// </summary>
        public void AddRelationship(CharacterRecord target, float amount, bool mute = false)
        {
            if (!enableReputation)
            {
                return;
            }

            var state = GetRelationshipState(target);
            state.AddBaseRelationship(amount);

            if (target is PlayerRecord && !mute)
            {
                MessagingSystem.SendMessage(typeof(PlayerFactionChangedMessage), this);
            }
        }


        /// <summary>
        /// Returns 0 for a record with no reputation state, without creating one.
        /// </summary>
        public float GetRelationship(CharacterRecord target)
        {
            return GetRelationshipState(target, false)?.GetRelationship() ?? 0;
        }

        /// <summary>
        /// Computes exactly what GetRelationship(CharacterRecord) computes.
        /// </summary>
        public float GetInterCharacterRelationship(CharacterRecord target)
        {
            return GetRelationshipState(target, false)?.GetRelationship() ?? 0;
        }

        /// <summary>
        /// Returns null both for this faction itself and for factions with no relationship, so
        /// callers can tell 'none' apart from 0.
        /// </summary>
        public float? GetRelationship(Faction faction)
        {
            if (faction == this)
            {
                return null;
            }

            if (GetInterFactionRelationship(faction) != null)
            {
                return GetInterFactionRelationship(faction).relationship;
            }

            return null;
        }

        /// <summary>
        /// Sums the relationships with each listed faction, skipping this faction and any without a
        /// relationship. Example: values 2 and -1 plus this faction give 1.
        /// </summary>
        public float GetRelationship(Faction[] factions)
        {
            float rel = 0;
            foreach (var item in factions)
            {
                if (item == this)
                {
                    continue;
                }

                if (GetInterFactionRelationship(item) != null)
                {
                    rel += GetInterFactionRelationship(item).relationship;
                }
            }

            return rel;
        }

        /// <summary>
        /// Returns null for a null record. With autoCreate true, an unseen record gets a state
        /// whose base relationship is 0.
        /// </summary>
        FactionRelationshipState GetRelationshipState(CharacterRecord record, bool autoCreate = true)
        {
            if (record == null)
            {
                return null;
            }
            var recordReference = record.GetReference();
            if (characterRelationships.ContainsKey(recordReference))
            {
                return characterRelationships[recordReference];
            }

            if (autoCreate)
            {
                var neoState = new FactionRelationshipState();
                characterRelationships[recordReference] = neoState;
                return neoState;
            }

            return null;
        }

        /// <summary>
        /// A runtime override wins over the authored list; null entries in the authored list are
        /// skipped.
        /// </summary>
        public InterFactionRelationship GetInterFactionRelationship(Faction faction)
        {
            if (modifiedFactionRelationships.ContainsKey(faction))
            {
                return modifiedFactionRelationships[faction];
            }

            foreach (var item in interFactionRelationships)
            {
                if (item != null && item.faction == faction)
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// The override map always ends up holding a new object with the given value, replacing any
        /// earlier entry for that faction.
        /// </summary>
        public void SetInterfactionRelationship(Faction faction, float value)
        {
            if (modifiedFactionRelationships.ContainsKey(faction))
            {
                modifiedFactionRelationships[faction].relationship = value;
            }
            // Has to set because nullable values can't be edited in a dict like that?
            InterFactionRelationship data = new InterFactionRelationship();

            data.faction = faction;
            data.relationship = value;
            modifiedFactionRelationships[faction] = data;

        }

        /// <summary>
        /// Returns the live dictionary, so changes made by the caller alter this faction's state
        /// and what gets saved.
        /// </summary>
        public Dictionary<Faction, InterFactionRelationship> GetModifiedInterfactionRelationships()
        {
            return modifiedFactionRelationships;
        }

        /// <summary>
        /// Writes the player's bounty directly, without checking enableBounty or a hash and without
        /// sending a message; outside play mode it does nothing.
        /// </summary>
        public void SetPlayerBounty(int value)
        {
            if (Application.isPlaying)
            {
                var playerRecord = PlayerCharacter.instance.Record.GetReference();
                if (characterBounties.TryGetValue(playerRecord, out var bountyState))
                {
                    bountyState.bounty = value;
                }
                else
                {
                    bountyState = new BountyState();
                    bountyState.bounty = value;
                    characterBounties[playerRecord] = bountyState;
                }
            }
        }
    }
}
