/*
 * Holds one line of dialog text with an optional topic icon, and turns template text into display
 * text. ApplyModifiers builds a new Statement in three steps. First, [key] tags and
 * <key=value?yes:no> conditionals are resolved against built-in names for the player, the graph's
 * NPC, weather, time ranges and quest characters. Whatever stays unresolved is then tried against
 * the blackboard and global blackboards, and finally the newlines around the text are trimmed.
 * Unknown tags are written back unchanged, so the later pass, or the reader, still sees them.
 */
using System;
using System.Globalization;
using UnityEngine;
using ParadoxNotion;
using FlowCanvas;
using NodeCanvas.Framework;
using Garrato.RecordSystem;

using static ParadoxNotion.StringUtils;
using System.Linq;
using Garrato.Questing;
using Garrato.Sky;

namespace Garrato.Dialog
{
    [Serializable]
    public class Statement
    {
        [SerializeField]
        public DialogTopicIcon icon;
        /// <summary>
        /// Not serialized, so it is lost on save and load, and ApplyModifiers does not carry it
        /// over to the new statement.
        /// </summary>
        [NonSerialized]
        public string id;

        [SerializeField]
        public string text = "";

        public Statement() : base() { }
        public Statement(string text) : base()
        {
            this.text = text;
        }

        public Statement(string text, DialogTopicIcon icon) : base()
        {
            this.text = text;
            this.icon = icon;
        }

        /// <summary>
        /// Leaves this statement unchanged and returns a new one sharing the same icon reference.
        /// Names go first, so a built-in key such as player is resolved before the blackboard is
        /// consulted.
        /// </summary>
        public Statement ApplyModifiers(FlowGraph flowGraph, IBlackboard bb)
        {
            string t = text;
            if (t == null)
                t = "";
            t = NameReplace(flowGraph, t);
            t = BlackboardReplace(bb, t);
            t = Cleanup(t);
            return new Statement(t, icon);
        }

        /// <summary>
        /// Wraps the sprite in a new DialogTopicIcon asset; a null sprite leaves the current icon
        /// as it was.
        /// </summary>
        public void SetIcon(Sprite icon)
        {
            if (icon != null)
            {
                this.icon = ScriptableObject.CreateInstance<DialogTopicIcon>();
                this.icon.icon = icon;
            }
        }

        /// <summary>
        /// Only newlines at either end are removed; spaces and inner newlines stay.
        /// </summary>
        static string Cleanup(string text)
        {
            return text.Trim('\n');
        }

