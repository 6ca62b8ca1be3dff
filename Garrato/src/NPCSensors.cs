/*
 * Decides what a non-player character perceives: whether a sound reaches it, whether a point or
 * another character is visible, and how visible that character is. It also finds allies, which it
 * uses for alerting and fleeing. Character visibility passes through four stages: a gate for self,
 * death, distance and view angle, then a line-of-sight score from the target's rig, then a
 * distance and stealth reduction, then a light-based reduction. Each later stage returns 0 early
 * once visibility is zero. The aware flag runs through every check: it selects the far view
 * distance, skips the view-angle test and switches several balance options. Three multiplier
 * stacks scale hearing range, view distance and view angle, and the last player sound result is
 * kept for the two debug draw methods.
 */
namespace Garrato
{
    using System.Collections.Generic;
    using Drawing;
    using UnityEngine;

    public class NPCSensors
    {
        /// <summary>
        /// The AI that owns this sensor
        /// </summary>
        private NonPlayerCharacter character;

        public delegate void OnDamageAction(float damage, CharacterBase attacker);

        public delegate void AiSoundAction(float strength, Vector3 position, CharacterBase owner, AIMessage data);

        public delegate void OnVisualMessageAction(CharacterBase sender, Vector3 position, AIMessage data);

        public event AiSoundAction OnDetectSound;

        public event OnVisualMessageAction OnVisualMessage;

        /// <summary>
        /// Each stack is run with a seed value: the hearing stack with the sound strength and the
        /// two view stacks with 1, so their results act as factors.
        /// </summary>
        public EventStack<float> HearDistanceMultiplier = new EventStack<float>();
        public EventStack<float> ViewDistanceMultiplier = new EventStack<float>();
        public EventStack<float> ViewAngleMultiplier = new EventStack<float>();
        private CharacterData characterData;
        /// <summary>
        /// These three fields are updated only for sounds whose owner is a PlayerCharacter, and are
        /// read only by the two debug draw methods.
        /// </summary>
        private float lastPlayerSoundStrength;
        private bool lastPlayerSoundFailure;
        private float lastPlayerSoundTime;

        /// <summary>
        /// Default constructor
        /// </summary>
        public NPCSensors(NonPlayerCharacter character)
        {
            this.character = character;
            // Read once here, so later reassignments of character.characterData are not seen by
            // this sensor.
            this.characterData = character.characterData;
        }

        public void DrawGizmos()
        {
            // Red when the player's eyes fall inside this NPC's view angle; green otherwise, or
            // when there is no player.
            Color color = PlayerCharacter.instance == null ? Color.green : this.IsInViewAngle(PlayerCharacter.instance.EyePosition) ? Color.red : Color.green;

            Draw.ingame.Arrow(this.character.EyePosition, this.character.EyePosition + this.character.EyeDirection * 0.5f, color);
            Draw.ingame.Circle(this.character.EyePosition + this.character.EyeDirection * 0.5f, this.character.EyeDirection, 0.5f * Mathf.Tan(this.characterData.Race.viewAngle.Get()), color);
            // Aware visibility as a rounded percentage, so 0.734 shows as 73%.
            int playerVis = Mathf.RoundToInt(this.GetCharacterVisibilityExpensive(PlayerCharacter.instance, true) * 100);
            Draw.ingame.Label2D(this.character.EyePosition + new Vector3(0, 1, 0), "Vis: " + playerVis.ToString() + "%", 10f, Color.green);
            // The last player sound result is shown for one second after it arrives; after that
            // the label falls back to zero and failed.
            if (Time.time - this.lastPlayerSoundTime < 1)
            {
                Draw.ingame.Label2D(this.character.EyePosition + new Vector3(0, 0.5f), "Sound: " + this.lastPlayerSoundStrength.ToString() + (this.lastPlayerSoundFailure ? " (Failed)" : " (Success)"), 10f, Color.green);
            }
            else
            {
                Draw.ingame.Label2D(this.character.EyePosition + new Vector3(0, 0.5f), "Sound: " + 0 + " (Failed)", 10f, Color.green);
            }
        }

