/*
 * Gives a scene prop a health pool that damage drains, with optional visual stages, effects, item
 * drops and experience on destruction. Start records the starting health as the total and shows
 * the first swap object. Each DamagePoint call subtracts the damage, notifies the attacker and the
 * damage event, and then takes one of two paths. If health has reached zero, it runs Destruct
 * once. Otherwise it plays the hit effect and picks the swap object that matches the remaining
 * health fraction. CanDamage reports characters on the ignore list as unable to damage the prop.
 */
using Garrato.Item;
using Garrato.RecordSystem;
using Garrato.UI;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Garrato
{
    public class SimpleDestructable : MonoBehaviour, IDamagable
    {
        /// <summary>
        /// Whether or not to destroy this object when removed
        /// </summary>
        public bool destroySelf = true;

        public float health;

        public LeveledStatusEffect effect;

        public int giveXPOnDestroy;

        public bool dropItems;
        public List<ItemListAsset> dropItemLists;
        public List<CountedItemData> dropAdditionalItems;
        public LevelValue dropItemsLevel;

        public GameObject destructPrefab;
        public Vector3 spawningOffset;
        public List<GameObject> swapGameObjects;

        public VisualEffect onDamageVisualEffect;
        public VisualEffect onDestroyVisualEffect;
        public Vector3 vfxOffset;
        public bool vfxSpawnAtPoint;

        public UnityEvent onDamageUnityEvent;
        public UnityEvent onDestroyUnityEvent;

        public Action<DamageContext> onDestruct;

        private float totalHealth;

        private bool destructed;

        /// <summary>
        /// Holds record references rather than characters; AddCharacterToIgnore skips a reference
        /// that is already in the list.
        /// </summary>
        private List<RecordReference> ignoreCharacters = new List<RecordReference>();

        public void AddCharacterToIgnore(CharacterBase character)
        {
            RecordReference r = character.Record.GetReference();
            if (!ignoreCharacters.Contains(r))
                ignoreCharacters.Add(r);
        }

        private void Start()
        {
            // The starting health becomes the total used for every later health fraction.
            totalHealth = health;
            ColorApplier.Apply(effect, gameObject);

            if (swapGameObjects != null)
            {
                for (int i = 0; i < swapGameObjects.Count; i++)
                {
                    swapGameObjects[i].SetActive(i == 0);
                }
            }
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.green;
            Gizmos.DrawSphere(transform.position + spawningOffset, 0.1f);
            Gizmos.color = Color.white;
        }

        HealthbarUIData IDamagable.GetHealthbarData()
        {
            // Unity's equality treats a destroyed component as null, so a healthbar query after
            // destruction returns null.
            if (this == null) { return null; }
            HealthbarUIData data = new HealthbarUIData();
            data.health = 0;
            // A zero total leaves the fraction at 0 instead of dividing by zero. Otherwise 25 of
            // 100 gives 0.25, and overkill can make the fraction negative.
            if(totalHealth != 0)
            {
                data.health = health / totalHealth;
            }
            INamedObject namedObject = GetComponent<INamedObject>();
            if (namedObject != null)
            {
                data.name = namedObject.GetName();
            }
            return data;
        }

        public bool CanDamage(CharacterBase attacker)
        {
            return !ignoreCharacters.Contains(attacker.Record.GetReference());
        }

        public float Damage(float damage, DamageContext context)
        {
            return DamagePoint(damage, transform.position, context);
        }

        public float DamagePoint(float damage, Vector3 position, DamageContext context)
        {
            // Damage is subtracted without clamping, and the full amount is returned however much
            // health was left.
            health -= damage;
            if (context.attacker != null)
            {
                context.attacker.OnAttack(this, context);
            }
            if (onDamageUnityEvent != null)
            {
                onDamageUnityEvent.Invoke();
            }
            // The first hit that brings health to 0 or below destroys the prop; further hits before
            // removal do not call Destruct again.
            if (health <= 0f)
            {
                if (!destructed)
                {
                    destructed = true;
                    Destruct(context);
                }
            }
            else
            {
                onDamageVisualEffect?.PlayEffect(transform.position + vfxOffset, effect?.StatusEffect);
                if (swapGameObjects != null)
                {
                    // Picks the swap object by rounding the health fraction over the list's index
                    // range. With 4 objects and a total of 100, health 90 gives 0.9*3=2.7, which
                    // is index 3; health 30 gives 0.9, which is index 1.
                    int index = Mathf.RoundToInt((health / totalHealth) * (swapGameObjects.Count - 1));
                    for (int i = 0; i < swapGameObjects.Count; i++)
                    {
                        swapGameObjects[i].SetActive(i == index);
                    }
                }
            }

            return damage;
        }

        /// <summary>
        /// Runs the full destruction sequence with an empty damage context, whatever health
        /// remains.
        /// </summary>
        public void ForceDestruct()
        {
            Destruct(new DamageContext());
        }

        protected virtual void Destruct(DamageContext context)
        {
            Vector3 vfxPosition = transform.position + vfxOffset;
            // A damage position exactly at the world origin counts as no position, so the effect
            // falls back to the offset position.
            if(vfxSpawnAtPoint && context.damagePosition != Vector3.zero)
            {
                vfxPosition = context.damagePosition;
            }
            onDestroyVisualEffect?.PlayEffect(vfxPosition, effect?.StatusEffect);
            if (destructPrefab != null)
            {
                GameObject go = Instantiate(destructPrefab);
                go.SetActive(true);
                go.transform.position = transform.position + spawningOffset;
                go.transform.rotation = transform.rotation;
                go.transform.localScale = transform.localScale;
                ColorApplier.Apply(effect, go);
            }
            if(dropItems)
            {
                // Items come from every non-null list, rolled at the level found for this
                // position, plus the fixed additional items. Each one is spawned as a pickup just
                // above the object and given a small random upward impulse.
                List<BaseItem> spawned = new List<BaseItem>();
                foreach (var item in dropItemLists)
                {
                    if(item != null)
                    {
                        spawned.AddRange(item.GetCountedItems(dropItemsLevel.GetValue(transform.position), false).CreateItemInstances());
                    }
                }
                foreach (var item in dropAdditionalItems)
                {
                    spawned.AddRange(item.CreateItemInstances());
                }
                foreach (var i in spawned)
                {
                    var droppedItem = BaseItem.SpawnPickupItem(i);
                    droppedItem.transform.position = transform.position + new Vector3(0, 0.25f, 0);
                    droppedItem.GetComponent<Rigidbody>()?.AddForce(new Vector3(UnityEngine.Random.Range(-0.5f, 0.5f), 1, UnityEngine.Random.Range(-0.5f, 0.5f)), ForceMode.Impulse);
                }
            }
            onDestruct?.Invoke(context);
            onDestroyUnityEvent?.Invoke();
            if (giveXPOnDestroy > 0)
            {
                PlayerCharacter.instance.Stats.AddExperiencePoints(giveXPOnDestroy);

                MessagingSystem.SendLegacyMessage(new ShowXPGivenMessage { xp = giveXPOnDestroy });
            }
            // Destroy takes effect at the end of the frame, so the swap loop below still runs.
            // When the object is kept, the last swap object is left showing.
            if (destroySelf)
            {
                Destroy(gameObject);
            }
            for (int i = 0; i < swapGameObjects.Count; i++)
            {
                swapGameObjects[i].SetActive(i == swapGameObjects.Count - 1);
            }
        }
    }
}