        /// <summary>
        /// Each lambda receives the text between one pair of delimiters, and when it declines it
        /// rebuilds the delimiters around that text.
        /// </summary>
        static string NameReplace(FlowGraph flowGraph, string text)
        {
            return text.ReplaceWithin('[', ']', (input) =>
            {
                return SingleNameReplace(flowGraph, input);
            })
            .ReplaceWithin('<', '>', input =>
            {
                // A conditional needs exactly one '?' and one ':', e.g.
                // <npc_gender=female?she:he>; any other shape, including a colon inside the output
                // text, is written back unchanged.
                string[] conditionBreakup = input.Split('?');
                if (conditionBreakup.Length != 2)
                    return "<" + input + ">";
                string[] equalityBreakup = conditionBreakup[0].Split(new string[] { "!=", "==", "=" }, StringSplitOptions.None);
                string[] comparisons = conditionBreakup[1].Split(':');
                // '!=' flips the result, while '==' and '=' both mean equals.
                bool inverse = conditionBreakup[0].Contains("!=");
                if (equalityBreakup.Length != 2 || comparisons.Length != 2)
                    return "<" + input + ">";
                string nameA = equalityBreakup[0].Trim().Trim('"');
                string replacedA = SingleNameReplace(flowGraph, nameA);
                // An unknown name comes back as [name], so the conditional is left intact for
                // BlackboardReplace to try.
                if (replacedA == "[" + nameA + "]")
                    return "<" + input + ">";
                string equalityValueA = (replacedA ?? "").ToLower().Trim();
                string equalityValueB = equalityBreakup[1].Trim().Trim('"').ToLower();
                bool condition = false;
                // A right side such as elf||orc is true when the name matches any listed value.
                // Both sides are lower-cased, so if npc_gender resolves to Female,
                // <npc_gender=female?she:he> gives she.
                if (equalityValueB.Contains("||"))
                {
                    string[] eqValsToCheck = equalityValueB.Split(new string[] { "||" }, StringSplitOptions.None);
                    foreach (string l in eqValsToCheck)
                        if (equalityValueA == l.Trim().Trim('"'))
                        {
                            condition = true;
                            break;
                        }
                }
                else
                    condition = equalityValueA == equalityValueB;
                if (inverse)
                    condition = !condition;
                if (condition)
                    return comparisons[0].Trim().Trim('"');
                else
                    return comparisons[1].Trim().Trim('"');
            });
        }
        /// <summary>
        /// Same tag syntax as NameReplace, resolved from the blackboard: [gold] becomes the
        /// variable's ToString, and an unknown variable leaves [gold] in the text.
        /// </summary>
        static string BlackboardReplace(IBlackboard bb, string text)
        {
            return text.ReplaceWithin('[', ']', (input) =>
            {
                object v = GetBlackboardValue(bb, input);
                if (v == null)
                    return "[" + input + "]";
                return v.ToString();
            })
            .ReplaceWithin('<', '>', input =>
            {
                string[] conditionBreakup = input.Split('?');
                if (conditionBreakup.Length != 2)
                    return "<" + input + ">";
                string[] equalityBreakup = conditionBreakup[0].Split(new string[] { "!=", "==", "=" }, StringSplitOptions.None);
                string[] comparisons = conditionBreakup[1].Split(':');
                if (equalityBreakup.Length != 2 || comparisons.Length != 2)
                    return "<" + input + ">";
                object v = GetBlackboardValue(bb, equalityBreakup[0].Trim().Trim('"'));
                string equalityValueB = equalityBreakup[1].Trim().Trim('"').ToLower();
                bool inverseMode = conditionBreakup[0].Contains("!=");
                // With no such variable, the conditional is kept as written.
                if (v == null)
                    return "<" + input + ">";
                bool condition;
                // The comparison follows the variable's type: with an int variable gold holding 5,
                // <gold=5?rich:poor> gives rich. A right side that can't be parsed as that type
                // puts an Invalid comparison note into the displayed text instead.
                if (v is bool)
                {
                    bool comparison;
                    if (!bool.TryParse(equalityValueB, out comparison))
                        return "<(Invalid comparison: not 'true' or 'false') " + input + ">";
                    condition = comparison == (bool)v;
                }
                else if (v is float)
                {
                    float comparison;
                    // Invariant culture makes 0.5 parse the same on any locale; the float match is
                    // exact equality.
                    if (!float.TryParse(equalityValueB, NumberStyles.Float, CultureInfo.InvariantCulture, out comparison))
                        return "<(Invalid comparison: not a float) " + input + ">";
                    condition = comparison == (float)v;
                }
                else if (v is int)
                {
                    int comparison;
                    if (!int.TryParse(equalityValueB, out comparison))
                        return "<(Invalid comparison: not an integer) " + input + ">";
                    condition = comparison == (int)v;
                }
                else
                    condition = equalityValueB == v.ToString().ToLower();
                if (inverseMode)
                    condition = !condition;
                if (condition)
                    return comparisons[0].Trim().Trim('"');
                else
                    return comparisons[1].Trim().Trim('"');
            });
        }


