/*
 * Keeps one character's social standing: its faction memberships, per-target relationship states
 * with their mods, companions, an optional overriding character and a flip flag, and turns them
 * into one relationship score. CreateState or LoadState must run before any other call, because
 * the constructor only builds the three modifier stacks and leaves the collections and the
 * override reference null. CalculateRelationship first resolves the flip flag and any overriders
 * by recursing into another character's controller. It then adds the stored per-target value to
 * disguise-scaled inter-faction values, running each stage through its EventStack. Most changes
 * broadcast a RelationshipUpdateMessage with the owning character.
 */
using RG.ImGui;
using System.Collections.Generic;
using Garrato;
using Garrato.RecordSystem;
using UnityEngine;

namespace Garrato
{
  /// <summary>
  /// a technically "optional" system that if ommited just wont have npc to npc relationships.
  /// in the failable case its just initialized as null in the character base.
  /// the rational is that the entire relationship system is building on characters also so it itself acts as sort of a module on top of the normal module system.
  /// this can be discussed if some other solution is better.
  ///
  /// the relationship system has the concept of faction relationship overriders to allow for relationships that are unlikely to need to change.
  /// for example a "Khajiit vs Humans" relationship overrider. THis saves storing an infinite situational matrix per character.
  ///
  /// This means that every character has a list of factions that override a single faction relationship.
  /// then for important/player characters there are additional relationship systems for per character relationship adjustments.
  /// these can override or just stack on top of the faction relationship -
  /// the important/player character storage should then override existing relationships.
  /// </summary>
  public class CharacterRelationshipController
  {
    public const int RELATIONSHIP_ATTACK = -3;
    public const int RELATIONSHIP_ATTACK_SAVEFRIEND = -5;
    public const int BOUNTY_REMEMBER = 500;

    /// <summary>
    /// Each RunStack takes a value and a key and returns the adjusted value. CalculateRelationship
    /// runs the character stack on the stored per-target value, the faction stack on each
    /// inter-faction value keyed by this character's own faction, and the final stack on the total.
    /// </summary>
    public EventStack<float, CharacterBase> ModifyCharacterRelationship;
    public EventStack<float, Faction> ModifyFactionRelationship;
    public EventStack<float, CharacterBase> ModifyFinalRelationship;

    private CharacterBase character;
    private CharacterData characterData;
    /// <summary>
    /// Keyed by the other character's record reference. GetRelationshipState creates entries on
    /// demand, so any write about a target adds an entry for it.
    /// </summary>
    private Dictionary<RecordReference, CharacterRelationshipState> characterRelationships;
    private List<Faction> factions;
    /// <summary>
    /// Maps each companion's record to its type. Each entry added through AddCompanion also holds
    /// subscriptions to that record's spawn, despawn and death events.
    /// </summary>
    private Dictionary<RecordReference, CompanionType> companions;
    public List<Faction> Factions { get { return factions; } }
    /// <summary>
    /// Reads through relationshipOverride, which stays null until CreateState or LoadState runs.
    /// </summary>
    public CharacterRecord Overrider { get { return relationshipOverride.Record; } }

    public Dictionary<RecordReference, CompanionType> Companions
    {
      get
      {
        return companions;
      }
    }

    public System.Action<CharacterRecord> OnAddCompanion;
    public System.Action<CharacterRecord> OnRemoveCompanion;
    public System.Action<CharacterBase> OnCompanionSpawnEvent;
    public System.Action<CharacterBase> OnCompanionDespawnEvent;
    public System.Action<CharacterBase> OnCompanionDeathEvent;

    private CachedRecordReference<CharacterRecord> relationshipOverride;
    /// <summary>
    /// When this is set on this character but not on the target, CalculateRelationship returns the
    /// target's view of this character instead of its own.
    /// </summary>
    private bool flipRelationshipCheck = false;

