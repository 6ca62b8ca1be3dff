/*
 * Fires when a death inside a set of map cells leaves none of them holding a living character of a
 * given faction. A second output fires only the first time, and a quest variable remembers that it
 * has fired. The node listens to the global character death message from graph start to graph
 * stop. Each death is checked against the map of the first listed cell and against the cell that
 * holds the dead character before the cells are scanned.
 */
using Garrato;
using Garrato.RecordSystem;
using FlowCanvas;
using NodeCanvas.Framework;
using ParadoxNotion;
using ParadoxNotion.Design;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato.Nodes
{
    [Category("Quest")]
    [Name("On Clear Cell Node")]
    [Color("ff5c5c")]
    [ContextDefinedOutputs(typeof(Flow))]
    [ExecutionPriority(1)]
    public class OnClearCellNode : RaltadexFlowNode
    {
        public QuestVariableGraphRef saveClearStateVar = new QuestVariableGraphRef();

        public List<CellData> checkCells;

        public Faction checkFaction;

        private FlowOutput onClear;
        private FlowOutput onClearFirstTime;

        protected override void RegisterPorts()
        {
            this.onClear = this.AddFlowOutput("On Clear");
            this.onClearFirstTime = this.AddFlowOutput("On Clear First Time");
        }

        public override void OnGraphStarted()
        {
            MessagingSystem.AddListener<CharacterDeathMessage>(new System.Action<CharacterBase, DamageContext>(this.OnCharacterDeath));
        }

        public override void OnGraphStoped()
        {
            MessagingSystem.RemoveListener<CharacterDeathMessage>(new System.Action<CharacterBase, DamageContext>(this.OnCharacterDeath));
        }

        private void OnCharacterDeath(CharacterBase target, DamageContext context)
        {
            // Only the first cell's map is compared, so deaths on any other map are ignored.
            if (checkCells[0].map != target.Record.transform.GetMapData())
            {
                return;
            }

            if (!checkCells.Contains(target.Record.transform.GetMapData().GetCellByGlobalPosition(target.transform.position)))
            {
                return;
            }

            // On Clear runs on every qualifying death that leaves the cells clear. It runs before
            // the saved state is read, so it still fires when the variable is missing.
            if (!CharactersWithFactionInCellExists(checkCells, checkFaction))
            {
                this.onClear.Call(new Flow());
                if(!saveClearStateVar.VariableValueExists(this))
                {
                    Debug.LogError("Save State variable needs to be defined for OnClearCellNode to function");
                    return;
                }
                // While the saved flag is false the first-time output fires, then the flag is set
                // to true so later clears skip it.
                if (!saveClearStateVar.GetVariableValue<bool>(this))
                {
                    onClearFirstTime.Call(new Flow());
                    saveClearStateVar.SetVariableValue(this, true);
                }
            }
        }

        /// <summary>
        /// Returns true at the first NPC record in any cell's characters sub-table that meets all
        /// of these: it is alive, belongs to the faction, has either no cached state or no
        /// companions, and has a race that allows both enemy visibility and cell clearing. Records
        /// that are not NPCs are skipped.
        /// </summary>
        private static bool CharactersWithFactionInCellExists(List<CellData> cells, Faction faction)
        {
            foreach (var cell in cells)
            {
                var characters = cell.recordTable.RecordTable.GetSubTable("characters");
                if (characters != null)
                {
                    foreach (var character in characters.GetRecords())
                    {
                        if (character.Value is NPCRecord npcRecord)
                        {
                            if (!npcRecord.IsDead && npcRecord.GetFactionsRuntime().Contains(faction))
                            {
                                if(npcRecord.CachedCharacterState == null || npcRecord.CachedCharacterState.relationshipState.companions.Count <= 0)
                                {
                                    if (!npcRecord.InstancedCharacterData.Race.disableEnemyVisibility.Get() &&
                                    !npcRecord.InstancedCharacterData.Race.disableClearCell.Get())
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }
    }
}
