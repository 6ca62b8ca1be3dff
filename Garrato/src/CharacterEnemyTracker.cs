/*
 * Tracks, for one character, which hostile characters are aware of it, investigating it, or queued
 * for melee, and raises events when awareness begins or ends. The melee dictionaries map each
 * enemy to its own attacker cap. Enemies report in through the OnEnemy methods, and every frame
 * Update reorders them so the nearest ones hold attack slots and the rest wait. Initialize must
 * set the owning character before AlliedEnemySpawned is called, since that method reads the
 * character's position and relationships.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace Garrato
{
    /// <summary>
    /// Keeps track of enemies that exist and are aware of the character.
    /// </summary>
    public class CharacterEnemyTracker : MonoBehaviour
    {
        /// <summary>
        /// Maps each enemy to the attacker cap it passed when it started waiting; a repeated start
        /// keeps the first cap.
        /// </summary>
        [NonSerialized] public Dictionary<CharacterBase, int> waitingMeleeEnemies = new Dictionary<CharacterBase, int>();
        /// <summary>
        /// Same mapping for enemies allowed to attack. UpdateMeleeAttackers reassigns both
        /// dictionaries each frame, so references held outside this class go stale.
        /// </summary>
        [NonSerialized] public Dictionary<CharacterBase, int> attackingMeleeEnemies = new Dictionary<CharacterBase, int>();
        [NonSerialized] public List<CharacterBase> investigatingEnemies = new List<CharacterBase>();
        [NonSerialized] public List<CharacterBase> awareEnemies = new List<CharacterBase>();

        [NonSerialized] public Action<bool> OnBattleModeChange;
        [NonSerialized] public Action<CharacterBase> OnEnemyStopAware;
        [NonSerialized] public Action<CharacterBase> OnEnemyStartAware;
        
        private CharacterBase character;
        public void Initialize(CharacterBase character)
        {
            this.character = character;
        }

        /// <summary>
        /// Returns true when some third character within RPGBalance's damageReduceEnemyRadius of
        /// this character is rated -2 or lower by this character and itself rates potentialAlly at
        /// -2 or lower. The owner and potentialAlly are skipped as candidates.
        /// </summary>
        public bool AlliedEnemySpawned(CharacterBase potentialAlly)
        {
            // Find nearby combatants
            var charManager = WorldSingleton<CharacterManager>.Instance;
            List<CharacterBase> nearbyCharacters = charManager.GetCharactersInArea(character.transform.position, RPGBalance.Instance.damageReduceEnemyRadius);

            foreach (var otherCharacter in nearbyCharacters)
            {
                if (otherCharacter == potentialAlly || otherCharacter == character) continue;
                if (character.Relationships.CalculateRelationship(otherCharacter) > -2f) continue;
                if (otherCharacter.Relationships.CalculateRelationship(potentialAlly) > -2f) continue;

                return true;
            }

            return false;
        }

        private void Update()
        {
            UpdateMeleeAttackers();
        }

        public void OnEnemyStartWaitMeleeAttack(CharacterBase enemy, int attackerMaxPerTarget)
        {
            if (!waitingMeleeEnemies.ContainsKey(enemy))
            {
                waitingMeleeEnemies.Add(enemy, attackerMaxPerTarget);
            }
        }

        public void OnEnemyStopWaitMeleeAttack(CharacterBase enemy)
        {
            waitingMeleeEnemies.Remove(enemy);
        }

        public int MeleeAttackingEnemiesCount()
        {
            return attackingMeleeEnemies.Count;
        }

        public void OnEnemyStartMeleeAttack(CharacterBase enemy, int attackerMaxPerTarget)
        {
            if (!attackingMeleeEnemies.ContainsKey(enemy))
            {
                attackingMeleeEnemies.Add(enemy, attackerMaxPerTarget);
            }
        }

        public void OnEnemyStopMeleeAttack(CharacterBase enemy)
        {
            attackingMeleeEnemies.Remove(enemy);
        }

        public void UpdateMeleeAttackers()
        {
            // Nothing is rebalanced unless both dictionaries have entries, so the queue stays as
            // it is while nobody attacks or nobody waits.
            if (waitingMeleeEnemies.Count == 0 || attackingMeleeEnemies.Count == 0) return;

            // Get list of enemies nearby sorted by distance
            List<CharacterBase> allEnemies = new List<CharacterBase>(attackingMeleeEnemies.Count + waitingMeleeEnemies.Count);
            Dictionary<CharacterBase, int> allEnemiesAttackerLimits;
            foreach (var meleeAttacker in attackingMeleeEnemies)
            {
                if (meleeAttacker.Key == null) continue;
                allEnemies.Add(meleeAttacker.Key);
            }
            foreach (var meleeAttacker in waitingMeleeEnemies)
            {
                if (meleeAttacker.Key == null) continue;
                allEnemies.Add(meleeAttacker.Key);
            }
            // Sorted by straight-line distance to this tracker's transform, nearest first.
            allEnemies = allEnemies.OrderBy(x => Vector3.Distance(x.transform.position, transform.position)).ToList();
            // Caps are taken from the attacking entries first; a waiting entry's cap is used only
            // for enemies not already attacking.
            allEnemiesAttackerLimits = new Dictionary<CharacterBase, int>(attackingMeleeEnemies);
            foreach (var meleeAttacker in waitingMeleeEnemies)
            {
                if (!allEnemiesAttackerLimits.ContainsKey(meleeAttacker.Key))
                    allEnemiesAttackerLimits.Add(meleeAttacker.Key, meleeAttacker.Value);
            }

            // Reset lists
            attackingMeleeEnemies = new Dictionary<CharacterBase, int>();
            // Null keys were left out of the sorted list, so they drop out of both dictionaries
            // here.
            waitingMeleeEnemies = new Dictionary<CharacterBase, int>();

            // Go through closest to farthest queuing into attacking or waiting lists
            for (int i = 0; i < allEnemies.Count; i++)
            {
                // Get attacker max per target
                int attackerMaxPerTarget = allEnemiesAttackerLimits[allEnemies[i]];

                // Check if we are within attacks per player
                bool attackingSlotAvailable = i < attackerMaxPerTarget;
                // Each enemy compares its own rank with its own cap. With three enemies at
                // distances 2, 5 and 9 and a cap of 2 each, ranks 0 and 1 attack and rank 2 waits;
                // an enemy at rank 2 with a cap of 3 would still attack.
                if (attackingSlotAvailable && !attackingMeleeEnemies.ContainsKey(allEnemies[i]))
                {
                    attackingMeleeEnemies.Add(allEnemies[i], attackerMaxPerTarget);
                }
                else if (!waitingMeleeEnemies.ContainsKey(allEnemies[i]))
                {
                    waitingMeleeEnemies.Add(allEnemies[i], attackerMaxPerTarget);
                }
            }
        }

        public void OnEnemyInvestigate(CharacterBase enemy)
        {
            if (!investigatingEnemies.Contains(enemy))
            {
                investigatingEnemies.Add(enemy);
            }
        }

        public void OnEnemyStopInvestigate(CharacterBase enemy)
        {
            investigatingEnemies.Remove(enemy);
        }

        /// <summary>
        /// Battle mode means at least one enemy is aware. The change events below fire only on the
        /// 0-to-1 and 1-to-0 transitions of that count.
        /// </summary>
        public bool IsInBattleMode()
        {
            return awareEnemies.Count > 0;
        }
        
        /// <summary>
        /// Repeats for the same enemy are ignored, so the events fire once per enemy; the per-enemy
        /// event is raised before the battle-mode one.
        /// </summary>
        public void OnEnemyStartAwareness(CharacterBase enemy)
        {
            if (!awareEnemies.Contains(enemy))
            {
                awareEnemies.Add(enemy);
                OnEnemyStartAware?.Invoke(enemy);
                if(awareEnemies.Count == 1)
                {
                    OnBattleModeChange?.Invoke(true);
                }
            }
        }

        /// <summary>
        /// Only registered enemies are removed, so a stop for an unknown enemy raises no events;
        /// OnEnemyStopAware fires before battle mode turns off.
        /// </summary>
        public void OnEnemyStopAwareness(CharacterBase enemy)
        {
            if (awareEnemies.Contains(enemy))
            {
                awareEnemies.Remove(enemy);
                OnEnemyStopAware?.Invoke(enemy);
                if(awareEnemies.Count == 0)
                {
                    OnBattleModeChange?.Invoke(false);
                }
            }
        }
    }
}