    public CharacterRelationshipController(CharacterBase character)
    {
      this.character = character;
      this.characterData = character.characterData;
      ModifyCharacterRelationship = new EventStack<float, CharacterBase>();
      ModifyFactionRelationship = new EventStack<float, Faction>();
      ModifyFinalRelationship = new EventStack<float, CharacterBase>();
    }

    /// <summary>
    /// Fills the faction list from the starting factions and then from each module's factions.
    /// AddToFaction drops nulls and duplicates, pulls in auto-added factions and broadcasts one
    /// update message per faction it adds.
    /// </summary>
    public void CreateState()
    {
      factions = new List<Faction>();
      characterRelationships = new Dictionary<RecordReference, CharacterRelationshipState>();
      relationshipOverride = new CachedRecordReference<CharacterRecord>();
      companions = new Dictionary<RecordReference, CompanionType>();
      foreach (Faction faction in characterData.startingFactions.Get())
      {
        if (faction != null)
        {
          AddToFaction(faction);
        }
      }
      foreach (CharacterModule module in characterData.modules.Get())
      {
        foreach (Faction faction in module.factions.Get())
        {
          if (faction != null)
          {
            AddToFaction(faction);
          }
        }
      }
    }

    /// <summary>
    /// Copies the snapshot's lists and dictionaries into new containers, so later changes don't
    /// alter the snapshot's own collections. Null collections become empty ones.
    /// </summary>
    public void LoadState(CharacterRelationshipControllerState state)
    {
      relationshipOverride = new CachedRecordReference<CharacterRecord>(state.relationshipOverride);

      if (state.factions != null)
      {
        factions = new List<Faction>(state.factions);
      }
      else
      {
        factions = new List<Faction>();
      }

      if (state.relationships != null)
      {
        characterRelationships = new Dictionary<RecordReference, CharacterRelationshipState>(state.relationships);
      }
      else
      {
        characterRelationships = new Dictionary<RecordReference, CharacterRelationshipState>();
      }

      // Companions are added again one by one rather than copied, so AddCompanion resubscribes to
      // each record's events. Entries whose record no longer resolves are dropped.
      companions = new Dictionary<RecordReference, CompanionType>();
      if (state.companions != null)
      {
        foreach (var companion in state.companions)
        {
          var record = companion.Key.GetRecord<CharacterRecord>();
          if (record != null)
          {
            AddCompanion(record, companion.Value);
          }
        }
      }

      this.flipRelationshipCheck = state.flipRelationshipCheck;
    }

    /// <summary>
    /// Copies every collection into a new state. With SaveReason.Loading it also removes the mods
    /// that ShouldStripFromStateData flags, which are those marked not to save on unload and those
    /// whose expiration has passed.
    /// </summary>
    public CharacterRelationshipControllerState SaveState(SaveReason saveReason)
    {
      CharacterRelationshipControllerState state = new CharacterRelationshipControllerState();
      state.factions = new List<Faction>(factions);
      state.relationships = new Dictionary<RecordReference, CharacterRelationshipState>(characterRelationships);
      state.companions = new Dictionary<RecordReference, CompanionType>(companions);
      state.relationshipOverride = relationshipOverride.GetReference();
      state.flipRelationshipCheck = flipRelationshipCheck;

      if (saveReason == SaveReason.Loading)
      {
        foreach (var relationship in state.relationships)
        {
          // Keys are gathered first and removed afterwards, because removing from a Dictionary
          // while enumerating it throws.
          List<string> removeMods = new List<string>();
          foreach (var mod in relationship.Value.relationshipMods)
          {
            if (mod.Value.ShouldStripFromStateData(relationship.Key))
            {
              removeMods.Add(mod.Key);
            }
          }

          foreach (var remove in removeMods)
          {
            relationship.Value.relationshipMods.Remove(remove);
          }
        }
      }

      return state;
    }

