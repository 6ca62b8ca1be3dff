/*
 * Drives an NPC away from its current target and makes it cower once it is out of reach. OnEnter
 * marks the controller as fleeing, starts a sprint, sheathes held items and subscribes to target
 * changes, which keep targetEnemy current. OnLeave unsubscribes and, unless the object is being
 * destroyed, undoes those settings. With no target, Update cowers until waitTimeTillComplete
 * clears the blackboard's "targetEnemy". With a target, it updates the yell, clears
 * "lowHealthFlee" once health recovers and calls Flee at most once per fleeDelay, then chooses
 * between looking at the enemy and cowering.
 */
using Garrato.AI;
using ImGuiNET;
using RG.ImGui;
using UnityEngine;

namespace Garrato.Behavior
{
    [CreateAssetMenu(menuName = "Garrato/AI/States/Flee")]
    public class FleeAIState : AIState
    {
        /// <summary>
        /// Flee rejects any sampled point that is not farther than this from the character, so a
        /// short hop ends in a cower instead.
        /// </summary>
        [SerializeField] float minimumRunDistance = 10;
        [Header("Flee")] [SerializeField, Tooltip("Distance the npc will target towards")] float fleeForwardDistance;
        [SerializeField, Tooltip("The distance the npc will try to keep between their attacker")] float minimumDistanceFromEnemy;

        [SerializeField, Tooltip("The time until the character will no longer be fleeing")]
        float waitTimeTillComplete;


        [SerializeField, Tooltip("Delay between flee point checks")]
        float fleeDelay;

        [SerializeField] private float cowerTurnRotateSpeed = 20f;
        [SerializeField] bool turnWhenCowering;
        [SerializeField] bool swapCowerWhenNoPath;
        /// <summary>
        /// Multiplied by Time.deltaTime in Update, so it acts as a rate per second rather than per
        /// frame.
        /// </summary>
        [SerializeField] float chanceToRun = 0.3f;

        [Header("Sight")] 
        [SerializeField] float sightDelay;
        
        [Header("Yell")]
        [SerializeField] CharacterAIUtility.YellState yell;


        CharacterBase targetEnemy;
        
        float visualAISignalTime = -1;
        CharacterBase[] charBuffer = new CharacterBase[GarratoGame.maxCharacters];
        float sightDelayTime;
        float fleeDelayTime;

        bool isIdling;
        /// <summary>
        /// Latches once the enemy is beyond minimumDistanceFromEnemy and stays set until Update
        /// sees the navigator moving. A character whose enemy closes back inside that distance
        /// keeps cowering until the random roll sends it running.
        /// </summary>
        bool isFarEnough;
        float idleDelayTime;

        public override void OnEnter()
        {
            Character.aiController.isFleeing = true;
            Character.StartSprint();
            Character.ForceSheathAllHandItems();
            Character.aiController.Targetter.isAware = true;
            Character.IsBusy = true;
            // Removed in OnLeave on every path, including destruction, so the handler does not
            // stay attached after the state ends.
            Character.aiController.Targetter.OnTargetChange += OnTargetterChange;
            targetEnemy = Character.aiController.Targetter.CurrentTarget;
        }


        void OnTargetterChange(CharacterBase newTarget, CharacterBase oldTarget)
        {
            targetEnemy = newTarget;
            if (targetEnemy == null)
            {
                Character.avatar.DisableLookAt();
            }
        }

        /// <summary>
        /// When destroyed, only the unsubscribe runs and the character-side resets are skipped.
        /// </summary>
        public override void OnLeave(bool destroyed)
        {
            Character.aiController.Targetter.OnTargetChange -= OnTargetterChange;

            if (destroyed)
                return;
            
            Character.aiController.isFleeing = false;
            Character.aiController.Targetter.isAware = false;
            Character.IsBusy = false;
            Character.SetCowerState(false);
            Character.avatar.DisableLookAt();
        }

        public override void DrawStateGizmos()
        {
            Drawing.Draw.ingame.Label2D(Character.EyePosition, "Flee", Color.cyan);
        }

