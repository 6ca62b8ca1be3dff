/*
 * Base movement and camera controller, kept as a ScriptableObject asset and bound to one
 * PlayerCharacter by Init. Update and FixedUpdate are plain methods here, since a ScriptableObject
 * gets no engine callbacks, so the caller must drive them. Update handles zoom, double-tap dodging
 * and mouse look; FixedUpdate handles movement, and both are skipped while loading or while input
 * is disabled. Subclasses replace UpdateMovement, RotateView, GetMoveDirection and the gravity
 * multiplier to make other modes. OnSwitch and OnSwitchOff form a pair that subscribes and
 * unsubscribes the load-screen handlers and the pivot callback.
 */
using UnityEngine;
using Animancer;
using Garrato.Utility;
using Garrato.Animation;
using Garrato.AI;

namespace Garrato
{
    [CreateAssetMenu(menuName = "Garrato/Player Controller/Player Controller")]
    public class PlayerController : ScriptableObject
    {
        /// <summary>
        /// Looked up through the player's camera controller on every access, so it follows
        /// whichever pivot is current; it needs Init to have run first.
        /// </summary>
        public Transform CameraPivot
        {
            get
            {
                return player.cameraController.CurrentCameraPivot;
            }
        }
        public bool IsMoving { get; protected set; }

        [SerializeField]
        public bool enableZoom;
        [SerializeField]
        public bool enableCrouching;
        [SerializeField]
        public bool enablingJumpingAndFalling;
        [SerializeField]
        public bool enableFallDamage;
        [SerializeField]
        public bool disallowUnsheathing;

        [SerializeField]
        public float backMultiplier = .5f;

        /// <summary>
        /// Set from outside and cleared only in the base UpdateMovement when the navigator is
        /// grounded, so a request made in the air stays pending until landing.
        /// </summary>
        [System.NonSerialized]
        public bool jump;
        /// <summary>
        /// Toggled by the load-screen handlers subscribed in OnSwitch; while it is true, Update and
        /// FixedUpdate return at once.
        /// </summary>
        [System.NonSerialized]
        public bool loadMode;
        [System.NonSerialized]
        public bool inputDisabled;
        /// <summary>
        /// When true, RotateView turns only the camera pivot and leaves the body where it is.
        /// </summary>
        [System.NonSerialized]
        public bool fullPivotMode;
        /// <summary>
        /// Rewritten on every movement step; under backward slowing it is false when the player
        /// stands still or moves straight back.
        /// </summary>
        [System.NonSerialized]
        public bool isTryingToNotMoveBackwards;

        /// <summary>
        /// Kept between steps. The base movement writes only x and z, and FixedUpdate zeroes y on
        /// the step the navigator lands.
        /// </summary>
        protected Vector3 moveDelta = Vector3.zero;

        /// <summary>
        /// The last movement axis read by GetInput, limited to length 1; subclasses' RotateView
        /// reads it between fixed steps.
        /// </summary>
        protected Vector2 input;

        protected PlayerCharacter player;

        protected bool isWalking;
        /// <summary>
        /// Times of the last single A or D press, used to spot a double tap. Both are reset to 0
        /// after a dodge, so a third tap starts a new pair.
        /// </summary>
        private float lastADoubleClick;
        private float lastDDoubleClick;

        protected bool firstPerson;

        /// <summary>
        /// Grounded state from the previous fixed step, used to detect the moment of landing.
        /// </summary>
        private bool previouslyGrounded;
       
        protected Navigator Navigator
        {
            get
            {
                return player.Navigator;
            }
        }

        /// <summary>
        /// Finds the AnimationUpdator on the avatar's animator object the first time, adds one if
        /// there is none, and caches it.
        /// </summary>
        protected AnimationUpdator AnimationUpdator
        {
            get {
                if (animationUpdator == null)
                {
                    animationUpdator = player.avatar.characterAnimator.gameObject.GetComponent<AnimationUpdator>();
                    if (animationUpdator == null)
                        animationUpdator = player.avatar.characterAnimator.gameObject.AddComponent<AnimationUpdator>();
                }
                return animationUpdator;
            }
        }

        private AnimationUpdator animationUpdator;

        /// <summary>
        /// Must run before any other member, because nearly all of them go through player.
        /// </summary>
        public virtual void Init(PlayerCharacter player, bool firstPerson)
        {
            this.player = player;
            this.firstPerson = firstPerson;
            player.inputManager.mouseLook.Init(player.Transform, CameraPivot);
        }
        public void EnableInput()
        {
            inputDisabled = false;
        }
        public void DisableInput()
        {
            inputDisabled = true;
        }

