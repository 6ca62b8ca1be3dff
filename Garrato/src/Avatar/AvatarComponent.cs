/*
 * Builds a skinned avatar: Initiate instantiates a rig prefab picked by the body skin, keeps its
 * bones and root bone, and strips the prefab's own renderers. GenerateVisibleSlots sorts
 * attachedClothing by overlay index, maps it onto slots and lets clothing hide other clothing and
 * body slots. GenerateSkinnedMeshes gathers one mesh per visible slot, filtered by the optional
 * mask, and either merges them into one renderer or gives each its own, with an atlas, override or
 * per-mesh material. Setters only flag a rebuild, which LateUpdate runs at most once per frame,
 * while poses and sliders edit the rig's bones.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Unity.Profiling;

namespace Garrato.Avatar
{
    public class AvatarComponent : MonoBehaviour
    {
        //Init
        private static readonly ProfilerMarker generateRigMarker = new ProfilerMarker("Generate Avatar Rig");
        /// <summary>
        /// Source of the rig prefab, body type, slot meshes and materials; it must be set before
        /// Initiate, as CreateRig and every rebuild read it without a null check.
        /// </summary>
        public BodySkin bodySkin;
        public RuntimeAnimatorController controller;

        //Clothing
        public List<ClothingInstance> attachedClothing = new List<ClothingInstance>();
        /// <summary>
        /// Replaced with a new dictionary by each GenerateVisibleSlots call and null before the
        /// first one; maps slot id to the clothing shown there after hiding and after
        /// disabled-by-default slots are switched back on.
        /// </summary>
        public Dictionary<string, ClothingInstance> visibleClothingSlots { get; protected set; }//Clothes that are given the display by the code
        /// <summary>
        /// Slots taken away from visible clothing by another piece's hide list, each with the
        /// losing instance and a text reason; rebuilt together with the visible slots.
        /// </summary>
        public Dictionary<string, HiddenClothingReason> hiddenClothingSlots { get; protected set; }//Clothes that are visually hidden
        /// <summary>
        /// Starts from the rig base's full body-slot set and loses every slot that a visible
        /// clothing piece lists in hideBodySlots.
        /// </summary>
        public Dictionary<string, BodySlot> visibleBodySlots { get; protected set; }//Body slots that are given the display by the code
        public bool combineSingleFrame;

        //Render Settings
        public bool combine = true;
        /// <summary>
        /// Read only when a combined renderer is made; renderers created one per mesh keep their
        /// default shadow mode.
        /// </summary>
        public bool enableShadows = true;
        /// <summary>
        /// Applied as the rig's local scale in CreateRig, which only Initiate calls, so changing it
        /// later does not rescale an existing rig.
        /// </summary>
        public Vector3 scale = Vector3.one;
        /// <summary>
        /// Serialized but hidden, so the edit-mode proxy reference is kept with the component and
        /// can still be found and destroyed when Initiate runs.
        /// </summary>
        [SerializeField][HideInInspector] protected GameObject editorVisual;
        /// <summary>
        /// May be assigned before Initiate to reuse an existing rig; otherwise CreateRig
        /// instantiates one. New renderers are parented to it, and FindBone searches under it.
        /// </summary>
        public GameObject rigObject;
        /// <summary>
        /// Null until the first GenerateSkinnedMeshes; replaced with a new list on each rebuild,
        /// holding either one combined renderer or one renderer per mesh.
        /// </summary>
        protected List<AttachedSkinnedMesh> attachedSkinnedMeshes;//made for cases where there needs to be multiple skinnedmeshrenderers
        /// <summary>
        /// Layer given to renderers created later; SetSkinnedMeshLayer also moves existing ones.
        /// Defaults to 0.
        /// </summary>
        private int skinnedMeshLayer;
        /// <summary>
        /// Passed to AvatarColliderModule once, in Initiate.
        /// </summary>
        private int colliderLayer = GarratoGame.damagableLayer;
        /// <summary>
        /// Null means every clothing and body slot is shown; otherwise GenerateSkinnedMeshes asks
        /// it per slot, and a combined renderer also reads its disableShadows.
        /// </summary>
        public AvatarSlotMask mask { get; private set; }
        protected MaterialAtlas atlas;
        /// <summary>
        /// Taken from the first SkinnedMeshRenderer in the rig prefab before that renderer is
        /// destroyed; every renderer made later is bound to this root and to bones.
        /// </summary>
        public Transform rootbone { get; private set; }
        public Transform[] bones { get; private set; }
        /// <summary>
        /// Caches per exact name string, including misses stored as null, and is never cleared.
        /// </summary>
        private Dictionary<string, Transform> cachedBones = new Dictionary<string, Transform>();
        /// <summary>
        /// willRefreshMeshes is set by ScheduleRefreshSkinnedMeshes and cleared by LateUpdate after
        /// a rebuild.
        /// </summary>
        protected bool willRefreshMeshes, willPreAnimationUpdate, willPostAnimationUpdate, enableAnimOverride;
        /// <summary>
        /// While true, ScheduleRefreshSkinnedMeshes ignores requests and LateUpdate skips
        /// rebuilding.
        /// </summary>
        private bool isHidden;
        
        //Avatar deformation
        public bool initiated { get; private set; }
        /// <summary>
        /// Created lazily by the slider and pose methods; each entry has already been applied to
        /// the bones at its current amount.
        /// </summary>
        public List<BodySlider> enabledSliders { get; private set; }
        /// <summary>
        /// Builds the rig first because RefreshSkinnedMeshes binds new renderers to its bones; the
        /// mesh build itself returns at once outside play mode.
        /// </summary>
        public virtual void Start()
        {
            Initiate();
            RefreshSkinnedMeshes();
        }

        protected virtual void LateUpdate()
        {
            // A flag left set before Hide is kept and runs after Show, but Show schedules nothing
            // itself, so requests made while hidden are dropped.
            if (willRefreshMeshes && !isHidden)
            {
                RefreshSkinnedMeshes();
                willRefreshMeshes = false;
            }
        }

        /// <summary>
        /// Turns off the current renderers and deactivates the root bone's GameObject together with
        /// everything under it.
        /// </summary>
        public virtual void Hide()
        {
            isHidden = true;
            if (attachedSkinnedMeshes != null)
            {
                foreach (var attachedSkinned in attachedSkinnedMeshes)
                {
                    attachedSkinned.renderer.enabled = false;
                }
            }

            if (rootbone != null)
            {
                rootbone.gameObject.SetActive(false);
            }
        }
        
        public virtual void Show()
        {
            isHidden = false;
            if (attachedSkinnedMeshes != null)
            {
                foreach (var attachedSkinned in attachedSkinnedMeshes)
                {
                    attachedSkinned.renderer.enabled = true;
                }
            }

            if (rootbone != null)
            {
                rootbone.gameObject.SetActive(true);
            }
        }
        
        public virtual void Initiate()
        {
            // Removes the edit-mode proxy first so it is not left alongside the real rig.
            DestroyEditorVisual();

            using (generateRigMarker.Auto())
            {
                CreateRig();
            }

            gameObject.AddComponent<AvatarColliderModule>().Init(this, colliderLayer);
            initiated = true;
        }

        protected virtual void CreateRig()
        {
            GameObject prefab;
            // The body skin may supply its own prefab; otherwise the body type's rig base provides
            // the rig FBX.
            if (bodySkin.overrideFbxPrefab)
            {
                prefab = bodySkin.fbxPrefab;
            }
            else
            {
                prefab = bodySkin.bodyType.rigBase.rigFBX;
            }

            // A rigObject assigned beforehand is reused and only reparented, so no second rig is
            // instantiated. A new rig is made under this avatar, so its parts find it as they wake.
            if (rigObject == null)
            {
                rigObject = Instantiate(prefab, transform);
            }

            rigObject.name = name + "_rig";
            rigObject.transform.parent = transform;
            rigObject.transform.localPosition = Vector3.zero;
            rigObject.transform.localRotation = new Quaternion();
            rigObject.transform.localScale = scale;

            // The prefab must contain a SkinnedMeshRenderer, or bindingRig is null and the next
            // line throws. Bones are read before the loop below removes the prefab's renderers, so
            // only the bone hierarchy is kept; the avatar's own renderers are built later by
            // GenerateSkinnedMeshes.
            var bindingRig = rigObject.GetComponentInChildren<SkinnedMeshRenderer>();
            rootbone = bindingRig.rootBone;
            bones = bindingRig.bones;

            foreach (var renderer in rigObject.GetComponentsInChildren<SkinnedMeshRenderer>())
            {
                Destroy(renderer);
            }
        }
        
        protected virtual Dictionary<string, float> GetBakedBlendShapes()
        {
            return null;
        }

        /// <summary>
        /// Any existing proxy is removed first, so even when there is no proxy mesh the old one is
        /// gone afterwards. The new child uses a fresh material from the built-in Diffuse shader.
        /// </summary>
        public void SpawnEditorVisual()
        {
            if (editorVisual != null)
            {
                DestroyEditorVisual();
            }

            if (bodySkin.proxyMesh == null) return;

            editorVisual = new GameObject();
            editorVisual.name = "Proxy";
            editorVisual.transform.parent = transform;
            editorVisual.transform.localPosition = Vector3.zero;
            editorVisual.transform.localRotation = new Quaternion();

            editorVisual.AddComponent<MeshFilter>().sharedMesh = bodySkin.proxyMesh;
            editorVisual.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Diffuse"));
        }

        public void DestroyEditorVisual()
        {
            if (editorVisual == null) return;
            // Destroy cannot be used outside play mode, so the editor path removes the object at
            // once with DestroyImmediate.
            if (Application.isPlaying)
            {
                Destroy(editorVisual);
            }
            else
            {
                DestroyImmediate(editorVisual);
            }

            editorVisual = null;
        }

        //Atlas and combination
        private bool EnableAtlas()
        {
            // Without a game instance the atlas is always used, even when the body skin disables
            // the avatar material, because that check comes second.
            if (GarratoGame.instance == null) return true;
            if (bodySkin.disableAvatarMaterial) return false;
            return GarratoGame.instance.enableAvatarAtlas;
        }

        /// <summary>
        /// Given to atlases created in GetAtlas, so it only matters when the atlas path is active.
        /// </summary>
        protected Material completeOverrideMaterial;
        
        public void SetOverrideMaterial(Material material)
        {
            completeOverrideMaterial = material;
            ScheduleRefreshSkinnedMeshes();
        }
        
        /// <summary>
        /// Compare-and-set: the material changes, and a rebuild is scheduled, only if the current
        /// override is still ifMaterial. Example: calling it with (null, glow) clears glow, but
        /// leaves the override alone if another material has replaced glow in the meantime.
        /// </summary>
        public void SetOverrideMaterialIf(Material material, Material ifMaterial)
        {
            if (completeOverrideMaterial == ifMaterial)
            {
                completeOverrideMaterial = material;
                ScheduleRefreshSkinnedMeshes();
            }
        }

        protected virtual Color GetColorFromLayer(AvatarMaterial.AvatarMaterialLayer layer)
        {
            if (layer.isStaticColor)
            {
                return layer.staticColor;
            }

            return Color.white;
        }

        public void SetMask(AvatarSlotMask mask)
        {
            this.mask = mask;
            ScheduleRefreshSkinnedMeshes();
        }

        protected virtual MaterialAtlas GetAtlas(List<MaterialAtlas.AtlasMesh> meshes)
        {
            // The factory builds a new atlas from these meshes carrying the current override
            // material; whether a stored atlas is returned instead is decided by
            // MaterialAtlasCache.
            return MaterialAtlasCache.GetOrCreateAtlas(meshes, (m) =>
             {
                 var result = new MaterialAtlas()
                 {
                     overrideMaterial = completeOverrideMaterial
                 };
                 result.Generate(meshes, false);
                 return result;
             });
        }


        //Corpse
        public void ApplyPose(AvatarPose pose, bool removeAllSliders = false)
        {
            // Each slider is taken off the bones before the pose is written; the list is copied
            // because DisableSlider removes entries during the loop.
            if(removeAllSliders)
            {
                if (enabledSliders == null) enabledSliders = new List<BodySlider>();
                foreach (var slider in new List<BodySlider>(enabledSliders))
                {
                    DisableSlider(slider);
                }
                enabledSliders = new List<BodySlider>();
            }

            foreach (var bonePose in pose.bonePoses)
            {
                var bone = FindBone(bonePose.bonename);
                if (bone != null)
                {
                    var rigidbody = bone.GetComponent<Rigidbody>();
                    // Non-kinematic bodies are moved through the Rigidbody in world space,
                    // converting the pose's parent-local values with the parent transform; other
                    // bones get the local values directly.
                    if (rigidbody && !rigidbody.isKinematic)
                    {
                        rigidbody.position = bone.transform.parent.TransformPoint(bonePose.GetPosition().Value);
                        rigidbody.rotation = bone.transform.parent.rotation * bonePose.GetRotation().Value;
                        bone.localScale = bonePose.GetScale().Value;
                    }
                    else
                    {
                        bone.localPosition = bonePose.GetPosition().Value;
                        bone.localRotation = bonePose.GetRotation().Value;
                        bone.localScale = bonePose.GetScale().Value;
                    }
                }
            }

            // Sliders still enabled are applied again after the pose so their offsets sit on top
            // of it; with removeAllSliders the list is empty here.
            if (enabledSliders == null) enabledSliders = new List<BodySlider>();
            foreach (var slider in enabledSliders)
            {
                slider.AddToBones(bones, false);
            }
        }

        /// <summary>
        /// Needs bones from CreateRig, so it throws if called before Initiate.
        /// </summary>
        public AvatarPose SavePose()
        {
            var pose = new AvatarPose();
            foreach (var bone in bones)
            {
                pose.SaveBone(bone.gameObject);
            }

            return pose;
        }
        
        /// <summary>
        /// For a slider already enabled, AddToBones is first called with true, as DisableSlider
        /// does when dropping a slider, while amount still holds the old value; the new amount is
        /// then set and applied with false, and the slider is listed once.
        /// </summary>
        public void EnableSlider(BodySlider slider, float amount)
        {
            if (enabledSliders == null) enabledSliders = new List<BodySlider>();
            if (enabledSliders.Contains(slider))
            {
                slider.AddToBones(bones, true);
            }

            slider.amount = amount;
            slider.AddToBones(bones, false);
            if (!enabledSliders.Contains(slider))
            {
                enabledSliders.Add(slider);
            }
        }

        /// <summary>
        /// Does nothing for a slider that is not enabled, so a second call leaves the bones
        /// untouched.
        /// </summary>
        public void DisableSlider(BodySlider slider)
        {
            if (enabledSliders == null) enabledSliders = new List<BodySlider>();
            if (enabledSliders.Contains(slider))
            {
                slider.AddToBones(bones, true);
                enabledSliders.Remove(slider);
            }
        }
        
        /// <summary>
        /// Base returns null; the value is passed to the clothing asset when resolving its type and
        /// its mesh.
        /// </summary>
        protected virtual BlackboardWrapper GetClothingAssetBlackboard()
        {
            return null;
        }
        
        protected virtual MaterialAtlas.AtlasMesh BuildMeshFromClothing(ClothingMesh clothingMesh, ClothingInstance clothingInstance)
        {
            MaterialAtlas.AtlasMesh item = new MaterialAtlas.AtlasMesh()
            {
                mesh = clothingMesh.mesh,
                mat = new AtlasMat()
            };

            item.mat.color = clothingInstance.color;
            // An instance's own material wins over the mesh's default; Unity's object-to-bool test
            // treats a destroyed material as absent.
            item.mat.simpleMaterial = clothingInstance.overrideMaterial ? clothingInstance.overrideMaterial : clothingMesh.material;

            return item;
        }
        
        protected virtual MaterialAtlas.AtlasMesh BuildMeshFromBody(BodySlotMesh bodyMesh)
        {
            MaterialAtlas.AtlasMesh item = new MaterialAtlas.AtlasMesh()
            {
                mesh = bodyMesh.mesh,
                mat = new AtlasMat()
            };

            // materialIndex must be inside the body skin's material list, or indexing throws; body
            // meshes get no colour, so AtlasMat keeps its default.
            var matLayer = bodySkin.MaterialList.materials[bodyMesh.materialIndex];
            item.mat.simpleMaterial = matLayer.Material;

            return item;
        }

        private bool EnableCombine()
        {
            if (GarratoGame.instance == null) return true;
            return GarratoGame.instance.enableAvatarCombine && combine;
        }

        /// <summary>
        /// Returns the live list, not a copy, and null before the first build.
        /// </summary>
        public List<AttachedSkinnedMesh> GetAttachedSkinnedMeshRenderers()
        {
            return attachedSkinnedMeshes;
        }
        
        /// <summary>
        /// Builds a new list on each call; empty rather than null before the first build.
        /// </summary>
        public List<SkinnedMeshRenderer> GetSkinnedMeshRenderers()
        {
            List<SkinnedMeshRenderer> meshes = new List<SkinnedMeshRenderer>();
            if (attachedSkinnedMeshes == null) return meshes;
            foreach (var mesh in attachedSkinnedMeshes)
            {
                meshes.Add(mesh.renderer);
            }
            return meshes;
        }

        public void SetSkinnedMeshLayer(int layer)
        {
            skinnedMeshLayer = layer;
            if (attachedSkinnedMeshes == null) return;
            foreach (var skinnedMesh in attachedSkinnedMeshes)
            {
                skinnedMesh.renderer.gameObject.layer = layer;
            }
        }
        
        public void ScheduleRefreshSkinnedMeshes()
        {
            if (isHidden)
            {
                return;
            }

            willRefreshMeshes = true;
        }
        
        /// <summary>
        /// Order matters: slots are worked out first, old renderers and generated meshes are
        /// destroyed while attachedSkinnedMeshes still lists them, then GenerateSkinnedMeshes
        /// replaces that list.
        /// </summary>
        protected virtual void RefreshSkinnedMeshes()
        {
            if (!Application.isPlaying) return;
            GenerateVisibleSlots();
            DestroySkinnedMeshes();
            GenerateSkinnedMeshes();
        }
        
        public void GenerateVisibleSlots()
        {
            // Sorting first means a later item, with a higher overlay index, overwrites a lower
            // one in the same slot below.
            SortAttachedClothes();

            var validVisibilitySlots = new Dictionary<string, AvatarComponent.ClothingInstance>();
            var validInvisibilitySlots = new Dictionary<string, AvatarComponent.ClothingInstance>();
            foreach (var clothing in attachedClothing)
            {
                // Clothing with no type asset for this body type takes no slot and so, in the loop
                // below, hides nothing either.
                var clothingTypeAsset = clothing.clothingAsset.GetClothingAssetType(bodySkin.bodyType, GetClothingAssetBlackboard());
                if (clothingTypeAsset != null)
                {
                    foreach (var clothingSlot in clothing.clothingAsset.clothingType.clothingSlots)
                    {
                        if (clothingSlot.id != null)
                        {
                            // Disabled-by-default slots are kept apart as candidates; they are
                            // shown only if some visible piece lists them in
                            // showDisabledByDefaultClothingSlots.
                            if(clothingSlot.disableByDefault)
                            {
                                validInvisibilitySlots[clothingSlot.id] = clothing;
                            }
                            else
                            {
                                validVisibilitySlots[clothingSlot.id] = clothing;
                            }
                        }
                    }
                }
            }

            visibleClothingSlots = validVisibilitySlots;
            
            hiddenClothingSlots = new Dictionary<string, HiddenClothingReason>();
            visibleBodySlots = bodySkin.bodyType.rigBase.GetBodySlotsDict();

            // Walks from the highest overlay index down, and only a piece still holding a visible
            // slot can hide anything. Example: a shirt with index 1 in torso and a coat with index
            // 2 whose type hides torso; the coat runs first, torso moves to hiddenClothingSlots as
            // Hidden by plus the coat type's name, and the shirt, no longer visible, hides
            // nothing.
            for (int i = attachedClothing.Count - 1; i >= 0; i--)
            {
                var instance = attachedClothing[i];
                // ContainsValue scans every entry and compares the struct by its fields, so two
                // instances with the same asset, colour, material and data count as the same
                // piece.
                if (visibleClothingSlots.ContainsValue(instance))
                {
                    var clothingType = instance.clothingAsset.clothingType;
                    foreach (var removedSlot in clothingType.hideClothingSlots)
                    {
                        if (visibleClothingSlots.ContainsKey(removedSlot))
                        {
                            var hideReason = new HiddenClothingReason();
                            hideReason.instance = visibleClothingSlots[removedSlot];
                            hideReason.reason = "Hidden by " + clothingType.name;
                            // Add never meets a duplicate key, because the slot leaves
                            // visibleClothingSlots in the same step and no later piece can match
                            // it again.
                            hiddenClothingSlots.Add(removedSlot, hideReason);
                            visibleClothingSlots.Remove(removedSlot);
                        }
                    }

                    foreach (var removedBodySlot in clothingType.hideBodySlots)
                    {
                        if (visibleBodySlots.ContainsKey(removedBodySlot))
                        {
                            visibleBodySlots.Remove(removedBodySlot);
                        }
                    }
                }
            }

            // Collected separately because visibleClothingSlots is being enumerated, and changing
            // a Dictionary during enumeration throws. These slots are added after the hiding pass,
            // so hide lists never remove them.
            var invisibilitySlotsToApply = new Dictionary<string, AvatarComponent.ClothingInstance>();
            foreach(var visibilitySlot in visibleClothingSlots)
            {
                foreach(var showInvisibilitySlot in visibilitySlot.Value.clothingAsset.clothingType.showDisabledByDefaultClothingSlots)
                {
                    if(validInvisibilitySlots.ContainsKey(showInvisibilitySlot))
                    {
                        invisibilitySlotsToApply[showInvisibilitySlot] = validInvisibilitySlots[showInvisibilitySlot];
                    }
                }
            }

            foreach(var visibilitySlot in invisibilitySlotsToApply)
            {
                visibleClothingSlots[visibilitySlot.Key] = visibilitySlot.Value;
            }
        }

        public void SortAttachedClothes()
        {
            if (attachedClothing == null)
            {
                attachedClothing = new List<ClothingInstance>();
            }

            if (attachedClothing.Count == 0)
            {
                return;
            }

            // List.Sort is not stable, so pieces with equal overlayIndex may swap places and which
            // one wins a shared slot is not fixed.
            attachedClothing.Sort((x, y) => x.clothingAsset.overlayIndex.CompareTo(y.clothingAsset.overlayIndex));
        }

        /// <summary>
        /// Renderer objects are always destroyed; meshes only when combining is on. With the atlas,
        /// entries marked isGenerated lose their mesh; without it, the combined mesh is recognised
        /// by the name CombineSkinnedMeshes gives it.
        /// </summary>
        public void DestroySkinnedMeshes()
        {
            if (attachedSkinnedMeshes == null) return;
            foreach (var skinnedMesh in attachedSkinnedMeshes)
            {
                if (EnableCombine())
                {
                    if (EnableAtlas())
                    {
                        if (skinnedMesh.isGenerated)
                        {
                            Destroy(skinnedMesh.renderer.sharedMesh);
                        }
                    }
                    else if (skinnedMesh.renderer.sharedMesh != null && skinnedMesh.renderer.sharedMesh.name == "Avatar Combined Renderer")
                    {
                        Destroy(skinnedMesh.renderer.sharedMesh);
                    }
                }
                Destroy(skinnedMesh.renderer.gameObject);
            }
        }

        /// <summary>
        /// Compares by reference against renderers already in attachedSkinnedMeshes; throws if that
        /// list is null.
        /// </summary>
        public bool IsDuplicateSkinnedMesh(Mesh mesh)
        {
            foreach (var skinnedMesh in attachedSkinnedMeshes)
            {
                if (skinnedMesh.renderer.sharedMesh == mesh)
                {
                    return true;
                }
            }
            return false;
        }
        
        public void GenerateSkinnedMeshes()
        {
            // Reset first so IsDuplicateSkinnedMesh and the renderer paths below work on this
            // pass's list.
            attachedSkinnedMeshes = new List<AttachedSkinnedMesh>();
            List<MaterialAtlas.AtlasMesh> meshes = new List<MaterialAtlas.AtlasMesh>();
            // Kept index-aligned with meshes; both gain an entry together, in the same order.
            List<AttachedSkinnedMesh.MeshInfo> meshInfos = new List<AttachedSkinnedMesh.MeshInfo>();
            var clothMeshes = new List<Mesh>(); //Use list instead of dictionary cause there can be duplicates
            foreach (var slot in visibleClothingSlots)
            {
                // Clothing is gathered before body slots, so when the same mesh appears in both,
                // the clothing entry with its colour and material is kept.
                if (mask != null && !mask.ShowClothingSlot(slot.Key)) continue;
                var clothingMesh = slot.Value.clothingAsset.GetClothingMesh(bodySkin.bodyType, slot.Key, GetClothingAssetBlackboard());
                if (clothingMesh != null)
                {
                    // Missing meshes or materials are logged and the slot is skipped rather than
                    // stopping the rebuild.
                    if (clothingMesh.mesh == null)
                    {
                        Debug.LogWarning("Clothing asset " + clothingMesh.asset.name + " is missing mesh");
                        continue;
                    }

                    if (clothingMesh.material == null)
                    {
                        Debug.LogWarning("Clothing asset " + clothingMesh.asset.name + " is missing material");
                        continue;
                    }


                    //Filtering out duplicate meshes so theres only one mesh of each kind
                    if (!IsDuplicateSkinnedMesh(clothingMesh.mesh) && !clothMeshes.Contains(clothingMesh.mesh))
                    {
                        clothMeshes.Add(clothingMesh.mesh);
                        var clothingMeshItem = BuildMeshFromClothing(clothingMesh, slot.Value);
                        meshes.Add(clothingMeshItem);
                        meshInfos.Add(new AttachedSkinnedMesh.MeshInfo()
                        {
                            enableBlendMorphs = clothingMesh.enableBlendMorphs
                        });
                    }
                }
            }

            foreach (var slot in visibleBodySlots)
            {
                if (mask != null && !mask.ShowBodySlot(slot.Key)) continue;

                var bodyMesh = bodySkin.GetBodySlotMesh(slot.Key);
                if (bodyMesh != null)
                {
                    // Body meshes already taken by clothing or by an earlier body slot are
                    // skipped.
                    if (clothMeshes.Contains(bodyMesh.mesh)) continue;
                    clothMeshes.Add(bodyMesh.mesh);
                    var bodyMeshItem = BuildMeshFromBody(bodyMesh);
                    meshes.Add(bodyMeshItem);
                    meshInfos.Add(new AttachedSkinnedMesh.MeshInfo()
                    {
                        enableBlendMorphs = bodyMesh.enableBlendMorphs
                    });
                }
            }

            if (EnableAtlas())
            {
                atlas = GetAtlas(meshes);
            }

            // Shared-material path: either the atlas material or, when the body skin disables
            // avatar materials, its materialOverride. If neither applies, each mesh keeps its own
            // simple material in the last branch.
            if (EnableAtlas() || bodySkin.disableAvatarMaterial)
            {
                // Merging only happens for two or more meshes; with one mesh the separate-renderer
                // branch runs. When no atlas supplies packed rects, the full 0–1 square is passed
                // for every mesh.
                if (EnableCombine() && meshes.Count > 1)
                {
                    Mesh[] finalMeshes = new Mesh[meshes.Count];
                    Rect[] uvs = new Rect[meshes.Count];

                    for (int i = 0; i < meshes.Count; i++)
                    {
                        uvs[i] = new Rect(0, 0, 1, 1);
                        finalMeshes[i] = meshes[i].mesh;
                    }

                    var mat = bodySkin.disableAvatarMaterial ? bodySkin.materialOverride : atlas.atlasMaterial;
                    if (EnableAtlas())
                    {
                        CombineSkinnedMeshes(finalMeshes, meshInfos.ToArray(), atlas.GetRects(meshes), mat);
                    }
                    else
                    {
                        CombineSkinnedMeshes(finalMeshes, meshInfos.ToArray(), uvs, mat);
                    }
                }
                else
                {
                    if (EnableAtlas())
                    {
                        atlas.ApplyMaterial(meshes);
                    }

                    var mat = bodySkin.disableAvatarMaterial ? bodySkin.materialOverride : atlas.atlasMaterial;
                    for (int i = 0; i < meshes.Count; i++)
                    {
                        var skinnedRenderer = CreateSkinnedMesh(meshes[i].mesh, mat, "Atlassed Renderer");
                        attachedSkinnedMeshes.Add(new AttachedSkinnedMesh(skinnedRenderer, true, true,
                            new Mesh[]
                            {
                                meshes[i].mesh
                            }, meshInfos.ToArray()));
                    }
                }
            }
            else
            {
                for (int i = 0; i < meshes.Count; i++)
                {
                    var skinnedRenderer = CreateSkinnedMesh(meshes[i].mesh, meshes[i].mat.simpleMaterial, "Renderer");
                    attachedSkinnedMeshes.Add(new AttachedSkinnedMesh(skinnedRenderer, true, true,
                        new Mesh[]
                        {
                            meshes[i].mesh
                        }, meshInfos.ToArray()));
                }
            }

            // Raised after any branch finishes, once attachedSkinnedMeshes holds the new
            // renderers.
            if (OnSkinnedMeshRegenerate != null)
            {
                OnSkinnedMeshRegenerate();
            }
        }

        public Action OnSkinnedMeshRegenerate;
        /// <summary>
        /// Returns null when no rig exists. The renderer is a child of the rig, shares the avatar's
        /// root bone and bone array, and ends with updateWhenOffscreen on; RecalculateBounds
        /// changes the mesh that was passed in.
        /// </summary>
        private SkinnedMeshRenderer CreateSkinnedMesh(Mesh mesh, Material material, string name = "GameObject")
        {
            if (rigObject == null) return null;
            var newRend = new GameObject()
            {
                name = name,
                transform =
                {
                    parent = rigObject.transform,
                    localPosition = Vector3.zero
                },
                layer = this.skinnedMeshLayer
            }.AddComponent<SkinnedMeshRenderer>();
            newRend.updateWhenOffscreen = false;
            newRend.sharedMaterial = material;
            newRend.sharedMesh = mesh;
            newRend.rootBone = this.rootbone;
            newRend.bones = this.bones;
            newRend.updateWhenOffscreen = true;
            newRend.sharedMesh.RecalculateBounds();
            return newRend;
        }
        
        private void CombineSkinnedMeshes(Mesh[] meshes, AttachedSkinnedMesh.MeshInfo[] meshInfos,
            Rect[] rects, Material material)
        {
            if (meshes.Length == 0)
            {
                return;
            }

            // The utility also receives OnSkinnedMeshRegenerate; the mesh name set below is what
            // DestroySkinnedMeshes looks for when the atlas is off.
            var smr = CombineSkinnedMeshUtility.CombineSkinnedMesh(rootbone, material, bones, meshes, rects, OnSkinnedMeshRegenerate);
            smr.gameObject.layer = skinnedMeshLayer;
            smr.gameObject.name = "Combined Renderer";
            smr.sharedMesh.name = "Avatar Combined Renderer";

            // Replaces the list rather than appending, so the combined renderer is its only entry.
            attachedSkinnedMeshes = new List<AttachedSkinnedMesh>();
            attachedSkinnedMeshes.Add(new AttachedSkinnedMesh(smr, true, true, meshes, meshInfos));

            // Shadows are turned off when disabled on this component or by the mask.
            if (!enableShadows || (mask != null && mask.disableShadows))
            {
                smr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }
        }

        //Utils
        public Transform FindBone(string name)
        {
            // The search ignores case but the cache uses the exact name: Hips and hips get
            // separate entries for the same transform. A miss is cached as null, so a bone added
            // under the rig later is not found by that name.
            if (name == null)
            {
                return null;
            }

            if (rigObject == null) return null;
            if (!cachedBones.ContainsKey(name))
            {
                cachedBones[name] = FindDeepChild(rigObject.transform, name, true);
            }

            return cachedBones[name];
        }

        public Transform FindBoneFromList(string id)
        {
            // Maps a rig-base id to a bone name first; an unknown id returns null.
            var boneName = bodySkin.bodyType.rigBase.GetBoneName(id);
            if (boneName != null)
            {
                return FindBone(boneName);
            }

            return null;
        }


        /// <summary>
        /// Lowercases both sides when ignoreCase is set. Checks aParent itself, then its direct
        /// children, then recurses into each child in order, so a match one level down wins over a
        /// deeper one. Among direct children the last match wins because the loop does not stop:
        /// with children Arm and arm and a search for ARM, the second is returned.
        /// </summary>
        public static Transform FindDeepChild(Transform aParent, string aName, bool ignoreCase)
        {
            if (ignoreCase)
            {
                aName = aName.ToLower();
            }

            Transform result = null;
            var parentName = aParent.name;
            if (ignoreCase)
            {
                parentName = parentName.ToLower();
            }

            if (parentName == aName && aParent != null)
            {
                return aParent;
            }

            for (int i = 0; i < aParent.childCount; i++)
            {
                var childItemName = aParent.GetChild(i).name;
                if (ignoreCase)
                {
                    childItemName = childItemName.ToLower();
                }

                if (childItemName == aName)
                {
                    result = aParent.GetChild(i);
                }
            }

            if (result != null)
            {
                return result;
            }

            foreach (Transform child in aParent)
            {
                result = FindDeepChild(child, aName, ignoreCase);
                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// A value type: list entries are copies, so a changed instance has to be written back into
        /// attachedClothing. data is carried as is and takes part in the field-by-field equality
        /// used in GenerateVisibleSlots.
        /// </summary>
        public struct ClothingInstance
        {
            public ClothingAsset clothingAsset;
            public Color color;
            public Material overrideMaterial;
            public object data;

            /// <summary>
            /// Defaults to white and no override material.
            /// </summary>
            public ClothingInstance(ClothingAsset clothingAsset, object data)
            {
                this.clothingAsset = clothingAsset;
                this.data = data;
                this.color = Color.white;
                this.overrideMaterial = null;
            }

            public ClothingInstance(ClothingAsset clothingAsset, object data, Color color)
            {
                this.clothingAsset = clothingAsset;
                this.data = data;
                this.color = color;
                this.overrideMaterial = null;
            }
        }

        [Serializable]
        public struct BonePose
        {
            public string id;
            public Vector3 rotation;
        }

        /// <summary>
        /// Built in GenerateVisibleSlots; reason is Hidden by plus the name of the hiding clothing
        /// type.
        /// </summary>
        public struct HiddenClothingReason
        {
            public ClothingInstance instance;
            public string reason;
        }
    }
}
