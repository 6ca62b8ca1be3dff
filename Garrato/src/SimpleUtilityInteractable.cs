/*
 * Lets one character at a time occupy an object, such as a seat, by playing an animation override
 * on that character, and lets the occupant leave again. The interaction handlers offer entry
 * through enter point 0 when the object is free, and offer leaving only to the current user. Enter
 * and Exit start and stop the override on the required CharacterAnimationOverrider, force or
 * release the player's look-at, and spawn or destroy hand props. While the object is occupied, the
 * occupant's death triggers Exit, and animation events can play the configured visual effects.
 * Editor helpers manage baked RigbaseClipVisual previews of a clip pose.
 */
using Garrato.Avatar;
using static Garrato.Avatar.AnimationClipSelection;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    [ExecuteAlways]
    [RequireComponent(typeof(CharacterAnimationOverrider))]
    public class SimpleUtilityInteractable : BaseInteractable, IInteractable, Garrato.AI.IOverrider
    {
        /// <summary>
        /// Describes one object attached to the user's right or left hand while the interactable is
        /// occupied.
        /// </summary>
        [Serializable]
        public class UtilityInteractableProp
        {
            public GameObject gameObject;
            public bool rightHand;
            [Tooltip("If false, will require a 'PropEvent' event in animations, with a 'showProp' and 'hideProp' string command")]
            public bool spawnAlways = true;
        }

        [Serializable]
        public class UtilityInteractableVFX
        {
            public string id;
            public VisualEffect visualEffect;
            public bool attachToBone;
            public string bone;
            public Transform transform;
        }

        public AnimationClipSelection simpleAnimation;
        public float enterDuration = 0.5f;
        public float leaveDuration = 0.5f;
        public bool enablePlayerInteraction = true;
        public bool enablePlayerInteractionWhenUsed = false;

        public string objectName = "Chair";
        public string leaveText = "Leave";
        public string sitText = "Sit in";

        [Header("Props")]
        [SerializeField]
        private List<UtilityInteractableProp> props;

        /// <summary>
        /// Maps a prop index to the instance spawned for the current user; Exit destroys the
        /// instances and starts a fresh map.
        /// </summary>
        protected Dictionary<int, GameObject> spawnedProps = new Dictionary<int, GameObject>();

        [Header("VFX")]
        [Tooltip("Requires the 'VFXEvent' event, with the string parameter matching the vfx id")]
        [SerializeField]
        private List<UtilityInteractableVFX> vfx;

        /// <summary>
        /// These fields select which clip of simpleAnimation the editor preview bakes, at what time
        /// and with which material.
        /// </summary>
        [Header("Visual")]
        [SerializeField]
        private int visualTypeIndex;
        [SerializeField]
        private float visualTime;
        [SerializeField]
        private Material visualMaterial;

        protected MeshRenderer meshRenderer;

        /// <summary>
        /// only expected to be used during runtime, while items are spawned in
        /// </summary>
        public Vector3 LastEnterPosition => lastEnterPosition;

        /// <summary>
        /// Where the character stood before entering; Exit sends the character back to this
        /// position.
        /// </summary>
        private Vector3 lastEnterPosition;

        private RigbaseClipVisual visual;

        Garrato.Avatar.CharacterAvatar.LookAtMode Garrato.AI.IOverrider.DialogLookAtMode => LookAtMode;

        private void Start()
        {
            // The renderer used for the interaction outline comes from the children first, then
            // from the parents.
            meshRenderer = GetComponentInChildren<MeshRenderer>();
            if(meshRenderer == null)
            {
                meshRenderer = GetComponentInParent<MeshRenderer>();
            }
        }

        private bool IsPrefab()
        {
            return false;
        }

        public void ClearVisuals()
        {
            // Removes every baked preview under this object; DestroyImmediate is used so this also
            // works in edit mode.
            RigbaseClipVisual[] rigbaseClipVisuals = transform.GetComponentsInChildren<RigbaseClipVisual>();
            foreach (var clip in rigbaseClipVisuals)
            {
                DestroyImmediate(clip.gameObject);
            }
        }

        public void BuildVisual()
        {
            if (!IsPrefab())
            {
                return;
            }
            // Past the prefab check, an existing preview is reused. Otherwise stray previews are
            // cleared and a new hidden, unsaved child is created, but only when visualTypeIndex is
            // a valid clip index.
            if (visual == null)
            {
                if (simpleAnimation.clips.Count <= visualTypeIndex)
                {
                    return;
                }
                RigbaseClipVisual[] rigbaseClipVisuals = GetComponentsInChildren<RigbaseClipVisual>();
                foreach (var clip in rigbaseClipVisuals)
                {
                    DestroyImmediate(clip.gameObject);
                }
                visual = new GameObject().AddComponent<RigbaseClipVisual>();
                visual.transform.parent = transform;
                visual.transform.localPosition = Vector3.zero;
                visual.gameObject.hideFlags = HideFlags.DontSave | HideFlags.HideInInspector;
            }
            if (simpleAnimation.clips.Count <= visualTypeIndex)
            {
                DestroyImmediate(visual);
                return;
            }
            // The preview is baked where a character would be placed, with the teleport point
            // converted into world space.
            TeleportTransform transformToUse = teleportPoint.ConvertToWorld(transform);
            visual.BuildVisual(transformToUse.position, Quaternion.Euler(transformToUse.rotation), simpleAnimation.clips[visualTypeIndex], visualTime, visualMaterial);
        }

        #region IInteractable
        GameObject IInteractable.GameObject => gameObject;

        InteractionBaseData IInteractable.GetBaseInteractionData(CharacterBase interactor)
        {
            var data = new InteractionBaseData();
            // Enabled when player interaction is allowed and either the object is free, shared use
            // is allowed, or the asker is the current user.
            data.enabled = enablePlayerInteraction && (!IsBeingUsed || enablePlayerInteractionWhenUsed || (user == interactor));
            data.name = objectName;
            data.outlineRenderer = meshRenderer;
            if (IsBeingUsed)
            {
                data.outlineColor = InteractionOutlineColor.none;
            }
            else
            {
                data.outlineColor = InteractionOutlineColor.white;
            }
            return data;
        }

        InteractionData IInteractable.GetInteractionData(CharacterBase interactor)
        {
            var data = new InteractionData();
            // An occupied object offers Leave only to its user; anyone else gets a disabled entry,
            // even if the line above enabled it.
            data.enabled = enablePlayerInteraction && (!IsBeingUsed || enablePlayerInteractionWhenUsed || (user == interactor));
            if (IsBeingUsed)
            {
                if(interactor == user)
                {
                    data.onInteract += Exit;
                    data.value = leaveText;
                }
                else
                {
                    data.enabled = false;
                }
            }
            else
            {
                data.value = sitText;
                // Entering from the menu always uses enter point 0.
                data.onInteract += (CharacterBase character) => Enter(character, 0);
            }
            return data;
        }

        InteractionData IInteractable.GetAltInteractionData(CharacterBase interactor)
        {
            return new InteractionData();
        }
        #endregion

        public override void Enter(CharacterBase character, int enterPointIndex)
        {
            base.Enter(character, enterPointIndex);
            // Recorded before the override starts, so that Exit can put the character back here.
            lastEnterPosition = character.transform.position;
            // The handler is subscribed so that dying while in use calls Exit; Exit removes the
            // handler again.
            character.OnDeathEvent += OnDeath;
            // The player enters with no blend, while other characters blend over enterDuration
            // into the teleport point in world space.
            GetComponent<CharacterAnimationOverrider>().StartOverride(this, simpleAnimation, character, character is PlayerCharacter ? 0 : enterDuration, teleportPoint.ConvertToWorld(transform), null);
            if (character as PlayerCharacter != null)
            {
                ((PlayerCharacter)character).PlayerLookat.ForceLookAt(this);
            }
            // Only props marked spawnAlways appear on entry; the others are not spawned here.
            for (int i = 0; i < props.Count; i++)
            {
                if (props[i].spawnAlways)
                {
                    SpawnProp(i);
                }
            }
        }

        public override void Exit(CharacterBase character)
        {
            base.Exit(character);
            character.OnDeathEvent -= OnDeath;
            TeleportTransform overriderExitTransform;
            // The exit rotation comes from the current point's leave point, or from the object's
            // own transform when there are no points. The position is always replaced by the
            // recorded entry position.
            if (points.Length == 0)
                overriderExitTransform = new TeleportTransform(transform.position, transform.rotation.eulerAngles);
            else
                overriderExitTransform = points[currentIndex].leavePoint.ConvertToWorld(transform);
            overriderExitTransform.position = lastEnterPosition;
            GetComponent<CharacterAnimationOverrider>().StopOverride(simpleAnimation, character, 0f, overriderExitTransform);
            if (character as PlayerCharacter != null)
            {
                ((PlayerCharacter)character).PlayerLookat.UnForceLookAt(this);
            }
            // Destroys the props spawned for this user and replaces the map, so a later Enter
            // starts empty.
            for (int i = 0; i < props.Count; i++)
            {
                if (spawnedProps.ContainsKey(i))
                {
                    if (spawnedProps[i] != null)
                    {
                        Destroy(spawnedProps[i]);
                    }
                }
            }
            spawnedProps = new Dictionary<int, GameObject>();
        }

        public override bool CanEnter(CharacterBase character)
        {
            // A character can enter only when the animation selection has a clip for its avatar.
            return simpleAnimation.GetClip(character.avatar) != null;
        }

        public void OnPropEvent(string eventData)
        {
            Debug.LogError("Prop Event is currently not implemented");
        }

        private void OnDeath(DamageContext context)
        {
            // The occupant's death releases the object through the normal Exit path.
            Exit(user);
        }

        public void OnVFXEvent(string eventData)
        {
            // Plays the first entry whose id matches the event string, at either the named bone of
            // the user's avatar or the configured transform. The effect receives that position and
            // the user. A missing bone, transform or id only logs an error.
            foreach (var vfx in vfx)
            {
                if (vfx.id == eventData)
                {
                    Transform transform = vfx.transform;
                    if(vfx.attachToBone)
                    {
                        transform = user.avatar.FindBone(vfx.bone);
                        if(transform == null)
                        {
                            Debug.LogError("Cannot find bone '" + vfx.bone + "' in character for prop '" + eventData + "'");
                            return;
                        }
                    }
                    else if(transform == null)
                    {
                        Debug.LogError("Missing attach transform for prop '" + eventData + "'");
                        return;
                    }
                    vfx.visualEffect.PlayEffect(transform.position, user);
                    return;
                }
            }
            Debug.LogError("Cannot find prop id '" + eventData + "'");
        }

        private void SpawnProp(int index)
        {
            if (props[index].gameObject == null)
            {
                return;
            }
            var go = Instantiate(props[index].gameObject);
            // Prop instances are parented to the user's chosen hand and reset to the hand's local
            // origin.
            go.transform.parent = props[index].rightHand ? user.GetRightHand() : user.GetLeftHand();
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;
            spawnedProps[index] = go;
        }
    }
}