        protected virtual void UpdateCameraPivotPosition()
        {

        }

        /// <summary>
        /// Gravity scale 1 by default; the flying and ladder modes return 0.
        /// </summary>
        public virtual float GetGravityMultiplier()
        {
            return 1;
        }

        public virtual void OnAim()
        {
        }

        public virtual void OnAimEnd()
        {
        }

        public void EnableFullPivotRot()
        {
            fullPivotMode = true;
        }

        public void DisableFullPivotRot()
        {
            fullPivotMode = false;
        }

        /// <summary>
        /// Must be balanced by OnSwitchOff. C# events accept duplicate handlers, so calling this
        /// twice without switching off subscribes the load handlers twice.
        /// </summary>
        public virtual void OnSwitch()
        {
            GarratoGame.OnLoadScreenEnable += OnLoadStart;
            GarratoGame.OnLoadScreenDisable += OnLoadEnd;
            AnimationUpdator.Register(UpdateCameraPivotPosition, 1000);
        }

        /// <summary>
        /// Keeps only the body's yaw for the pivot, dropping pitch and roll, then re-syncs mouse
        /// look with the body.
        /// </summary>
        public virtual void ResetView()
        {
            CameraPivot.rotation = Quaternion.Euler(0, player.transform.rotation.eulerAngles.y, 0);
            player.inputManager.mouseLook.InitCharacter(player.Transform);
        }
        /// <summary>
        /// Resets the camera's local rotation and turns zoom off, so the next controller starts
        /// from a neutral view.
        /// </summary>
        public virtual void OnSwitchOff()
        {
            CameraManager.CurrentCamera.transform.localRotation = Quaternion.Euler(0, 0, 0);
            DisableFullPivotRot();
            GarratoGame.OnLoadScreenEnable -= OnLoadStart;
            GarratoGame.OnLoadScreenDisable -= OnLoadEnd;
            AnimationUpdator.Unregister(UpdateCameraPivotPosition);
            SetCurrentCameraZoom(false);
        }

        protected void OnLoadStart()
        {
            loadMode = true;
        }

        protected void OnLoadEnd()
        {
            loadMode = false;
        }

        public void FixedUpdate()
        {
            if (player == null || Navigator == null) return;

            if (loadMode || inputDisabled) return;

            // On the first step grounded after being airborne, leftover vertical motion is
            // dropped.
            if (!previouslyGrounded && Navigator.IsGrounded)
            {
                moveDelta.y = 0;
            }

            previouslyGrounded = Navigator.IsGrounded;


            UpdateMovement();
        }


        public void Update()
        {
            if(player == null || Navigator == null) return;

            if (loadMode || inputDisabled) return;

            if (GarratoGame.instance.IsLoadingOrTimeStopped || GarratoGame.instance.isPaused) return;

            if (player.Dead) return;
            // Zooming
            if (enableZoom)
            {
                // Middle mouse button: zoom turns on when it is pressed and off when it is
                // released.
                if (Input.GetMouseButtonDown(2))
                {
                    SetCurrentCameraZoom(true);
                }
                if (Input.GetMouseButtonUp(2))
                {
                    SetCurrentCameraZoom(false);
                }
            }

            // Dodging
            UpdateDodging();

            // Camera rotation
            if (GarratoGame.instance.isMouseLocked)
            {
                UpdateSmoothing();
                RotateView();
            }
        }

        

        private void UpdateDodging()
        {
            if (player.dodgeAction == null) return;
            var span = 0;
            if (Input.GetKeyDown(KeyCode.A))
            {
                // A second A press within doubleClickSpeed seconds dodges left; otherwise the
                // press time is stored. With doubleClickSpeed 0.3 and a first press at 10.0, a
                // press at 10.2 passes because 10.3 > 10.2.
                if (lastADoubleClick + player.doubleClickSpeed > Time.time)
                {
                    span = 1;
                }
                else
                {
                    lastADoubleClick = Time.time;
                }
            }
            else if (Input.GetKeyDown(KeyCode.D))
            {
                // Reached only when A was not pressed this frame, so A wins if both keys go down
                // together.
                if (lastDDoubleClick + player.doubleClickSpeed > Time.time)
                {
                    span = 2;
                }
                else
                {
                    lastDDoubleClick = Time.time;
                }
            }

            if (span == 0) return;

            lastDDoubleClick = 0;
            lastADoubleClick = 0;
            // The dodge asset is copied so that setting the direction does not change the shared
            // asset.
            var action = Instantiate(player.dodgeAction);
            action.SetDirection(span == 1 ? DodgeAction.DodgeDirection.Left : DodgeAction.DodgeDirection.Right);
            player.ActionController.StartMainAction(action, false, false);
        }

