/*
 * Outputs whether the referenced character's record is dead, computed as IsDead XOR invert; an
 * unresolved record returns invert.
 */
using FlowCanvas;
using ParadoxNotion.Design;

namespace Garrato.Nodes
{
    [Category("Character")]
    [Name("Is Dead")]
    [ExecutionPriority(1)]
    public class IsDeadNode : FlowNode
    {
        public CharacterGraphRef characterReference = new CharacterGraphRef();
        public bool invert;

        protected override void RegisterPorts()
        {
            AddValueOutput<bool>("Value", "", IsDead);
        }

        bool IsDead()
        {
            Garrato.RecordSystem.CharacterRecord record = characterReference.GetRecord(this);

            if (record == null)
                return invert;

            // E.g. IsDead true, invert false: (true == false) is false, and false == false gives
            // true.
            return (record.IsDead == invert) == false;
        }
    }
}
