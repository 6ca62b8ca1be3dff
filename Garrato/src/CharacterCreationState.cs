/*
 * Holds the choices for a character being created (race preset, gender, age, name, face asset
 * indices, colour values and morph weights), fills them at random, and writes them onto a
 * CharacterLooks and CharacterData. The random paths pick a preset from the scene's
 * CharacterCreateUILayer, then derive face indices, colours, the name and morphs from it, and
 * finish with OnStateUpdate to bring the indices into range. AssetSelections and Race are computed
 * from race, gender and age on every read, so they must be set first. The morph dictionaries are
 * not created here and must be assigned before any morph method runs.
 */
using System.Linq;
using System.Collections.Generic;
using Garrato.UI;
using Garrato.Avatar;
using UnityEngine;

namespace Garrato
{
    public class CharacterCreationState
    {
        public string name;
        public RacePreset race;
        public CharacterLooks.Gender gender;
        public CharacterLooks.CharacterAge age;
        public CharAttributes attributes;
        public CharSkills skills;
        /// <summary>
        /// Indices into the matching AssetSelections lists; -1 means that list is empty for the
        /// current race and gender, as set by UpdateIndex.
        /// </summary>
        public int hairSelection;
        public int hornsSelection;
        public int beardSelection;
        public int browsSelection;
        public int tusksSelection;

        /// <summary>
        /// Drawn from Random.value, so each falls in 0 to 1, and copied straight onto
        /// CharacterLooks by ApplyToCharacter.
        /// </summary>
        public float skinColorValue;
        public float hairColorValue;
        public float hornColorValue;
        public float eyesColorValue;
        public float teethColorValue;

        /// <summary>
        /// Keyed by morph name. The random morph methods only rewrite existing keys, while the
        /// non-random ones add a key for every morph of the current race.
        /// </summary>
        public Dictionary<string, float> boneMorphs;
        public Dictionary<string, float> faceMorphs;

        /// <summary>
        /// Last name produced by GenerateRandomName; comparing it with name shows whether the name
        /// was edited since.
        /// </summary>
        private string originalName;

        public RacePreset.RaceAssetSelections AssetSelections
        {
            get
            {
                // Any gender value other than Male or Female falls back to the male selections.
                switch (gender)
                {
                    case CharacterLooks.Gender.Male:
                        return race.maleSelections;
                    case CharacterLooks.Gender.Female:
                        return race.femaleSelections;

                    default:
                        return race.maleSelections;
                }
            }
        }

        public CharacterRace Race
        {
            get
            {
                // Depends on age as well as gender, so changing either can change the race, its
                // name sets and its morph lists.
                return race.characterData.ComplexRace.GetRace(age, gender);
            }
        }

        public void GenerateRandomState(bool enableRandomMorphs)
        {
            // The first CharacterCreateUILayer found, including inactive ones, supplies the
            // presets. The list must hold at least one entry, because Random.Range(0, 0) returns 0
            // and index 0 would then be read.
            var presets = GameObject.FindObjectOfType<CharacterCreateUILayer>(true).GetRacePresets();

            race = presets[Random.Range(0, presets.Count)];
            // Random.value lies in 0..1, so gender and age are each roughly a coin flip.
            gender = (Random.value > 0.5f) ? CharacterLooks.Gender.Male : CharacterLooks.Gender.Female;
            age = (Random.value > 0.5f) ? CharacterLooks.CharacterAge.Adult : CharacterLooks.CharacterAge.Old;

            // Race, gender and age are set first because the face indices, name sets and morph
            // lists are all read through AssetSelections and Race.
            GenerateRandomFaceValues();
            GenerateRandomColors();
            GenerateRandomName();

            if (enableRandomMorphs)
            {
                // These only overwrite keys already present, for example from an earlier
                // non-random pass; with empty dictionaries they change nothing.
                GenerateRandomBoneMorphs();
                GenerateRandomFaceMorphs();
            }
            else
            {
                GenerateNonRandomFaceMorphs();
                GenerateNonRandomBoneMorphs();
            }
            

            // Attributes start from the chosen race's starting attributes; skills start from a new
            // CharSkills.
            attributes = new CharAttributes();
            attributes.Init(race.characterData.startingAttributes.Get());
            skills = new CharSkills();

            // Brings face indices into range; an empty list yields 0 from
            // GenerateRandomFaceValues, which this turns into -1.
            OnStateUpdate();
        }