        public override void Update()
        {
            if(!Character.Navigator.CanNavigate)
                return;
            
            if (Time.time > sightDelayTime + sightDelay || sightDelayTime == -1)
            {
                sightDelayTime = Time.time;
            }

            if (targetEnemy == null)
            {
                if (!isIdling)
                {
                    isIdling = true;
                    Character.Navigator.IsStopped = true;
                    idleDelayTime = Time.time;
                    Character.SetCowerState(true);
                    Character.avatar.DisableLookAt();
                }
                else
                {
                    // Clearing "targetEnemy" on the blackboard ends the flee; the clear repeats
                    // each frame until the state is left.
                    if (Time.time > idleDelayTime + waitTimeTillComplete)
                    {
                        Blackboard.SetValue("targetEnemy", null);
                    }
                }
                return;
            }
            else
            {
                if (isIdling)
                {
                    Character.SetCowerState(false);
                    isIdling = false;
                }
            }

            
            yell.Update(Character, targetEnemy);

            // The threshold comes from a balance curve evaluated at the character's hero value.
            // Health above it turns the low-health flee flag off, and nothing here turns it on.
            var thresHold = RPGBalance.Instance.healthRunPercentageHero.Evaluate(Character.characterData.hero.Get());
            if (Character.Stats.health.Percentage > thresHold)
                Blackboard.SetValue("lowHealthFlee", false);

            var distantEnough = Vector3.Distance(targetEnemy.transform.position, Character.transform.position) >
                                minimumDistanceFromEnemy;
            if (distantEnough || isFarEnough)
            {
                if (!isFarEnough)
                {
                    isFarEnough = true;
                    Character.Navigator.IsStopped = true;
                    Character.SetCowerState(true);
                    Character.avatar.DisableLookAt();
                }
                
                if (turnWhenCowering)
                {
                    CharacterAIUtility.TurnTowardsTarget(Character, targetEnemy.transform.position,
                        cowerTurnRotateSpeed);
                }
                
                if(distantEnough)
                    return;
                
                // With chanceToRun 0.3 and deltaTime 0.02 the bound is 0.006, so about one frame
                // in 167 continues on to Flee.
                if(Random.value > chanceToRun*Time.deltaTime)
                    return;
            }
            
            
            if (Time.time > fleeDelayTime + fleeDelay || fleeDelayTime == -1)
            {
                fleeDelayTime = Time.time;
                Flee(targetEnemy);
            }

            
            // A positive remaining distance with the navigator running means a flee path is
            // active. The character looks at the enemy, and isFarEnough is cleared so the next
            // frame tests the distance afresh.
            if (Character.Navigator.RemainingDistance > 0 && !Character.Navigator.IsStopped)
            {
                isFarEnough = false;
                Character.avatar.UpdateLookAt(Avatar.CharacterAvatar.LookAtMode.head, targetEnemy.EyePosition);
                Character.SetCowerState(false);
            }
            else
            {
                Character.SetCowerState(true);
                Character.avatar.DisableLookAt();
            }
        }

        /// <summary>
        /// Heads straight away from the enemy. With the character at the origin and the enemy at
        /// (3,0,4), the direction is (-0.6,0,-0.8), and fleeForwardDistance 20 targets (-12,0,-16).
        /// That point is snapped to the navmesh within radius 12 and kept only if the snapped point
        /// is more than minimumRunDistance away; otherwise the character stops and cowers.
        /// </summary>
        private void Flee(CharacterBase enemy)
        {
            var ctrans = Character.Transform;
            var vDiff = ctrans.position - enemy.Transform.position;
            var vDir = vDiff / vDiff.magnitude;

            var newpos = ctrans.position + vDir * fleeForwardDistance;

            if (Character.Navigator.SamplePosition(newpos, 12, out NavigatorHit hit) &&
                Vector3.Distance(hit.position, ctrans.position) > minimumRunDistance)
            {
                Character.Navigator.UpdateRotation = true;
                Character.Navigator.IsStopped = false;
                Character.Navigator.SetDestination(hit.position);
                Character.SetCowerState(false);
            }
            else
            {
                Character.avatar.DisableLookAt();
                Character.SetCowerState(true);
                Character.Navigator.IsStopped = true;
            }
        }
    }
}
