/*
 * Detached fly camera. Enable makes this object's camera current, installs a new mouse look and
 * takes input from the player, while Disable restores the stored camera and player input. Each
 * frame Update reapplies smoothing, handles input by pause state and applies the follow mode.
 * While unpaused, one key toggles player control, another cycles follow modes None, MoveTowards,
 * RotateTowards, and Shift with number keys sets a tool timescale. Looking and flying only work
 * while player input is off and no follow mode is set.
 */
using Garrato.UI;
using Garrato.Utility;
using UnityEngine;

namespace Garrato
{
    [ScanClassForReload()]
    public class FreeCamera : MonoBehaviour
    {
        private const string FollowInput = "followmode";
        private const string ToggleInputInput = "rest";
        [ClearOnReload]
        public static bool IsActive;

        public float moveSpeed;
        public float fastMoveSpeed;

        private Camera freeCam;
        private Vector3 moveDir = Vector3.zero;
        private Vector2 input;
        private MouseLook mouseLook;

        private Camera oldCamera;
        
        /// <summary>
        /// True while the player character's input is taken and the camera can fly; gates both
        /// mouse look and movement.
        /// </summary>
        private bool disablePlayerInput;
        
        private enum FollowPlayerMode
        {
            None,
            MoveTowards,
            RotateTowards
        }
        private FollowPlayerMode followPlayerMode;
        /// <summary>
        /// Camera position minus player position, captured when MoveTowards starts, so the camera
        /// keeps that offset as the player moves.
        /// </summary>
        private Vector3 followPlayerOffset;
        /// <summary>
        /// Degrees per unscaled second, so RotateTowards keeps turning even when the tool timescale
        /// is zero.
        /// </summary>
        public static float cinematicFollowRotateSpeed = 100f;
        
        /// <summary>
        /// Must run before Update, which reads freeCam and mouseLook set here; the previous camera
        /// is stored for Disable.
        /// </summary>
        public void Enable()
        {
            IsActive = true;
            freeCam = GetComponent<Camera>();
            
            mouseLook = new MouseLook();
            mouseLook.ignoreTimescale = true;
            mouseLook.SetRotation(transform.rotation);

            oldCamera = CameraManager.CurrentCamera;
            CameraManager.SetCurrentCamera(freeCam);
            CameraManager.SetCurrentMouseLook(mouseLook);
            
            disablePlayerInput = true;

            PlayerCharacter.instance.DisableInput();
        }

        /// <summary>
        /// Returns control to the player whatever the current toggle state is.
        /// </summary>
        public void Disable()
        {
            IsActive = false;
            CameraManager.SetCurrentCamera(oldCamera);
            
            PlayerCharacter.instance.EnableInput();
        }

        private void Update()
        {
            var camSettings = freeCam.GetComponent<CameraSettings>();
            var smoothing = camSettings.GetSmoothing();
            // A smoothing of zero turns smoothing off; any other value is used as the smoothing
            // time.
            mouseLook.smooth = smoothing != 0;
            mouseLook.smoothTime = smoothing;
            
            if (GarratoGame.instance.isPaused)
            {
                // While paused only escape is handled, so flying, toggles and timescale keys do
                // nothing.
                InputPaused();
            }
            else
            {
                InputUnPaused();
            }

            if (followPlayerMode == FollowPlayerMode.MoveTowards)
            {
                // Only position follows; rotation stays put because HandleMouseInput returns early
                // in any follow mode.
                transform.position = PlayerCharacter.instance.transform.position + followPlayerOffset;
            }
            else if (followPlayerMode == FollowPlayerMode.RotateTowards)
            {
                var vectorToPlayer = PlayerCharacter.instance.EyePosition - transform.position;
                // Position stays fixed while the view turns toward the player's eyes; at 100
                // degrees per second and 0.02 s per frame it turns at most 2 degrees that frame.
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(vectorToPlayer), cinematicFollowRotateSpeed * Time.unscaledDeltaTime);
            }
        }

        private void InputPaused()
        {
            // Escape closes the top UI layer only if that layer allows it.
            if (InputManager.GetKeyDown("menuEscape") && GarratoGame.instance.gameUI.CurrentLayer.AllowEscape())
            {
                GarratoGame.instance.gameUI.CurrentLayer.CloseLayer();
            }
        }

