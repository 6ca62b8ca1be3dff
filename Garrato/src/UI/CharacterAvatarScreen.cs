/*
 * Shows a previewable 3D avatar of the player or an override owner and lets the mouse orbit, raise
 * and zoom a camera point. Initialize spawns the avatar prefab, or reuses it, and copies the
 * owner's equipped slots into a local set. It refreshes the avatar and places the eyes and camera
 * point, then subscribes to the player's equipment refreshes. Hovering equip items adds them to
 * the local copy only, and an equipment refresh or hover end recopies the player's items.
 * OnDisable destroys the screen object and unsubscribes.
 */
using UnityEngine;
using UnityEngine.UI;
using Garrato.Animation;
using Garrato.Avatar;
using Garrato.Item;
using Garrato.Utility;

namespace Garrato.UI
{
    public class CharacterAvatarScreen : MonoBehaviour, ICharacterAvatarOwner
    {
        public InventoryUI playerInventoryUI;
        public RawImage renderTextureRenderer;
        public RectTransform interactionRectTransform;
        public GameObject avatarPrefab;
        public float zoomMin = 1f;
        public float zoomMax = 2f;
        public float positionMax = 1f;
        public float positionMin = -1f;
        public bool bodyMode = true;
        public bool enableInteraction;
        public bool enableRefreshAnimator;

        public float scrollSensitivity;
        public float dragRotationSensitivity;
        public float dragTranslationSensitivity;

        private AvatarScreenComponent screenComponent;
        private CharacterAvatar spawnedAvatar;

        private bool detectedMouseDown;

        private Vector2 lastMousePosition;
        private bool needToUpdatePosition;

        private CharacterEquippedSlots equippedSlots;
        private ICharacterAvatarOwner overrideCharacterAvatar;

        /// <summary>
        /// Each owner property falls back to the player unless an override is set. EquippedSlots
        /// falls back to the local copy rather than the player's live slots, so previews never
        /// change real equipment.
        /// </summary>
        BlackboardWrapper ICharacterAvatarOwner.Blackboard => overrideCharacterAvatar == null ? PlayerCharacter.instance.blackboard : overrideCharacterAvatar.Blackboard;
        public CharacterData CharacterData => overrideCharacterAvatar == null ? PlayerCharacter.instance.characterData : overrideCharacterAvatar.CharacterData;
        public CharacterLooks CharacterLooks => overrideCharacterAvatar == null ? PlayerCharacter.instance.CharacterLooks : overrideCharacterAvatar.CharacterLooks;
        CharacterEquippedSlots ICharacterAvatarOwner.EquippedSlots => overrideCharacterAvatar == null ? equippedSlots : overrideCharacterAvatar.EquippedSlots;

        /// <summary>
        /// The override decides which slots Initialize copies, so it must be set before OnEnable or
        /// Initialize to affect them. The other properties read it on every access.
        /// </summary>
        public void OverrideCharacter(ICharacterAvatarOwner character)
        {
            overrideCharacterAvatar = character;
        }

        protected virtual void OnEnable()
        {
            // With no player instance nothing is spawned, and Initialize must be called later by
            // other code.
            if (PlayerCharacter.instance == null)
            {
                return;
            }

            Initialize();
        }

        public void UpdateAvatar()
        {
            if (spawnedAvatar != null)
            {
                spawnedAvatar.ReadFromRaceData();
                spawnedAvatar.rigObject.transform.localScale = spawnedAvatar.scale;

                if (screenComponent != null)
                {
                    screenComponent.UpdateEyesPosition(spawnedAvatar.FindBone("eyes")?.position ?? screenComponent.transform.position);
                    screenComponent.ResetCameraPoint();
                }

				spawnedAvatar.ScheduleRefreshClothing();
                spawnedAvatar.ScheduleRefreshSkinnedMeshes();

                // Turning the avatar object off and on again re-runs its components' disable and
                // enable handlers. This goes through CoroutineManager.RunFrameCoroutine instead of
                // running inline.
                if (enableRefreshAnimator)
                {
                    CoroutineManager.RunFrameCoroutine(() =>
                    {
                        spawnedAvatar.gameObject.SetActive(false);
                        spawnedAvatar.gameObject.SetActive(true);
                    });
                }
            }
        }

        public void Initialize()
        {
            // The screen component sits on the spawned root and the avatar on it or below it.
            // OnDisable destroys that root, so after a disable/enable cycle spawnedAvatar compares
            // equal to null and a fresh prefab is made. The else branch covers repeated Initialize
            // calls while the screen is still alive.
            if (spawnedAvatar == null)
            {
                GameObject obj = Instantiate(avatarPrefab);
                screenComponent = obj.GetComponent<AvatarScreenComponent>();
				screenComponent.SetPointMode(bodyMode);
                spawnedAvatar = obj.GetComponentInChildren<CharacterAvatar>();
                spawnedAvatar.SetAvatarOwner(this);
            }
            else 
            {
				spawnedAvatar.gameObject.SetActive(true);
                screenComponent.SetPointMode(bodyMode);
                screenComponent.ResetPivot();
			}

            CharacterEquippedSlots slots = overrideCharacterAvatar != null ? overrideCharacterAvatar.EquippedSlots : PlayerCharacter.instance.equippedItems;
            // Copying keeps hover previews off the source slots, and a null source gives an empty
            // set.
            equippedSlots = slots == null ? new CharacterEquippedSlots() : slots.Copy(false);

            spawnedAvatar.Initiate();

            spawnedAvatar.ScheduleRefreshSkinnedMeshes();
            spawnedAvatar.ScheduleRefreshClothing();

            if (PlayerCharacter.instance != null)
            {
                // This is paired with the unsubscribe in OnDisable.
                PlayerCharacter.instance.OnEquipRefresh += OnEquipRefresh;
            }

            screenComponent.UpdateEyesPosition(spawnedAvatar.FindBone("eyes")?.position ?? screenComponent.transform.position);
            screenComponent.ResetCameraPoint();

            // Eye and camera placement is repeated once on the next Update, not only from the
            // positions read now.
            needToUpdatePosition = true;
        }