        public void DrawDearDebugger()
        {
            // Brightness at the player's eyes, sampled with shadows checked.
            float light = WorldSingleton<LightSceneManager>.Instance.GetBrightnessOfPoint(PlayerCharacter.instance.EyePosition, true);
            // Both the aware and the unaware score are computed on every call, so each call runs
            // two full expensive checks.
            float awareVis = this.GetCharacterVisibilityExpensive(PlayerCharacter.instance, true);

            float unawareVis = this.GetCharacterVisibilityExpensive(PlayerCharacter.instance, false);

            ImGuiNET.ImGui.Text("Player Visibility (Aware): " + awareVis.ToString());
            ImGuiNET.ImGui.Text("Player Visibility (Unaware): " + unawareVis.ToString());
            ImGuiNET.ImGui.Text("Player Light Visibility: " + light.ToString());
            ImGuiNET.ImGui.Text("Player Sound Strength: " + this.lastPlayerSoundStrength.ToString() + (this.lastPlayerSoundFailure ? " (Failed)" : " (Success)"));
            // Seconds since a player sound last reached OnAISoundDetect, whether it was heard or
            // not.
            ImGuiNET.ImGui.Text("Player Last Sound: " + Mathf.RoundToInt(Time.time - this.lastPlayerSoundTime).ToString() + "s");
        }

        /// <summary>
        /// Treats strength as a hearing radius, so a sound is heard only if its position lies no
        /// farther away than the scaled strength. Example: strength 10 with a hidden multiplier of
        /// 0.5 gives 5 before the hearing stack runs; a sound 6 units away then fails and raises
        /// nothing.
        /// </summary>
        public void OnAISoundDetect(float strength, Vector3 position, CharacterBase owner, AIMessage data)
        {
            PlayerCharacter playerChar = owner as PlayerCharacter;

            if (playerChar != null)
            {
                // The time is stamped before the range test, so failed player sounds also refresh
                // it.
                this.lastPlayerSoundTime = Time.time;
            }

            float distance = Vector3.Distance(position, this.character.Transform.position);

            // Uses the aware check, so there is no view-angle test, only far view range and a
            // raycast. The point is lifted 0.2 units, so a sound at floor level is tested just
            // above the ground.
            if (!this.CanSeeLocation(position + new Vector3(0, 0.2f, 0), true))
            {
                strength *= WorldManager.instance.currentMap.mapSettings.aiHearingHiddenMultiplier;
            }

            strength = this.HearDistanceMultiplier.RunStack(strength);

            // A distance equal to the strength still counts as heard.
            if (distance > strength)
            {
                if (playerChar != null)
                {
                    this.lastPlayerSoundFailure = true;
                    this.lastPlayerSoundStrength = strength;
                }
                return;
            }

            if (playerChar != null)
            {
                this.lastPlayerSoundFailure = false;
                this.lastPlayerSoundStrength = strength;
            }

            // Listeners receive the scaled strength, not the strength that came in.
            this.OnDetectSound?.Invoke(strength, position, owner, data);
        }

        /// <summary>
        /// Callers pass their aware flag here, so aware checks use the far distance. Example: a
        /// base of 10 and a stack result of 1.5 give 15.
        /// </summary>
        public float GetViewDistance(bool far)
        {
            if (far == true)
            {
                return this.characterData.Race.viewDistanceFar.Get() * this.ViewDistanceMultiplier.RunStack(1);
            }
            else
            {
                return this.characterData.Race.viewDistance.Get() * this.ViewDistanceMultiplier.RunStack(1);
            }
        }

