/*
 * Base companion command asset: by default AllowSelect allows every controller and OnSelect
 * records the selecting controller, and subclasses can override both.
 */
using UnityEngine;

namespace Garrato
{
    public class CompanionCommand : ScriptableObject
    {
        private CharacterBase companion;
        private CharacterBase controller;

        public virtual bool AllowSelect(CharacterBase controller)
        {
            return true;
        }

        public virtual void OnSelect(CharacterBase controller)
        {
            this.controller = controller;
        }
    }
}
