/*
 * Camera controller for a demo character-selection scene. While nothing is selected, Update
 * raycasts from the mouse for non-player characters, and a click calls SelectCharacter.
 * SelectCharacter matches the character to a DemoPlayerPreset, spawns its info UI and sets a
 * camera pose in front of the character. GoBack, reached from that UI, restores the original pose.
 * Update eases the camera toward the current target pose and keeps depth-of-field focus on the
 * selected character's eyes, or on the last selected one after going back.
 */
using Garrato.Avatar;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace Garrato.Demo
{
    public class DemoMenuCamera : MonoBehaviour
    {
        [Header("Presets")]
        public List<DemoPlayerPreset> presets;

        [Header("Camera")]
        public float moveSpeed;
        public float rotSpeed;
        public float charPosDist;
        public Vector3 camOffset;
        public Vector3 rotOffset;

        public LayerMask layerMask;

        [Header("UI")]
        public Transform defaultScreen;

        public GameObject characterUIPrefab;

        [Header("Post Processing")]
        public Volume postProcessVolume;

        public float defaultFocusDistance;

        /// <summary>
        /// Taken from the post-process profile in Start. It is null when the volume or its
        /// DepthOfField override is missing, and every focus update checks for that.
        /// </summary>
        DepthOfField depthOfField;

        GameObject spawnedUIPrefab;

        CharacterBase hoveredCharacter;
        CharacterBase selectedCharacter;
        CharacterBase lastSelectedCharacter;
        DemoPlayerPreset selectedPreset;

        Vector3 startPosition;
        Quaternion startRotation;
        /// <summary>
        /// Stays false until the first selection, so the camera holds its scene placement until
        /// then.
        /// </summary>
        bool setStartPosition = false;
        float modMoveSide;
        float rotMoveSide;

        Vector3 targetPosition;
        Quaternion targetRotation;

        private void Start()
        {
            GarratoMaster.Instance.EnableShowcaseMode();

            // Setup depth of field
            if (postProcessVolume != null && postProcessVolume.profile.TryGet(out depthOfField))
            {
                depthOfField.focusDistance.Override(defaultFocusDistance);
            }

            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }

        void Update()
        {
            // Check for hovering over characters
            if (selectedCharacter == null)
            {
                var newChar = GetHoveredCharacter();
                if (newChar != hoveredCharacter)
                {
                    hoveredCharacter = newChar;
                }

                // Selection happens only on the frame the button goes down while a character is
                // under the cursor.
                if (Input.GetMouseButtonDown(0) && hoveredCharacter != null)
                {
                    SelectCharacter(newChar);
                }
            }

            // Move movecamera
            if (setStartPosition)
            {
                // Both steps are capped per second, by rotSpeed in degrees and moveSpeed in units,
                // so the camera glides steadily instead of jumping.
                transform.rotation = Quaternion.RotateTowards(transform.rotation, targetRotation, Time.deltaTime * rotSpeed);
                transform.position = Vector3.MoveTowards(transform.position, targetPosition, Time.deltaTime * moveSpeed);
            }

            // Depth of field
            if (selectedCharacter != null)
            {
                // selectedPreset is assigned together with selectedCharacter in SelectCharacter,
                // so it is set whenever this branch runs.
                if (selectedPreset.lookAtCamera)
                {
                    selectedCharacter.SetHeadLookat(CharacterAvatar.LookAtMode.head, transform.position);
                }

                if (depthOfField != null)
                {
                    // Focus follows the live distance to the eyes, so it stays sharp while the
                    // camera glides.
                    depthOfField.focusDistance.Override(Vector3.Distance(selectedCharacter.EyePosition, transform.position));
                }
            }
            else if (lastSelectedCharacter != null)
            {
                if (depthOfField != null)
                {
                    depthOfField.focusDistance.Override(Vector3.Distance(lastSelectedCharacter.EyePosition, transform.position));
                }
            }
        }

        void SelectCharacter(CharacterBase character)
        {
            DemoPlayerPreset selectedPreset = null;

            foreach (var preset in presets)
            {
                // Presets are matched on the grandparent of the character's data. A character with
                // no matching preset is ignored and stays unselected.
                if (preset.characterData == character.characterData.parent.parent)
                {
                    selectedPreset = preset;
                    break;
                }
            }

            if (selectedPreset == null)
            {
                return;
            }

            // Set start position of camera
            if (!setStartPosition)
            {
                // Only the first selection records the starting pose. Later selections reuse it,
                // so GoBack always returns to the scene's original camera.
                startPosition = targetPosition = transform.position;
                startRotation = targetRotation = transform.rotation;
                setStartPosition = true;
            }

            this.selectedPreset = selectedPreset;
            this.selectedCharacter = character;

            // Setup character
            selectedCharacter.CurrentItemHandStateHandler.UnSheath();
            selectedCharacter.avatar.SetExpression(this.selectedPreset.expression);

            defaultScreen.gameObject.SetActive(false);
            spawnedUIPrefab = Instantiate(characterUIPrefab);
            spawnedUIPrefab.GetComponentInChildren<DemoMenuCharacterUI>().SetPreset(selectedPreset, character, this);


            // Setup positions
            Quaternion rot = character.transform.rotation;
            Vector3 eulerRot = rot.eulerAngles;

            // Adding 180 to the character's yaw turns the camera to face back at the character.
            eulerRot = new(eulerRot.x, eulerRot.y + 180, eulerRot.z);

            targetRotation = Quaternion.Euler(eulerRot + rotOffset);
            // Example: a character at the origin facing +Z with eyes at (0, 1.6, 0), charPosDist 2
            // and zero offsets gives a target of (0, 1.6, 2), looking along -Z at the face.
            targetPosition = character.transform.forward * charPosDist + character.EyePosition + camOffset;
        }

        /// <summary>
        /// Undoes what SelectCharacter set up (expression, unsheathed item, info UI) plus the head
        /// look-at, then aims the camera back at the recorded start pose. It expects a character to
        /// be selected.
        /// </summary>
        public void GoBack()
        {
            selectedCharacter.avatar.SetExpression(ExpressionAnimator.Expression.idle);
            selectedCharacter.DisableHeadLookat();
            selectedCharacter.CurrentItemHandStateHandler.Sheath();

            defaultScreen.gameObject.SetActive(true);
            Destroy(spawnedUIPrefab);

            targetPosition = startPosition;
            targetRotation = startRotation;
            // Kept so that Update can go on focusing on this character while the camera returns.
            lastSelectedCharacter = selectedCharacter;
            selectedCharacter = null;
        }

        CharacterBase GetHoveredCharacter()
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

            if (Physics.Raycast(ray, out var hitInfo, Mathf.Infinity, layerMask))
            {
                // A collider on the layer mask counts only if a NonPlayerCharacter sits on its
                // object or a parent; other hits return null.
                var nonPlayerCharacter = hitInfo.collider.gameObject.GetComponentInParent<NonPlayerCharacter>();
                if (nonPlayerCharacter != null)
                {
                    return nonPlayerCharacter;
                }
            }

            return null;
        }
    }
}
