/*
 * Base class for spells that place something at a point the caster aims at. OnHandAimStart sets
 * the scroll distance midway, enables the location state, and runs UpdateInternal once and then
 * every frame. OnHandAimStop and Destroy stop that loop and disable the state. Each update casts
 * the aim ray, resolves a spawn point through the NPC or player path, and hands the result to
 * UpdateLocation. Subclasses supply the placement settings through the abstract properties.
 */
using UnityEngine;

namespace Garrato
{
    [System.Serializable]
    public abstract class LocationSpellEffect : SpellEffect
    {
        protected abstract LocationMode LocationMode { get; }
        protected abstract float SpawnDistance { get; }
        protected abstract float MinDistance { get; }
        protected abstract float MaxDistance { get; }
        protected abstract bool SpawnOnGround { get; }
        protected abstract float GroundDistance { get; }
        protected abstract bool EnableScrolling { get; }
        protected abstract bool ForceStraightDirection { get; }

        private Coroutine updateLoop;
        private float scrollDistance;

        public override void OnHandAimStart()
        {
            base.OnHandAimStart();

            // Min 2 and max 10 start the distance at 6.
            scrollDistance = Mathf.Lerp(MinDistance, MaxDistance, 0.5f);

            OnLocationStateChange(true);
            UpdateInternal();
            updateLoop = Utility.CoroutineManager.RunFrameLoopCoroutine(UpdateInternal);
        }

        public override void OnHandAimStop(bool attackSuccess)
        {
            base.OnHandAimStop(attackSuccess);
            Utility.CoroutineManager.StopACoroutine(updateLoop);
            OnLocationStateChange(false);
        }

        public override void Destroy()
        {
            base.Destroy();
            Utility.CoroutineManager.StopACoroutine(updateLoop);
			OnLocationStateChange(false);
		}

        private void UpdateInternal()
        {
            Ray casterRay = GetCasterDirection();
            bool passesCheck = GetSpawnLocation(casterRay.origin, casterRay.direction, out Vector3 position, out Vector3 direction);

            // Scrolling is applied after the location is resolved, so it only affects the next
            // frame. Each step adds the wheel delta and clamps the result, so from 6 with max 10,
            // a delta of +5 gives 10.
            if(Input.mouseScrollDelta.y != 0 && EnableScrolling)
                scrollDistance = Mathf.Clamp(scrollDistance + Input.mouseScrollDelta.y, MinDistance, MaxDistance);

            UpdateLocation(passesCheck, position, direction);

		}

        protected abstract void OnLocationStateChange(bool enable);
        protected abstract void UpdateLocation(bool passes, Vector3 position, Vector3 direction);

        protected bool GetSpawnLocation(Vector3 position, Vector3 direction, out Vector3 outPosition, out Vector3 outDirection)
        {
            bool afterAllPassed = false;
            // Only non-player owners take the NPC path; every other owner uses the player path.
            if(Owner as NonPlayerCharacter != null)
            {
                afterAllPassed = GetNPCSpawnLocation(position, direction, out outPosition, out outDirection);
            }
            else
            {
                afterAllPassed = GetPlayerSpawnLocation( position,  direction, out outPosition, out outDirection);
            }
            return afterAllPassed;
        }

        /// <summary>
        /// Its steps match GetPlayerSpawnLocation. Both are virtual, so a subclass may override
        /// either one separately.
        /// </summary>
        protected virtual bool GetNPCSpawnLocation(Vector3 position, Vector3 direction, out Vector3 outPosition, out Vector3 outDirection)
        {
            outPosition = position;
            outDirection = direction;

            if (LocationMode == LocationMode.TargetedDistance)
            {
                // In targeted mode the ray is cast against static layers out to the scroll
                // distance when scrolling is on, or to the maximum otherwise. A hit nearer than
                // MinDistance fails the check.
                if (Physics.Raycast(position, direction, out RaycastHit hit, EnableScrolling ? scrollDistance : MaxDistance, GarratoGame.GetStaticLayers()))
                {
                    if (hit.distance < MinDistance)
                        return false;

                    outPosition = hit.point;
                }
                else
                {
                    // On a miss, looks for ground up to 5 units below the ray's end point. Finding
                    // none fails the check.
                    if (Physics.Raycast(position + direction * (EnableScrolling ? scrollDistance : MaxDistance), Vector3.down, out RaycastHit groundHit, 5f, GarratoGame.GetStaticLayers()))
                    {
                        outPosition = groundHit.point;
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            // Snaps the point to ground within GroundDistance below it. With no ground there, the
            // check fails.
            if (SpawnOnGround && LocationMode == LocationMode.TargetedDistance)
            {
                if (Physics.Raycast(outPosition, Vector3.down, out RaycastHit groundHit, GroundDistance, GarratoGame.GetStaticLayers()))
                {
                    outPosition = groundHit.point;
                }
                else
                {
                    return false;
                }
            }

            if (ForceStraightDirection)
            {
                // Drops the vertical part without renormalizing, so a tilted aim gives a shorter
                // direction and less padding below.
                outDirection = new Vector3(direction.x, 0, direction.z);
            }

            // Add spawn padding
            if (LocationMode == LocationMode.TargetedDistance)
            {
                // Pushes the point further along the direction by SpawnDistance: direction (0, 0,
                // 1) and distance 1.5 move it 1.5 units forward. In other modes the point stays at
                // the ray origin.
                outPosition += outDirection * SpawnDistance;
            }

            return true;
        }


        protected virtual bool GetPlayerSpawnLocation(Vector3 position, Vector3 direction, out Vector3 outPosition, out Vector3 outDirection)
        {
            outPosition = position;
            outDirection = direction;

            // In non-targeted modes the caster's ray origin and direction pass through unchanged,
            // apart from optional flattening.
            if (LocationMode == LocationMode.TargetedDistance)
            {
                if (Physics.Raycast(position, direction, out RaycastHit hit, EnableScrolling ? scrollDistance : MaxDistance, GarratoGame.GetStaticLayers()))
                {
                    if (hit.distance < MinDistance)
                        return false;

                    outPosition = hit.point;
                }
                else
                {
                    if (Physics.Raycast(position + direction * (EnableScrolling ? scrollDistance : MaxDistance), Vector3.down, out RaycastHit groundHit, 5f, GarratoGame.GetStaticLayers()))
                    {
                        outPosition = groundHit.point;
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            if (SpawnOnGround && LocationMode == LocationMode.TargetedDistance)
            {
                if (Physics.Raycast(outPosition, Vector3.down, out RaycastHit groundHit, GroundDistance, GarratoGame.GetStaticLayers()))
                {
                    outPosition = groundHit.point;
                }
                else
                {
                    return false;
                }
            }

            if (ForceStraightDirection)
            {
                outDirection = new Vector3(direction.x, 0, direction.z);
            }

            // Add spawn padding
            if (LocationMode == LocationMode.TargetedDistance)
            {
                outPosition += outDirection * SpawnDistance;
            }

            return true;
        }
    }
}
