/*
 * Switches listed components and objects into a dead state, either when the parent character
 * raises its death event or right at start when the object sits under a dead body container
 * instead. Components are enabled before any are disabled, and components are handled before game
 * objects.
 */
using UnityEngine;
using System.Collections.Generic;
namespace Garrato
{
    public class AnimDisableOnDeath : MonoBehaviour
    {
        public List<MonoBehaviour> disableComponentsOnDeath;
        public List<MonoBehaviour> enableComponentsOnDeath;
        public List<GameObject> disableGameObjectsOnDeath;
        public List<GameObject> enableGameObjectsOnDeath;

        private void Start()
        {
            // A character parent takes priority; the dead body check only runs when no character
            // is found, and with neither parent nothing happens.
            var character = GetComponentInParent<CharacterBase>();
            if (character != null)
            {
                character.OnDeathEvent += OnCharacterDeath;
            }
            else if (GetComponentInParent<DeadBodyContainer>() != null)
            {
                SetDead();
            }
        }
        
        private void SetDead()
        {
            foreach (var c in enableComponentsOnDeath)
            {
                c.enabled = true;
            }
            foreach (var c in disableComponentsOnDeath)
            {
                c.enabled = false;
            }
            foreach (var c in enableGameObjectsOnDeath)
            {
                c.SetActive(true);
            }
            foreach (var c in disableGameObjectsOnDeath)
            {
                c.SetActive(false);
            }
        }
        
        private void OnCharacterDeath(DamageContext context)
        {
            SetDead();
        }
    }   
}
