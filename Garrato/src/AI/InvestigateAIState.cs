/*
 * Makes a non-player character investigate a position and character that the blackboard marks as
 * detected. On entry it announces the investigation, registers with the investigated character's
 * enemy tracker, and sets the shared targetter to be aware with this state's visibility threshold.
 * Any enemy the targetter picks during the state is written to "targetEnemy". Each Update first
 * turns the character toward "detectedPosition", then walks there. It clears "detected" when the
 * character arrives after minimumTime, or when giveUpDelay runs out. OnLeave reverses the
 * targetter and tracker changes and plays a success or failure line depending on whether an enemy
 * was found.
 */
using Garrato;
using Garrato.AI;
using Garrato.Avatar;
using Garrato.Reflection;
using UnityEngine;

namespace Garrato.AI
{
    [CreateAssetMenu(menuName = "Garrato/AI/States/Investigate")]
    public class InvestigateAIState : AIState
    {
        [Header("Vision")]
        [SerializeField] private float minimumDistance = 2.0f;
        [SerializeField] private float enemyVisionRequirement = 0.2f;
        public float rotationCloseValue = 0.2f;
        [Header("Speeds")]
        public float initialRotateSpeed;
        [Header("Timer")]
        public float giveUpDelay = 15f;
        /// <summary>
        /// How long the targetter stays frozen after giving up, through the blackboard "giveup"
        /// value.
        /// </summary>
        public float giveUpTime = 10f;
        /// <summary>
        /// The investigation cannot end by arrival before this many seconds have passed.
        /// </summary>
        public float minimumTime = 5f;
        [SerializeField, Header("Yell")] private CharacterAIUtility.YellState yell;
        private bool completedRotation;
        /// <summary>
        /// Destination last sent to the navigator; it is compared with the blackboard so that
        /// arrival counts only for the current detected position.
        /// </summary>
        private Vector3 targetPosition;
        private bool hasBegunInvestigation;
        
        private CharacterBase[] charBuffer = new CharacterBase[GarratoGame.maxCharacters];
        private CharacterBase investigatedCharacter;
        /// <summary>
        /// The targetter's threshold before entry, restored on leave.
        /// </summary>
        private float originalVisionRequirement;
        private float startTime;

        public override void OnEnter()
        {
            hasBegunInvestigation = false;
            completedRotation = false;
            Character.IsBusy = true;

            //Play investigate audio
            Character.avatar.SetExpression(ExpressionAnimator.Expression.angry, false);
            Character.StartWalk();
            Character.Voice.PlayVoice(CharacterVoices.CharacterVoice.investigateStart, true, -1f);
        
            investigatedCharacter = Blackboard.GetValue<CharacterBase>("detectedSecretCharacter");
            // Passing null as the old character only registers the new one with its enemy tracker.
            OnInvestigatedCharacterChange(investigatedCharacter, null);
        
            // The target is cleared before subscribing and recalculating. As a result, an enemy
            // found by the immediate recalculation is reported and stored in "targetEnemy" even if
            // it was already targeted.
            Character.aiController.Targetter.ClearTarget();
            Character.aiController.Targetter.OnTargetChange += OnTargetChange;
            originalVisionRequirement = Character.aiController.Targetter.enemyVisibilityRequirement;
            Character.aiController.Targetter.enemyVisibilityRequirement = enemyVisionRequirement;
            Character.aiController.Targetter.isAware = true;

            Character.aiController.Targetter.RecalculateTarget();
        
            //Remember start time to know how long investigation has taken
            startTime = Time.time;
        }

        public override void OnLeave(bool destroyed)
        {
            // On quit, reload or destruction, the cleanup below is skipped.
            if (WorldSingletonManager.IsQuittingOrReloading || destroyed)
                return;

            //Remove investigation
            Blackboard.SetValue("detected", false);
            if (Character.Navigator != null)
            {
                Character.Navigator.IsStopped = true;
            }
            
            // Read from the blackboard, where OnTargetChange stores it; OnTargetChange never
            // writes null there.
            var target = Blackboard.GetValue<CharacterBase>("targetEnemy");
            
            //Remove character visibility bonus for enemy
            if (!Character.characterData.Race.disableEnemyVisibility.Get())
            {
                if (target != null)
                {
                    target.EnemyTracker.OnEnemyStopInvestigate(Character);
                }
            }

            if (investigatedCharacter != null)
            {
                investigatedCharacter.EnemyTracker.OnEnemyStopInvestigate(Character);
            }

            //Sheathe their weapons if not hostile to anyone
            if (target == null)
                Character.ForceSheathAllHandItems();

            //Play voice lines for state change
            if (target != null)
                Character.Voice.PlayVoice(CharacterVoices.CharacterVoice.investigateSuccess, false, -1f);
            else
                Character.Voice.PlayVoice(CharacterVoices.CharacterVoice.investigateFailure, false, -1f);

            Character.aiController.Targetter.OnTargetChange -= OnTargetChange;
            
            // Restored only if nothing else changed the threshold meanwhile, so a later override
            // is not undone.
            if (Character.aiController.Targetter.enemyVisibilityRequirement == enemyVisionRequirement)
                Character.aiController.Targetter.enemyVisibilityRequirement = originalVisionRequirement;
            
            Character.aiController.Targetter.isAware = false;
        }

