/*
 * Describes one character race as a creatable asset of Parameter-wrapped settings covering
 * appearance (prefab, skin, faces, morph ranges and colour gradients), animation, naming, hit
 * effects, voices and sounds, AI perception and the physics body shape. Most fields are plain
 * data, and the nested CharacterLifeMode enum supplies the values for lifeMode. The only behaviour
 * is GetMaterialSound, which picks between the dry and wet footstep sounds.
 */
using Garrato.AI;
using Garrato.Audio;
using Garrato.Avatar;
using Sirenix.Serialization;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    [CreateAssetMenu(menuName = "Garrato/Character/Character Race")]
    public class CharacterRace : ParameterizedObject
    {
        public enum CharacterLifeMode
        {
            alive,
            undead,
            nonlife
        }
        public Parameter<GameObject> characterPrefab = new Parameter<GameObject>();
        public Parameter<BodySkin> bodySkin = new Parameter<BodySkin>();
        [Tooltip("Only required if you wish to have a random assortment of body textures")]
        [OdinSerialize]
        public SmartListParameter<Material> skinMaterialList = new SmartListParameter<Material>();

        [OdinSerialize]
        public SmartListParameter<CharacterFace> faces = new SmartListParameter<CharacterFace>();
        public Parameter<BoneMorphRangesAsset> boneMorphRanges = new Parameter<BoneMorphRangesAsset>();
        public Parameter<FacialMorphRangesAsset> faceMorphRanges = new Parameter<FacialMorphRangesAsset>();
        public Parameter<Gradient> skinColorGradient = new Parameter<Gradient>();
        public Parameter<Gradient> hairColorGradient = new Parameter<Gradient>();
        public Parameter<Gradient> eyeColorGradient = new Parameter<Gradient>();
        public Parameter<Gradient> hornColorGradient = new Parameter<Gradient>();
        public Parameter<Gradient> teethColorGradient = new Parameter<Gradient>();

        public Parameter<CharacterAvatarForm> avatarForm = new Parameter<CharacterAvatarForm>();
        public Parameter<Vector3> avatarScale = new Parameter<Vector3>();
        public Parameter<float> aiScale = new Parameter<float>();
        public Parameter<RuntimeAnimatorController> animator = new Parameter<RuntimeAnimatorController>();
        public Parameter<AnimationClip> deathAnimation = new Parameter<AnimationClip>();
        public Parameter<AnimationClip> spawnAnimation = new Parameter<AnimationClip>();
        public Parameter<bool> animatePhysics = new Parameter<bool>();

        public Parameter<string> raceName = new Parameter<string>();
        public Parameter<string> shortRaceName = new Parameter<string>();
        public Parameter<List<NameSet>> nameSets = new Parameter<List<NameSet>>();
        public Parameter<GameObject> bloodParticles = new Parameter<GameObject>();
        /// <summary>
        /// This is the only bool parameter here that passes true to its constructor; the others use
        /// the parameterless form.
        /// </summary>
        public Parameter<bool> allowBloodOverride = new Parameter<bool>(true);
        public Parameter<GameObject> defaultCritialHitParticles = new Parameter<GameObject>();
        public Parameter<GameObject> defaultStealthHitParticles = new Parameter<GameObject>();

        [OdinSerialize]
        public SmartListParameter<CharacterVoices> voices = new SmartListParameter<CharacterVoices>();
        public Parameter<List<RaltadexAudioClip>> hitSounds = new Parameter<List<RaltadexAudioClip>>();
        public Parameter<List<RaltadexAudioClip>> stealthHitSounds = new Parameter<List<RaltadexAudioClip>>();
        public Parameter<List<RaltadexAudioClip>> awareSounds = new Parameter<List<RaltadexAudioClip>>();
        public Parameter<MaterialSound> footstepMaterialSound = new Parameter<MaterialSound>();
        public Parameter<MaterialSound> wetFootstepMaterialSound = new Parameter<MaterialSound>();
        public Parameter<List<RaltadexAudioClip>> containerSounds = new Parameter<List<RaltadexAudioClip>>();
        [Tooltip("Bounds around the head to act as dialog focus area")]
        public Parameter<SphereBounds> dialogFocusArea = new Parameter<SphereBounds>();
        public Parameter<float> eyeHeight = new Parameter<float>();
        public Parameter<float> footstepShakeAmount = new Parameter<float>();

        public Parameter<Navigator> defaultNavigator = new Parameter<Navigator>();
        public Parameter<List<RaceGroup>> raceGroups = new Parameter<List<RaceGroup>>();
        /// <summary>
        /// alive is the first member of the enum, so it is the enum's zero value.
        /// </summary>
        public Parameter<CharacterLifeMode> lifeMode = new Parameter<CharacterLifeMode>();
        [Tooltip("If true, will not count as a visible enemy for battle music, or stealth eye icon")]
        public Parameter<bool> disableEnemyVisibility = new Parameter<bool>();
        public Parameter<bool> disableClearCell = new Parameter<bool>();

        public Parameter<float> physicsMass = new Parameter<float>();
        public Parameter<float> physicsHeight = new Parameter<float>();
        public Parameter<float> physicsRadius = new Parameter<float>();
        public Parameter<Vector3> physicsOffset = new Parameter<Vector3>();
        /// <summary>
        /// The perception settings from here down all pass explicit starting values, unlike most
        /// parameters above.
        /// </summary>
        public Parameter<float> viewAngle = new Parameter<float>(60f);
        [Tooltip("How often attack cost calculations are run")]
        public Parameter<float> attackCostDelay = new Parameter<float>(2.0f);
        [Tooltip("Distance character will start attacking")]
        public Parameter<float> provokeDistance = new Parameter<float>(50.0f);
        [Tooltip("Distance character can see when idling")]
        public Parameter<float> viewDistance = new Parameter<float>(100.0f);
        [Tooltip("Distance character can see when searching or attacking")]
        public Parameter<float> viewDistanceFar = new Parameter<float>(160.0f);

        /// <summary>
        /// Returns the wet sound only when both conditions hold; otherwise it falls back to the dry
        /// sound. Traced: isWet true with a wet sound set gives the wet sound; isWet true with none
        /// set gives the dry sound; isWet false always gives the dry sound. The result is null when
        /// the chosen dry parameter holds nothing.
        /// </summary>
        public MaterialSound GetMaterialSound(bool isWet)
        {
            // The && short-circuits, so the wet parameter is read only for wet surfaces; when it
            // is used, Get is called a second time to return it.
            if (isWet && wetFootstepMaterialSound.Get() != null)
            {
                return wetFootstepMaterialSound.Get();
            }
            return footstepMaterialSound.Get();
        }
    }
}
