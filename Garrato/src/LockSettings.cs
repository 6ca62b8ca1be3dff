/*
 * LockSettings holds the sound lists used for unlocking, failed attempts and lockpicking. Lock
 * keeps a lock's state and offers three ways to open it: a key from the character's inventory,
 * breaking it with a stat roll, or picking it with a stat roll. Breaking and picking each send a
 * message with the outcome and the level. The level comes from lockLevel or from the parent
 * object's level, evaluated at the bound transform's position. Lock also builds the interaction
 * prompts and name suffix that describe these options.
 */
using System;
using System.Collections.Generic;
using Garrato.Item;
using Garrato.UI;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Garrato
{
    [Serializable]
    public class LockSettings
    {
        /// <summary>
        /// Each list goes to SoundManager.PlayAudio on the ui mixer group.
        /// </summary>
        public List<RaltadexAudioClip> unlockSounds;
        public List<RaltadexAudioClip> lockedSounds;
        public List<RaltadexAudioClip> lockpickSounds;
    }

    /// <summary>
    /// Lock state for a lockable object. Initialize must run before any Try method, because
    /// owner, settings, objectLevel and transform are only set there.
    /// </summary>
    [Serializable]
    public class Lock
    {
        public bool locked;
        public List<ItemData> keys;

        public bool allowDestroy = true;

        public bool allowLockpick = true;
        //If true, use lockLevel, otherwise use the parent object's level
        public bool overrideLevel;

        //If overrideLevel is true, this level range is used
        public LevelValue lockLevel = new LevelValue();

        private OwnedObject owner;
        private LockSettings settings;
        private LevelValue objectLevel;
        private Transform transform;

        /// <summary>
        /// Returns -1 when lockpicking is disabled, which is the value CanLockpick tests for;
        /// otherwise it gives the same level as GetLevel.
        /// </summary>
        private int GetLockpickLevel()
        {
            if (!allowLockpick)
            {
                return -1;
            }

            if (overrideLevel)
            {
                return lockLevel.GetValue(transform.position);
            }

            return objectLevel.GetValue(transform.position);
        }

        private int GetLevel()
        {
            if (overrideLevel)
            {
                return lockLevel.GetValue(transform.position);
            }

            return objectLevel.GetValue(transform.position);
        }

        public void Initialize(LockSettings settings, LevelValue objectLevel, Transform transform, OwnedObject owner)
        {
            this.owner = owner;
            this.settings = settings;
            this.objectLevel = objectLevel;
            this.transform = transform;
        }


        public bool TryUnlock(CharacterBase character, string objectName)
        {
            // An unlocked lock counts as a success, as does unlocking it with a key.
            if (!locked) return true;
            // Any matching key opens the lock with no roll.
            if (HasKey(character) != null)
            {
                locked = false;
                SoundManager.PlayAudio(settings.unlockSounds, MixerGroup.ui);
                return true;
            }

            SoundManager.PlayAudio(settings.lockedSounds, MixerGroup.ui);
            return false;
        }

        public bool TryBreak(CharacterBase character, string objectName)
        {
            // Success depends only on the character's BreakLock roll against the level; a message
            // with the level is sent whether it succeeds or fails.
            if (character.Stats.BreakLock(GetLevel()))
            {
                MessagingSystem.SendLegacyMessage(new BreakLockTriedMessage
                    { succeeded = true, objectName = objectName, level = GetLevel() });
                locked = false;
                return true;
            }

            MessagingSystem.SendLegacyMessage(new BreakLockTriedMessage
                { succeeded = false, objectName = objectName, level = GetLevel() });
            return false;
        }

        public bool TryLockpick(CharacterBase character, string objectName)
        {
            // An already unlocked lock returns false here, unlike TryUnlock, which treats it as
            // success.
            if (!locked) return false;

            if (GetLockpickLevel() < 0) return false;

            // A character who cannot lockpick gets a failure message flagged noPick; no sound
            // plays and no roll is made.
            if (!character.Stats.CanLockpick())
            {
                MessagingSystem.SendLegacyMessage(new LockpickTriedMessage
                {
                    succeeded = false, noPick = true,
                    objectName = objectName, level = GetLockpickLevel()
                });
                return false;
            }

            bool succeeded = character.Stats.LockpickLock(GetLockpickLevel());
            // The pick sound plays before the outcome; on failure the locked sound plays after it
            // as well.
            SoundManager.PlayAudio(settings.lockpickSounds, MixerGroup.ui);
            if (succeeded)
            {
                MessagingSystem.SendLegacyMessage(new LockpickTriedMessage
                    { succeeded = true, objectName = objectName, level = GetLockpickLevel() });
                locked = false;
                return true;
            }

            MessagingSystem.SendLegacyMessage(new LockpickTriedMessage
                { succeeded = false, objectName = objectName, level = GetLockpickLevel() });
            SoundManager.PlayAudio(settings.lockedSounds, MixerGroup.ui);
            return false;
        }

        /// <summary>
        /// Checks each inventory stack against each key and returns the first stack item that
        /// matches, in inventory order. A null or empty key list gives null.
        /// </summary>
        public BaseItem HasKey(CharacterBase character)
        {
            if (keys == null) return null;
            foreach (var stack in character.Inventory.Stacks)
            foreach (var key in keys)
                if (stack.Item.IsItemEqual(key))
                    return stack.Item;

            return null;
        }

        public string GetInteractionText(CharacterBase interactor)
        {
            BaseItem key = HasKey(interactor);
            if (key != null) return "Use " + key.GetFullItemName();

            if (CanLockpick())
            {
                if (interactor.Stats.CanLockpick())
                {
                    var lockpickCount = interactor.Inventory.GetFirstStackOfType<LockpickItemData>().Count;
                    // The chance is a fraction, scaled to a percentage and floored, so 0.456 is
                    // shown as 45%.
                    var lockpickChance = Mathf.FloorToInt(Mathf.Abs(interactor.Stats.GetLockpickChance(GetLevel()) * 100));
                    return $"Pick Lock (x{lockpickCount} Lockpicks, {lockpickChance}% Chance)";
                }
                else
                {
                    return "Pick Lock";
                }
            }

            return null;
        }

        public string GetAltInteractionText(CharacterBase interactor)
        {
            BaseItem key = HasKey(interactor);
            if (key != null) return null;
            // Breaking is not offered when the character has a key, when the level is -1, or when
            // allowDestroy is off.
            if (GetLevel() == -1 || !allowDestroy) return null;

            return "Break Lock";
        }

        public bool CanLockpick() => GetLockpickLevel() != -1;

        /// <summary>
        /// Returns an empty string when unlocked. At level 5 with addSpace it returns " (Locked:
        /// Lvl 5)", and without addSpace "Locked: Lvl 5". The level is left out when neither
        /// lockpicking nor breaking is allowed.
        /// </summary>
        public string GetSuffix(CharacterBase interactor, bool addSpace = true)
        {
            if (!locked) return "";
            if (allowLockpick || allowDestroy) return (addSpace ? " (" : "") + $"Locked: Lvl {GetLevel()}" + (addSpace ? ")" : "");
            return (addSpace ? " (" : "") + "Locked" + (addSpace ? ")" : "");
        }

        public bool IsIlligal(CharacterBase interactor)
        {
            // Without an owner, opening is always legal.
            if (owner != null) return owner.IsIlligal(interactor);
            return false;
        }
    }
}
