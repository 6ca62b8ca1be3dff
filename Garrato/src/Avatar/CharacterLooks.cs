/*
 * Serializable appearance data for a character: indices into the race's face and voice lists,
 * chosen weighted face entries, 0–1 color positions on the race's gradients, a skin material
 * index, and named facial and bone morph values. Init must supply a CharacterRace before
 * CreateState, LoadState, or any color or material getter, because they all read the race.
 * CreateState either rolls a fresh look and voice, or, like LoadState, rebuilds the private face
 * asset, voice and face clothing list from the stored indices. CopyDataTo copies only public data,
 * not the race or the built state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace Garrato.Avatar
{
    [Serializable]
    public class CharacterLooks
    {
        public enum Gender
        {
            Male,
            Female
        }
            
        public enum CharacterAge
        {
            Adult,
            Old,
        }

        public CharacterFace FaceAsset => faceAsset;

        /// <summary>
        /// When true, CreateState randomizes everything. LoadState ignores this flag.
        /// </summary>
        public bool random = true;

        public int faceAssetIndex;

        /// <summary>
        /// -1 lets CreateRandomState pick a random face. Any other value is used directly as the
        /// face index.
        /// </summary>
        public int forcedFaceIndex = -1;

        /// <summary>
        /// One entry per weighted list of the face, in list order, giving the chosen position in
        /// that list. An entry is -1 when the pick could not be found.
        /// </summary>
        public List<int> weightedFaces = new List<int>();

        public int voiceAssetIndex;

        /// <summary>
        /// Each color value is a 0–1 position on the matching race gradient, read by the
        /// Get...Color methods.
        /// </summary>
        public float skinColor;
        public float teethColor;
        public float hornColor;
        public float eyeColor;
        public float hairColor;

        /// <summary>
        /// Index into the race's skinMaterialList. GetSkinMaterial falls back to the body skin's
        /// material when the index is out of range.
        /// </summary>
        public int bodySkinMaterial;
        
        public List<MorphState> facialMorphStates = new List<MorphState>();
        public List<MorphState> boneMorphStates = new List<MorphState>();

        public CharacterFaceOverride faceOverride;

        /// <summary>
        /// Returns the first state with a matching name, or null if there is none.
        /// </summary>
        public MorphState GetFacialMorphState(string name)
        {
            foreach (var morphState in facialMorphStates)
            {
                if (morphState.name == name)
                {
                    return morphState;
                }
            }

            return null;
        }
        
        /// <summary>
        /// Bounded values outside 0..1 throw before anything changes. Passing unbounded skips that
        /// check, so for example 1.5f is stored only with unbounded true. An existing state is
        /// updated in place, flag included. Otherwise a new one is appended.
        /// </summary>
        public void SetFacialMorphValue(string name, float value, bool unbounded = false)
        {
            if (!unbounded)
            {
                if (value < 0 || value > 1)
                {
                    throw new Exception("Morph Value must be between or equal to 0 and 1");
                }
            }
            
            foreach (var morphState in facialMorphStates)
            {
                if (morphState.name == name)
                {
                    morphState.unbounded = unbounded;
                    morphState.value = value;
                    return;
                }
            }
            
            facialMorphStates.Add(new MorphState(name, value)
            {
                unbounded = unbounded,
            });
        }
        
        /// <summary>
        /// Returns the first state with a matching name, or null if there is none.
        /// </summary>
        public MorphState GetBoneMorphState(string name)
        {
            // Older avatars may not have this list assigned
            if (boneMorphStates == null)
            {
                boneMorphStates = new List<MorphState>();
            }
            
            foreach (var morphState in boneMorphStates)
            {
                if (morphState.name == name)
                {
                    return morphState;
                }
            }

            return null;
        }

        /// <summary>
        /// Always range-checked, with no unbounded option. An existing state keeps its unbounded
        /// flag, and only its value changes.
        /// </summary>
        public void SetBoneMorphValue(string name, float value)
        {
            if (value < 0 || value > 1)
            {
                throw new Exception("Morph Value must be between or equal to 0 and 1");
            }
            
            // Older avatars may not have this list assigned
            if (boneMorphStates == null)
            {
                boneMorphStates = new List<MorphState>();
            }
            
            foreach (var morphState in boneMorphStates)
            {
                if (morphState.name == name)
                {
                    morphState.value = value;
                    return;
                }
            }
            
            boneMorphStates.Add(new MorphState(name, value));
        }

        public CharacterLooks CopyData()
        {
            var newLooks = new CharacterLooks();
            return CopyDataTo(newLooks);
        }
        
        /// <summary>
        /// The weightedFaces and morph lists are copied, so changing one looks object's morphs
        /// leaves the other's as they are. faceOverride and forcedFaceIndex are not copied.
        /// </summary>
        public CharacterLooks CopyDataTo(CharacterLooks looks)
        {
            looks.faceAssetIndex = faceAssetIndex;
            looks.voiceAssetIndex = voiceAssetIndex;
            
            looks.random = random;
            
            looks.skinColor = skinColor;
            looks.teethColor = teethColor;
            looks.hornColor = hornColor;
            looks.eyeColor = eyeColor;
            looks.hairColor = hairColor;
            
            looks.bodySkinMaterial = bodySkinMaterial;
            looks.weightedFaces = weightedFaces == null ? null : new List<int>(weightedFaces);
            
            looks.facialMorphStates = facialMorphStates?.ConvertAll(m => new MorphState(m.name, m.value) { unbounded = m.unbounded });
            looks.boneMorphStates = boneMorphStates?.ConvertAll(m => new MorphState(m.name, m.value) { unbounded = m.unbounded });

            return looks;
        }

        /// <summary>
        /// Private fields without SerializeField are not serialized, so after loading they must be
        /// rebuilt through Init and then CreateState or LoadState.
        /// </summary>
        private CharacterRace characterRace;
        private CharacterFace faceAsset;
        private CharacterVoices voiceAsset;
        private List<CharacterFace.FaceClothing> assets;
        
        public void Init(CharacterRace characterRace)
        {
            this.characterRace = characterRace;
        }

        /// <summary>
        /// The asset list always starts empty and stays empty when the race has no faces; faceAsset
        /// then keeps any earlier value. An out-of-range faceAssetIndex falls back to face 0: for
        /// example, index 7 with 3 faces uses face 0.
        /// </summary>
        public void CreateNonRandomState()
        {
            assets = new List<CharacterFace.FaceClothing>();
            var faceAssets = characterRace.faces.Get();
            if (faceAssets.Count == 0)
            {
                return;
            }
            
            if (faceAssetIndex < faceAssets.Count && faceAssetIndex >= 0)
            {
                faceAsset = faceAssets[faceAssetIndex];
            }
            else
            {
                faceAsset = faceAssets[0];
            }

            // Without an override, the weighted picks come first in list order, followed by the
            // face's fixed assets. An index that does not resolve still adds an entry, with a null
            // asset.
            if (faceOverride?.faceAssets == null || faceOverride.faceAssets.Count == 0)
            {
                for (var i = 0; i < weightedFaces.Count; i++)
                {
                    var asset = faceAsset.GetWeightedAsset(i, weightedFaces[i]);
                    assets.Add(new CharacterFace.FaceClothing(asset, faceAsset.GetWeightedAssetColor(i)));
                }
                
                if (faceAsset != null)
                {
                    assets.AddRange(faceAsset.GetFaceAssets());
                }
            }
            else
            {
                // With an override, the face is cloned and only the override assets are used. The
                // weighted picks and the face's fixed assets are skipped.
                faceAsset = UnityEngine.Object.Instantiate(faceAsset);
                assets.AddRange(faceOverride.faceAssets);
            }
        }
        
        public void CreateRandomState()
        {
            skinColor = UnityEngine.Random.Range(0, 1f);
            teethColor = UnityEngine.Random.Range(0, 1f);
            hairColor = UnityEngine.Random.Range(0, 1f);
            eyeColor = UnityEngine.Random.Range(0, 1f);
            hornColor = UnityEngine.Random.Range(0, 1f);

            if (characterRace.skinMaterialList.Get().Count > 0)
            {
                // Both arguments are ints, so Range gives 0 to Count-1: with 4 materials, the
                // result is 0 to 3.
                bodySkinMaterial = Mathf.RoundToInt(UnityEngine.Random.Range(0, characterRace.skinMaterialList.Get().Count));
            }
            
            var faceAssets = characterRace.faces.Get();
            assets = new List<CharacterFace.FaceClothing>();
            if (faceAssets.Count == 0)
            {
                return;
            }

            // The int Range picks 0 to Count-1. A forced index replaces the random pick.
            faceAssetIndex = forcedFaceIndex == -1 ? UnityEngine.Random.Range(0, faceAssets.Count) : forcedFaceIndex; 
            faceAsset = faceAssets[faceAssetIndex];
            
            // Replaces the list with the random picks, whose order matches the weighted lists.
            // That makes entry i of weightedFaces refer to list i.
            assets = faceAsset.GetRandomWeightedFaceAssets();

            weightedFaces = new List<int>();
            for (var i = 0; i < assets.Count; i++)
            {
                weightedFaces.Add(faceAsset.GetWeightedAssetIndex(assets[i].asset, i));
            }
            
            skinColor = UnityEngine.Random.Range(0, 1f);
            teethColor = UnityEngine.Random.Range(0, 1f);
            hairColor = UnityEngine.Random.Range(0, 1f);
            eyeColor = UnityEngine.Random.Range(0, 1f);
            hornColor = UnityEngine.Random.Range(0, 1f);
            
            // Both morph lists are replaced. Each morph defined by the race body type gets
            // Random.value, which is in 0..1 inclusive, so earlier values are lost.
            facialMorphStates = new List<MorphState>();
            if (characterRace.bodySkin.Get().bodyType.FacialMorphList?.facialMorphs != null)
            {
                foreach (var facialMorph in characterRace.bodySkin.Get().bodyType.FacialMorphList.facialMorphs)
                {
                    facialMorphStates.Add(new MorphState(facialMorph.name, UnityEngine.Random.value));
                }
            }
            
            boneMorphStates = new List<MorphState>();
            if (characterRace.bodySkin.Get().bodyType.BoneMorphList?.boneMorphs != null)
            {
                foreach (var boneMorph in characterRace.bodySkin.Get().bodyType.BoneMorphList.boneMorphs)
                {
                    boneMorphStates.Add(new MorphState(boneMorph.name, UnityEngine.Random.value));
                }
            }
            
            // Fixed face assets are appended after the weighted picks, the same order the
            // non-random path produces.
            if (faceAsset != null)
            {
                assets.AddRange(faceAsset.GetFaceAssets());
            }
        }

        /// <summary>
        /// An out-of-range voiceAssetIndex falls back to voice 0. With no voices, voiceAsset keeps
        /// its earlier value.
        /// </summary>
        private void CreateNonRandomVoiceState()
        {
            var voiceAssets = characterRace.voices.Get();
            if (voiceAssets.Count == 0)
            {
                return;
            }

            if (voiceAssetIndex < voiceAssets.Count && voiceAssetIndex >= 0)
            {
                voiceAsset = voiceAssets[voiceAssetIndex];
            }
            else
            {
                voiceAsset = voiceAssets[0];
            }
        }
        
        private void CreateRandomVoiceState()
        {
            var voiceAssets = characterRace.voices.Get();
            if (voiceAssets.Count == 0)
            {
                return;
            }
            
            // The pick is not written to voiceAssetIndex.
            voiceAsset = voiceAssets[UnityEngine.Random.Range(0, voiceAssets.Count)];
        }
        
        /// <summary>
        /// Both branches set up the voice before the face. The random branch overwrites the stored
        /// indices, colors and morphs.
        /// </summary>
        public void CreateState()
        {
            if (random)
            {
                CreateRandomVoiceState();
                CreateRandomState();

                return;
            }

            CreateNonRandomVoiceState();
            CreateNonRandomState();
        }
        
        /// <summary>
        /// Always takes the non-random path whatever random holds, so the stored values are kept.
        /// </summary>
        public void LoadState()
        {
            CreateNonRandomVoiceState();
            CreateNonRandomState();
        }

        public CharacterVoices GetVoice()
        {
            return voiceAsset;
        }
        
        /// <summary>
        /// Evaluates the race gradient at the stored position: 0 gives the gradient's start, 1 its
        /// end.
        /// </summary>
        public Color GetEyeColor()
        {
            return characterRace.eyeColorGradient.Get().Evaluate(eyeColor);
        }
        
        public Color GetHornColor()
        {
            return characterRace.hornColorGradient.Get().Evaluate(hornColor);
        }
        
        public Color GetSkinColor()
        {
            return characterRace.skinColorGradient.Get().Evaluate(skinColor);
        }
        
        public Color GetTeethColor()
        {
            return characterRace.teethColorGradient.Get().Evaluate(teethColor);
        }
        
        public Color GetHairColor()
        {
            return characterRace.hairColorGradient.Get().Evaluate(hairColor);
        }
        
        /// <summary>
        /// Uses the race skin material when the index is valid and the entry is non-null. Otherwise
        /// it uses the body skin's simple skin material, which is null if the body skin or that
        /// material is missing.
        /// </summary>
        public Material GetSkinMaterial()
        {
            if (characterRace.skinMaterialList.Get().Count > bodySkinMaterial && bodySkinMaterial >= 0 && characterRace.skinMaterialList.Get()[bodySkinMaterial] != null)
            {
                return characterRace.skinMaterialList.Get()[bodySkinMaterial];
            }

            return characterRace.bodySkin.Get()?.MaterialList.GetSimpleSkinMaterial()?.Material;
        }

        public List<CharacterFace.FaceClothing> GetAssets()
        {
            return assets;
        }

        /// <summary>
        /// Keeps the caller's list reference as the current face clothing.
        /// </summary>
        public void SetAssets(List<CharacterFace.FaceClothing> assets)
        {
            this.assets = assets;
        }
        
        [Serializable]
        public class MorphState
        {
            public MorphState(string name, float value)
            {
                this.name = name;
                this.value = value;
            }
            
            public string name;
            public float value;
            /// <summary>
            /// Marks a facial value that was set without the 0..1 check.
            /// </summary>
            public bool unbounded;
        }
    }
}