    /// <summary>
    /// Copies only factions and per-target relationships, leaving companions, the overrider and the
    /// flip flag as they were. The new dictionary holds the same CharacterRelationshipState objects
    /// as the other controller.
    /// </summary>
    public void CopyFrom(CharacterRelationshipController otherController)
    {
      this.factions = new List<Faction>(otherController.factions);
      this.characterRelationships = new Dictionary<RecordReference, CharacterRelationshipState>(otherController.characterRelationships);
    }

    /// <summary>
    /// Counts only companions of the given type whose NPC record resolves and has a non-null
    /// Character. One such companion is enough to return true.
    /// </summary>
    public bool IsCompanionTypeCapped(CompanionType type)
    {
      int typeCount = 0;
      foreach (var compRecord in companions)
      {
        NPCRecord companion = compRecord.Key.GetRecord<NPCRecord>();
        if (companion == null || companion.Character == null)
        {
          continue;
        }

        if (type == compRecord.Value)
        {
          typeCount++;
        }
      }

      return typeCount >= 1;
    }

    /// <summary>
    /// The key check stops a second set of event subscriptions and a duplicate-key exception when
    /// the same record is added twice.
    /// </summary>
    public void AddCompanion(CharacterRecord companion, CompanionType type)
    {
      RecordReference record = companion.GetReference();
      if (!companions.ContainsKey(record))
      {
        companion.OnCharacterSpawn += OnCompanionSpawn;
        companion.OnCharacterDespawn += OnCompanionDespawn;
        companion.OnCharacterDeath += OnCompanionDeath;
        companions.Add(record, type);
        OnAddCompanion?.Invoke(companion);
      }
    }

    public void RemoveCompanion(CharacterRecord companion)
    {

      RecordReference record = companion.GetReference();
      if (companions.ContainsKey(record))
      {
        companion.OnCharacterSpawn -= OnCompanionSpawn;
        companion.OnCharacterDespawn -= OnCompanionDespawn;
        companion.OnCharacterDeath -= OnCompanionDeath;
        companions.Remove(record);
        OnRemoveCompanion?.Invoke(companion);
      }
    }

    private void OnCompanionSpawn(CharacterBase character)
    {
      OnCompanionSpawnEvent?.Invoke(character);
    }

    /// <summary>
    /// Raises the outward event first, then removes the companion, which also unsubscribes these
    /// handlers. A companion that despawns must be added again to be tracked.
    /// </summary>
    private void OnCompanionDespawn(CharacterBase character)
    {
      OnCompanionDespawnEvent?.Invoke(character);
      RemoveCompanion(character.Record);
    }

    private void OnCompanionDeath(CharacterBase character, DamageContext context)
    {
      OnCompanionDeathEvent?.Invoke(character);
      RemoveCompanion(character.Record);
    }

    /// <summary>
    /// Writes to each of this character's bounty-enabled factions that the target does not belong
    /// to, so a faction never records a bounty against its own members. A null target does nothing.
    /// </summary>
    public void SetBounty(CharacterBase target, int bounty, int bountyHash = 0)
    {
      if (target == null)
      {
        return;
      }

      foreach (Faction faction in Factions)
      {
        if (faction.enableBounty && !target.Relationships.Factions.Contains(faction))
        {
          faction.SetBounty(target.Record, bounty, bountyHash);
        }
      }
    }

    public void AddBounty(CharacterBase target, int bountyAdd, int bountyHash = 0)
    {
      if (target == null)
      {
        return;
      }

      foreach (Faction faction in Factions)
      {
        if (faction.enableBounty && !target.Relationships.Factions.Contains(faction))
        {
          faction.AddBounty(target.Record, bountyAdd, bountyHash);
        }
      }
    }

    /// <summary>
    /// Sums over the same factions that SetBounty writes to. For example, bounties of 100 and 250
    /// in two such factions give 350.
    /// </summary>
    public int GetBounty(CharacterBase target)
    {
      if (target == null)
      {
        return 0;
      }

      int bounty = 0;
      foreach (Faction faction in Factions)
      {
        if (faction.enableBounty && !target.Relationships.Factions.Contains(faction))
        {
          bounty += faction.GetBounty(target.Record);
        }
      }

      return bounty;
    }

