using FlowCanvas.Nodes;
using UnityEngine;

namespace Garrato
{
    [System.Serializable]
    public class SubSpellReference
    {
        /// <summary>
        /// Either spell data or subSpellID is needed, depending on where the component is put.
        /// </summary>
        public string subSpellID = null;

        /// <summary>
        /// Either spell data or subSpellID is needed, depending on where the component is put.
        /// </summary>
        public SpellData spellAsset = null;

        /// <summary>
        /// A set spellAsset takes priority and casts a fresh instance. Otherwise every subspell of
        /// the caster's spell whose name matches subSpellID is cast, so duplicate names fire more
        /// than once and no match casts nothing.
        /// </summary>
        public void Cast(SpellInstance spellInstance, Vector3 position, Vector3 direction)
        {
            //IF using a good spell reference, try to link the subspell with its own level.
            if (spellAsset!=null)
            {
                // The new instance carries over the caster's level, visual level, quick-cast mode,
                // owner and item, so the subspell scales with its parent.
                SpellInstance sub = spellAsset.CreateSpellInstance(spellInstance.Level, spellInstance.VisualLevel, spellInstance.IsQuickCastMode, spellInstance.Owner, spellInstance.AttachedItem);

                sub.ForceCast(position, direction);

                return;

            }
            foreach (var sub in spellInstance.SpellData.subSpells)
            {
                if (sub.name == subSpellID)
                {
                    sub.ForceCast(spellInstance, position, direction);
                }
            }
        }
    }
}