        /// <summary>
        /// Zeroes the bone morphs.
        /// </summary>
        public void GenerateNonRandomBoneMorphs()
        {
            var morphs = Race.bodySkin.Get().bodyType.BoneMorphList.boneMorphs;

            foreach (var m in morphs)
            {
                // The indexer adds missing names and overwrites existing ones; names left from a
                // previously chosen race stay in the dictionary.
                boneMorphs[m.name] = 0f;
            }
        }

        /// <summary>
        /// Zeroes the face morphs.
        /// </summary>
        public void GenerateNonRandomFaceMorphs()
        {
            var morphs = Race.bodySkin.Get().bodyType.FacialMorphList.facialMorphs;

            foreach (var m in morphs)
            {
                faceMorphs[m.name] = 0f;
            }
        }

        public void GenerateRandomBoneMorphs()
        {
            // The keys are copied to an array so the loop never enumerates the dictionary it
            // writes to.
            var keys = boneMorphs.Keys.ToArray();

            foreach (var k in keys)
            {
                boneMorphs[k] = Random.value;
            }
        }

        public void GenerateRandomFaceMorphs()
        {
            var keys = faceMorphs.Keys.ToArray();

            foreach (var k in keys)
            {
                faceMorphs[k] = Random.value;
            }
        }

        /// <summary>
        /// Same steps as GenerateRandomState, but name, attributes and skills are left untouched.
        /// </summary>
        public void GenerateRandomBody(bool enableRandomMorphs)
        {
            var presets = GameObject.FindObjectOfType<CharacterCreateUILayer>(true).GetRacePresets();

            race = presets[Random.Range(0, presets.Count)];
            gender = (Random.value > 0.5f) ? CharacterLooks.Gender.Male : CharacterLooks.Gender.Female;
            age = (Random.value > 0.5f) ? CharacterLooks.CharacterAge.Adult : CharacterLooks.CharacterAge.Old;

            GenerateRandomFaceValues();
            GenerateRandomColors();

            if(enableRandomMorphs)
            {
                GenerateRandomFaceMorphs();
                GenerateRandomBoneMorphs();
            }
            else
            {
                GenerateNonRandomFaceMorphs();
                GenerateNonRandomBoneMorphs();
            }

            OnStateUpdate();
        }

        /// <summary>
        /// The name is rerolled only when it still matches the last generated one.
        /// </summary>
        public void GenerateRandomNameIfNotModified()
        {
            // Also true when both are still null, so the first call generates a name.
            if (name == originalName)
            {
                GenerateRandomName();
            }
        }

        public void GenerateRandomName()
        {
            var nameSets = Race.nameSets.Get();

            // With no name sets, both name and originalName keep their current values.
            if(nameSets.Count == 0)
            {
                return;
            }

            name = "";

            // Each set adds one part, and the parts are joined by single spaces, so three sets
            // give three space-separated words.
            for (int i = 0; i < nameSets.Count; i++)
            {
                if (i > 0)
                {
                    name += " ";
                }

                name += nameSets[i].Generate(false);
            }

            originalName = name;
        }

        public void GenerateRandomColors()
        {
            skinColorValue = Random.value;
            hairColorValue = Random.value;
            hornColorValue = Random.value;
            eyesColorValue = Random.value;
            teethColorValue = Random.value;
        }

