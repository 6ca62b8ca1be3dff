/*
 * Renders a 3D preview of an inventory item into a UI raw image and lets the mouse orbit and zoom
 * it. OnEnable spawns a container prefab once, makes its camera draw only setLayer and records the
 * camera's starting pose. SetItem instantiates the item's visual under that container, moves the
 * camera back by the visual's bounds and applies enchantment visuals. Update orbits the camera
 * while a drag that began inside interactionRectTransform is held, zooms on scroll over that rect
 * and otherwise spins slowly. OnDisable destroys the container and clears the current item.
 */
using System;
using System.Collections.Generic;
using Garrato.Item;
using Garrato.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace Garrato.UI
{
    public class ItemVisualScreen : MonoBehaviour
    {
        public RawImage renderTextureRenderer;
        public RectTransform interactionRectTransform;
        public GameObject spawnedVisualContainerPrefab;
        /// <summary>
        /// Layer index given to every renderer of the spawned visual; it is also the only layer the
        /// preview camera draws.
        /// </summary>
        public int setLayer;
        public bool enableInteraction = false;
        public float scrollSensitivity = 0.5f;
        public float dragRotationSensitivity = 1f;
        public float autoRotateSpeed = 18f;
        public GameObject showContainer;
        public GameObject defaultItemVisualContainer;
        // Editor Variables
        public float zoomMin = 1;
        public float zoomMax = 2;
        public float positionMax = 1f;
        public float positionMin = -1f;

        /// <summary>
        /// Scales the visual's bounds diagonal into a camera offset along the camera's original
        /// forward. Negative values move the camera backwards, away from the item.
        /// </summary>
        public float additionalZoomMult = -1f;
        // Runtime Variables
        private GameObject spawnedVisualContainer;
        private GameObject spawnedItemVisual;
        private InventoryItemVisualComponent spawnedItemVisualComp;
        private Camera spawnedCamera;
        private bool detectedMouseDown = false;
        private Vector2 lastMousePosition;
        private Vector3 originalCameraPosition;
        private Vector3 originalCameraRotation;
        private float zoom;
        private float transformY;
        private BaseItem currentItem = null;

        public void SetItem(BaseItem item)
        {
            // Given the item already shown, the method returns at once, so repeated calls do not
            // rebuild the visual.
            if (currentItem == item)
                return;

            currentItem = item;

            // Enchantment visuals are undone before the old visual is destroyed, while the object
            // they were applied to still exists.
            if (fakeEnchantments != null)
            {
                foreach (var fakeEnchant in fakeEnchantments)
                    fakeEnchant.UnApplyToVisual(spawnedItemVisual);

                fakeEnchantments = null;
            }

            if (spawnedItemVisual != null)
                Destroy(spawnedItemVisual);

            // A null item only hides the preview; the container and camera stay alive for the next
            // item.
            if (currentItem == null)
            {
                showContainer.SetActive(false);
                return;
            }

            showContainer.SetActive(true);

            // Items whose data has no inventory visual use defaultItemVisualContainer instead.
            if (currentItem.itemData.inventoryVisualContainer.Get() != null)
                spawnedItemVisual = Instantiate(currentItem.itemData.inventoryVisualContainer.Get(),
                    spawnedVisualContainer.transform);
            else
                spawnedItemVisual = Instantiate(defaultItemVisualContainer,
                    spawnedVisualContainer.transform);

            if (spawnedItemVisual == null)
                return;

            spawnedItemVisual.transform.localPosition = Vector3.zero;
            spawnedItemVisualComp = spawnedItemVisual.GetComponent<InventoryItemVisualComponent>();
            spawnedItemVisualComp.ApplyItem(currentItem, setLayer);
            var bounds = spawnedItemVisualComp.CamBounds;
            float dist = bounds.size.magnitude;
            // The camera starts from its recorded pose and moves along its original forward by
            // bounds diagonal times additionalZoomMult. For example, bounds size (1,2,2) gives
            // dist 3, and with the default -1 the camera sits 3 units behind its original spot.
            spawnedCamera.transform.localPosition = originalCameraPosition + additionalZoomMult * (Quaternion.Euler(originalCameraRotation) * Vector3.forward) * dist;
            spawnedCamera.transform.localRotation = Quaternion.Euler(originalCameraRotation);

            // Only equippable items carry enchantments to preview.
            if (item is EquipItem)
            {
                CreateEnchantments(item as EquipItem);
            }

            // Particles run on unscaled time, so the effects keep playing when Time.timeScale is
            // zero.
            foreach (ParticleSystem particle in spawnedItemVisual.GetComponentsInChildren<ParticleSystem>())
            {
                var main = particle.main;
                main.useUnscaledTime = true;
            }

            // Each renderer is moved onto setLayer so that the preview camera, which culls every
            // other layer, can see it.
            foreach (var visual in spawnedItemVisual.GetComponentsInChildren<Renderer>())
                visual.gameObject.layer = setLayer;
        }
        
        /// <summary>
        /// Enchantment instances built only to decorate the preview. They are reversed on the
        /// visual before it is destroyed or the screen is disabled; null means none are applied.
        /// </summary>
        List<EnchantmentInstance> fakeEnchantments;

        void CreateEnchantments(EquipItem item)
        {
            fakeEnchantments = new List<EnchantmentInstance>();

            foreach (var state in item.GetEnchantments())
            {
                var creation = state.data.CreateEnchantmentInstance(item, state.level, state.visualLevel);
                creation.ApplyToVisual(spawnedItemVisualComp.GetCreatedObject());
                fakeEnchantments.Add(creation);
            }
        }

        void OnEnable()
        {
            // Without a player instance, nothing is spawned or reset on this enable.
            if (PlayerCharacter.instance == null)
                return;

            // We will recreate on enable to make sure animations are fresh
            if (spawnedItemVisual != null)
                Destroy(spawnedItemVisual);

            if (spawnedVisualContainer == null)
            {
                spawnedVisualContainer = Instantiate(spawnedVisualContainerPrefab);
                spawnedVisualContainer.transform.position = new Vector3(100f, 0f, 0f);
                spawnedCamera = spawnedVisualContainer.GetComponentInChildren<Camera>();
                // Shifting 1 by the layer index gives a mask with only that bit set. For example,
                // setLayer 5 gives 32, so the camera renders layer 5 alone.
                spawnedCamera.cullingMask = 1 << setLayer;

                if (spawnedCamera != null)
                {
                    originalCameraPosition = spawnedCamera.transform.localPosition;
                    originalCameraRotation = spawnedCamera.transform.localRotation.eulerAngles;
                }
            }
            else
            {
                // This branch runs only while the container is still alive. OnDisable destroys it,
                // and a destroyed Unity object compares equal to null, so the next enable takes
                // the spawn branch instead.
                spawnedVisualContainer.gameObject.SetActive(true);

                if (spawnedCamera != null)
                {
                    // Resetting to the recorded pose discards any orbit or zoom left over from the
                    // previous viewing.
                    spawnedCamera.transform.localPosition = originalCameraPosition;
                    spawnedCamera.transform.localRotation = Quaternion.Euler(originalCameraRotation);
                }
            }

            // OnDisable clears currentItem, so a re-enabled screen stays hidden until SetItem is
            // called.
            if (currentItem == null)
            {
                showContainer.SetActive(false);
                return;
            }

            showContainer.SetActive(true);
        }

        void Update()
        {
            // No input is read while nothing is shown.
            if (currentItem == null)
                return;

            // Check if we're already hold inside our container (this to make us to still rotate even if it goes outside)
            if (detectedMouseDown == true)
            {
                // Check if user released
                if (Input.GetMouseButton(0) == false)
                {
                    detectedMouseDown = false;
                }
                else
                {
                    // The delta is the previous position minus the current one, so it is negated
                    // below. Dragging 10 pixels right with sensitivity 1 gives delta.x -10 and a
                    // 10 degree turn around world up.
                    Vector2 delta = lastMousePosition - Vector3ToVector2(Input.mousePosition);
                    float rotateX = -delta.x * dragRotationSensitivity;
                    float rotateY = -delta.y * dragRotationSensitivity;

                    if (spawnedCamera != null)
                    {
                        Vector3 point = spawnedItemVisualComp.GetTransform().position;
                        // Both rotations pivot on the item's position, so the camera orbits the
                        // item instead of turning in place.
                        spawnedCamera.transform.RotateAround(point, Vector3.up, rotateX);
                        // Pitch uses the camera's own negated right axis, so vertical drags tilt
                        // the view over the item.
                        spawnedCamera.transform.RotateAround(point,
                            -spawnedCamera.transform.right, rotateY);
                    }
                }

                // Storing the position on every held frame makes each delta cover only the
                // movement since the previous frame.
                lastMousePosition = Vector3ToVector2(Input.mousePosition);
            }
            else
            {
                // We are not holding we can
                if (IsMouseOverlap(Vector3ToVector2(Input.mousePosition)))
                {
                    // Should we care about scrolling?
                    // Check scroll
                    if (Input.mouseScrollDelta != Vector2.zero)
                    {
                        // A positive wheel step moves the camera forward, toward the item. One
                        // notch of 1 at the default sensitivity 0.5 moves it 0.5 units.
                        float amount = Input.mouseScrollDelta.y * scrollSensitivity;

                        if (spawnedCamera != null)
                            spawnedCamera.transform.position += spawnedCamera.transform.forward * amount;

                    }
                    // Should we care about starting new drag?
                    if ((Input.GetMouseButtonDown(0) == true && detectedMouseDown == false) ||
                        (Input.GetMouseButton(0) == true && detectedMouseDown == true))
                    {
                        // A drag can start only over the rect. After that, the held branch keeps
                        // rotating even when the cursor leaves the rect.
                        detectedMouseDown = true;
                        lastMousePosition = Vector3ToVector2(Input.mousePosition);
                    }
                }
                else
                {
                    // With the cursor outside the rect, the camera circles the item at
                    // autoRotateSpeed degrees per second of unscaled time (18 by default).
                    spawnedCamera.transform.RotateAround(spawnedItemVisualComp.GetTransform().position, Vector3.up,
                        autoRotateSpeed * Time.unscaledDeltaTime);
                }
            }
        }

        public void OnDisable()
        {
            if(fakeEnchantments != null)
            {
                foreach (var fakeEnchant in fakeEnchantments)
                    fakeEnchant.UnApplyToVisual(spawnedItemVisual);

                fakeEnchantments = null;
            }

            // The spawned visual and the camera are children of the container, so this removes
            // them too.
            if (spawnedVisualContainer != null)
                Destroy(spawnedVisualContainer.gameObject);

            // Clearing the item means a later SetItem with the same item is not skipped by its
            // equality check.
            currentItem = null;
        }


        bool IsMouseOverlap(Vector2 mousePosition)
        {
            // Converts the screen cursor into the rect's local space and tests whether it lies
            // inside the rect.
            var local = (Vector2)interactionRectTransform.InverseTransformPoint(Input.mousePosition);
            return interactionRectTransform.rect.Contains(local);
            
        }

        Vector2 Vector3ToVector2(Vector3 vector3)
        {
            // Drops z, which Input.mousePosition always reports as zero.
            return new Vector2(vector3.x, vector3.y);
        }
    }
}
