/*
 * Describes one check that can be attached to a dialogue choice: a stat, race or trait test, with
 * `category` deciding which fields matter. The choice's node uses `GetSuffix` and `GetIcon` to
 * decorate the choice text, and `IsValid` and `EnableBranching` to decide how it is shown and
 * wired. When the choice is picked, `TryGiveXP` evaluates `PassesCheck` once and reports the
 * attempt through `MessagingSystem`. A pass rewards the player with XP; a fail can cost reputation
 * with the speaking character. Every method reads the graph only to derive the dialogue level or
 * the talking agent.
 */
using UnityEngine;
using ParadoxNotion.Design;
using System;
using Garrato.Nodes;
using DomainReloadHelper;

namespace Garrato.Dialog.Nodes
{
    [Serializable, ScanClassForReload]
    public class ChoiceCheck
    {
        ///<summary>Allow other systems to control the debug suffix</summary> 
        [ClearOnReload]
        public static bool disableDebugSuffix = false;
        /// <summary>
        /// Each method branches on this value, and fields belonging to the other categories are
        /// ignored.
        /// </summary>
        public enum ChoiceCheckCategory
        {
            StatCheck,
            RaceCheck,
            TraitCheck
        }
        public ChoiceCheckCategory category;

        // stat check fields
        public StatType statCheck;

        /// <summary>
        /// With `Custom`, `customValue` replaces the computed requirement in `GetSuffix` and is
        /// handed to `PassesStatCheck`.
        /// </summary>
        public StatCheck.StatCheckDifficulty statCheckDifficulty = StatCheck.StatCheckDifficulty.Medium;
        [ShowIf("difficulty", 3)]
        public int customValue;

        /// <summary>
        /// Non-empty text here lets a stat check branch to a fail output (see `EnableBranching`).
        /// It starts non-null, which `EnableBranching` relies on when it reads `.text`.
        /// </summary>
        public Statement failStatement = new Statement();
        public bool giveXp = true;
        /// <summary>
        /// Gates the reputation penalty applied in `TryGiveXP` when the check fails.
        /// </summary>
        public bool removeRepOnFail = true;

        // race check fields
        public RaceGroup raceCheck;

        // trait check fields
        public TraitType traitCheck;

        /// <summary>
        /// With debug tools on and the suffix not suppressed, the label shows the raw requirement,
        /// so a `Custom` stat check with `customValue` 12 on a stat named "Might" gives "[Might 12]
        /// ". Otherwise it shows only a parenthesised name, or "" when the reference is missing.
        /// </summary>
        public string GetSuffix(FlowCanvas.FlowGraph graph)
        {
            // Debug level label
            if ((MonoBehaviourSingleton<GarratoMaster>.Instance.buildSettings.enableDebugTools) && !disableDebugSuffix) // debug
            {
                if (category == ChoiceCheckCategory.RaceCheck)
                {
                    return ($"[Race {raceCheck?.groupID ?? "NULL"}] ");
                }

                if (category == ChoiceCheckCategory.StatCheck)
                {
                    if (statCheck == null) return ($"[Stat NULL] ");
                    // Unless the difficulty is `Custom`, the requirement comes from the graph's
                    // dialogue level, the difficulty and whether the stat is an attribute.
                    int requirement = statCheckDifficulty == StatCheck.StatCheckDifficulty.Custom ? customValue : StatCheck.CalculateStatCheck(StatCheck.CalculateDialogLevel(graph), statCheckDifficulty, statCheck.isAttribute);
                    return ($"[{statCheck?.statName} {requirement}] ");
                }
                else
                {
                    // Any category other than race or stat lands here, so unknown values are
                    // labelled as traits.
                    return ($"[Trait {traitCheck?.traitName ?? "NULL"}] ");
                }
            }
            else
            {
                if (category == ChoiceCheckCategory.RaceCheck)
                {
                    // A null group or a null `groupName` falls through the remaining tests and
                    // ends at the empty string.
                    if (raceCheck?.groupName != null)
                    {
                        return ($"({raceCheck.groupName}) ");
                    }
                }

                if (category == ChoiceCheckCategory.StatCheck && statCheck != null)
                {
                    return ($"({statCheck.statName}) ");
                }

                if (category == ChoiceCheckCategory.TraitCheck && traitCheck != null)
                {
                    return ($"({traitCheck.traitName}) ");
                }
            }

            return "";
        }

