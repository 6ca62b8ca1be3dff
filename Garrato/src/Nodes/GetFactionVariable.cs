/*
 * Three flow nodes that read a per-character faction variable of type bool, int or float by
 * variableID through faction.GetVariable. Each registers a character record port and a Value
 * output whose getter resolves the character afresh on every read. When the character cannot be
 * resolved, the bool node yields true while the int and float nodes yield 0.
 */
using FlowCanvas;
using NodeCanvas.Framework;
using ParadoxNotion.Design;

namespace Garrato.Nodes
{
    [Name("Get Faction Bool", 99)]
    [Category("Character")]
    [Description("Returns a faction bool variable")]
    public class GetFactionBool : RaltadexFlowNode
    {
        /// <summary>
        /// Fixed display name shown for the node.
        /// </summary>
        public override string name => "Get Faction Bool";

        public CharacterGraphRef character = new CharacterGraphRef();
        public Faction faction;
        public string variableID;
        public bool Value
        {
            get
            {
                CharacterBase actor = character.GetCharacter(this);

                // An unresolved character reads as true, not false, so a downstream branch takes
                // its positive path.
                if (actor == null)
                    return true;

                return faction.GetVariable<bool>(actor, variableID);
            }
        }

        protected override void RegisterPorts()
        {
            character.RegisterRecordPort("character", this, "Character");
            // The lambda defers evaluation, so each read of the port sees the current actor and
            // variable value.
            AddValueOutput("Value", () => { return Value; });
        }

    }

    [Name("Get Faction Int", 99)]
    [Category("Character")]
    [Description("Returns a faction int variable")]
    public class GetFactionInt : RaltadexFlowNode
    {
        public override string name => "Get Faction Int";

        public CharacterGraphRef character = new CharacterGraphRef();
        public Faction faction;
        public string variableID;
        public int Value
        {
            get
            {
                CharacterBase actor = character.GetCharacter(this);

                // An unresolved character gives 0, matching the float variant.
                if (actor == null)
                    return 0;

                return faction.GetVariable<int>(actor, variableID);
            }
        }

        protected override void RegisterPorts()
        {
            character.RegisterRecordPort("character", this, "Character");
            AddValueOutput("Value", () => { return Value; });
        }

    }

    [Name("Get Faction Float", 99)]
    [Category("Character")]
    [Description("Returns a faction float variable")]

    public class GetFactionFloat : RaltadexFlowNode
    {
        public override string name => "Get Faction Float";

        public CharacterGraphRef character = new CharacterGraphRef();
        public Faction faction;
        public string variableID;
        public float Value
        {
            get
            {
                CharacterBase actor = character.GetCharacter(this);

                if (actor == null)
                    return 0;

                // faction is dereferenced without a check, so it must be assigned whenever a
                // character resolves.
                return faction.GetVariable<float>(actor, variableID);
            }
        }

        protected override void RegisterPorts()
        {
            character.RegisterRecordPort("character", this, "Character");
            AddValueOutput("Value", () => { return Value; });
        }

    }
}
