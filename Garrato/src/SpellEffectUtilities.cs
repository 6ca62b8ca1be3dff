/*
 * Provides sphere-cast picking of components, plus targeter classes that track what a ray points
 * at and show feedback for it. ThickRayPick casts a sphere into a shared static hit buffer. It
 * returns the nearest hit whose collider or an ancestor carries a T that passes the filter.
 * Targetter holds the start, stop and loop effects plus an optional attached prefab, and keeps one
 * live loop instance that is torn down before another starts. GenericTargetter calls ThickRayPick
 * on each Update. When the pick changes, it fires stop for the old target and start for the new
 * one, raises its callbacks, and keeps the loop effect on the target.
 */
using UnityEngine;

namespace Garrato
{
    /// <summary>
    /// Utilities AIs can call to affect their spell usage
    /// </summary>
    public class SpellEffectUtilities
    {
        /// <summary>
        /// Shared by every call. SphereCastNonAlloc fills at most 100 hits per cast, so any hits
        /// beyond that are not considered.
        /// </summary>
        private static RaycastHit[] raycastHists = new RaycastHit[100];

        //Returns the closest object to the ray
        public static T ThickRayPick<T>(Ray ray, float thickness, float maxDistance, System.Func<T, bool> filter = null) where T : Component
        {
            Debug.DrawRay(ray.origin, ray.direction, Color.red, maxDistance);
            int hitCount = Physics.SphereCastNonAlloc(ray.origin, thickness, ray.direction, raycastHists, maxDistance, GarratoGame.LookAtLayers());
            float closestDistance = 0;
            T closestObject = default(T);
            for (int i = 0; i < hitCount; i++)
            {
                // GetComponentInParent searches the collider's object and its ancestors, so
                // several colliders of one unit can all map to the same T.
                var unit = raycastHists[i].collider.GetComponentInParent<T>();
                if (unit == null) continue;
                if (filter != null && !filter(unit))
                    continue;
                // Distance is measured to the hit point, not to the object's position.
                float distance = Vector3.Distance(ray.origin, raycastHists[i].point);
                // The null check lets the first accepted hit set the baseline, since
                // closestDistance starts at 0. Hits at 4 and then 2 end with the 2.
                if (closestObject == null || distance < closestDistance)
                {
                    closestDistance = distance;
                    closestObject = unit;
                }
            }
            if (closestObject == null)
                return null;
            return closestObject;
        }
        
        public abstract class Targetter
        {
            VisualEffect onStartEffects;
            VisualEffect onStopEffects;
            VisualEffect onLoopEffects;
            GameObject attachEffects;
            /// <summary>
            /// The live loop effect for the current target. It is replaced with an empty instance
            /// after teardown, so the prefab and audio checks read as nothing spawned.
            /// </summary>
            protected VisualEffectInstance loopEffectInstance;
            GameObject attachedEffectInstance;
            AppliedColor color;

            public void SetVisualEffects(VisualEffect onStartEffects, VisualEffect onStopEffects, VisualEffect onLoopEffects, GameObject attachEffects = null)
            {
                this.onStartEffects = onStartEffects;
                this.onStopEffects = onStopEffects;
                this.onLoopEffects = onLoopEffects;
                this.attachEffects = attachEffects;
            }
        
            public void SetColor(AppliedColor color)
            {
                this.color = color;
            }

            /// <summary>
            /// Destroys the loop prefab and stops its pooled audio. It also destroys the attached
            /// object, then resets the loop instance.
            /// </summary>
            public void DestroyTargettingEffects()
            {
                if (loopEffectInstance.prefab != null)
                {
                    GameObject.Destroy(loopEffectInstance.prefab);
                }

                if (loopEffectInstance.audioSource != null)
                {
                    SoundManager.StopPooledClip(loopEffectInstance.audioSource);
                }
                if(attachedEffectInstance != null)
                    GameObject.Destroy(attachedEffectInstance);
                loopEffectInstance = new VisualEffectInstance();
            }

            public bool HasTargettingEffectsSpawned()
            {
                // Only the loop instance counts here; an attached object alone does not register
                // as spawned.
                return loopEffectInstance.prefab != null || loopEffectInstance.audioSource != null;
            }
        
            protected void TriggerOnTargetStart(Transform transform)
            { 
                // Clears any previous loop so only one loop effect and one attached object exist
                // at a time.
                if (HasTargettingEffectsSpawned())
                {
                    DestroyTargettingEffects();
                }

                onStartEffects?.PlayEffect(transform.position, color);
                // When no loop effect is configured, an empty instance is stored so later checks
                // see nothing spawned.
                loopEffectInstance = onLoopEffects?.PlayEffect(transform.position, color) ?? new VisualEffectInstance();

                if (attachEffects != null)
                {
                    // Parented to the target's transform so it moves with the target without
                    // per-frame updates.
                    attachedEffectInstance = GameObject.Instantiate(attachEffects, transform);
                }
            }

            protected void TriggerOnTargetStop(Vector3 position)
            {
                // Teardown runs first, so the stop effect plays after the loop effects are gone.
                DestroyTargettingEffects();
                onStopEffects?.PlayEffect(position, color);
            }
        }

        /// <summary>
        /// Tracks a single T under the picking ray. Subscribers are notified through OnTargetStart
        /// and OnTargetStop after the visual effects have run.
        /// </summary>
        public class GenericTargetter<T> : Targetter where T : Component
        {
            private float thickness = 0.1f;
            public T TargetedObject { get; private set; }

            public System.Action<T> OnTargetStart;
            public System.Action<T> OnTargetStop;

            public void SetThickness(float thickness)
            {
                this.thickness = thickness;
            }

            public void Update(Ray ray, float maxDistance, System.Func<T, bool> filter)
            {
                var target = ThickRayPick<T>(ray, thickness, maxDistance, filter);
                // Unity's equality treats a destroyed component as null, so losing a destroyed
                // target counts as a change to null.
                if (target == TargetedObject)
                    return;

                // Gaining a target only starts effects; losing one only stops them; switching
                // stops the old target before starting the new one.
                if(TargetedObject == null && target != null)
                {
                    TriggerOnTargetStart(target);
                }else if(TargetedObject != null && target == null)
                {
                    TriggerOnTargetStop(TargetedObject);
                }else
                {
                    TriggerOnTargetStop(TargetedObject);
                    TriggerOnTargetStart(target);
                }

                TargetedObject = target;

                // Extra cleanup for a lost target, in case effects remain spawned after the stop
                // call.
                if (target == null && HasTargettingEffectsSpawned())
                {
                    DestroyTargettingEffects();
                }

                // Moves the loop effect onto the target every Update, since, unlike the attached
                // object, it is not parented to it.
                if(loopEffectInstance.prefab != null && TargetedObject != null)
                    loopEffectInstance.prefab.transform.position = TargetedObject.transform.position;
            }

            /// <summary>
            /// Passes the target's transform to the base start so its effects spawn there, then
            /// invokes the callback.
            /// </summary>
            public void TriggerOnTargetStart(T target)
            {
                base.TriggerOnTargetStart(target.transform);
                OnTargetStart?.Invoke(target);
            }

            public void TriggerOnTargetStop(T target)
            {
                // Stop effects play at the target's position at the moment it is lost.
                base.TriggerOnTargetStop(target.transform.position);
                OnTargetStop?.Invoke(target);
            }
        }
    }
}
