/*
 * Adds a "Character" tab to the debugging screen. From it a developer picks the player or any
 * character known to the CharacterManager, then inspects or edits that character through ImGui.
 * Start registers Draw as the tab's callback with DearDebuggingScreenUI, and OnDestroy removes the
 * same tab again. Each frame, Draw rebuilds the name list, handles the selection and hands the
 * chosen character to DrawDebugger, which draws collapsible sections, read-outs and buttons that
 * change the character directly. The selection index, the cached tree-node open states and the
 * stat editor's input values live in fields between frames, so the view keeps its shape while the
 * tab is unfocused and only its selection controls, buttons and inputs are skipped.
 */
using NodeCanvas.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ImGuiNET;
using Garrato.AI;
using Garrato.Avatar;
using Garrato.Behavior;

namespace Garrato.UI.Debugging
{
    /// <summary>
    /// Runs as a Unity component, so the tab exists only while this component sits on an active
    /// object in the scene.
    /// </summary>
    public class CharacterDebugger : MonoBehaviour
    {
        /// <summary>
        /// Package pushed onto an NPC's idle stack by the "Force NPC to path to Player" button. As
        /// a public field, Unity serializes it, so it is assigned in the inspector rather than in
        /// code.
        /// </summary>
        public AIPackageAsset forcePathPackage;
        /// <summary>
        /// Kept so OnDestroy can unregister the very tab instance that Start registered.
        /// </summary>
        private DearDebuggingScreenUI.DearDebuggingTab tab;

        /// <summary>
        /// Index into the combo list built by Draw. 0 is the player, n &gt;= 1 is entry n - 1 of
        /// CharacterManager.GetCharacters(false), and -1 means nothing has been selected yet, in
        /// which case Draw stops before drawing details.
        /// </summary>
        private int selectedCharacter = -1;

        private float playerVisibility = -1;
        private float playerLightVisibility = -1;
        /// <summary>
        /// Buffer for the level input. It is re-seeded from the selected character's current level
        /// whenever the selection changes, so Set Level starts from the real value.
        /// </summary>
        private int newLevel;
        /// <summary>
        /// Each show flag caches the last ImGui.TreeNode result for its section, so the same
        /// sections stay expanded on frames where the tab has lost focus and TreeNode is not
        /// called.
        /// </summary>
        private bool showBlackboard = false;
        private bool showStats = false;
        private bool showInventory = false;
        private bool showAvatar = false;
        private bool showHandStateHandler = false;
        private bool showVisibility = false;
        private bool showAI = false;
        private bool showUtilities = false;
        private bool showNavigator = false;
        private bool showFactions = false;
        private bool showStatEditor = false;

        /// <summary>
        /// Editable skill values for the Stat Editor; the five attribute ints below play the same
        /// role. They are not tied to any character and keep whatever was last typed or loaded,
        /// even across selection changes, until Load From Character overwrites them.
        /// </summary>
        private CharSkillsDataList skills = new CharSkillsDataList();
        private int strengthAttr;
        private int enduranceAttr;
        private int agilityAttr;
        private int intelligenceAttr;
        private int charismaAttr;

        /// <summary>
        /// Registration happens in Start, so the tab appears once the component's first frame runs.
        /// </summary>
        private void Start()
        {
            // Draw is passed as the callback that renders this tab's contents.
            tab = new DearDebuggingScreenUI.DearDebuggingTab("Character", Draw);
            DearDebuggingScreenUI.RegisterTab(tab);
        }

        /// <summary>
        /// Removing the tab here keeps the debugging screen from calling Draw on a destroyed
        /// component.
        /// </summary>
        private void OnDestroy()
        {
            DearDebuggingScreenUI.UnregisterTab(tab);
        }

        /// <summary>
        /// Maps a combo index to a character using the same layout that Draw builds. 0 returns
        /// PlayerCharacter.instance; any other index n returns entry n - 1 of the current character
        /// list. An index past the end, for example 5 when only three characters exist, returns
        /// null, which DrawDebugger treats as nothing to draw.
        /// </summary>
        private CharacterBase GetCharacter(int selectedCharacter)
        {
            if (selectedCharacter == 0) return PlayerCharacter.instance;
            else
            {
                // The list is fetched again on every call rather than cached, so the mapping
                // follows the manager's current contents.
                List<CharacterBase> characters = WorldSingleton<CharacterManager>.Instance.GetCharacters(false);
                if(selectedCharacter - 1 >= characters.Count)
                {
                    return null;
                }

                return characters[selectedCharacter - 1];
            }
        }