    /// <summary>
    /// Returns the latest refusal time among factions where the target has a positive bounty, -1 if
    /// there is none, and 0 for a null target. Unlike GetBounty, it does not check enableBounty or
    /// the target's own memberships.
    /// </summary>
    public double GetLastRefusalTime(CharacterBase target)
    {
      if (target == null)
      {
        return 0;
      }

      double lastRefusal = -1;
      foreach (Faction faction in factions)
      {
        double factionRefusal = faction.GetLastBountyRefusal(target.Record);
        if (factionRefusal > lastRefusal && faction.GetBounty(target.Record) > 0)
        {
          lastRefusal = factionRefusal;
        }
      }

      return lastRefusal;
    }

    /// <summary>
    /// Writes the time to every faction of this character, without the bounty filters that
    /// SetBounty uses.
    /// </summary>
    public double SetLastRefusalTime(CharacterBase target, double worldtime)
    {
      if (target == null)
      {
        return 0;
      }

      double lastRefusal = -1;
      foreach (Faction faction in factions)
      {
        faction.SetLastBountyRefusal(target.Record, worldtime);
      }

      return lastRefusal;
    }

    public void RemoveFactionRelationshipMod(CharacterBase target, string id)
    {
      if (target == null)
      {
        return;
      }

      foreach (Faction faction in factions)
      {
        faction.RemoveRelationshipMod(target.Record, id);
      }
    }


    /// <summary>
    /// While an overrider is set, ModifyRelationshipWith and SetRelationshipWith do nothing for
    /// this character, and CalculateRelationship defers to the overrider's spawned character.
    /// </summary>
    public void SetOverrider(CharacterRecord record)
    {
      if (record != null)
        this.relationshipOverride.SetReference(record.GetReference());
      else
        this.relationshipOverride.SetReference(null);
    }

    public void SetFlipMode(bool flipRelationshipCheck)
    {
      this.flipRelationshipCheck = flipRelationshipCheck;
    }

    /// <summary>
    /// Stores the given list itself, not a copy, so later changes the caller makes to that list
    /// also change this character's factions.
    /// </summary>
    public void SetFactions(List<Faction> factions)
    {
      this.factions = factions;
    }

    /// <summary>
    /// Auto-add factions are added one level deep only. The auto-add lists of the factions added
    /// that way are not followed.
    /// </summary>
    public void AddToFaction(Faction faction)
    {
      if (faction == null || factions.Contains(faction))
      {
        return;
      }

      factions.Add(faction);

      foreach (var autoAdd in faction.autoAddFactions)
      {
        if (!factions.Contains(autoAdd.faction))
        {
          factions.Add(autoAdd.faction);
        }
      }

      MessagingSystem.SendMessage(typeof(RelationshipUpdateMessage), this.character);
    }

    /// <summary>
    /// An auto-added faction is removed only if its entry allows removal and no remaining faction
    /// still lists it. For example, if A and B both auto-add C, removing A keeps C while B remains.
    /// </summary>
    public void RemoveFromFaction(Faction faction)
    {
      if (faction == null || !factions.Contains(faction))
      {
        return;
      }

      factions.Remove(faction);

      foreach (var autoAdd in faction.autoAddFactions)
      {
        if (factions.Contains(autoAdd.faction) && autoAdd.removeOnRemoveFaction)
        {
          bool remove = true;
          foreach (var otherFaction in factions)
          {
            bool removeOnRemoveSelf;
            if (otherFaction.HasAutoAddFaction(autoAdd.faction, out removeOnRemoveSelf))
            {
              remove = false;
              break;
            }
          }

          if (remove)
          {
            factions.Remove(autoAdd.faction);
          }
        }
      }
      MessagingSystem.SendMessage(typeof(RelationshipUpdateMessage), this.character);
    }

