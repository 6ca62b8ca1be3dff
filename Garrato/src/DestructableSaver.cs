/*
 * Persists whether a destructible object has been destroyed and swaps its visuals to match. While
 * enabled, the destructable's onDestruct event sets the state to destroyed. The save system reads
 * the flag through SaveState and restores it through LoadState. Each restore turns enableOnDestroy
 * on and disableOnDestroy off, or the reverse.
 */
using Garrato;
using UnityEngine;

namespace Garrato
{
    [RequireComponent(typeof(StaticSaveComponent))]
    public class DestructableSaver : MonoBehaviour, IComponentSaver
    {
        public SimpleDestructable destructable;
        public Transform disableOnDestroy;
        public Transform enableOnDestroy;

        bool destroyed;

        private void OnEnable()
        {
            if (destructable != null)
            {
                destructable.onDestruct += OnObjectDestroy;
            }
        }

        private void OnDisable()
        {
            if (destructable != null)
            {
                destructable.onDestruct -= OnObjectDestroy;
            }
        }

        public void Init() { }

        public void CreateState()
        {
            SetDestroyed(false);
        }

        public ComponentState SaveState(SaveReason reason)
        {
            return new ComponentState { basicdata = destroyed };
        }

        public void LoadState(ComponentState saveData, SaveReason reason)
        {
            // basicdata has to hold a boxed bool as written by SaveState; the cast throws on null
            // or on any other type.
            SetDestroyed((bool)saveData.basicdata);
        }

        public float GetAsyncCost(SceneSaver.StackMode mode)
        {
            return 0;
        }

        /// <summary>
        /// Only records the flag; the two transforms keep their current active state.
        /// </summary>
        public void SetDestroyedNoUpdateVisual(bool destroyed)
        {
            this.destroyed = destroyed;
        }

        public void SetDestroyed(bool destroyed)
        {
            this.destroyed = destroyed;

            if (enableOnDestroy != null)
            {
                enableOnDestroy.gameObject.SetActive(destroyed);
            }

            if (disableOnDestroy != null)
            {
                disableOnDestroy.gameObject.SetActive(!destroyed);
            }
        }

        void OnObjectDestroy(DamageContext context)
        {
            SetDestroyed(true);
        }
    }
}