        public void GenerateRandomFaceValues()
        {
            // Random.Range with int arguments excludes the maximum: count 3 gives 0, 1 or 2, and
            // count 0 gives 0, which OnStateUpdate later turns into -1.
            hairSelection = Random.Range(0, AssetSelections.hairs.Count);
            beardSelection = Random.Range(0, AssetSelections.beards.Count);
            browsSelection = Random.Range(0, AssetSelections.brows.Count);
            hornsSelection = Random.Range(0, AssetSelections.horns.Count);
            tusksSelection = Random.Range(0, AssetSelections.tusks.Count);
        }

        /// <summary>
        /// Call after race or gender changes, because the new AssetSelections lists may be shorter
        /// than the stored indices.
        /// </summary>
        public void OnStateUpdate()
        {
            UpdateIndex(ref hairSelection, AssetSelections.hairs.Count);
            UpdateIndex(ref beardSelection, AssetSelections.beards.Count);
            UpdateIndex(ref browsSelection, AssetSelections.brows.Count);
            UpdateIndex(ref hornsSelection, AssetSelections.horns.Count);
            UpdateIndex(ref tusksSelection, AssetSelections.tusks.Count);
        }

        public void ApplyToCharacter(CharacterLooks looks, CharacterData characterData)
        {
            // Race, gender and age go onto CharacterData before the looks are initialised with the
            // same Race.
            characterData.ForceOverrideRace(Race);
            characterData.gender.Set(gender);
            characterData.age.Set(age);

            looks.eyeColor = eyesColorValue;
            looks.teethColor = teethColorValue;
            looks.hairColor = hairColorValue;
            looks.hornColor = hornColorValue;
            looks.skinColor = skinColorValue;

            var faceClothings = new List<CharacterFace.FaceClothing>();

            // Empty categories are skipped; otherwise the stored index is used directly, so it
            // must already be in range (see OnStateUpdate).
            if (AssetSelections.hairs.Count > 0)
            {
                // Hair, beard and brows take the hair colour; horns take the horn colour and tusks
                // the teeth colour.
                faceClothings.Add(new CharacterFace.FaceClothing(AssetSelections.hairs[this.hairSelection].clothingAsset, CharacterFace.FaceColor.Hair));
            }

            if (AssetSelections.beards.Count > 0)
            {
                faceClothings.Add(new CharacterFace.FaceClothing(AssetSelections.beards[this.beardSelection].clothingAsset, CharacterFace.FaceColor.Hair));
            }

            if (AssetSelections.brows.Count > 0)
            {
                faceClothings.Add(new CharacterFace.FaceClothing(AssetSelections.brows[this.browsSelection].clothingAsset, CharacterFace.FaceColor.Hair));
            }

            if (AssetSelections.horns.Count > 0)
            {
                faceClothings.Add(new CharacterFace.FaceClothing(AssetSelections.horns[this.hornsSelection].clothingAsset, CharacterFace.FaceColor.Horn));
            }

            if (AssetSelections.tusks.Count > 0)
            {
                faceClothings.Add(new CharacterFace.FaceClothing(AssetSelections.tusks[this.tusksSelection].clothingAsset, CharacterFace.FaceColor.Teeth));
            }

            var faceOverride = new CharacterFaceOverride();

            faceOverride.faceAssets = faceClothings;

            // Face morph values are pushed to the looks before Init runs.
            foreach (var f in this.faceMorphs)
            {
                looks.SetFacialMorphValue(f.Key, f.Value, false);
            }

            looks.random = false;
            looks.faceOverride = faceOverride;
            // Init comes last, after colours, morph values, the override and the assets are all in
            // place.
            looks.SetAssets(faceClothings);
            looks.Init(Race);
        }

        /// <summary>
        /// Indices at or above count, and negative indices, are corrected.
        /// </summary>
        void UpdateIndex(ref int value, int count)
        {
            // Example: value 5 with count 3 becomes a random index from 0 to 2, any value with
            // count 0 becomes -1, and value 2 with count 3 is kept.
            if (value >= count || value < 0)
            {
                if (count == 0)
                {
                    value = -1;
                }
                else
                {
                    value = Random.Range(0, count);
                }
            }
        }
    }
}