        /// <summary>
        /// Moves the enemy-tracker registration from the old investigated character to the new one,
        /// unless the race disables enemy visibility.
        /// </summary>
        private void OnInvestigatedCharacterChange(CharacterBase newTarget, CharacterBase oldTarget)
        {
            if (!Character.characterData.Race.disableEnemyVisibility.Get())
            {
                if (oldTarget != null)
                {
                    oldTarget.EnemyTracker.OnEnemyStopInvestigate(Character);
                }
                if (newTarget != null)
                {
                    newTarget.EnemyTracker.OnEnemyInvestigate(Character);
                }
            }
        }
        
        private void OnTargetChange(CharacterBase newTarget, CharacterBase oldTarget)
        {
            if (newTarget != null)
            {
                Blackboard.SetValue("targetEnemy", newTarget);
            }

            // The old target is told the investigation stopped regardless of the race setting,
            // unlike in OnInvestigatedCharacterChange.
            if (oldTarget != null)
            {
                oldTarget.EnemyTracker.OnEnemyStopInvestigate(Character);
            }
        }

        public override void DrawStateGizmos()
        {
            Drawing.Draw.ingame.Label2D(Character.EyePosition, "Investigate", Color.yellow);
        }

        public override void DrawDearDebugger()
        {
            if (Character.Navigator != null)
            {
                ImGuiNET.ImGui.Text("Can Move:  " + (Character.Navigator != null && Character.Navigator.CanNavigate));
                ImGuiNET.ImGui.Text("Distance from detected position: " + Vector3.Distance(Blackboard.GetValue<Vector3>("detectedPosition"), Character.transform.position));
            }
            ImGuiNET.ImGui.Text("Completed rotation: " + completedRotation);
            ImGuiNET.ImGui.Text("Begun movement: " + hasBegunInvestigation);
        }

        public override void DrawGizmos()
        {
            Drawing.Draw.ingame.Line(Blackboard.GetValue<Vector3>("detectedPosition"), Character.transform.position, Color.red);
            Drawing.Draw.ingame.WireSphere(Blackboard.GetValue<Vector3>("detectedPosition"), 0.1f, Color.red);
        }

        public override void Update()
        {
            //if search time expires, push back towards idle and idle can decide what to do
            if (giveUpDelay > 0 && Time.time > startTime + giveUpDelay)
            {
                // Example: if the state is entered at t=100 with giveUpDelay 15 and giveUpTime 10,
                // this runs on the first Update after t=115 and freezes the targetter until about
                // t=125. A giveUpDelay of 0 or less disables giving up.
                completedRotation = false;
                Blackboard.SetValue("detected", false);
                Blackboard.SetValue("giveup", Time.time + giveUpTime);
                return;
            }

            // Updated every frame with the investigated character, which may be null.
            yell.Update(Character, investigatedCharacter);

            //If the player ducked out of sight, then proceed to search this position anyway
            InvestigateLocation("detectedPosition");

            // Track changes of the investigated character
            if (Blackboard.GetValue<CharacterBase>("detectedSecretCharacter") != investigatedCharacter)
            {
                var previousCharacter = investigatedCharacter;
                investigatedCharacter = Blackboard.GetValue<CharacterBase>("detectedSecretCharacter");
                // Keeps enemy-tracker registrations in step when "detectedSecretCharacter" is
                // rewritten during the investigation.
                OnInvestigatedCharacterChange(investigatedCharacter, previousCharacter);
            }
        }

        // Sends investigation character to a specific location.
        private void InvestigateLocation(string locationKey)
        {
            // Without a usable navigator the character neither turns nor walks nor finishes by
            // arrival; only the give-up timer can end the investigation.
            if (Character.Navigator == null || !Character.Navigator.CanNavigate)
                return;

            // Get the target position from the blackboard
            Vector3 targetPos = Blackboard.GetValue<Vector3>(locationKey);

            // Finish the investigation once the character is near the target and the minimum time has passed
            if (hasBegunInvestigation && Character.Navigator.RemainingDistance <= minimumDistance && targetPosition == targetPos && startTime + minimumTime < Time.time)
            {
                // Unity's Vector3 equality is approximate, so tiny float differences still count
                // as the same position; reaching an earlier destination does not finish the
                // investigation.
                completedRotation = false;
                Blackboard.SetValue("detected", false);
                return;
            }

            // Make character face the target position
            if (!completedRotation)
            {
                // The helper does the turning and returns true when it is done; until then the
                // navigator's own rotation stays off.
                completedRotation = CharacterAIUtility.TurnTowardsTarget(Character, targetPos, initialRotateSpeed, rotationCloseValue);
                Character.Navigator.UpdateRotation = false;
            }
            else
            {
                // Runs every Update after the turn, so the destination follows any new
                // "detectedPosition".
                Character.Navigator.UpdateRotation = true;
                Character.Navigator.IsStopped = false;
                targetPosition = targetPos;
                Character.Navigator.SetDestination(targetPos);
                hasBegunInvestigation = true;
                //Wait for navigation to finish
            }
        }
    }
}