        /// <summary>
        /// Draws the tab body for one frame. The character list is read fresh each frame, so added
        /// or removed characters show up at once. Selection controls are drawn only while focused,
        /// while the details below are drawn for any valid selection.
        /// </summary>
        private void Draw(bool lostFocus)
        {
            List<CharacterBase> characters = WorldSingleton<CharacterManager>.Instance.GetCharacters(false);
            // "player" goes first and every managed character is shifted by one to match
            // GetCharacter. With characters A and B the combo shows player, A, B; choosing B
            // yields index 2, which GetCharacter turns into characters[1].
            List<string> strs = new List<string>();
            strs.Add("player");
            foreach (var character in characters)
            {
                strs.Add(character.name);
            }

            // Remembered so that a change made through the combo can be detected and the level
            // buffer re-seeded.
            int oldSelection = selectedCharacter;
            if(!lostFocus)
            {
                ImGui.Combo("Character", ref selectedCharacter, strs.ToArray(), strs.Count);
                if(selectedCharacter != oldSelection)
                {
                    // Copies the newly selected character's level into the input, so Set Level
                    // does not apply a number typed for the previous character.
                    newLevel = GetCharacter(selectedCharacter).Stats.Level;
                }

                if (ImGui.Button("Select Targeted"))
                {
                    // Uses the player's current look-at target. The cast gives null for anything
                    // that is not a CharacterBase, and the selection then stays unchanged.
                    var targetedCharacter = PlayerCharacter.instance.PlayerLookat.currentLookAt as CharacterBase;
                    if (targetedCharacter != null)
                    {
                        // IndexOf is shifted by one to fit the combo layout, where index 0 is the
                        // player.
                        selectedCharacter = characters.IndexOf(targetedCharacter) + 1;
                        newLevel = GetCharacter(selectedCharacter).Stats.Level;
                    }
                }

                ImGui.SameLine();

                if (ImGui.Button("Select Player"))
                {
                    selectedCharacter = 0;
                    // Index 0 always maps to PlayerCharacter.instance, so no list lookup is needed
                    // here.
                    newLevel = GetCharacter(selectedCharacter).Stats.Level;
                }

                ImGui.SameLine();

                if (ImGui.Button("Select Nearest"))
                {
                    // Nearness is measured from the player's position. A null result leaves the
                    // selection as it was.
                    var targetedCharacter = WorldSingleton<CharacterManager>.Instance.GetNearestCharacter(PlayerCharacter.instance.transform.position);
                    if (targetedCharacter != null)
                    {
                        selectedCharacter = characters.IndexOf(targetedCharacter) + 1;
                        newLevel = GetCharacter(selectedCharacter).Stats.Level;
                    }
                }

                ImGui.Separator();
            }

            // -1 is the initial value before any choice, so nothing else is drawn.
            if (selectedCharacter == -1)
            {
                return;
            }

            // The indent makes the detail view sit under the selection controls.
            ImGui.Indent();
            DrawDebugger(GetCharacter(selectedCharacter), lostFocus);
            ImGui.Unindent();
        }

        /// <summary>
        /// Overwrites BaseValue of every stat in the list with one value. Callers run
        /// CalculateRangeStats afterwards so that values depending on these stats are refreshed.
        /// </summary>
        private void SetAllStats(CharStatList list, int value)
        {
            foreach (var stat in list.stats)
            {
                stat.Value.BaseValue = value;
            }
        }