        private void Update()
        {
            if(needToUpdatePosition)
            {
                screenComponent.UpdateEyesPosition(spawnedAvatar.FindBone("eyes")?.position ?? screenComponent.transform.position);
                screenComponent.ResetCameraPoint();
                needToUpdatePosition = false;
            }

            // While the button stays held, the drag uses the movement since last frame. Moving
            // right 10 px gives delta.x = -10, so the point orbits +10 × dragRotationSensitivity
            // degrees around world up. Moving up 10 px gives yDelta = -10 ×
            // dragTranslationSensitivity, which lowers the point.
            if (detectedMouseDown)
            {
                if (!Input.GetMouseButton(0))
                {
                    detectedMouseDown = false;
                }
                else
                {
                    Vector2 delta = lastMousePosition - Vector3ToVector2(Input.mousePosition);
                    float xDelta = -delta.x * dragRotationSensitivity;
                    float yDelta = delta.y * dragTranslationSensitivity;

                    if (screenComponent?.CameraPoint != null)
                    {
                        screenComponent.CameraPoint.transform.RotateAround(screenComponent.transform.position, Vector3.up, xDelta);
                        screenComponent.CameraPoint.transform.position += new Vector3(0, yDelta, 0);
                    }
                }
                // Recording the position each frame makes every drag step relative to the previous
                // frame, not to the press point.
                lastMousePosition = Vector3ToVector2(Input.mousePosition);
            }

            // Scrolling and starting a drag count only over interactionRectTransform; a drag
            // already started continues outside it until release.
            if (RectTransformUtility.RectangleContainsScreenPoint(interactionRectTransform, Input.mousePosition))
            {
                if (Input.mouseScrollDelta != Vector2.zero)
                {
                    float zDelta = Input.mouseScrollDelta.y * scrollSensitivity;
                    if (screenComponent?.CameraPoint != null)
                    {
                        // Positive scroll moves the point along its own forward; a scroll of 1 at
                        // sensitivity 0.5 moves it 0.5 units.
                        screenComponent.CameraPoint.transform.position += screenComponent.CameraPoint.transform.forward * zDelta;
                    }
                }

                // Starts a drag on the press frame, or re-records the position while a drag is
                // already running.
                if ((Input.GetMouseButtonDown(0) && !detectedMouseDown) || (Input.GetMouseButton(0) && detectedMouseDown))
                {
                    detectedMouseDown = true;
                    lastMousePosition = Vector3ToVector2(Input.mousePosition);
                }
            }
        }

        public void OnDisable()
        {
            if (screenComponent != null)
            {
                Destroy(screenComponent.gameObject);
                screenComponent = null;
            }

            if (PlayerCharacter.instance != null)
            {
                PlayerCharacter.instance.OnEquipRefresh -= OnEquipRefresh;
            }
        }

        public void OnDestroy()
        {
            if (spawnedAvatar != null)
            {
                Destroy(spawnedAvatar.gameObject);
            }
        }

        /// <summary>
        /// Previews a hovered equip item by placing it into its empty slots in the local copy.
        /// Non-equip items and items already in the copy are ignored.
        /// </summary>
        private void OnItemHoverStart(InventorySlotUI slot)
        {
            if (slot.item is not EquipItem item)
            {
                return;
            }

            if (equippedSlots.GetAllItems().Contains(item))
            {
                return;
            }

            equippedSlots.SetItem(item.GetEmptySlotList(), item);

            if (spawnedAvatar != null)
            {
                spawnedAvatar.ScheduleRefreshClothing();
            }
        }

        /// <summary>
        /// Ending a hover drops any preview by recopying real equipment.
        /// </summary>
        private void OnItemHoverStop(InventorySlotUI slot)
        {
            OnEquipRefresh();
        }

        private void OnEquipRefresh()
        {
            // The copy is taken from the player's equipped items, even when an override is set.
            equippedSlots = PlayerCharacter.instance.equippedItems.Copy(false);

            if (spawnedAvatar != null)
            {
                spawnedAvatar.ScheduleRefreshClothing();
            }
        }

        /// <summary>
        /// Only x and y are kept; mouse positions are compared in screen pixels.
        /// </summary>
        private Vector2 Vector3ToVector2(Vector3 vector3)
        {
            return new Vector2(vector3.x, vector3.y);
        }
    }
}