    /// <summary>
    /// Snapshot that SaveState fills with copies of the live collections and that LoadState reads
    /// back.
    /// </summary>
    [System.Serializable]
    public class CharacterRelationshipControllerState
    {
      public List<Faction> factions;
      public RecordReference relationshipOverride;
      public Dictionary<RecordReference, CharacterRelationshipState> relationships;
      public Dictionary<RecordReference, CompanionType> companions;
      public bool flipRelationshipCheck;
    }

    /// <summary>
    /// Carries no data. The owning character is passed beside it to SendMessage.
    /// </summary>
    public class RelationshipUpdateMessage : IMessage
    {

      public RelationshipUpdateMessage()
      {
      }
    }

    /// <summary>
    /// Returns before changing anything, including the mirrored change, if either side has an
    /// overrider. With modOtherChar, the other side gets the same delta, and passing false back
    /// limits the recursion to one level.
    /// </summary>
    public void ModifyRelationshipWith(CharacterBase otherCharacter, float addValue, bool modOtherChar = false)
    {
      if (otherCharacter.Relationships.Overrider != null)
      {
        return;
      }

      if (this.Overrider != null)
      {
        return;
      }

      GetRelationshipState(otherCharacter.Record).AddBaseRelationship(addValue);

      MessagingSystem.SendMessage(typeof(RelationshipUpdateMessage), this.character);

      if (modOtherChar)
      {
        otherCharacter.Relationships.ModifyRelationshipWith(this.character, addValue, false);
      }
    }

    /// <summary>
    /// Uses the same guards and mirroring as ModifyRelationshipWith but replaces the base value
    /// instead of adding to it. Relationship mods stay in place.
    /// </summary>
    public void SetRelationshipWith(CharacterBase otherCharacter, float setValue, bool modOtherChar = false)
    {
      if (otherCharacter.Relationships.Overrider != null)
      {
        return;
      }

      if (this.Overrider != null)
      {
        return;
      }

      GetRelationshipState(otherCharacter.Record).SetBaseRelationship(setValue);

      MessagingSystem.SendMessage(typeof(RelationshipUpdateMessage), this.character);

      if (modOtherChar)
      {
        otherCharacter.Relationships.SetRelationshipWith(this.character, setValue, false);
      }
    }

    /// <summary>
    /// Chooses what AddRelationshipMod does when the mod ID already exists for the target: Skip
    /// keeps the old value, Override replaces it and Stack adds to it.
    /// </summary>
    public enum ModOverrideType
    {
      Skip,
      Override,
      Stack
    }
    /// <summary>
    /// For an existing ID only the value changes; saveStateOnUnload is kept and no update message
    /// is sent. For example, an existing mod of 2 given 3 becomes 5 with Stack, 3 with Override,
    /// and stays 2 with Skip.
    /// </summary>
    public void AddRelationshipMod(CharacterRecord target, string modID, float relationshipAdd, bool saveStateOnUnload = true, ModOverrideType overrideType = ModOverrideType.Skip)
    {
      if (target == null)
      {
        return;
      }

      CharacterRelationshipState state = GetRelationshipState(target);
      if (state.relationshipMods.ContainsKey(modID))
      {
        if (overrideType == ModOverrideType.Stack)
        {
          state.relationshipMods[modID].relationship += relationshipAdd;
        }
        else if (overrideType == ModOverrideType.Override)
        {
          state.relationshipMods[modID].relationship = relationshipAdd;
        }
        return;
      }

      CharacterRelationshipState.RelationshipMod mod = new CharacterRelationshipState.RelationshipMod();
      mod.relationship = relationshipAdd;
      mod.saveStateOnUnload = saveStateOnUnload;
      state.relationshipMods.Add(modID, mod);

      MessagingSystem.SendMessage(typeof(RelationshipUpdateMessage), this.character);
    }

