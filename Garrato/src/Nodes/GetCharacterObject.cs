/*
 * Exposes a character reference to a flow graph as two value outputs, one for the live character
 * and one for its record. Each output resolves the reference again every time a connected node
 * reads it.
 */
using Garrato;
using FlowCanvas;
using FlowCanvas.Nodes;
using NodeCanvas.Framework;
using ParadoxNotion;
using ParadoxNotion.Design;
using System;
using UnityEngine;

namespace Garrato.Nodes
{
    [Category("Quest")]
    [Name("Get Character Object")]
    [Obsolete("Use 'Get Character' Instead")]
    public class GetCharacterObject : RaltadexFlowNode
    {
        private ValueOutput<Garrato.RecordSystem.CharacterRecord> outputRecord;
        private ValueOutput<CharacterBase> outputCharacter;

        /// <summary>
        /// Shared by both outputs; each getter passes this node to the reference when resolving it.
        /// </summary>
        public CharacterGraphRef character = new CharacterGraphRef();

        protected override void RegisterPorts()
        {
            outputCharacter = AddValueOutput("Character", GetCharacter);
            outputRecord = AddValueOutput("Record", GetRecord);
        }
        
        Garrato.RecordSystem.CharacterRecord GetRecord()
        {
            return character.GetRecord(this);
        }

        CharacterBase GetCharacter()
        {
            return character.GetCharacter(this);
        }
    }
}