        private void InputUnPaused()
        {
            // Looking and flying need a locked mouse.
            if (GarratoGame.instance.isMouseLocked)
            {
                HandleMouseInput(1);
                HandleMovement();
            }
            
            if (InputManager.GetKeyDown(ToggleInputInput))
            {
                disablePlayerInput = !disablePlayerInput;
                
                if (disablePlayerInput)
                {
                    // Taking player input away again also drops any follow mode, returning to free
                    // flight.
                    followPlayerMode = FollowPlayerMode.None;
                    PlayerCharacter.instance.DisableInput();
                }
                else
                {
                    PlayerCharacter.instance.EnableInput();
                }
            }

            if (InputManager.GetKeyDown(FollowInput))
            {
                if (disablePlayerInput)
                {
                    // Gives the player control without clearing disablePlayerInput, so after
                    // cycling back to None the camera flies and the player moves at once.
                    PlayerCharacter.instance.EnableInput();
                }

                switch (followPlayerMode)
                {
                    case FollowPlayerMode.None:
                        followPlayerMode = FollowPlayerMode.MoveTowards;
                        break;
                    case FollowPlayerMode.MoveTowards:
                        followPlayerMode = FollowPlayerMode.RotateTowards;
                        break;
                    case FollowPlayerMode.RotateTowards:
                        followPlayerMode = FollowPlayerMode.None;
                        break;
                }

                MessagingSystem.SendLegacyMessage(new GenericMessage
                {
                    content = string.Format($"Set Follow Mode to {followPlayerMode}")
                });

                if (followPlayerMode == FollowPlayerMode.MoveTowards)
                {
                    // Offset is taken only on entering MoveTowards, from the camera's position at
                    // that moment.
                    followPlayerOffset = transform.position - PlayerCharacter.instance.transform.position;
                }
            }

            // Shift with 1 to 5 sets 0, 0.1, 0.25, 0.5 or 0.75; 6 or 0 sets 1.
            if(Input.GetKey(KeyCode.LeftShift))
            {
                if(Input.GetKeyDown(KeyCode.Alpha1))
                {
                    GarratoGame.instance.SetToolTimescale(0.0f);
                }
                if(Input.GetKeyDown(KeyCode.Alpha2))
                {
                    GarratoGame.instance.SetToolTimescale(0.1f);
                }
                if(Input.GetKeyDown(KeyCode.Alpha3))
                {
                    GarratoGame.instance.SetToolTimescale(0.25f);
                }
                if(Input.GetKeyDown(KeyCode.Alpha4))
                {
                    GarratoGame.instance.SetToolTimescale(0.5f);
                }
                if(Input.GetKeyDown(KeyCode.Alpha5))
                {
                    GarratoGame.instance.SetToolTimescale(0.75f);
                }
                if(Input.GetKeyDown(KeyCode.Alpha6) || Input.GetKeyDown(KeyCode.Alpha0))
                {
                    GarratoGame.instance.SetToolTimescale(1.0f);
                }
            }
        }

        /// <summary>
        /// Scales both normal and fast speed.
        /// </summary>
        public float SpeedMultiplier
        {
            get;
            set;
        } = 1;

        public void HandleMouseInput(float sensitivityMultiplier = 1)
        {
            // Free flight only: player input off and no follow mode.
            if (!disablePlayerInput || followPlayerMode != FollowPlayerMode.None)
            {
                return;
            }
            
            mouseLook.LookRotation(transform, sensitivityMultiplier);
        }

        public void HandleMovement()
        {
            if (!disablePlayerInput || followPlayerMode != FollowPlayerMode.None)
            {
                return;
            }
            
            // Fills the input field and picks normal or fast speed.
            GetInput(out var speed);

            // Local direction, built from camera axes so forward follows where the camera looks.
            var moveDir = transform.forward * input.y + transform.right * input.x;
            
            if (InputManager.IsKeyDown("jump"))
            {
                moveDir += Vector3.up;
            }

            if (InputManager.IsKeyDown("crouch"))
            {
                moveDir -= Vector3.up;
            }
            
            // Speed is units per frame, not scaled by time, so flying also works at timescale
            // zero; vertical is added after normalizing, so forward plus jump has length about
            // 1.41.
            transform.position += moveDir * speed;
        }


        protected void GetInput(out float speed)
        {
            input = InputManager.GetMovementAxis();
            
            if (InputManager.IsKeyDown("run"))
            {
                speed = fastMoveSpeed * SpeedMultiplier;
            }
            else
            {
                speed = moveSpeed *  SpeedMultiplier;
            }

            // Only input longer than 1 is normalized: (1, 1) becomes about (0.71, 0.71), while
            // partial analog input keeps its length.
            if (input.sqrMagnitude > 1)
            {
                input.Normalize();
            }
        }
    }
}