    /// <summary>
    /// A new ID stores the passed mod object itself. For an existing ID only its relationship value
    /// is used, and the passed filters and expiration are ignored.
    /// </summary>
    public void AddRelationshipMod(CharacterRecord target, string modID, CharacterRelationshipState.RelationshipMod mod, ModOverrideType overrideType = ModOverrideType.Skip)
    {
      if (target == null)
      {
        return;
      }

      CharacterRelationshipState state = GetRelationshipState(target);
      if (state.relationshipMods.ContainsKey(modID))
      {
        if (overrideType == ModOverrideType.Stack)
        {
          state.relationshipMods[modID].relationship += mod.relationship;
        }
        else if (overrideType == ModOverrideType.Override)
        {
          state.relationshipMods[modID].relationship = mod.relationship;
        }
        return;
      }

      state.relationshipMods.Add(modID, mod);
      MessagingSystem.SendMessage(typeof(RelationshipUpdateMessage), this.character);
    }

    /// <summary>
    /// Creates an empty state for the target if none exists, and sends the update message whether
    /// or not the ID was present.
    /// </summary>
    public void RemoveRelationshipMod(CharacterRecord target, string modID)
    {
      if (target == null)
      {
        return;
      }

      var state = GetRelationshipState(target);
      if (state.relationshipMods.ContainsKey(modID))
      {
        state.relationshipMods.Remove(modID);
      }

      MessagingSystem.SendMessage(typeof(RelationshipUpdateMessage), this.character);
    }

    /// <summary>
    /// Adds 2 and truncates toward zero before the cast. For example, -2 gives 0, -2.5 also gives
    /// 0, 0.9 gives 2 and 1.5 gives 3, so the result depends on the enum's numeric values.
    /// </summary>
    public static RelationshipType GetRelationshipType(float level)
    {
      return (RelationshipType)((int)(level + 2));
    }

    /// <summary>
    /// Creates a state for the other character if needed. applyToOtherAlso mirrors the flag with
    /// false, so the call recurses only once.
    /// </summary>
    public void SetAllyPersonal(CharacterBase otherCharacter, bool isAlly, bool applyToOtherAlso = false)
    {
      if (otherCharacter == null)
      {
        return;
      }

      GetRelationshipState(otherCharacter.Record).isAlly = isAlly;
      if (applyToOtherAlso)
      {
        otherCharacter.Relationships.SetAllyPersonal(this.character, isAlly, false);
      }
    }

    /// <summary>
    /// Only reads, so a target with no stored state counts as not allied and no entry is created.
    /// </summary>
    public bool GetAllyPersonal(CharacterBase otherCharacter)
    {
      CharacterRelationshipState outState;
      if (characterRelationships.TryGetValue(otherCharacter.Record.GetReference(), out outState))
      {
        return outState.isAlly;
      }

      return false;
    }

