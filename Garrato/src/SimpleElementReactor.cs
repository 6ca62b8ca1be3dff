/*
 * Switches an object between an enabled and a disabled state when a touching element reacts with
 * its own. On entry, or when a touching component changes, it checks whether its element's
 * reactions link the other element to the configured disable or enable event and whether the
 * amount ratio meets the threshold. It then runs Disable or Enable, which spawn particles, play a
 * sound, toggle linked objects and can destroy the object. Through IComponentSaver it saves the
 * flag and, on load or create, reapplies it silently.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Garrato
{
    namespace ChemistryEngine
    {
        public class SimpleElementReactor : ElementReactor, IComponentSaver
        {
             /// <summary>
             /// Current state. Its Inspector value is the starting state that CreateState applies.
             /// </summary>
             public bool stateIsEnabled = true;

             /// <summary>
             /// When false, the state is neither written nor read, and LoadState reapplies the
             /// current value of stateIsEnabled.
             /// </summary>
             public bool saveState = true;

            /// <summary>
            /// Returned by AllowDangerousEffects, so when this is false a CharacterElementReactor
            /// touching this object skips its dangerous elements.
            /// </summary>
            public bool applyDangerousEffects = true;

            [Header("Enabling")]
            public ReactorEvent enableEvent;
            public GameObject enableParticles;
            public GameObject objectToEnableOnEnable;
            public GameObject objectToDisableOnEnable;
            public List<RaltadexAudioClip> enableSound;
            /// <summary>
            /// Lower bound on the other amount divided by this one. This at 4 and the other at 1
            /// gives 0.25, which is below 0.5, so nothing happens.
            /// </summary>
            public float enableMinimumRatio = 0.5f;

            [Header("Disabling")]
            public ReactorEvent disableEvent;
            public bool destroySelfOnDisable = false;
            public GameObject disableParticles;
            public GameObject objectToEnableOnDisable;
            public GameObject objectToDisableOnDisable;
            public List<RaltadexAudioClip> disableSound;
            public float disableMinimumRatio = 0.5f;

            private bool ShowDisableFields()
            {
                return disableEvent != null;
            }

            private bool ShowEnableFields()
            {
                return enableEvent != null;
            }

            public void Init()
            {

            }

            public void CreateState()
            {
                if(stateIsEnabled)
                {
                    Enable(true);
                }
                else
                {
                    Disable(true);
                }
            }

            public ComponentState SaveState(SaveReason reason)
            {
                if(saveState)
                {
                    return new ComponentState(stateIsEnabled);
                }

                return null;
            }

            public void LoadState(ComponentState saveData, SaveReason reason)
            {
                if(saveState)
                {
                    // The cast expects the bool that SaveState stores.
                    stateIsEnabled = (bool)saveData.basicdata;
                }
                

                // Reapplied silently, so the linked objects match the loaded state without
                // replaying particles or sound.
                if (stateIsEnabled)
                {
                    Enable(true);
                }
                else
                {
                    Disable(true);
                }
            }

            public float GetAsyncCost(SceneSaver.StackMode mode)
            {
                return 0.1f;
            }

            private void Disable(bool silent)
            {
                stateIsEnabled = false;

                if(disableParticles != null && silent == false)
                {
                    GameObject objectInstance = GameObject.Instantiate(disableParticles);
                    objectInstance.transform.position = transform.position;
                }

                if(silent == false)
                {
                    SoundManager.PlayAudioAtPoint(disableSound, transform.position, MixerGroup.sfx, 1, false, null);
                }

                if(objectToEnableOnDisable != null)
                {
                    objectToEnableOnDisable.SetActive(true);
                }

                if (objectToDisableOnDisable != null)
                {
                    objectToDisableOnDisable.SetActive(false);
                }

                // Destroy comes after the toggles, so the linked objects are still updated when
                // the object removes itself.
                if(destroySelfOnDisable == true)
                {
                    Destroy(gameObject);
                }
            }

            private void Enable(bool silent)
            {
                stateIsEnabled = true;

                if (enableParticles != null && silent == false)
                {
                    
                    GameObject objectInstance = GameObject.Instantiate(enableParticles);
                    objectInstance.transform.position = transform.position;
                }

                if(silent == false)
                {
                    SoundManager.PlayAudioAtPoint(enableSound, transform.position, MixerGroup.sfx, 1, false, null);
                }                

                if (objectToEnableOnEnable != null)
                {
                    objectToEnableOnEnable.SetActive(true);
                }

                if (objectToDisableOnEnable != null)
                {
                    objectToDisableOnEnable.SetActive(false);
                }
            }

            private void TriggerElementEnableDisable(ElementComponent elementComponent)
            {
                // Nothing happens unless both this component and the other one have an element
                // type.
                if(elementType == null || elementComponent.elementType == null)
                {
                    return;
                }

                // Disable is checked before enable. An enabled reactor can therefore be disabled
                // and enabled again in the same call when both events match and both ratios pass.
                if (disableEvent != null)
                {
                    if (stateIsEnabled)
                    {
                        // The ratio is the other amount over the own amount, so a larger own
                        // amount needs more of the other element.
                        if (elementType.element.IsEventTriggered(elementComponent.elementType.element, disableEvent) &&
                            elementType.GetRatioWith(elementComponent.elementType) >= disableMinimumRatio)
                        {
                            Disable(false);
                        }
                    }
                }

                if (enableEvent != null)
                {
                    if (stateIsEnabled == false)
                    {
                        if (elementType.element.IsEventTriggered(elementComponent.elementType.element, enableEvent) && 
                            elementType.GetRatioWith(elementComponent.elementType) >= enableMinimumRatio)
                        {
                            Enable(false);
                        }
                    }
                }
            }

            public override bool AllowDangerousEffects()
            {
                return applyDangerousEffects;
            }

            /// <summary>
            /// Only entry and change events can switch the state; ticks and exits do not.
            /// </summary>
            protected override void OnElementEnter(ElementComponent elementComponent, Collision collision = null)
            {
                TriggerElementEnableDisable(elementComponent);
            }

            protected override void OnElementChange(ElementComponent elementComponent)
            {
                TriggerElementEnableDisable(elementComponent);
            }
        }
    }
}