        /// <summary>
        /// Draws every detail section for one character. A null or dead character draws nothing, so
        /// the view goes blank once the selected character dies.
        /// </summary>
        private void DrawDebugger(CharacterBase character, bool lostFocus)
        {
            if (character == null || character.Dead)
            {
                return;
            }

            // Called on every frame the tab draws, so the selected character's runtime gizmos stay
            // visible while it is inspected.
            character.DrawRuntimeGizmos();
            // Null for the player and any other non-NPC. The AI, navigator, path test, dialog
            // graph and NPC utility controls all check it before drawing.
            var nonPlayerCharacter = character as NonPlayerCharacter;

            var handStateHandler = character.CurrentHandStateHandler;
            ImGui.Text("Name: " + character.characterData.CharName);
            // Only one of the two toggle buttons is drawn, picked by the current flag. If Disable
            // is clicked, the flag flips in the same frame, but the else branch is then skipped,
            // so Enable first appears on the next frame.
            if (!lostFocus && character.ForceEnableGizmos && ImGui.Button("Disable Gizmos"))
            {
                character.ForceEnableGizmos = false;
            }
            else if (!lostFocus && !character.ForceEnableGizmos && ImGui.Button("Enable Gizmos"))
            {
                character.ForceEnableGizmos = true;
            }

            // TreeNode is only called while focused. When focus is lost, the last result is reused
            // and the body still draws. The TreePop below is only called in a frame where TreeNode
            // was called and returned true.
            if (!lostFocus)
                showStats = ImGui.TreeNode("Stats");
            if (showStats)
            {
                // Current, maximum and percentage values come straight from the stats object;
                // nothing here computes them.
                ImGui.Text("Level: " + character.Stats.Level);
                ImGui.Text("Health: " + character.Stats.health.Value + " / " + character.Stats.health.MaximumValue.Value + " (" + character.Stats.health.Percentage + "%)");
                ImGui.Text("Stamina: " + character.Stats.stamina.Value + " / " + character.Stats.stamina.MaximumValue.Value + " (" + character.Stats.stamina.Percentage + "%)");
                ImGui.Text("Mana: " + character.Stats.mana.Value + " / " + character.Stats.mana.MaximumValue.Value + " (" + character.Stats.mana.Percentage + "%)");

                ImGui.Spacing();

                // Lists each attribute and skill by key with its Value, while the editors below
                // write BaseValue.
                foreach (var stat in character.Stats.attributes.stats)
                {
                    ImGui.Text(stat.Key + ":" + stat.Value.Value);
                }
                ImGui.Spacing();
                foreach (var stat in character.Stats.skills.stats)
                {
                    ImGui.Text(stat.Key + ":" + stat.Value.Value);
                }

                ImGui.Spacing();

                // Derived values from the stats getters, handy for checking the effect of the
                // edits below.
                ImGui.Text("Walk Speed:" + character.Stats.GetWalkSpeed());
                ImGui.Text("Jump Speed:" + character.Stats.GetJumpSpeed());
                ImGui.Text("Armor Rating:" + character.Stats.GetArmorRating());
                ImGui.Text("Carry Weight:" + character.Stats.GetMaxCarryWeight());
                ImGui.Text("Move Sound Intensity: " + character.Stats.GetMoveSoundIntensity());
                ImGui.Text("Stealth Mod: " + character.Stats.GetStealthMod());
                if (!lostFocus)
                    ImGui.TreePop();
            }

            // All editing controls sit inside this block, so none appear while the tab has lost
            // focus. This also lets the Stat Editor pair TreeNode and TreePop directly, without
            // the cached flag.
            if (!lostFocus)
            {
                if(ImGui.Button("Heal"))
                {
                    // Restores health through SetHealthPerc without touching any other stat.
                    character.Stats.SetHealthPerc(1);
                }

                ImGui.Text("Modify Level");
                ImGui.Indent();
                ImGui.Text("Current: " + character.Stats.Level);
                ImGui.Text("New:");
                ImGui.SameLine();
                // Edits only the newLevel buffer; the character changes when Set Level is clicked.
                ImGui.InputInt("New", ref newLevel);
                if (ImGui.Button("Set Level"))
                {
                    // Applies the buffered level through the stats object's debug setter. The
                    // Current line above was already drawn, so it shows the new level from the
                    // next frame.
                    character.Stats.DebugModifyInitialLevel(newLevel);
                }
                ImGui.Unindent();

                if (ImGui.Button("Update Range Stats"))
                {
                    // Recomputes the derived range values without changing any stat.
                    character.Stats.CalculateRangeStats();
                }

                ImGui.Text("Modify Attributes");
                ImGui.Indent();

                // Each preset writes one base value to every attribute and then recalculates. For
                // example, Set all to 5 leaves strength, agility and the others at 5.
                if (ImGui.Button("Set all to 1"))
                {
                    SetAllStats(character.Stats.attributes, 1);
                    character.Stats.CalculateRangeStats();
                }
                if (ImGui.Button("Set all to 2"))
                {
                    SetAllStats(character.Stats.attributes, 2);
                    character.Stats.CalculateRangeStats();
                }
                if (ImGui.Button("Set all to 3"))
                {
                    SetAllStats(character.Stats.attributes, 3);
                    character.Stats.CalculateRangeStats();
                }
                if (ImGui.Button("Set all to 4"))
                {
                    SetAllStats(character.Stats.attributes, 4);
                    character.Stats.CalculateRangeStats();
                }
                if (ImGui.Button("Set all to 5"))
                {
                    SetAllStats(character.Stats.attributes, 5);
                    character.Stats.CalculateRangeStats();
                }
                if (ImGui.Button("Set all to 6"))
                {
                    SetAllStats(character.Stats.attributes, 6);
                    character.Stats.CalculateRangeStats();
                }
                if (ImGui.Button("Set all to 7"))
                {
                    SetAllStats(character.Stats.attributes, 7);
                    character.Stats.CalculateRangeStats();
                }
                if (ImGui.Button("Set all to 8"))
                {
                    SetAllStats(character.Stats.attributes, 8);
                    character.Stats.CalculateRangeStats();
                }
                if (ImGui.Button("Set all to 9"))
                {
                    SetAllStats(character.Stats.attributes, 9);
                    character.Stats.CalculateRangeStats();
                }
                if (ImGui.Button("Set all to 10"))
                {
                    SetAllStats(character.Stats.attributes, 10);
                    character.Stats.CalculateRangeStats();
                }

                ImGui.Unindent();

                ImGui.Text("Modify Skills");
                ImGui.Indent();

                // The skill presets work the same way on the skills list, with values from 1 to
                // 100.
                if (ImGui.Button("Set all to 1"))
                {
                    SetAllStats(character.Stats.skills, 1);
                    character.Stats.CalculateRangeStats();
                }
                if (ImGui.Button("Set all to 10"))
                {
                    SetAllStats(character.Stats.skills, 10);
                    character.Stats.CalculateRangeStats();
                }
                if (ImGui.Button("Set all to 20"))
                {
                    SetAllStats(character.Stats.skills, 20);
                    character.Stats.CalculateRangeStats();
                }
                if (ImGui.Button("Set all to 30"))
                {
                    SetAllStats(character.Stats.skills, 30);
                    character.Stats.CalculateRangeStats();
                }
                if (ImGui.Button("Set all to 50"))
                {
                    SetAllStats(character.Stats.skills, 50);
                    character.Stats.CalculateRangeStats();
                }
                if (ImGui.Button("Set all to 70"))
                {
                    SetAllStats(character.Stats.skills, 70);
                    character.Stats.CalculateRangeStats();
                }
                if (ImGui.Button("Set all to 100"))
                {
                    SetAllStats(character.Stats.skills, 100);
                    character.Stats.CalculateRangeStats();
                }
                ImGui.Unindent();

                // Because this runs only while focused, TreePop below always follows a TreeNode
                // that returned true in the same frame.
                showStatEditor = ImGui.TreeNode("Stat Editor");
                if (showStatEditor)
                {
                    ImGui.Indent();
                    ImGui.Text("Attributes");
                    // Inputs edit the buffers only; nothing reaches the character until Save To
                    // Character is clicked.
                    ImGui.InputInt("Agility", ref agilityAttr);
                    ImGui.InputInt("Strength", ref strengthAttr);
                    ImGui.InputInt("Intelligence", ref intelligenceAttr);
                    ImGui.InputInt("Charisma", ref charismaAttr);
                    ImGui.InputInt("Endurance", ref enduranceAttr);

                    ImGui.Text("Skills");
                    ImGui.InputInt("Alchemy", ref skills.alchemy);
                    ImGui.InputInt("Thievery", ref skills.thievery);
                    ImGui.InputInt("Speech", ref skills.speech);
                    ImGui.InputInt("Stealth", ref skills.sneak);
                    ImGui.InputInt("Marksman", ref skills.marksman);
                    ImGui.InputInt("Heavy Weapon", ref skills.heavyWeapon);
                    ImGui.InputInt("Light Weapon", ref skills.lightWeapon);
                    ImGui.InputInt("Fine Weapon", ref skills.fineWeapon);
                    ImGui.InputInt("Heavy Armor", ref skills.heavyArmor);
                    ImGui.InputInt("Light Armor", ref skills.lightArmor);
                    ImGui.InputInt("Alteration Magic", ref skills.alterationMagic);
                    ImGui.InputInt("Conjuration Magic", ref skills.conjurationMagic);
                    ImGui.InputInt("Elemental Magic", ref skills.elementalMagic);
                    ImGui.InputInt("Psychic Magic", ref skills.psychicMagic);
                    ImGui.InputInt("Restoration Magic", ref skills.restorationMagic);
                    // Replaces the buffers with the selected character's current base values.
                    // BaseValue is cast to int, so a fractional value such as 12.7 loads as 12.
                    if (ImGui.Button("Load From Character"))
                    {
                        skills = new CharSkillsDataList();
                        skills.alchemy = (int)character.Stats.skills.GetStat(CoreStats.alchemy).BaseValue;
                        skills.thievery = (int)character.Stats.skills.GetStat(CoreStats.thievery).BaseValue;
                        skills.speech = (int)character.Stats.skills.GetStat(CoreStats.speech).BaseValue;
                        // The buffer named sneak is paired with CoreStats.stealth, both here and
                        // in Save.
                        skills.sneak = (int)character.Stats.skills.GetStat(CoreStats.stealth).BaseValue;
                        skills.marksman = (int)character.Stats.skills.GetStat(CoreStats.marksman).BaseValue;
                        skills.heavyWeapon = (int)character.Stats.skills.GetStat(CoreStats.heavyWeapon).BaseValue;
                        skills.lightWeapon = (int)character.Stats.skills.GetStat(CoreStats.lightWeapon).BaseValue;
                        skills.fineWeapon = (int)character.Stats.skills.GetStat(CoreStats.fineWeapon).BaseValue;
                        skills.heavyArmor = (int)character.Stats.skills.GetStat(CoreStats.heavyArmor).BaseValue;
                        skills.lightArmor = (int)character.Stats.skills.GetStat(CoreStats.lightArmor).BaseValue;
                        skills.alterationMagic = (int)character.Stats.skills.GetStat(CoreStats.alterationMagic).BaseValue;
                        skills.conjurationMagic = (int)character.Stats.skills.GetStat(CoreStats.conjurationMagic).BaseValue;
                        skills.elementalMagic = (int)character.Stats.skills.GetStat(CoreStats.elementalMagic).BaseValue;
                        skills.psychicMagic = (int)character.Stats.skills.GetStat(CoreStats.psychicMagic).BaseValue;
                        skills.restorationMagic = (int)character.Stats.skills.GetStat(CoreStats.restorationMagic).BaseValue;

                        agilityAttr = (int)character.Stats.attributes.GetStat(CoreStats.agility).BaseValue;
                        strengthAttr = (int)character.Stats.attributes.GetStat(CoreStats.strength).BaseValue;
                        enduranceAttr = (int)character.Stats.attributes.GetStat(CoreStats.endurance).BaseValue;
                        intelligenceAttr = (int)character.Stats.attributes.GetStat(CoreStats.intelligence).BaseValue;
                        charismaAttr = (int)character.Stats.attributes.GetStat(CoreStats.charisma).BaseValue;
                    }
                    // Writes every buffer back as a base value, then recalculates derived stats
                    // once after all the writes. The buffers hold whatever was last loaded or
                    // typed, possibly for a different character.
                    if(ImGui.Button("Save To Character"))
                    {
                        character.Stats.skills.GetStat(CoreStats.alchemy).BaseValue = skills.alchemy;
                        character.Stats.skills.GetStat(CoreStats.thievery).BaseValue = skills.thievery;
                        character.Stats.skills.GetStat(CoreStats.speech).BaseValue = skills.speech;
                        character.Stats.skills.GetStat(CoreStats.stealth).BaseValue = skills.sneak;
                        character.Stats.skills.GetStat(CoreStats.marksman).BaseValue = skills.marksman;
                        character.Stats.skills.GetStat(CoreStats.heavyWeapon).BaseValue = skills.heavyWeapon;
                        character.Stats.skills.GetStat(CoreStats.lightWeapon).BaseValue = skills.lightWeapon;
                        character.Stats.skills.GetStat(CoreStats.fineWeapon).BaseValue = skills.fineWeapon;
                        character.Stats.skills.GetStat(CoreStats.heavyArmor).BaseValue = skills.heavyArmor;
                        character.Stats.skills.GetStat(CoreStats.lightArmor).BaseValue = skills.lightArmor;
                        character.Stats.skills.GetStat(CoreStats.alterationMagic).BaseValue = skills.alterationMagic;
                        character.Stats.skills.GetStat(CoreStats.conjurationMagic).BaseValue = skills.conjurationMagic;
                        character.Stats.skills.GetStat(CoreStats.elementalMagic).BaseValue = skills.elementalMagic;
                        character.Stats.skills.GetStat(CoreStats.psychicMagic).BaseValue = skills.psychicMagic;
                        character.Stats.skills.GetStat(CoreStats.restorationMagic).BaseValue = skills.restorationMagic;

                        character.Stats.attributes.GetStat(CoreStats.agility).BaseValue = agilityAttr;
                        character.Stats.attributes.GetStat(CoreStats.strength).BaseValue = strengthAttr;
                        character.Stats.attributes.GetStat(CoreStats.endurance).BaseValue = enduranceAttr;
                        character.Stats.attributes.GetStat(CoreStats.intelligence).BaseValue = intelligenceAttr;
                        character.Stats.attributes.GetStat(CoreStats.charisma).BaseValue = charismaAttr;
                        character.Stats.CalculateRangeStats();
                    }
                    ImGui.Unindent();
                    ImGui.TreePop();
                }
            }

            if(!lostFocus)
                showFactions = ImGui.TreeNode("Factions");
            if(showFactions)
            {
                // Lists each faction by name, with its id in brackets.
                foreach (var entry in character.Relationships.Factions)
                {
                    ImGui.Text(entry.name + " (" + entry.id + ")");
                }
                if (!lostFocus)
                    ImGui.TreePop();
            }

            if (!lostFocus)
                showInventory = ImGui.TreeNode("Inventory");
            if (showInventory)
            {
                // One bullet per inventory stack: the full item name followed by the count in
                // brackets.
                foreach (var item in character.Inventory.Stacks)
                {
                    ImGui.BulletText(item.Item.GetFullItemName() + "(" + item.Count + ")");
                }
                if (!lostFocus)
                    ImGui.TreePop();
            }

            if (!lostFocus)
                showAvatar = ImGui.TreeNode("Avatar Meshes");
            if(showAvatar)
            {
                ImGui.Text("Body");
                ImGui.Indent();
                // Every slot that the body rig defines is listed. A slot counts as visible only
                // when the avatar's visibleBodySlots has an entry for its id.
                foreach (var slot in character.avatar.bodySkin.bodyType.rigBase.BodySlots.slots)
                {
                    if (character.avatar.visibleBodySlots.ContainsKey(slot.id))
                    {
                        ImGui.BulletText(slot.id + ": Visible");
                    }
                    else
                    {
                        ImGui.BulletText(slot.id + ": Hidden");
                    }
                }
                ImGui.Unindent();

                ImGui.Text("Clothing");
                ImGui.Indent();
                BodyType bodyType = character.avatar.bodySkin.bodyType;
                foreach (var clothing in character.avatar.attachedClothing)
                {
                    // Clothing with no asset type for this body type is skipped entirely, slots
                    // included.
                    var assetType = clothing.clothingAsset.GetClothingAssetType(bodyType, null);
                    if (assetType != null)
                    {
                        ImGui.BulletText(clothing.clothingAsset.name);
                        ImGui.Indent();
                        foreach (var slot in clothing.clothingAsset.clothingType.clothingSlots)
                        {
                            // A slot reads Visible when its visible entry belongs to this clothing
                            // asset; otherwise its hide reason is shown if the hidden entry
                            // belongs to it. If other assets hold the slot in both maps, nothing
                            // is printed for it under this clothing.
                            bool showHideReasons = true;
                            if (character.avatar.visibleClothingSlots.ContainsKey(slot.id) && character.avatar.visibleClothingSlots[slot.id].clothingAsset == clothing.clothingAsset)
                            {
                                ImGui.Text(slot.id + ": Visible");
                                showHideReasons = false;
                            }

                            if (showHideReasons && character.avatar.hiddenClothingSlots.ContainsKey(slot.id) && character.avatar.hiddenClothingSlots[slot.id].instance.clothingAsset == clothing.clothingAsset)
                            {
                                ImGui.Text(slot.id + ": " + character.avatar.hiddenClothingSlots[slot.id].reason);
                            }
                        }

                        ImGui.Unindent();
                    }
                }

                // The face section is drawn only when the character has a face asset.
                if(character.CharacterLooks.FaceAsset != null)
                {
                    ImGui.Text("Face");
                    ImGui.Indent();
                    ImGui.Text("Face Asset: " + character.CharacterLooks.FaceAsset.name);
                    ImGui.Text("Body Skin: " + character.avatar.bodySkin.name);
                    ImGui.Text("Random Face Cloths:");
                    ImGui.Indent();

                    // weightedFaces holds one chosen index per weighted list of the face asset.
                    // When the lookup gives null, the raw index is printed, as in "NULL (index
                    // 3)", so the bad choice can be traced.
                    for (int i = 0; i < character.CharacterLooks.weightedFaces.Count; i++)
                    {
                        var list = character.CharacterLooks.FaceAsset.GetWeightedAssetInfo(i);
                        var asset = character.CharacterLooks.FaceAsset.GetWeightedAsset(i, character.CharacterLooks.weightedFaces[i]);
                        if(asset == null)
                        {
                            ImGui.Text(list.name + " : NULL (index " + character.CharacterLooks.weightedFaces[i] + ")");
                        }
                        else
                        {
                            ImGui.Text(list.name + " : " + asset.name);
                        }
                    }

                    ImGui.Unindent();

                    ImGui.Text("Built Face Cloths:");
                    ImGui.Indent();
                    // Lists the assets that GetFaceAssets returns, next to the random choices
                    // above.
                    foreach(var faceAsset in character.CharacterLooks.FaceAsset.GetFaceAssets())
                    {
                        ImGui.Text(faceAsset.asset.name);
                    }
                    ImGui.Unindent();

                    ImGui.Unindent();
                }

                ImGui.Unindent();

                if (!lostFocus)
                    ImGui.TreePop();
            }

            // The tree node is offered only when the character has a hand state handler. The body
            // checks again because the cached flag can still be true after switching to a
            // character without one.
            if(!lostFocus && handStateHandler != null)
                showHandStateHandler = ImGui.TreeNode("Hand State Handler");
            if (showHandStateHandler && handStateHandler != null)
            {
                ImGui.Indent();
                handStateHandler.DrawDebug();
                ImGui.Unindent();
                if (!lostFocus)
                    ImGui.TreePop();
            }

            if (!lostFocus)
                showVisibility = ImGui.TreeNode("Visibility");
            if(showVisibility)
            {
                ImGui.Text("Investigating Enemies");
                ImGui.Indent();
                // Each enemy tracker collection is listed by character name. The two melee
                // collections are keyed by character, so their names come from Key.
                foreach (var enemy in character.EnemyTracker.investigatingEnemies)
                {
                    ImGui.BulletText(enemy.characterData.CharName);
                }
                ImGui.Unindent();

                ImGui.Text("Aware Enemies");
                ImGui.Indent();
                foreach (var enemy in character.EnemyTracker.awareEnemies)
                {
                    ImGui.BulletText(enemy.characterData.CharName);
                }

                ImGui.Text("Waiting Melee Enemies");
                ImGui.Indent();
                foreach (var enemy in character.EnemyTracker.waitingMeleeEnemies)
                {
                    ImGui.BulletText(enemy.Key.characterData.CharName);
                }

                ImGui.Text("Attacking Melee Enemies");
                ImGui.Indent();
                foreach (var enemy in character.EnemyTracker.attackingMeleeEnemies)
                {
                    ImGui.BulletText(enemy.Key.characterData.CharName);
                }
                ImGui.Unindent();
                if (!lostFocus)
                    ImGui.TreePop();
            }

            if (!lostFocus)
                showBlackboard = ImGui.TreeNode("Blackboard");
            if(showBlackboard)
            {
                ImGui.Text("Blackboard");
                ImGui.Indent();
                // Each blackboard variable is printed as its key and the string form of its value.
                foreach (var entry in character.blackboard.variables)
                {
                    ImGui.Text(entry.Key + ": " + entry.Value.value);
                }
                ImGui.Unindent();
                if (!lostFocus)
                    ImGui.TreePop();
            }

            // As in the hand state section, the NPC check is repeated in the body because showAI
            // can still be true from an earlier NPC selection.
            if (nonPlayerCharacter != null && !lostFocus)
                showAI = ImGui.TreeNode("AI");
            if(showAI && nonPlayerCharacter != null)
            {
                nonPlayerCharacter.sensorsController.DrawDearDebugger();
                nonPlayerCharacter.aiController.DrawDearDebugger();
                if (!lostFocus)
                    ImGui.TreePop();
            }

            if (nonPlayerCharacter != null && !lostFocus)
                showNavigator = ImGui.TreeNode("Navigator");
            if (showNavigator && nonPlayerCharacter != null)
            {
                // An NPC may have no Navigator, and that case gets a text line instead of the
                // navigator's debugger.
                if(nonPlayerCharacter.Navigator == null)
                {
                    ImGui.Text("No Navigator");
                }
                else
                {
                    nonPlayerCharacter.Navigator.DrawDearDebugger();
                }

                if (!lostFocus)
                    ImGui.TreePop();
            }

            // Runs the path query afresh on every frame while the node is open. The player's
            // position is first snapped with SamplePosition; a full path is tried only if that
            // succeeds, then a partial one. Both flags stay false when there is no navigator or no
            // sample.
            if(!lostFocus && nonPlayerCharacter != null && ImGui.TreeNode("Test Path To Player"))
            {
                bool canPath = false;
                bool canOnlyPartialPath = false;
                Vector3 partialPathEnd = Vector3.zero;
                Vector3 position = PlayerCharacter.instance.transform.position;
                if(nonPlayerCharacter.Navigator != null && nonPlayerCharacter.Navigator.SamplePosition(position, 100, out NavigatorHit hit))
                {
                    position = hit.position;
                    if (nonPlayerCharacter.Navigator.SamplePath(position, 1, out NavigatorHit hit2))
                    {
                        partialPathEnd = hit2.position;
                        canPath = true;
                    }
                    else if (nonPlayerCharacter.Navigator.SamplePath(position, 1, out NavigatorHit hit3, allowPartial: true))
                    {
                        partialPathEnd = hit3.position;
                        canOnlyPartialPath = true;
                    }
                }

                // A full path sets Can Path; a path that is only partial sets Only Partial Path
                // instead.
                ImGui.Text("Can Path:" + canPath);
                ImGui.Text("Only Partial Path:" + canOnlyPartialPath);
                ImGui.TreePop();
            }

            if(!lostFocus && nonPlayerCharacter != null && ImGui.TreeNode("Dialog Graphs"))
            {
                // Drawing is handed to the NPC's graph runner, inside this tree node.
                nonPlayerCharacter.graphLazyRunner.ImGUIDebugger();
                ImGui.TreePop();
            }

            // Reachable only while focused. The NPC-only controls come first, and the health
            // buttons below also work on the player.
            if (!lostFocus && ImGui.TreeNode("Utilities"))
            {
                if (nonPlayerCharacter != null)
                {
                    // Relationship value between this NPC and the player; the two buttons below
                    // change it in steps of 0.25.
                    ImGui.Text("Reputation:" + nonPlayerCharacter.Relationships.CalculateRelationship(PlayerCharacter.instance));
                    if (ImGui.Button("Add .25 Reputation"))
                    {
                        nonPlayerCharacter.Relationships.ModifyRelationshipWith(PlayerCharacter.instance, .25f);
                    }
                    if (ImGui.Button("Remove .25 Reputation"))
                    {
                        nonPlayerCharacter.Relationships.ModifyRelationshipWith(PlayerCharacter.instance, -.25f);
                    }

                    if (ImGui.Button("Teleport Player To Character"))
                    {
                        // Targets a point 2 units ahead of the NPC along its facing and moves the
                        // player through DearDebuggingScreenUI.DelayTeleport rather than setting
                        // the position here.
                        DearDebuggingScreenUI.DelayTeleport(nonPlayerCharacter.transform.position + nonPlayerCharacter.transform.forward * 2);
                    }
                    if (ImGui.Button("Teleport Character to Player"))
                    {
                        // Mirrors the previous button: the NPC goes 2 units ahead of the player,
                        // moved with TeleportFar.
                        nonPlayerCharacter.TeleportFar(PlayerCharacter.instance.transform.position + PlayerCharacter.instance.transform.forward * 2);
                    }
                    if (ImGui.Button("Teleport Camera To Character"))
                    {
                        // Moves only the current camera's position; its rotation is left as it
                        // was.
                        CameraManager.CurrentCamera.transform.position = nonPlayerCharacter.transform.position;
                    }
                    if (ImGui.Button("Teleport Character to Camera"))
                    {
                        nonPlayerCharacter.TeleportFar(CameraManager.CurrentCamera.transform.position);
                    }
                    if (ImGui.Button("Enable AI"))
                    {
                        nonPlayerCharacter.SetAIActive(true);
                    }
                    if (ImGui.Button("Disable AI"))
                    {
                        nonPlayerCharacter.SetAIActive(false);
                    }
                    if (ImGui.Button("Kill"))
                    {
                        // Kills the NPC with a newly built DamageContext. From the next frame on,
                        // the Dead check makes DrawDebugger draw nothing for it.
                        nonPlayerCharacter.Stats.Kill(new DamageContext(), false);
                    }
                    if (ImGui.Button("Clear 'Has Interacted With'"))
                    {
                        // Resets the blackboard flag named playerInteractedWith to false.
                        nonPlayerCharacter.blackboard.SetValue<bool>("playerInteractedWith", false);
                    }
                    if (ImGui.Button("Force NPC to path to Player"))
                    {
                        // Pushes forcePathPackage onto the idle stack with a 0.2 radius, targeting
                        // the player's position at click time. The target does not follow the
                        // player afterwards.
                        nonPlayerCharacter.aiController.IdleStack.AddChild(forcePathPackage, new GoToTargetPackage.GoToTargetInstanceData()
                        {
                            targetPosition = PlayerCharacter.instance.transform.position,
                            targetRadius = 0.2f,
                        });
                    }
                }

                if (ImGui.Button("Fill Health"))
                {
                    // Fill Health and Clear Health act on any selected character, player included.
                    character.Stats.SetHealthPerc(100);
                }
                if (ImGui.Button("Clear Health"))
                {
                    // Sets health to the value 1 through SetHealth, separate from the Kill button.
                    character.Stats.SetHealth(1);
                }
                

                ImGui.TreePop();
            }
        }
    }
}