    /// <summary>
    /// baseRelationOnly drops the faction part at this level only. Every recursive call made for
    /// the flip flag or an overrider passes false, so those calls include faction relationships.
    /// </summary>
    public float CalculateRelationship(CharacterBase target, bool baseRelationOnly = false)
    {
      if (target == null)
      {
        return 0;
      }

      // The target's own flip flag is false here, so the recursive call does not flip back.
      if (flipRelationshipCheck && !target.Relationships.flipRelationshipCheck)
      {
        return target.Relationships.CalculateRelationship(character, false);
      }

      // simple override of faction overrider
      if (Overrider != null && target.Relationships.Overrider != null)
      {
        // If an overrider's character is not spawned, the result is 0 rather than a fall back to
        // this character's own data.
        if (Overrider.SpawnedCharacter == null || target.Relationships.Overrider.SpawnedCharacter == null)
        {
          return 0;
        }

        return Overrider.SpawnedCharacter.Relationships.CalculateRelationship(target.Relationships.Overrider.SpawnedCharacter, false);
      }

      if (target.Relationships.Overrider != null)
      {
        if (target.Relationships.Overrider.SpawnedCharacter == null)
        {
          return 0;
        }

        return CalculateRelationship(target.Relationships.Overrider.SpawnedCharacter, false);
      }

      if (Overrider != null)
      {
        if (Overrider.SpawnedCharacter == null)
        {
          return 0;
        }

        return Overrider.SpawnedCharacter.Relationships.CalculateRelationship(target, false);
      }

      float finalRelationship = 0;
      CharacterRelationshipState characterRelationshipState;
      // A stored state gives its base value plus each mod that passes its expiration and faction
      // filters for this character. Without an entry the value starts at 0.
      if (characterRelationships.TryGetValue(target.Record.GetReference(), out characterRelationshipState))
      {
        finalRelationship = characterRelationshipState.GetRelationship(this.character.Record);
      }

      finalRelationship = ModifyCharacterRelationship.RunStack(finalRelationship, target);

      // Disguise is treated as a percentage: divided by 100, clamped to 0..1, then used to lerp
      // each faction value toward 0. For example, -4 with disguise 50 becomes -2, and a disguise
      // of 100 or more removes it entirely.
      float deguiseAmount = target.Stats.GetDisguiseAmount();
      // ignores faction based relationships if its baseRelationOnly
      float relationFactionState = 0;
      if (!baseRelationOnly)
      {
        foreach (Faction faction in factions)
        {
          // Only relationships toward factions the target belongs to count, and contributions from
          // several of this character's factions add up. The target faction's per-character
          // adjustment for the target is added before the faction stack runs.
          foreach (InterFactionRelationship externFaction in faction.GetAllInterFactionRelationships())
          {
            float externRelationship = externFaction.relationship;
            if (target.Relationships.factions.Contains(externFaction.faction))
            {
              externRelationship += externFaction.faction.GetInterCharacterRelationship(target.Record);

              float relationship = Mathf.Lerp(ModifyFactionRelationship.RunStack(externRelationship, faction), 0, Mathf.Clamp(deguiseAmount / 100f, 0, 1));

              relationFactionState += relationship;
            }

          }
        }
      }

      return ModifyFinalRelationship.RunStack(finalRelationship + relationFactionState, target);
    }

    /// <summary>
    /// True if this character's own stored state marks the other as an ally, or if both share any
    /// faction flagged alliable. The personal flag is read from this side only.
    /// </summary>
    public bool AreDirectAllies(CharacterBase character)
    {
      if (character == null)
      {
        return false;
      }

      CharacterRelationshipState state;
      if (characterRelationships.TryGetValue(character.Record.GetReference(), out state))
      {
        if (state.isAlly)
        {
          return true;
        }
      }

      foreach (Faction faction in factions)
      {
        if (character.Relationships.factions.Contains(faction))
        {
          if (faction.alliable)
          {
            //if target is an ally to my group
            return true;
          }
        }
      }

      return false;
    }

    /// <summary>
    /// With autoCreate true, a record with no state gets a new empty state that is stored and
    /// returned; with false it gives null. Every call shown uses the default, so every call can add
    /// an entry.
    /// </summary>
    private CharacterRelationshipState GetRelationshipState(CharacterRecord record, bool autoCreate = true)
    {
      RecordReference recordReference = record.GetReference();
      if (characterRelationships.ContainsKey(recordReference))
      {
        return characterRelationships[recordReference];
      }
      else if (autoCreate)
      {
        CharacterRelationshipState state = new CharacterRelationshipState();
        characterRelationships[recordReference] = state;
        return state;
      }

      return null;
    }
  }