        /// <summary>
        /// Can return null, for example when there is no player or the graph's agent is not a
        /// NonPlayerCharacter. Any key it does not know comes back as [input], which callers treat
        /// as unresolved.
        /// </summary>
        static string SingleNameReplace(FlowGraph flowGraph, string input)
        {
            if (input == "player")
                return PlayerCharacter.instance?.characterData.FirstCharName;
            else if (input == "player_full")
                return PlayerCharacter.instance?.characterData.CharName;
            else if (input == "player_gender")
            {
                return PlayerCharacter.instance?.characterData.gender.Get().ToString().ToLower();
            }
            else if (input == "player_race")
                return PlayerCharacter.instance?.characterData.Race.raceName.Get();
            else if (input == "player_shortrace")
                return PlayerCharacter.instance?.characterData.Race.shortRaceName.Get();
            else if (input == "player_age")
            {
                return PlayerCharacter.instance?.characterData.age.Get().ToString().ToLower();
            }
            else if (input == "npc")
                return (flowGraph.agent as NonPlayerCharacter)?.characterData.FirstCharName;
            else if (input == "npc_full")
                return (flowGraph.agent as NonPlayerCharacter)?.characterData.CharName;
            else if (input == "npc_gender")
            {
                return (flowGraph.agent as NonPlayerCharacter)?.characterData.gender.Get().ToString().ToLower();
            }
            else if (input == "npc_race")
                return (flowGraph.agent as NonPlayerCharacter)?.characterData.Race.raceName.Get();
            else if (input == "npc_shortrace")
                return (flowGraph.agent as NonPlayerCharacter)?.characterData.Race.shortRaceName.Get();
            else if (input == "npc_age")
            {
                return (flowGraph.agent as NonPlayerCharacter)?.characterData.age.Get().ToString().ToLower();
            }
            else if (input == "weather")
            {
                return WeatherManager.instance.GetCurrentWeather()?.weatherData.friendlyName.Get();
            }
            else if (input == "weather_cat")
            {
                return WeatherManager.instance.GetCurrentWeather()?.weatherData.category.Get();
            }
            else if (input.StartsWith("time_"))
            {
                string timeName = input.Substring(5);
                foreach (TimeRangeAsset trn in BuiltLookupTable.GetAssetsOfType<TimeRangeAsset>())
                    if (trn.friendlyName == timeName)
                    {
                        return trn.timeRange.Success().ToString();
                    }
                Debug.LogError("Could not find timerange asset " + timeName);
                return "false";
            }
            else if (input.StartsWith("npc_"))
            {
                int stringID = -1;
                if (int.TryParse(input.Substring(4), out stringID))
                {
                    QuestData attachedQuest = (flowGraph as IQuestOwnedGraph)?.AttachedQuest;
                    if (attachedQuest == null)
                        return "(No Attached Quest)";
                    CharacterQuestObject iqo = attachedQuest?.GetQuestObject(stringID) as CharacterQuestObject;

                    if (iqo == null)
                    {
                        return "(No character object found with id " + stringID + ")";
                    }
                    CharacterRecord cr = iqo.CharacterRecordReference.GetRecord<CharacterRecord>();
                    if (cr == null)
                        return "(Record missing on object id " + stringID + ")";
                    if (cr.InstancedCharacterData == null)
                        return "(null Instanced character data on object id " + stringID + ")";
                    return cr.InstancedCharacterData.FirstCharName;
                }
            }

            return "[" + input + "]";
        }

        /// <summary>
        /// The local blackboard is read first. A name with a slash, such as World/gold, is then
        /// looked up as variable gold on the global blackboard World, and a value found there
        /// replaces the local one. Only the first and last segments are used.
        /// </summary>
        static object GetBlackboardValue(IBlackboard bb, string input)
        {
            object v = null;
            if (bb != null)
            {
                Variable vVar = bb.GetVariable(input, typeof(object));
                if (vVar != null)
                    v = vVar.value;
            }

            if (input.Contains("/"))
            {
                GlobalBlackboard gb = GlobalBlackboard.Find(input.Split('/').First());
                if (gb != null)
                {
                    Variable vVar = gb.GetVariable(input.Split('/').Last(), typeof(object));
                    if (vVar != null)
                        v = vVar.value;
                }
            }
            return v;
        }
    }
}
