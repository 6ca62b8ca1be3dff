/*
 * Bundles a character with its Record, which the constructor reads once from that character.
 */
using Garrato.RecordSystem;

namespace Garrato
{
    public struct CharacterReference
    {
        public CharacterBase character;
        public CharacterRecord record;

        public CharacterReference(CharacterBase character)
        {
            this.character = character;
            record = character.Record;
        }
    }
}
