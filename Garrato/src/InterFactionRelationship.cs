/*
 * Serializable pairing of another faction with a relationship value toward it.
 */
using System;

namespace Garrato
{
    [Serializable]
    public class InterFactionRelationship
    {
        public Faction faction;
        public float relationship;
    }
}