        private void SetCurrentCameraZoom(bool zoom)
        {
            // Zoom is applied to the current camera and to each child camera that has
            // CameraSettings.
            if (CameraManager.CurrentCamera == null) return;

            var settings = CameraManager.CurrentCamera.GetComponent<CameraSettings>();
            if (settings != null)
                settings.SetEnableZoom(zoom);
            foreach (var cam in CameraManager.CurrentCameraChildren)
            {
                var setting = cam.GetComponent<CameraSettings>();
                if (setting != null)
                    setting.SetEnableZoom(zoom);
            }
        }

        protected virtual void GetMoveDirection(out Vector3 forward, out Vector3 right)
        {
            forward = Navigator.Transform.forward;
            right = Navigator.Transform.right;
        }

        protected virtual bool SlowBackwardsMovement()
        {
            return true;
        }

        protected virtual void UpdateMovement()
        {
            GetInput(out var curSpeed, out var nonForwardSpeed);
            GetMoveDirection(out var forward, out var right);

            // Backward input is scaled: with backMultiplier 0.5, an input.y of -1 becomes -0.5.
            if(input.y < 0 && SlowBackwardsMovement())
                input.y *= backMultiplier;

            Vector3 desiredMove = forward * input.y + right * input.x;
            moveDelta.x = desiredMove.x * nonForwardSpeed;
            // Mathf.Lerp clamps t to [0,1]. With input.y at 0.5 or more, t is 1 and
            // nonForwardSpeed is used; at -0.5 or less, curSpeed is used.
            moveDelta.z = Mathf.Lerp(desiredMove.z * curSpeed, desiredMove.z * nonForwardSpeed, input.y + .5f);
            // Scaled by fixedDeltaTime because this runs from FixedUpdate.
            Navigator.Move(moveDelta * Time.fixedDeltaTime);

            // True for forward input, or for sideways input with no backward part. For example,
            // (1, 0) gives true and (0, -1) gives false.
            if (SlowBackwardsMovement())
                isTryingToNotMoveBackwards = (input.y > 0 || input.y >= 0 && input.x != 0);
            else
                isTryingToNotMoveBackwards = true;

            // The jump flag is consumed only on a grounded step, and it triggers the stats' jump
            // hook and an equipment shuffle along with the impulse.
            if (Navigator.IsGrounded && jump)
            {
                jump = false;
                Navigator.Jump(player.Stats.GetJumpSpeed());
                player.Stats.OnJump();
                player.PlayEquipmentShuffle(1);
            }


            IsMoving = desiredMove.magnitude > 0;
        }

        /// <summary>
        /// Both speeds come from the same stats call. Input longer than 1 is normalized, so a
        /// diagonal (1, 1) becomes about (0.707, 0.707). Any nonzero input marks the player as
        /// having tried to move.
        /// </summary>
        protected void GetInput(out float forwardSpeed, out float nonForwardSpeed)
        {
            input = InputManager.GetMovementAxis();
            forwardSpeed = player.Stats.GetMovementSpeed(true);
            nonForwardSpeed = player.Stats.GetMovementSpeed(true);
            // normalize input if it exceeds 1 in combined length:
            if (input.sqrMagnitude > 1)
            {
                input.Normalize();
            }

            if (input.magnitude > 0)
            {
                player.hasTriedMoving = true;
            }
        }


        /// <summary>
        /// In full pivot mode only the pivot turns; otherwise mouse look turns the navigator's body
        /// together with the pivot.
        /// </summary>
        protected virtual void RotateView()
        {
            if (fullPivotMode)
            {
                player.inputManager.mouseLook.LookRotation(CameraPivot, 1);
                return;
            }

            player.inputManager.mouseLook.LookRotation(Navigator.Transform, CameraPivot, 1);
        }

        private void UpdateSmoothing()
        {
            // Takes the current camera's smoothing value; 0 turns smoothing off, and any other
            // value turns it on and is used as the smoothing time.
            var smoothing = player.cameraController.currentCamera.GetComponent<CameraSettings>().GetSmoothing();
            player.inputManager.mouseLook.smooth = smoothing != 0 ? true : false;
            player.inputManager.mouseLook.smoothTime = smoothing;
        }

        public void SetRotation(Quaternion cameraRotation, Quaternion characterRotation)
        {
            player.inputManager.mouseLook.SetRotation(cameraRotation, characterRotation);
        }

        public virtual void SetRotation(Quaternion characterRotation)
        {
            player.transform.rotation = characterRotation;
            player.inputManager.mouseLook.SetRotation(characterRotation, characterRotation);
        }
    }
}
