/*
 * Shows a small character sheet for the player: a level label, attribute rows, skill rows and
 * trait icons. It refreshes each time the component is enabled. Attribute and skill rows are
 * rebuilt from PlayerCharacter.instance.Stats when its attributes or skills value no longer equals
 * the one recorded at the last build; otherwise each existing row refreshes itself. Rebuilding
 * destroys the old rows, creates one prefab per stat through an Add helper, records the source and
 * sets a generated flag. The Add helpers also keep the row lists and the layout groups in step.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Garrato.UI
{
    public class CharacterSheetSmallUI : MonoBehaviour
    {
        [Header("Settings")]
        public bool showAttributes = true;
        public bool showSkills = true;

        [Header("Prefabs")]
        public GameObject attributePrefab;
        public GameObject traitPrefab;

        [Header("References")]
        public AutoLayoutGroup attributesParent;
        public AutoLayoutGroup skillsParent;
        public AutoLayoutGroup traitsParent;
        public TextMeshProUGUI levelText;

        /// <summary>
        /// Together with generatedAttributesRef, this decides in UpdateVisual whether the existing
        /// attribute rows can be reused or must be rebuilt.
        /// </summary>
        bool generatedAttributes = false;
        CharAttributes generatedAttributesRef;

        bool generatedSkills = false;
        CharSkills generatedSkillsRef;

        bool generatedTraits = false;

        /// <summary>
        /// These lists hold the spawned rows, so they can be refreshed in place or destroyed before
        /// a rebuild.
        /// </summary>
        List<AttributeVisualPrefabUI> attVisuals;
        List<AttributeVisualPrefabUI> skillVisuals;
        List<IconButtonUI> traitVisuals;

        public void OnEnable()
        {
            UpdateVisual();
        }

        /// <summary>
        /// Rebuilds the attribute or skill rows only when the player's stat object differs from the
        /// one the rows were built from. Otherwise it just refreshes the existing rows.
        /// </summary>
        public void UpdateVisual()
        {
            // PlayerCharacter.instance is read without a check, so it must exist before this
            // component is enabled. For example, level 7 gives the label "Level 7".
            int level = PlayerCharacter.instance.Stats.Level;
            levelText.text = "Level " + level.ToString();
            if (generatedAttributes && (PlayerCharacter.instance.Stats.attributes == generatedAttributesRef))
            {
                // If the rows match but the list is null, an empty list is created here so the
                // loop below has something to iterate.
                if(attVisuals == null)
                {
                    attVisuals = new List<AttributeVisualPrefabUI>();
                }

                // When showAttributes is false, matching rows are left untouched and are not
                // refreshed.
                if (showAttributes)
                {
                    foreach (AttributeVisualPrefabUI visual in attVisuals)
                    {
                        visual.UpdateVisual();
                    }
                }
            }
            else if(showAttributes)
            {
                GenerateAttributes();
            }

            if (generatedSkills && (PlayerCharacter.instance.Stats.skills == generatedSkillsRef))
            {
                if(skillVisuals == null)
                {
                    skillVisuals = new List<AttributeVisualPrefabUI>();
                }

                if (showSkills)
                {
                    foreach (AttributeVisualPrefabUI visual in skillVisuals)
                    {
                        visual.UpdateVisual();
                    }
                }
            }
            else if(showSkills)
            {
                GenerateSkills();
            }

            // Traits are built only once, so traits gained or lost later are not shown until this
            // component is recreated.
            if (!generatedTraits)
            {
                GenerateTraits();
            }
        }

        /// <summary>
        /// Called when nothing has been built yet or the player's attributes value has changed; it
        /// replaces every attribute row.
        /// </summary>
        void GenerateAttributes()
        {
            if(attVisuals == null)
            {
                attVisuals = new List<AttributeVisualPrefabUI>();
            }

            // Rows from an older stat object are destroyed before rebuilding, so none are
            // duplicated.
            foreach(AttributeVisualPrefabUI visual in attVisuals)
            {
                Destroy(visual.gameObject);
            }
            attVisuals = new List<AttributeVisualPrefabUI>();

            // The source is recorded first, so the next UpdateVisual matches it and only refreshes
            // these rows.
            generatedAttributesRef = PlayerCharacter.instance.Stats.attributes;

            var attributes = PlayerCharacter.instance.Stats.attributes.statList;

            int i = 0;
            foreach (var stat in attributes)
            {
                AddAttributeVisual(stat);
                i++;
            }
            // The flag is set only after every stat has a row.
            generatedAttributes = true;
        }

        /// <summary>
        /// Like GenerateAttributes, this clears existing skill rows before rebuilding them.
        /// </summary>
        void GenerateSkills()
        {
            if(skillVisuals == null)
            {
                skillVisuals = new List<AttributeVisualPrefabUI>();
            }

            foreach(AttributeVisualPrefabUI visual in skillVisuals)
            {
                Destroy(visual.gameObject);
            }
            skillVisuals = new List<AttributeVisualPrefabUI>();

            var attributes = PlayerCharacter.instance.Stats.skills.statList;

            // The skill source is recorded after the stat list is read. The effect is the same as
            // in GenerateAttributes.
            generatedSkillsRef = PlayerCharacter.instance.Stats.skills;

            int i = 0;
            foreach (var stat in attributes)
            {
                AddSkillVisual(stat);
                i++;
            }
            generatedSkills = true;
        }

        void GenerateTraits()
        {
            // Every trait in the master data is checked, so icons appear in master-data order and
            // only for traits the player has.
            foreach(TraitType traitType in GarratoMasterData.Instance.allTraits)
            {
                if (PlayerCharacter.instance.Stats.HasTrait(traitType.id))
                {
                    AddTraitVisual(traitType);
                }
            }
            // The flag is set even when the player has no traits, so an empty trait area is never
            // regenerated.
            generatedTraits = true;
        }

        void AddTraitVisual(TraitType trait)
        {
            // The icon is created as a child of the traits group's transform and is then also
            // handed to AddObject below.
            IconButtonUI iconButton = Instantiate(traitPrefab, traitsParent.transform).GetComponent<IconButtonUI>();

            iconButton.Init(trait.traitName, trait.icon, null, null, trait.description);

            // The list is created lazily, on the first trait added.
            if (traitVisuals == null)
            {
                traitVisuals = new List<IconButtonUI>();
            }

            traitVisuals.Add(iconButton);

            traitsParent.AddObject(iconButton.gameObject);
        }

        void AddAttributeVisual(CharStatValue stat)
        {
            // Each row is created under the attributes group and bound to its stat by Init before
            // it is stored and registered.
            AttributeVisualPrefabUI attVisual = Instantiate(attributePrefab, attributesParent.transform).GetComponent<AttributeVisualPrefabUI>();

            attVisual.Init(stat);

            if (attVisuals == null)
            {
                attVisuals = new List<AttributeVisualPrefabUI>();
            }

            attVisuals.Add(attVisual);

            attributesParent.AddObject(attVisual.gameObject);
        }

        void AddSkillVisual(CharStatValue stat)
        {
            // Skill rows use the same attributePrefab as attributes, but are parented and
            // registered under skillsParent and tracked in skillVisuals.
            AttributeVisualPrefabUI attVisual = Instantiate(attributePrefab, skillsParent.transform).GetComponent<AttributeVisualPrefabUI>();

            attVisual.Init(stat);

            if (skillVisuals == null)
            {
                skillVisuals = new List<AttributeVisualPrefabUI>();
            }

            skillVisuals.Add(attVisual);

            skillsParent.AddObject(attVisual.gameObject);
        }
    }
}
