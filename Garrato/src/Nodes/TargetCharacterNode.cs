/*
 * Base for nodes that attach to a character's events only while that character is spawned. On
 * graph start it registers with a character already present and watches the record for later
 * spawns. Each spawn subscribes to despawn and calls RegisterEvents, and each despawn reverses
 * that; graph stop tears everything down. Subclasses supply RegisterEvents and UnregisterEvents.
 */
using NodeCanvas.Framework;
using ParadoxNotion;

namespace Garrato.Nodes
{
    public abstract class TargetCharacterNode : RaltadexFlowNode
    {
        public CharacterGraphRef targetCharacter = new CharacterGraphRef();

        protected CharacterBase character;


        /// <summary>
        /// Called with the live character on each spawn. UnregisterEvents must undo exactly what
        /// this adds, because it runs on both despawn and graph stop.
        /// </summary>
        protected abstract void RegisterEvents(CharacterBase character);
        protected abstract void UnregisterEvents(CharacterBase character);

        public override void OnGraphStarted()
        {
            character = targetCharacter.GetCharacter(this);

            if (character != null)
            {
                // The spawn subscription is kept even though the character is already present, so
                // the node re-registers if the character despawns and later respawns.
                character.Record.OnCharacterSpawn += OnCharacterSpawn;
                OnCharacterSpawn(character);
                return;
            }

            if (targetCharacter.GetRecord(this) != null)
            {
                targetCharacter.GetRecord(this).OnCharacterSpawn += OnCharacterSpawn;
            }
        }

        /// <summary>
        /// Removes the spawned character's handlers and the record's spawn subscription.
        /// </summary>
        public override void OnGraphStoped()
        {
            if (targetCharacter.GetRecord(this) != null)
            {
                targetCharacter.GetRecord(this).OnCharacterSpawn -= OnCharacterSpawn;
            }

            character = targetCharacter.GetCharacter(this);
            if (character != null)
            {
                character.Record.OnCharacterDespawn -= OnCharacterDespawn;
                UnregisterEvents(character);
            }
        }

        private void OnCharacterSpawn(CharacterBase character)
        {
            this.character = character;
            character.Record.OnCharacterDespawn += OnCharacterDespawn;
            RegisterEvents(character);
        }

        private void OnCharacterDespawn(CharacterBase character)
        {
            this.character = null;
            character.Record.OnCharacterDespawn -= OnCharacterDespawn;
            UnregisterEvents(character);
        }
    }
}