        /// <summary>
        /// Returns null when the reference for the active category is missing; non-race, non-stat
        /// categories use the trait's icon.
        /// </summary>
        public Sprite GetIcon()
        {
            if (category == ChoiceCheckCategory.RaceCheck)
            {
                return raceCheck?.icon;
            }
            if (category == ChoiceCheckCategory.StatCheck)
            {
                return statCheck?.icon;
            }
            return traitCheck?.icon;
        }

        /// <summary>
        /// Category values outside the three known ones count as valid.
        /// </summary>
        public bool IsValid()
        {
            if (category == ChoiceCheckCategory.StatCheck)
            {
                return statCheck != null;
            }
            if (category == ChoiceCheckCategory.RaceCheck)
            {
                return raceCheck != null;
            }
            if (category == ChoiceCheckCategory.TraitCheck)
            {
                return traitCheck != null;
            }
            return true;
        }

        /// <summary>
        /// Only stat checks with fail text branch; race and trait checks never get a fail output.
        /// </summary>
        public bool EnableBranching()
        {

            return CategorySupportsBranching() && !string.IsNullOrEmpty(failStatement.text);
        }

        public bool CategorySupportsBranching()
        {
            return category == ChoiceCheckCategory.StatCheck;
        }

        /// <summary>
        /// For race and trait checks, XP comes from the dialogue level. For stat checks, it comes
        /// from the computed requirement. The stat and trait categories dereference their reference
        /// without a null test, so `IsValid` must hold first.
        /// </summary>
        public void TryGiveXP(FlowCanvas.FlowGraph graph)
        {
            int level = StatCheck.CalculateDialogLevel(graph);
            int giveXP = 0;
            string checkType = "", context = "";
            if (category == ChoiceCheckCategory.RaceCheck)
            {
                giveXP = StatCheck.CalculateRaceCheckXP(level);
                checkType = "Race";
            }
            else if (category == ChoiceCheckCategory.TraitCheck)
            {
                giveXP = StatCheck.CalculateRaceCheckXP(level);
                checkType = "Trait";
                context = traitCheck.traitName;
            }
            else if (category == ChoiceCheckCategory.StatCheck)
            {
                giveXP = StatCheck.CalculateStatCheckXP(StatCheck.CalculateStatCheck(level, statCheckDifficulty, statCheck.isAttribute));
                checkType = "Stat Check";
                context = statCheck.statName + " " + StatCheck.CalculateStatCheck(level, statCheckDifficulty, statCheck.isAttribute);
            }

            // The check is evaluated once here, and that one result drives both the tried message
            // and the reward or penalty branch.
            bool success = PassesCheck(graph);
            MessagingSystem.SendLegacyMessage(new Garrato.UI.StatCheckTriedMessage() { succeeded = success, checkType = checkType, context = context });
            if (!success)
            {
                // The penalty applies only when the graph agent is a `CharacterBase`; its size
                // comes from that character's level, not the player's.
                CharacterBase talkingCharacter = graph.agent as CharacterBase;
                if (talkingCharacter != null && removeRepOnFail)
                {
                    float delta = StatCheck.CalculateFailureReputation(talkingCharacter.Stats.Level);
                    talkingCharacter.Relationships.ModifyRelationshipWith(PlayerCharacter.instance, delta);
                    MessagingSystem.SendLegacyMessage(new Garrato.UI.ShowReputationCheckMessage() { succeeded = success, delta = delta, characterName = talkingCharacter.characterData.CharName });
                }
            }
            else
            {
                PlayerCharacter.instance.Stats.AddExperiencePoints(giveXP);
                MessagingSystem.SendLegacyMessage(new Garrato.UI.ShowXPGivenMessage() { xp = giveXP });
            }
        }

        /// <summary>
        /// Race passes if the player's race groups include `raceCheck`. Stat is delegated together
        /// with `customValue`. Any other category tests the player's traits by id.
        /// </summary>
        public bool PassesCheck(FlowCanvas.FlowGraph graph)
        {
            if (category == ChoiceCheckCategory.RaceCheck)
            {
                return PlayerCharacter.instance.characterData.Race.raceGroups.Get().Contains(raceCheck);
            }
            else if (category == ChoiceCheckCategory.StatCheck)
            {
                return StatCheck.PassesStatCheck(PlayerCharacter.instance, StatCheck.CalculateDialogLevel(graph), statCheck, statCheckDifficulty, customValue);
            }
            else
            {
                return PlayerCharacter.instance.Stats.HasTrait(traitCheck.id);
            }
        }
    }
}
