/*
 * Shows the name passed to Init on the attached TextMeshPro text.
 */
using TMPro;
using UnityEngine;

namespace Garrato
{
	public class GiveawayBoxReward : MonoBehaviour
	{
		public TMP_Text text;
		
		public void Init(string name)
		{
			text.text = name;
		}
	}
}
