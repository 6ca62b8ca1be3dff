/*
 * Builds and drives a character's rendered avatar on top of AvatarComponent. It reads colors, body
 * skin and scale from the owner's race and looks, turns equipped clothing and face assets into
 * clothing instances, and supplies atlas meshes whose layer colors come from those cached colors.
 * Clothing updates are deferred: ScheduleRefreshClothing sets a flag that LateUpdate consumes,
 * RefreshClothing rebuilds attachedClothing and schedules a skinned-mesh refresh, and
 * RefreshSkinnedMeshes rereads race data, rebinds the animator once and adds hidden renderers for
 * enchanted items. Look-at, aim, blinking, lip-sync and expression calls are forwarded to the
 * CharacterRig, and rigidbodies are switched between ragdoll and kinematic states. Meshes can be
 * baked to a static form after a frame countdown. SetAvatarOwner must run before Initiate, because
 * Initiate reads the owner's race data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Animations.Rigging;
using Garrato.Item;
using Garrato.Animation;

namespace Garrato.Avatar
{
    public class CharacterAvatar : AvatarComponent
    {
        /// <summary>
        /// When customRenderLayer is set, RefreshSkinnedMeshes moves the GameObject of every
        /// attached skinned mesh to renderLayer after each rebuild.
        /// </summary>
        [SerializeField] public bool customRenderLayer;
        [SerializeField] public int renderLayer;
        /// <summary>
        /// Changed at runtime only through SetForm, which also raises OnFormChange.
        /// </summary>
        [SerializeField] private CharacterAvatarForm form;
        
        /// <summary>
        /// Set by Hide and Show before they call the base class, so handlers running during the
        /// base call already see the new value.
        /// </summary>
        public bool isHidden { get; private set; }

        /// <summary>
        /// Read by Initiate on its first run: true adds a CharacterAvatarAnimator, which requires a
        /// CharacterBase owner, and false drives a plain Animator with the controller field.
        /// SetSimpleAnimatorController clears it.
        /// </summary>
        [SerializeField] public bool enableCharacterAnimator = true;
        /// <summary>
        /// When false, GetBakedBlendShapes returns null instead of computing facial weights.
        /// </summary>
        [SerializeField] public bool enableBakedBlendShapes = true;
        /// <summary>
        /// Used for the plain animator's update mode in Initiate and for eye movement timing in
        /// CreateRig.
        /// </summary>
        [SerializeField] public bool unscaledTime;
        /// <summary>
        /// When set, RefreshSkinnedMeshes records the layer-0 state hash and normalized time before
        /// rebinding, and Rebind replays that state at that time so the animation resumes where it
        /// was instead of restarting.
        /// </summary>
        [SerializeField] public bool resetTiming;
        [SerializeField] public bool enableFeetStability;

        /// <summary>
        /// Found or added on rigObject in CreateRig and null before that, which is why every
        /// forwarding method checks it first.
        /// </summary>
        [NonSerialized] public CharacterRig characterRig;
        [NonSerialized] public CharacterAvatarAnimator characterAnimator;
        /// <summary>
        /// Raised at the end of RefreshSkinnedMeshes, after the enchanted renderers exist, so
        /// handlers can query GetEnchantedRenderer.
        /// </summary>
        public Action OnSkinnedMeshRefresh;
        public Action OnFormChange;

        /// <summary>
        /// disabled fades both look controllers out; head and upperbody choose which controller is
        /// faded in and receives the target.
        /// </summary>
        public enum LookAtMode
        {
            disabled,
            upperbody,
            head
        }

        public LookAtMode CurrentLookAtMode { get; private set; } = LookAtMode.disabled;

        /// <summary>
        /// Both are set together by SetAvatarOwner; character stays null when the owner is not a
        /// CharacterBase.
        /// </summary>
        ICharacterAvatarOwner avatarOwner;
        CharacterBase character;

        /// <summary>
        /// Cached by ReadFromRaceData; GetColorFromLayer and RefreshClothing read these copies, so
        /// they reflect the looks as of the last read.
        /// </summary>
        Color skinColor;
        Color teethColor;
        Color hairColor;
        Color eyeColor;
        Color hornColor;

        public Animator animator { get; private set; }

        /// <summary>
        /// Filled only when resetTiming is set, then used by Rebind to replay the animator state.
        /// </summary>
        float preRebindAnimatorTime;
        int preRebindAnimatorState;

        List<HandItem> currentHandItems;
        /// <summary>
        /// Rebuilt by RefreshClothing from the equipped items that have a clothing asset, and
        /// emptied by ScheduleClearArmorItems.
        /// </summary>
        List<IAvatarClothingItem> currentClothingItems;

        /// <summary>
        /// Replaced with a new dictionary on each RefreshSkinnedMeshes that gets past its early
        /// returns, keyed by the equipped item that owns each enchantment mesh.
        /// </summary>
        Dictionary<EquipItem, SkinnedMeshRenderer> enchantedRenderers;

        public ICharacterAvatarOwner AvatarOwner
        {
            get { return avatarOwner; }
        }

        public CharacterAvatarForm Form
        {
            get { return form; }
        }

        /// <summary>
        /// Reports false when no rig has been created yet.
        /// </summary>
        public bool LookAtEnabled
        {
            get 
            {
                if(characterRig == null)
                    return false;

                return characterRig.LookAtEnabled;
            }
        }

        /// <summary>
        /// Returns null for an item that got no enchantment mesh in the last skinned-mesh refresh.
        /// </summary>
        public SkinnedMeshRenderer GetEnchantedRenderer(EquipItem item)
        {
            if(enchantedRenderers.TryGetValue(item, out SkinnedMeshRenderer renderer))
            {
                return renderer;
            }
            else
            {
                return null;
            }
        }

        List<GameObject> meshObjects;

        /// <summary>
        /// Clothing mesh lookups are resolved against the owner's blackboard, both in the base
        /// class and in GetEnchantedMeshes.
        /// </summary>
        protected override BlackboardWrapper GetClothingAssetBlackboard()
        {
            return avatarOwner.Blackboard;
        }

        /// <summary>
        /// Facial blend weights are computed from the owner's looks, the race's face morph ranges
        /// and the body type of the race's body skin.
        /// </summary>
        protected override Dictionary<string, float> GetBakedBlendShapes()
        {
            if(!enableBakedBlendShapes)
            {
                return null;
            }

            var race = AvatarOwner.CharacterData.Race;

            return DynamicAvatarFacialMorphComponent.GetFacialBlendShapes(avatarOwner.CharacterLooks, 
                race.faceMorphRanges.Get(),
                race.bodySkin.Get().bodyType);
        }

        /// <summary>
        /// For each equipped clothing item that asks for an enchantment mesh and has an asset,
        /// finds the first visible clothing slot holding that same asset and takes the asset's mesh
        /// for the current body type and that slot. Items whose asset sits in no visible slot get
        /// no entry. With no equipped slots the result is an empty dictionary.
        /// </summary>
        protected Dictionary<EquipItem, Mesh> GetEnchantedMeshes()
        {
            var meshes = new Dictionary<EquipItem, Mesh>();

            if(avatarOwner.EquippedSlots == null)
            {
                return meshes;
            }

            foreach(var item in avatarOwner.EquippedSlots.GetAllItems())
            {
                if(item is IAvatarClothingItem clothingItem)
                {
                    if(item.ShowEnchantmentMesh())
                    {
                        var clothingAsset = clothingItem.GetClothingAsset();
                        if(clothingAsset == null)
                        {
                            continue;
                        }

                        //GET CLOTHING MESH BY BODY TYPE AND SLOT
                        foreach(var kvp in visibleClothingSlots)
                        {
                            if(kvp.Value.clothingAsset == clothingAsset)
                            {
                                //GET CLOTHING MESH
                                var mesh = clothingAsset.GetClothingMesh(bodySkin.bodyType, kvp.Key, GetClothingAssetBlackboard());
                                meshes.Add(item, mesh.mesh);
                                break;
                            }
                        }
                    }
                }
            }

            return meshes;
        }

        /// <summary>
        /// Uses the instance's override material when one is set, otherwise the mesh's own
        /// material. Enchantment flags are copied only when the instance's data is an EquipItem;
        /// face assets are created with null data, so they are never enchanted.
        /// </summary>
        protected override MaterialAtlas.AtlasMesh BuildMeshFromClothing(ClothingMesh clothingMesh, ClothingInstance clothingInstance)
        {
            CharacterMaterialAtlas.CharacterAtlasMesh mesh = new CharacterMaterialAtlas.CharacterAtlasMesh();
            mesh.mesh = clothingMesh.mesh;

            mesh.mat = new AtlasMat();
            mesh.mat.color = clothingInstance.color;
            mesh.mat.simpleMaterial = clothingInstance.overrideMaterial ? clothingInstance.overrideMaterial : clothingMesh.material;

            if(clothingInstance.data is EquipItem item)
            {
                if(item.ShowEnchantmentVisual())
                {
                    mesh.enchanted = true;
                    mesh.enchantmentColor = item.GetEnchantmentColor();
                }
            }

            return mesh;
        }

        /// <summary>
        /// With disableAvatarMaterial set, the skin's materialOverride is used and no layers are
        /// added. Otherwise the avatar material at bodyMesh.materialIndex supplies the base
        /// material and one layer per material layer, colored by GetColorFromLayer. A simple-skin
        /// material swaps the base for the character's skin material but keeps the layers.
        /// </summary>
        protected override MaterialAtlas.AtlasMesh BuildMeshFromBody(BodySlotMesh bodyMesh)
        {
            CharacterMaterialAtlas.CharacterAtlasMesh mesh = new CharacterMaterialAtlas.CharacterAtlasMesh();
            mesh.mesh = bodyMesh.mesh;

            mesh.mat = new AtlasMat();

            AvatarMaterial skinMat = bodySkin.disableAvatarMaterial ? null : bodySkin.MaterialList.materials[bodyMesh.materialIndex];

            var smartMat = new LayerMaterial();
            smartMat.material = bodySkin.disableAvatarMaterial ? bodySkin.materialOverride : skinMat?.Material;
            smartMat.layers = new List<LayerMaterial.SmartMaterialLayer>();

            //ADD LAYERS
            if(skinMat != null)
            {
                if(skinMat.IsSimpleSkin)
                {
                    smartMat.material = avatarOwner.CharacterLooks.GetSkinMaterial();
                }

                foreach(var layer in skinMat.Layers)
                {
                    var smartLayer = new LayerMaterial.SmartMaterialLayer();
                    smartLayer.color = GetColorFromLayer(layer);
                    smartLayer.mask = layer.mask;

                    smartMat.layers.Add(smartLayer);
                }
            }

            mesh.mat.layeredMateral = smartMat;
            return mesh;
        }

        /// <summary>
        /// Releases the previous atlas before generating a new one on each rebuild, and passes
        /// completeOverrideMaterial through to the new atlas.
        /// </summary>
        protected override MaterialAtlas GetAtlas(List<MaterialAtlas.AtlasMesh> meshes)
        {
            if(atlas != null)
            {
                atlas.Destroy();
            }

            var newAtlas = new CharacterMaterialAtlas();
            newAtlas.overrideMaterial = completeOverrideMaterial;
            newAtlas.Generate(meshes, false);

            return newAtlas;
        }

        /// <summary>
        /// Sets the the eyes blend weight to 0 or 100
        /// </summary>
        public void SetEyesOpen(bool isOpen)
        {
            if(characterRig != null && characterRig.avatarBlinking != null)
            {
                characterRig.avatarBlinking.SetEyesOpen(isOpen);
            }
        }

        /// <summary>
        /// The cast leaves character null for owners that are not a CharacterBase. Features that
        /// need it (the character animator, the eye transform, animation listeners) then skip or
        /// log an error.
        /// </summary>
        public void SetAvatarOwner(ICharacterAvatarOwner owner)
        {
            this.avatarOwner = owner;
            this.character = owner as CharacterBase;
        }

        public CharacterBase TryGetCharacter()
        {
            return character;
        }

        /// <summary>
        /// Each Update, FeetOffGroundModifier is run with a seed of 0 and its result becomes the
        /// avatar's local Y offset.
        /// </summary>
        public EventStack<float> FeetOffGroundModifier { get; } = new EventStack<float>();
        public EventStack<float> FeetRotationModifier { get; } = new EventStack<float>();
        public EventStack<float> ToeRotationModifier { get; } = new EventStack<float>();

        public override void Start()
        {
        }

        /// <summary>
        /// For example, if the stack returns 0.2, the avatar sits 0.2 units above its parent; with
        /// nothing on the stack the result depends on the seed of 0.
        /// </summary>
        private void Update()
        {
            transform.localPosition = new Vector3(0, FeetOffGroundModifier.RunStack(0), 0);
        }

        /// <summary>
        /// Clothing is refreshed before the bake countdown and before base.LateUpdate runs.
        /// ScheduleBake sets the count to 2: the first LateUpdate lowers it to 1 and the second
        /// bakes and resets it to 0.
        /// </summary>
        protected override void LateUpdate()
        {
            if(willRefreshClothing)
            {
                RefreshClothing();
                willRefreshClothing = false;
            }

            if(scheduleBakedFrames == 1)
            {
                Bake();
                scheduleBakedFrames = 0;
            }
            else if(scheduleBakedFrames > 1)
            {
                scheduleBakedFrames--;
            }

            base.LateUpdate();
        }

        /// <summary>
        /// Stores the form and then raises OnFormChange, so handlers already see the new Form.
        /// </summary>
        public void SetForm(CharacterAvatarForm form)
        {
            this.form = form;
            OnFormChange?.Invoke();
        }

        /// <summary>
        /// After the base creates rigObject, makes sure a CharacterRig exists. It then zeroes the
        /// look controllers' effect and the eye focus so nothing looks anywhere until UpdateLookAt
        /// fades them in.
        /// </summary>
        protected override void CreateRig()
        {
            base.CreateRig();

            characterRig = rigObject.GetComponent<CharacterRig>();

            if(characterRig == null)
            {
                characterRig = rigObject.AddComponent<CharacterRig>();
            }

            if(characterRig.headLookController != null)
            {
                characterRig.headLookController.effect = 0;
            }

            if(characterRig.upperBodyLookController != null)
            {
                characterRig.upperBodyLookController.effect = 0;
            }

            if(characterRig.eyeMovement != null)
            {
                characterRig.eyeMovement.SetUnscaledTime(unscaledTime);
                characterRig.eyeMovement.focusEffect = 0;
            }

            //ADD SIMPLE EYE TRANSFORM
            if(character != null && characterRig.visibilityTransforms.Count == 0)
            {
                GameObject eye = new GameObject();
                eye.transform.parent = rigObject.transform;
                eye.transform.localPosition = character.EyeOffset;

                CharacterRig.VisibilityTransform visibilityTransform = new CharacterRig.VisibilityTransform();
                visibilityTransform.importanceWeight = 1;
                visibilityTransform.transform = eye.transform;

                // The world EyePosition set here replaces the local EyeOffset assigned a few lines
                // above.
                visibilityTransform.transform.position = character.EyePosition;
                characterRig.visibilityTransforms.Add(visibilityTransform);
                characterRig.cheapVisibilityTransform = eye.transform;
            }
        }

        /// <summary>
        /// Disables all look at
        /// </summary>
        public void DisableLookAt()
        {
            UpdateLookAt(LookAtMode.disabled, Vector3.zero);
        }

        /// <summary>
        /// Guards UpdateAimMode so FadeIn and FadeOut fire only on a change. The flag updates even
        /// when the rig or aim controller is missing, so repeating the same value later does
        /// nothing.
        /// </summary>
        private bool aimEnabled;

        public void UpdateAimMode(bool enabled, float speed)
        {
            if(aimEnabled == enabled)
            {
                return;
            }

            this.aimEnabled = enabled;

            if(characterRig?.aimController != null)
            {
                if(enabled)
                {
                    characterRig.aimController.FadeIn(speed);
                }
                else
                {
                    characterRig.aimController.FadeOut(speed);
                }
            }
        }

        /// <summary>
        /// Updates lookat mode. If its LookAtMode.head, it only updates the headLookController's target position. 
        /// If its LookAtMode.upperbody, it only updates the upperBodyLookController's target position
        /// </summary>
        /// <param name="mode"></param>
        /// <param name="lookAtPosition"></param>
        public void UpdateLookAt(LookAtMode mode, Vector3 lookAtPosition)
        {
            // Without a rig the call returns before CurrentLookAtMode is recorded. All fades here
            // use the same speed value.
            if(characterRig == null)
            {
                return;
            }

            CurrentLookAtMode = mode;

            if(mode == LookAtMode.disabled)
            {
                characterRig.headLookController?.FadeOut(4);
                characterRig.upperBodyLookController?.FadeOut(4);

                if(characterRig.eyeMovement != null)
                {
                    characterRig.eyeMovement.ClearFocusPoint();
                    characterRig.eyeMovement.focusEffect = 0;
                }
            }
            else
            {
                if(mode == LookAtMode.head)
                {
                    characterRig.headLookController?.FadeIn(4);

                    // The head and upper-body controllers may be the same object; this identity
                    // check keeps the controller that was just faded in from being faded out
                    // again.
                    if(characterRig.headLookController != characterRig.upperBodyLookController)
                    {
                        characterRig.upperBodyLookController?.FadeOut(4);
                    }

                    if(characterRig.headLookController != null)
                    {
                        characterRig.headLookController.target = lookAtPosition;
                    }
                }
                else
                {
                    //DISABLE HEAD LOOK IF UPPER BODY IS NOT THE SAME CONTROLLER
                    if(characterRig.headLookController != characterRig.upperBodyLookController)
                    {
                        characterRig.headLookController?.FadeOut(4);
                    }

                    characterRig.upperBodyLookController?.FadeIn(4);

                    if(characterRig.upperBodyLookController != null)
                    {
                        characterRig.upperBodyLookController.target = lookAtPosition;
                    }
                }

                // The eyes focus on the same point in both head and upperbody modes.
                if(characterRig.eyeMovement != null)
                {
                    characterRig.eyeMovement.SetFocusPoint(lookAtPosition);
                }
            }
        }

        /// <summary>
        /// Adds an animation listener to the rig object
        /// </summary>
        public T AddAnimationListener<T>() where T : CharacterAnimationListener
        {
            // The listener is added to rigObject and handed this avatar and the owner's character,
            // which may be null.
            T listener = (T)rigObject.AddComponent(typeof(T));
            listener.avatar = this;
            listener.character = character;
            return listener;
        }

        /// <summary>
        /// Removes an animation listener from the rig object. The listener parameter will be the same
        /// component that was returned by the AddAnimationListener method
        /// </summary>
        public void RemoveAnimationListener(CharacterAnimationListener listener)
        {
            if(listener != null)
            {
                GameObject.Destroy(listener);
            }
        }

        /// <summary>
        /// Destroys each listener in the list; unlike RemoveAnimationListener, there is no null
        /// check per entry.
        /// </summary>
        public void RemoveAnimationListeners(List<CharacterAnimationListener> listeners)
        {
            foreach(var listener in listeners)
            {
                GameObject.Destroy(listener);
            }
        }

        /// <summary>
        /// Caches the five look colors and sets the inherited bodySkin and scale from the race.
        /// Initiate, RefreshClothing and RefreshSkinnedMeshes each call it first, so changes to the
        /// looks or race take effect on the next rebuild.
        /// </summary>
        public void ReadFromRaceData()
        {
            var looks = avatarOwner.CharacterLooks;

            teethColor = looks.GetTeethColor();
            skinColor = looks.GetSkinColor();
            hairColor = looks.GetHairColor();
            eyeColor = looks.GetEyeColor();
            hornColor = looks.GetHornColor();

            //ASSIGN BODYSKIN
            var race = avatarOwner.CharacterData.Race;

            bodySkin = race.bodySkin.Get();
            scale = race.avatarScale.Get();
        }

        /// <summary>
        /// Static layers return their fixed color. Dynamic layers match colorID without regard to
        /// case; for example, "Iris" lowercases to "iris" and returns eyeColor, just as "eyes"
        /// does. An unmatched ID logs an error and returns magenta.
        /// </summary>
        protected override Color GetColorFromLayer(AvatarMaterial.AvatarMaterialLayer layer)
        {
            if(layer.isStaticColor)
            {
                return layer.staticColor;
            }
            else //COLOR IS DYNAMIC, SET COLOR TO THE CHARACTER SKIN COLOR
            {
                if(layer.colorID.ToLower() == "skin")
                {
                    return skinColor;
                }
                else if(layer.colorID.ToLower() == "teeth")
                {
                    return teethColor;
                }
                else if(layer.colorID.ToLower() == "eyes" || layer.colorID.ToLower() == "iris")
                {
                    return eyeColor;
                }
                else if(layer.colorID.ToLower() == "hair")
                {
                    return hairColor;
                }
                else if(layer.colorID.ToLower() == "horns")
                {
                    return hornColor;
                }
                else
                {
                    Debug.LogError("ColorFromLayer for CharacterAvatars only supports skin, eyes, iris, and hair ID's");
                    return Color.magenta;
                }
            }
        }

        /// <summary>
        /// Initiate reads enableCharacterAnimator only on its first run, so this changes the
        /// animator path only if called before initiation.
        /// </summary>
        public void SetSimpleAnimatorController(RuntimeAnimatorController controller)
        {
            enableCharacterAnimator = false;
            this.controller = controller;
        }

        /// <summary>
        /// Runs once. Race data is read before base.Initiate, so bodySkin and scale are already
        /// set. If the character animator is requested without a CharacterBase owner, an error is
        /// logged and neither animator is created.
        /// </summary>
        public override void Initiate()
        {
            if(initiated)
            {
                return;
            }

            ReadFromRaceData();

            base.Initiate();

            if(enableCharacterAnimator)
            {
                if(character == null)
                {
                    Debug.LogError("If enableCharacterAnimator is true, then the character variable must be set");
                }
                else
                {
                    characterAnimator = rigObject.AddComponent<CharacterAvatarAnimator>();

                    characterAnimator.character = character;
                    characterAnimator.Init(this, rigObject, controller);
                }
            }
            else
            {
                animator = rigObject.GetComponentInChildren<Animator>();
                if(animator == null)
                {
                    animator = rigObject.gameObject.AddComponent<Animator>();
                }

                animator.runtimeAnimatorController = controller;

                //SET UPDATE MODE
                var animatePhysics = AvatarOwner.CharacterData.Race.animatePhysics;

                // Update mode priority: unscaledTime selects UnscaledTime, else the race's
                // animatePhysics selects AnimatePhysics, else Normal.
                animator.updateMode = unscaledTime ? AnimatorUpdateMode.UnscaledTime : animatePhysics.Get() ? AnimatorUpdateMode.AnimatePhysics : AnimatorUpdateMode.Normal;
            }

            // The rig scale is reset to one and the RigBuilder fetched, then the race scale is
            // applied before Build runs. Initiation ends with DisableRagdoll, so the rigidbodies
            // start kinematic.
            rigObject.transform.localScale = Vector3.one;

            var builder = rigObject.GetComponent<RigBuilder>();
            rigObject.transform.localScale = scale;

            if(builder != null)
            {
                builder.Build();
            }

            DisableRagdoll();
        }

        public override void Hide()
        {
            isHidden = true;
            base.Hide();
            
            if(characterAnimator != null)
            {
                characterAnimator.Hide();
            }
        }

        public override void Show()
        {
            isHidden = false;
            base.Show();

            if(characterAnimator != null)
            {
                characterAnimator.Show();
            }
        }

        /// <summary>
        /// Skipped while the ragdoll is active. The character animator takes precedence over the
        /// plain animator. With resetTiming set, layer 0 replays the state recorded in
        /// RefreshSkinnedMeshes at its stored normalized time.
        /// </summary>
        void Rebind()
        {
            if(ragdollEnabled)
                return;

            if(characterAnimator != null)
            {
                characterAnimator.Rebind();

                if(resetTiming)
                {
                    characterAnimator.animator.Play(preRebindAnimatorState, 0, preRebindAnimatorTime);
                }
            }
            else if(animator != null)
            {
                animator.Rebind();

                if(resetTiming)
                {
                    animator.Play(preRebindAnimatorState, 0, preRebindAnimatorTime);
                }
            }
        }

        /// <summary>
        /// Lip-sync calls are ignored when there is no rig or lip-sync animator.
        /// </summary>
        public void PlayLipsync(RaltadexAudioClip clip)
        {
            if(characterRig != null && characterRig.lipSyncAnimator != null)
                characterRig.lipSyncAnimator.PlayVoice(clip);
        }

        public void StopLipsync()
        {
            if(characterRig != null && characterRig.lipSyncAnimator != null)
                characterRig.lipSyncAnimator.StopVoice();
        }

        public void SetExpression(ExpressionAnimator.Expression expression, bool force = false)
        {
            if(characterRig != null && characterRig.expressionAnimator != null)
            {
                characterRig.expressionAnimator.SetExpression(expression, force);
            }
        }

        /// <summary>
        /// Falls back to idle when there is no rig or expression animator.
        /// </summary>
        public ExpressionAnimator.Expression GetExpression()
        {
            if(characterRig != null && characterRig.expressionAnimator != null)
            {
                return characterRig.expressionAnimator.CurrentExpression;
            }

            return ExpressionAnimator.Expression.idle;
        }

        /// <summary>
        /// Makes Rebind run only the first time RefreshSkinnedMeshes reaches that step.
        /// </summary>
        bool rebinded;

        private bool ragdollEnabled;

        RagdollCuller ragdollCuller;

        /// <summary>
        /// While baked, the request is only flagged, and Unbake replays it later; before initiation
        /// nothing happens. The animator state is captured before race data is reread and the base
        /// rebuilds the meshes.
        /// </summary>
        protected override void RefreshSkinnedMeshes()
        {
            if(isBaked)
            {
                updateSkinnedMeshAfterUnbake = true;
                return;
            }

            if(!initiated)
                return;

            //PRE-REBIND
            if(resetTiming)
            {
                if(enableCharacterAnimator)
                {
                    preRebindAnimatorState = characterAnimator.animator.GetCurrentAnimatorStateInfo(0).shortNameHash;
                    preRebindAnimatorTime = characterAnimator.animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
                }
                else
                {
                    preRebindAnimatorState = animator.GetCurrentAnimatorStateInfo(0).shortNameHash;
                    preRebindAnimatorTime = animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
                }
            }

            ReadFromRaceData();
            rigObject.transform.localScale = scale;

            base.RefreshSkinnedMeshes();

            if(customRenderLayer)
            {
                foreach(var msm in attachedSkinnedMeshes)
                {
                    msm.renderer.gameObject.layer = renderLayer;
                }
            }

            if(!rebinded)
            {
                rebinded = true;
                Rebind();
            }

            GetSkinnedMeshRenderers();

            // With the ragdoll active, an existing culler is re-initiated for the new meshes;
            // otherwise a new one is added to the rig.
            if(ragdollEnabled)
            {
                if(ragdollCuller != null)
                {
                    ragdollCuller.Initiate();
                }
                else
                {
                    ragdollCuller = characterRig.gameObject.AddComponent<RagdollCuller>();
                }
            }

            //ENCHANTED MESHES
            enchantedRenderers = new Dictionary<EquipItem, SkinnedMeshRenderer>();

            foreach(var entry in GetEnchantedMeshes())
            {
                var go = new GameObject("Enchanted Mesh (Created in CharacterAvatar.cs)");
                go.transform.parent = rigObject.transform;
                go.transform.localPosition = Vector3.zero;
                var sm = go.AddComponent<SkinnedMeshRenderer>();

                sm.sharedMaterials = new Material[0];
                sm.updateWhenOffscreen = false;
                sm.sharedMesh = entry.Value;

                sm.rootBone = this.rootbone;
                sm.bones = this.bones;

                sm.forceRenderingOff = true;

                enchantedRenderers.Add(entry.Key, sm);

                this.attachedSkinnedMeshes.Add(new AttachedSkinnedMesh(sm, false, false, new Mesh[] { entry.Value}, new AttachedSkinnedMesh.MeshInfo[] { new AttachedSkinnedMesh.MeshInfo() { enableBlendMorphs = false } }));
            }

            OnSkinnedMeshRefresh?.Invoke();
        }

        /// <summary>
        /// Searches under rootbone for a child named after the hook's enum name.
        /// </summary>
        public Transform GetHook(ItemHook hook)
        {
            return FindDeepChild(rootbone, hook.ToString(), true);
        }

        #region Equipped Items

        /// <summary>
        /// Does nothing before initiation. Replacing attachedClothing also drops face assets, which
        /// RefreshClothing adds to the same list, until the next clothing refresh.
        /// </summary>
        public void ScheduleClearArmorItems()
        {
            if(!initiated)
            {
                return;
            }

            currentClothingItems = new List<IAvatarClothingItem>();
            attachedClothing = new List<ClothingInstance>();
            ScheduleRefreshSkinnedMeshes();
        }

        /// <summary>
        /// Set by ScheduleRefreshClothing and consumed once per LateUpdate, so several requests in
        /// one frame cause a single rebuild.
        /// </summary>
        protected bool willRefreshClothing;

        public void ScheduleRefreshClothing()
        {
            willRefreshClothing = true;
        }

        /// <summary>
        /// Rereads race data first so face asset colors are current. Equipped clothing is added
        /// first and face assets after; items or face entries without an asset are skipped. The
        /// rebuild ends by scheduling a skinned-mesh refresh instead of doing it directly.
        /// </summary>
        protected void RefreshClothing()
        {
            if(!initiated)
                return;

            ReadFromRaceData();

            var clothingItems = new List<IAvatarClothingItem>();

            if(avatarOwner.EquippedSlots != null)
            {
                foreach(var item in avatarOwner.EquippedSlots.GetAllItems())
                {
                    if(item is IAvatarClothingItem clothingitem)
                    {
                        clothingItems.Add(clothingitem);
                    }
                }
            }

            currentClothingItems = new List<IAvatarClothingItem>();

            attachedClothing = new List<ClothingInstance>();

            foreach(IAvatarClothingItem item in clothingItems)
            {
                var clothingAsset = item.GetClothingAsset();

                if(clothingAsset == null)
                {
                    continue;
                }

                attachedClothing.Add(new ClothingInstance(clothingAsset, item));
                currentClothingItems.Add(item);
            }

            var assets = avatarOwner.CharacterLooks.GetAssets();

            if(assets != null)
            {
                foreach(var faceAsset in assets)
                {
                    // Face colors other than Hair, Horn, Skin and Teeth keep this magenta default.
                    Color color = Color.magenta;

                    if(faceAsset.color == CharacterFace.FaceColor.Hair)
                    {
                        color = hairColor;
                    }

                    if(faceAsset.color == CharacterFace.FaceColor.Horn)
                    {
                        color = hornColor;
                    }

                    if(faceAsset.color == CharacterFace.FaceColor.Skin)
                    {
                        color = skinColor;
                    }

                    if(faceAsset.color == CharacterFace.FaceColor.Teeth)
                    {
                        color = teethColor;
                    }

                    if(faceAsset.asset == null)
                    {
                        continue;
                    }

                    var clothingInstance = new ClothingInstance(faceAsset.asset, null, color);

                    // Skin-colored face assets use the character's skin material, matching how
                    // simple-skin body meshes are handled.
                    if(faceAsset.color == CharacterFace.FaceColor.Skin)
                    {
                        clothingInstance.overrideMaterial = avatarOwner.CharacterLooks.GetSkinMaterial();
                    }

                    attachedClothing.Add(clothingInstance);
                }
            }

            ScheduleRefreshSkinnedMeshes();
        }
        #endregion

        /// <summary>
        /// Rigidbodies whose body part allows collision while alive are left untouched. The rest
        /// become kinematic, and their colliders become triggers.
        /// </summary>
        public void DisableRagdoll()
        {
            var rbs = rigObject.GetComponentsInChildren<Rigidbody>();

            foreach(var rb in rbs)
            {
                var bodyPart = rb.gameObject.GetComponent<CharacterBodyPart>();

                if(bodyPart != null && bodyPart.allowCollisionWhileAlive)
                {
                    continue;
                }

                // Unity does not support Continuous or ContinuousDynamic detection on kinematic
                // bodies, so these are switched to ContinuousSpeculative before isKinematic is
                // set.
                if(rb.collisionDetectionMode == CollisionDetectionMode.Continuous || rb.collisionDetectionMode == CollisionDetectionMode.ContinuousDynamic)
                {
                    rb.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
                }

                rb.isKinematic = true;

                var col = rb.GetComponent<Collider>();

                if(col != null)
                {
                    col.isTrigger = true;
                }
            }

            ragdollEnabled = false;

            // Both animators that EnableRagdoll disabled are re-enabled here.
            if(animator != null)
            {
                animator.enabled = true;
            }

            if(characterAnimator != null && characterAnimator.animator != null)
            {
                characterAnimator.animator.enabled = true;
            }
        }

        /// <summary>
        /// Turns every rigidbody dynamic, including those allowed to collide while alive. If the
        /// rig has no rigidbodies, it returns before any state changes. Otherwise it unbakes first,
        /// since Bake refuses to run while the ragdoll is active.
        /// </summary>
        public void EnableRagdoll()
        {
            var rbs = rigObject.GetComponentsInChildren<Rigidbody>();

            bool hasRigidbodies = false;

            foreach(var rb in rbs)
            {
                rb.isKinematic = false;

                var col = rb.GetComponent<Collider>();

                if(col != null)
                {
                    col.isTrigger = false;
                }

                hasRigidbodies = true;
            }

            if(!hasRigidbodies)
            {
                return;
            }

            if(isBaked)
            {
                Unbake();
            }

            ragdollEnabled = true;
            ragdollCuller = characterRig.gameObject.AddComponent<RagdollCuller>();

            if(animator != null)
            {
                animator.enabled = false;
            }

            if(characterAnimator != null && characterAnimator.animator != null)
            {
                characterAnimator.animator.enabled = false;
            }
        }

        /// <summary>
        /// Ignored unless the ragdoll is active. Every rigidbody receives the same force at the
        /// same world point.
        /// </summary>
        public void ApplyForceToRagdoll(Vector3 position, Vector3 force)
        {
            if(!ragdollEnabled)
            {
                return;
            }

            var rbs = rigObject.GetComponentsInChildren<Rigidbody>();

            foreach(var rb in rbs)
            {
                rb.AddForceAtPosition(force, position);
            }
        }

        /// <summary>
        /// 0 means no bake is pending, 1 means bake on the next LateUpdate, and larger values count
        /// down once per LateUpdate.
        /// </summary>
        int scheduleBakedFrames;
        bool isBaked;
        bool updateSkinnedMeshAfterUnbake;

        /// <summary>
        /// Schedules a bake in the next 2 frames. Baking will bake the mesh into a static mesh in order to save
        /// performance.
        /// </summary>
        public void ScheduleBake()
        {
            scheduleBakedFrames = 2;
        }

        /// <summary>
        /// Bakes the avatar into a simple static mesh instead of a skinned mesh, in order to save performance.
        /// </summary>
        public void Bake()
        {
            if(isBaked || ragdollEnabled)
            {
                return;
            }

            foreach(var msm in attachedSkinnedMeshes)
            {
                if(msm.shouldBeBaked)
                {
                    msm.Bake();
                }
            }

            isBaked = true;
        }

        /// <summary>
        /// Unbakes the avatar into a skinned mesh, which will break batching and impact performance
        /// </summary>
        public void Unbake()
        {
            if(!isBaked)
            {
                return;
            }

            foreach(var msm in attachedSkinnedMeshes)
            {
                if(msm.shouldBeBaked)
                {
                    msm.Unbake();
                }
            }

            if(updateSkinnedMeshAfterUnbake)
            {
                ScheduleRefreshSkinnedMeshes();
                updateSkinnedMeshAfterUnbake = false;
            }

            isBaked = false;
        }

        /// <summary>
        /// Starts from a unit box at the avatar's position. If any child colliders exist, the
        /// result is the union of their bounds alone, and the starting box is discarded. It is also
        /// returned unchanged when attachedSkinnedMeshes is null.
        /// </summary>
        public Bounds GetBounds()
        {
            var b = new Bounds(transform.position, Vector3.one);
            bool first = true;

            if(attachedSkinnedMeshes == null)
            {
                return b;
            }

            foreach(var c in GetComponentsInChildren<Collider>())
            {
                if(first)
                {
                    b = c.bounds;
                }
                else
                {
                    b.Encapsulate(c.bounds);
                }

                first = false;
            }

            return b;
        }
    }
}