  /// <summary>
  /// Per-target data held by one character: a base value set directly, plus named mods that are
  /// filtered at read time by expiration and the owner's factions.
  /// </summary>
  [System.Serializable]
  public class CharacterRelationshipState
  {
    [System.Serializable]
    public class RelationshipMod
    {
      public float relationship;
      /// <summary>
      /// -1 means no expiry. Any other value is compared with TimeManager's world date, and once
      /// the date passes it the mod stops counting and is stripped on the next loading save.
      /// </summary>
      public double expirationTimeFilter = -1;
      public List<Faction> blacklistFactions = new List<Faction>();
      public List<Faction> whitelistFactions = new List<Faction>();
      /// <summary>
      /// With false, a non-empty whitelist needs at least one of its factions on the owner. With
      /// true, the owner needs all of them. An empty list passes either way.
      /// </summary>
      public bool requireAllWhitelist = false;
      public bool saveStateOnUnload = true;

      public bool ShouldStripFromStateData(RecordReference owner)
      {
        if (!saveStateOnUnload)
        {
          return true;
        }

        if (expirationTimeFilter != -1 && expirationTimeFilter < TimeManager.Instance.GetWorldDateFloat())
        {
          return true;
        }

        return false;
      }
    }

    public bool isAlly;
    public Dictionary<string, RelationshipMod> relationshipMods = new Dictionary<string, RelationshipMod>();

    private CharacterRecord cachedCharacterRecord;

    /// <summary>
    /// The record is resolved on the first call and cached, so later calls ignore the reference
    /// passed in.
    /// </summary>
    public CharacterBase GetSpawnedCharacter(RecordReference reference)
    {
      if (cachedCharacterRecord == null)
      {
        cachedCharacterRecord = reference.GetRecord<CharacterRecord>();
      }

      return cachedCharacterRecord?.SpawnedCharacter;
    }
    /// <summary>
    /// Starts from the base value and adds each mod that is not expired, whose blacklist shares no
    /// faction with the owner, and whose whitelist passes. The owner's runtime factions are fetched
    /// at most once, and only when a mod has a list to check. For example, base 1 with a +2 mod
    /// that has no lists and a -3 mod that blacklists one of the owner's factions gives 3.
    /// </summary>
    public float GetRelationship(CharacterRecord owner)
    {
      List<Faction> ownerFactions = null;

      float finalValue = baseRelationship;
      foreach (var mod in relationshipMods)
      {
        if (mod.Value.expirationTimeFilter != -1 && mod.Value.expirationTimeFilter < TimeManager.Instance.GetWorldDateFloat())
        {
          continue;
        }

        // blacklist call
        bool badCheck = false;
        foreach (Faction faction in mod.Value.blacklistFactions)
        {
          if (ownerFactions == null)
          {
            ownerFactions = owner.GetFactionsRuntime();
          }

          if (ownerFactions.Contains(faction))
          {
            badCheck = true;
            break;
          }
        }

        if (badCheck)
        {
          continue;
        }

        // whitelist call
        badCheck = !mod.Value.requireAllWhitelist && mod.Value.whitelistFactions.Count > 0;
        foreach (Faction faction in mod.Value.whitelistFactions)
        {
          if (ownerFactions == null)
          {
            ownerFactions = owner.GetFactionsRuntime();
          }

          if (ownerFactions.Contains(faction))
          {
            if (!mod.Value.requireAllWhitelist)
            {
              badCheck = false;
              break;
            }
          }
          else
          {
            if (mod.Value.requireAllWhitelist)
            {
              badCheck = true;
              break;
            }
          }
        }

        if (badCheck)
        {
          continue;
        }

        finalValue += mod.Value.relationship;
      }

      return finalValue;
    }

    /// <summary>
    /// Kept apart from the mods, so SetBaseRelationship replaces only this value and leaves the
    /// mods in place.
    /// </summary>
    private float baseRelationship;
    public void SetBaseRelationship(float relationship)
    {
      this.baseRelationship = relationship;
    }

    public void AddBaseRelationship(float relationship)
    {
      this.baseRelationship += relationship;
    }
  }
}