        /// <summary>
        /// Checks if the location is visible from this NPC
        /// </summary>
        public bool CanSeeLocation(Vector3 position, bool aware)
        {
            return this.CanSeeLocation(position, aware, GarratoGame.GetStaticLayers());
        }
        /// <summary>
        /// Checks if the location is visible from this NPC
        /// </summary>
        public bool CanSeeLocation(Vector3 position, bool aware, LayerMask visibilityLayerMask)
        {
            float distance = this.GetViewDistance(aware);

            // Range is measured from the character's transform, while the sight ray below starts
            // at the eyes.
            if (Vector3.Distance(this.character.Transform.position, position) > distance)
            {
                return false;
            }
            // Aware NPCs see all around them; only unaware NPCs are limited to the view cone.
            if (!aware)
            {
                if (!this.IsInViewAngle(position))
                {
                    return false;
                }
            }

            // Any hit on the mask between the eyes and the point blocks sight.
            if (this.RaycastHitCheck(position, distance, visibilityLayerMask, QueryTriggerInteraction.Ignore))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns visibility information as well
        /// </summary>
        public bool CanSeeCharacterExpensive(CharacterBase target, bool aware, out float visibility, float minVisibility = 0.2f)
        {
            // A visibility equal to minVisibility counts as seen, and the computed value is handed
            // back even when the check fails.
            visibility = this.GetCharacterVisibilityExpensive(target, aware);

            if (visibility < minVisibility)
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Checks if the character is visible from this NPC
        /// </summary>
        public bool CanSeeCharacterExpensive(CharacterBase target, bool aware = false,  float minVisibility = 0.2f)
        {
            // Uses the same inclusive threshold as the overload above, without exposing the value.
            if (this.GetCharacterVisibilityExpensive(target, aware) < minVisibility)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks if the character is visible from this NPC
        /// </summary>
        public bool CanSeeCharacterCheap(CharacterBase target, bool aware, float minVisibility = 0.2f)
        {
            if (this.GetCharacterVisibilityCheap(target, aware) < minVisibility)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Scores from 0 to 1 how visible the target is from this NPC's eyes, using the rig's
        /// expensive check; the cheap version takes the same steps with the rig's cheap check.
        /// </summary>
        public float GetCharacterVisibilityExpensive(CharacterBase target, bool aware)
        {
            if (!this.CanSeeCharacterInitial(target, aware))
            {
                return 0;
            }

            if (target.avatar.characterRig == null)
            {
                Debug.LogError("Character Rig is Null, which should never happen");
                return 0;
            }
            int visibilityLayerMask = GarratoGame.GetStaticLayers();

            // Raw line-of-sight score from the target's rig, tested against static layers with
            // triggers ignored.
            float visibility = target.avatar.characterRig.CheckVisibilityExpensive(this.character.EyePosition, visibilityLayerMask, QueryTriggerInteraction.Ignore);

            // Stealth reduces the score first, and the light step then scales whatever remains.
            visibility = this.ApplyStealth(this.character.EyePosition, target, aware, visibility);

            return this.ApplyBrightness(this.character.EyePosition, target.EyePosition, aware, visibility);
        }

        public float GetCharacterVisibilityCheap(CharacterBase target, bool aware)
        {
            return this.GetCharacterVisibilityCheap(this.character.EyePosition, target, aware);
        }

        /// <summary>
        /// Gets the visibility of a character from a given eye location
        /// </summary>
        public float GetCharacterVisibilityCheap(Vector3 eyeLocation, CharacterBase target, bool aware)
        {
            // Only the rig check, stealth and light steps use eyeLocation; this gate still
            // measures range and view angle from this NPC's own transform and eyes.
            if (!this.CanSeeCharacterInitial(target, aware))
            {
                return 0;
            }

            if (target.avatar.characterRig == null)
            {
                Debug.LogError("Character Rig is Null, which should never happen");
                return 0;
            }

            int visibilityLayerMask = GarratoGame.GetStaticLayers();

            float visibility = target.avatar.characterRig.CheckVisibilityCheap(eyeLocation, visibilityLayerMask, QueryTriggerInteraction.Ignore);

            visibility = this.ApplyStealth(eyeLocation, target, aware, visibility);

            return this.ApplyBrightness(eyeLocation, target.EyePosition, aware, visibility);
        }

        /// <summary>
        /// Scales visibility by the target's brightness, weighted by a distance curve. With
        /// visibility 0.8 and light 0.25, a curve value of 1 gives 0.2, a value of 0.5 gives 0.5,
        /// and a value of 0 leaves 0.8.
        /// </summary>
        private float ApplyBrightness(Vector3 eyeLocation, Vector3 targetLocation, bool aware, float currentVisibility)
        {
            if (currentVisibility == 0)
            {
                return 0;
            }

            // Aware NPCs skip the light step unless the balance setting enables it.
            if (aware && !RPGBalance.Instance.enableLightCheckDuringAware)
            {
                return currentVisibility;
            }

            // Shadow sampling has separate settings for aware and unaware NPCs.
            var shouldCheckShadows = aware ? RPGBalance.Instance.enableLightShadowsDuringAware : RPGBalance.Instance.enableLightShadows;

            float light = WorldSingleton<LightSceneManager>.Instance.GetBrightnessOfPoint(targetLocation, shouldCheckShadows);


            float intensityDistanceMultiplier = RPGBalance.Instance.lightCheckIntensityDistanceCurve.Evaluate(Vector3.Distance(eyeLocation, targetLocation));

            // Mathf.Lerp clamps its third argument, so curve values outside 0..1 act as 0 or 1.
            currentVisibility = Mathf.Lerp(currentVisibility, currentVisibility * light, intensityDistanceMultiplier);

            return Mathf.Clamp(currentVisibility, 0, 1);
        }

        /// <summary>
        /// Fades visibility first with distance and then with the target's stealth modifier, each
        /// weighted by a curve of the distance taken as a fraction of view range.
        /// </summary>
        private float ApplyStealth(Vector3 eyeLocation, CharacterBase target, bool aware, float currentVisibility)
        {
            if (currentVisibility == 0)
            {
                return 0;
            }


            // Measured from the target's transform rather than its eyes, and clamped so targets
            // past view range count as 1. Example: 6 units with a view distance of 12 gives 0.5.
            float percentDistance = Mathf.Clamp((((Vector3.Distance(eyeLocation, target.transform.position) * 1) / this.GetViewDistance(aware))), 0, 1);

            float baseAffectAmount = RPGBalance.Instance.baseAffectDistanceCurve.Evaluate(percentDistance);
            // Lerps toward 0, so visibility 1 with a curve value of 0.4 becomes 0.6.
            currentVisibility = Mathf.Clamp(Mathf.Lerp(currentVisibility, 0, baseAffectAmount), 0, 1);

            // Aware NPCs ignore stealth unless the balance setting applies it, and a score already
            // at zero goes no further.
            if ((aware && (RPGBalance.Instance.applyStealthModWhenAware == false)) || currentVisibility == 0)
            {
                return currentVisibility;
            }


            float stealthAmount = target.Stats.GetStealthMod();
            float stealthAffectAmount = RPGBalance.Instance.stealthAffectDistanceCurve.Evaluate(percentDistance);
            // Example: 0.6 with a stealth modifier of 0.5 and a curve value of 1 gives 0.3, while
            // a curve value of 0 leaves 0.6.
            currentVisibility = Mathf.Lerp(currentVisibility, currentVisibility * stealthAmount, stealthAffectAmount);
            return Mathf.Clamp(currentVisibility, 0, 1);

        }

        /// <summary>
        /// Cheap gate run before any raycast: it rejects this NPC itself, dead targets, targets
        /// beyond view range and, for unaware NPCs, targets outside the view cone.
        /// </summary>
        private bool CanSeeCharacterInitial(CharacterBase target, bool aware)
        {
            if (target == this.character)
            {
                return false;
            }

            if (target.Dead)
            {
                return false;
            }

            float distance = this.GetViewDistance(aware);

            if (Vector3.Distance(this.character.Transform.position, target.Transform.position) > distance)
            {
                return false;
            }
            if (!aware)
            {
                if (!this.IsInViewAngle(target.Transform.position))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// If checkHeros finds an allied hero within fleeDistance, the hero's position is returned.
        /// Otherwise it returns a point on the line from the target through this NPC, fleeDistance
        /// plus lookAhead away from the target. Example: a target at the origin, the NPC at
        /// (3,0,0), fleeDistance 10 and lookAhead 2 give (12,0,0). An NPC standing exactly on the
        /// target gets a zero direction and so the target's own position.
        /// </summary>
        public Vector3 FindFleePosition(GameObject target, float lookAhead, float fleeDistance, bool checkHeros)
        {
            Vector3 targetPos = target.transform.position;
            if (checkHeros)
            {
                CharacterBase closestHero = this.FindClosestHero(fleeDistance);
                if (closestHero != null)
                {
                    return closestHero.Transform.position;
                }
            }
            return targetPos + ((this.character.Transform.position - targetPos).normalized * (fleeDistance + lookAhead));
        }


        public void AlertAllies(CharacterBase attacker, float alertDistance)
        {
            foreach (CharacterBase character in this.FindAllies(alertDistance))
            {
                // Each NPC ally found is alerted, with this NPC as alerter.
                if (character as NonPlayerCharacter != null)
                {
                    ((NonPlayerCharacter)character).sensorsController.TriggerAlert(this.character, attacker);
                }
            }
        }

        /// <summary>
        /// Picks the nearest direct ally marked as a hero within range; -1 marks that no candidate
        /// has been found yet. Ties keep the first one found, and null is returned when none
        /// qualify.
        /// </summary>
        public CharacterBase FindClosestHero(float distance)
        {
            List<CharacterBase> guards = this.FindAllies(distance, true);
            CharacterBase target = null;
            float closestHeroDist = -1;
            foreach (CharacterBase guard in guards)
            {
                float distanceToGuard = Vector3.Distance(guard.Transform.position, this.character.Transform.position);
                if (closestHeroDist == -1 || (closestHeroDist > distanceToGuard))
                {
                    closestHeroDist = distanceToGuard;
                    target = guard;
                }
            }
            return target;
        }

        /// <summary>
        /// Collects the characters in range that this NPC's relationships report as direct allies;
        /// with hero set, only those whose hero value is above 0.5 are kept.
        /// </summary>
        public List<CharacterBase> FindAllies(float distance, bool hero = false)
        {
            // Results are capped at GarratoGame.maxCharacters; a new buffer is allocated on every
            // call.
            CharacterBase[] characterBases = new CharacterBase[GarratoGame.maxCharacters];
            // The returned count bounds the loop, so the empty slots past it are never read.
            var charCount = WorldSingleton<CharacterManager>.Instance.GetCharactersInAreaNonAloc(characterBases, this.character.Transform.position, distance, true);

            List<CharacterBase> ret = new List<CharacterBase>();
            for (int i = 0; i < charCount; i++)
            {
                var chara = characterBases[i];
                if (this.character.Relationships.AreDirectAllies(chara))
                {
                    if (hero == false)
                    {
                        ret.Add(chara);
                    }
                    else
                    {
                        if (chara.characterData.hero.Get() > 0.5f)
                        {
                            ret.Add(chara);
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Executes a raycast from the eyes to a position and states whether anything was hit
        /// </summary>
        private bool RaycastHitCheck(Vector3 position, float maxDistance, LayerMask layerMask, QueryTriggerInteraction triggerInteraction = QueryTriggerInteraction.Ignore)
        {
            // The ray runs from the eyes toward the point and is limited to that distance, so hits
            // beyond the point do not count.
            Ray ray = new Ray();
            ray.direction = position - this.character.EyePosition;
            ray.origin = this.character.EyePosition;
            float dist = Vector3.Distance(ray.origin, position);

            if (Physics.Raycast(ray.origin, ray.direction, out RaycastHit raycastIntersection, dist, layerMask, triggerInteraction))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Compares the angle between the eye direction and the line to the point with the race
        /// view angle times its stack. The test is strict, so a point exactly on the limit is
        /// outside.
        /// </summary>
        private bool IsInViewAngle(Vector3 position)
        {
            var viewAngle = this.characterData.Race.viewAngle.Get() * this.ViewAngleMultiplier.RunStack(1);
            return Vector3.Angle(position - this.character.EyePosition, this.character.EyeDirection) < viewAngle;
        }

        public void TriggerVisualMessage(CharacterBase sender, Vector3 position, AIMessage data)
        {
            // With no subscribers, nothing happens.
            this.OnVisualMessage?.Invoke(sender, position, data);
        }

        public void TriggerAlert(CharacterBase alerter, CharacterBase attacker)
        {
        }
    }
}
