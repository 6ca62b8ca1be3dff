/*
 * Draws a stat as a fill image, optional "current/max" text and an optional ghost overlay for a
 * pending change. UpdateValue does nothing until character is set. The ghost amount comes from
 * ghostValue or, when that is zero, from value.FutureDelta.RunStack(). The class is not a
 * MonoBehaviour, so Flash runs its fade loop through CoroutineManager.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Garrato.Utility;
using TMPro;

namespace Garrato.UI
{
	public class AttributeBar
	{
		public CharacterBase character;
		public CharMaxedStatValue value;
		public float ghostValue;

		private AttributeBarData data;
		private float cachePercentage = 0;
		private float cacheGhostPercentage = -1;
		private Coroutine flashCoroutine;

		public AttributeBar(AttributeBarData data, CharMaxedStatValue value)
		{
			this.data = data;
			this.value = value;
		}


		public void SetValue(CharMaxedStatValue value)
		{
			this.value = value;
		}

		public AttributeBarData GetData()
		{
			return data;
		}

		public virtual void UpdateValue()
		{
			if (character == null)
			{
				return;
			}
			
			if (data.fillAmountText != null)
			{
				data.fillAmountText.text = string.Format("{0}/{1}", Mathf.Round(value.Value), value.MaximumValue.Value);
			}

			float percentage = 0;
			if (value.MaximumValue.Value != 0)
			{
				percentage = value.Percentage;
			}
			// The fill is written only when the percentage changes, and containerUI is shown at
			// that point. Because the cache starts at 0, a value that stays at 0% never shows the
			// container from here.
			if (cachePercentage != percentage)
			{
				data.fill.fillAmount = percentage;
				data.containerUI.SetActive(true);
				cachePercentage = percentage;
			}


			float ghostValueAmount = ghostValue;
			if (ghostValueAmount == 0)
			{
				ghostValueAmount += value.FutureDelta.RunStack();
			}

			if (data.ghostMask != null && data.ghostValue != null)
			{
				float ghostPercentage = ghostValueAmount / value.MaximumValue.Value;
				// With a 50% fill and max 100, a ghost of +20 gives mask 0.7 and ghostValue 0.5. A
				// ghost of -20 gives mask 0.5 and ghostValue 0.2 + 1 - 0.5 = 0.7.
				if (ghostValueAmount > 0)
				{
					data.ghostMask.fillAmount = percentage + ghostPercentage;
					data.ghostValue.fillAmount = 1 - percentage;
				}
				else if (ghostValueAmount < 0)
				{
					data.ghostMask.fillAmount = percentage;
					data.ghostValue.fillAmount = -ghostPercentage + 1 - percentage;
				}
				else
				{
					data.ghostMask.fillAmount = 0;
					data.ghostValue.fillAmount = 0;
				}
				cacheGhostPercentage = ghostValueAmount;
			}
		}

		public void Flash()
		{
			SoundManager.PlayAudio(data.flashSound, MixerGroup.ui, 1f, false, null);
			if (flashCoroutine != null)
			{
				CoroutineManager.StopACoroutine(flashCoroutine);
            }
            flashCoroutine = CoroutineManager.RunExternalCoroutine(FlashCoroutine());
        }

		private IEnumerator FlashCoroutine()
		{
			Color clearColor = new Color(0, 0, 0, 0);
			// Each flash fades in to flashColor and back out. At flashSpeed 2 each half takes
			// about 0.5 seconds, so a flashCount of 3 lasts about 3 seconds.
			for (int i = 0; i < data.flashCount; i++)
			{
				float flashAmount = 0;
				while (flashAmount < 1)
				{
					flashAmount += Time.deltaTime * data.flashSpeed;
					flashAmount = Mathf.Clamp(flashAmount, 0, 1);
					data.flashFill.color = Color.Lerp(clearColor, data.flashColor, flashAmount);

                    yield return null;
				}
				while (flashAmount > 0)
				{
					flashAmount -= Time.deltaTime * data.flashSpeed;
					flashAmount = Mathf.Clamp(flashAmount, 0, 1);
					data.flashFill.color = Color.Lerp(clearColor, data.flashColor, flashAmount);

                    yield return null;
				}
			}
		}

		public void HideContainer()
		{
			data.containerUI.SetActive(false);
		}
		public void ShowContainer()
		{
			data.containerUI.SetActive(true);
		}
	}
}
