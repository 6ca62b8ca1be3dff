/*
 * Spawns a hand prefab under a given transform, optionally tints it with a spell color, and
 * initialises its HandItemComponents with the spell's owner and item. Destroy removes the spawned
 * object. Instances are set up through serialized fields or copied with the clone constructor.
 */
using System.Collections.Generic;
using Garrato.Item;
using UnityEngine;

namespace Garrato
{
    [System.Serializable]
    public class SimpleSpellHandObject
    {
        [SerializeField] protected GameObject handPrefab;
        [SerializeField] protected bool applySpellColor;

        public GameObject handObject { get; private set; }
        public Transform attachedTransform { get; private set; }

        public SimpleSpellHandObject()
        {
        }

        /// <summary>
        /// Copies the prefab, attach transform and color flag but not handObject, so the copy has
        /// nothing spawned until CreateObjects runs.
        /// </summary>
        public SimpleSpellHandObject(SimpleSpellHandObject clone)
        {
            this.handPrefab = clone.handPrefab;
            this.attachedTransform = clone.attachedTransform;
            this.applySpellColor = clone.applySpellColor;
        }

        public void CreateObjects(AppliedColor color, Transform attachedTransform, SpellInstance spellInstance = null)
        {
            // A missing prefab or transform spawns nothing and leaves handObject as it was.
            if (handPrefab == null || attachedTransform == null)
            {
                return;
            }
            
            // The instantiated object is kept in handObject, so handPrefab stays the prefab, and
            // Destroy removes the spawned object.
            handObject = GameObject.Instantiate(handPrefab, attachedTransform);

            if (applySpellColor && color != null)
            {
                ApplyStatusEffectColor(handObject, color);
            }

            // Hand items are initialised only when the spell instance, its owner and its attached
            // item are all present.
            if (spellInstance?.Owner != null && spellInstance.AttachedItem != null)
            {
                var items = handObject.GetComponentsInChildren<HandItemComponent>();

                foreach (var item in items)
                {
                    item.Init(spellInstance.Owner, spellInstance.AttachedItem);
                }
            }
        }

        public void Destroy()
        {
            if (handObject != null)
            {
                UnityEngine.Object.Destroy(handObject);
            }
        }

        private void ApplyStatusEffectColor(GameObject gameObject, AppliedColor color)
        {
            if (gameObject == null)
            {
                return;
            }

            // Reuses a ColorApplier anywhere in the children. If there is none, one is added to
            // the root and given every child particle system before the color is applied.
            ColorApplier applier = gameObject.GetComponentInChildren<ColorApplier>();
            if (applier == null)
            {
                applier = gameObject.AddComponent<ColorApplier>();
                applier.particleSystems = new List<ParticleSystem>(gameObject.GetComponentsInChildren<ParticleSystem>());
            }

            if (applier != null)
            {
                applier.Apply(color);
            }
        }
    }
}
