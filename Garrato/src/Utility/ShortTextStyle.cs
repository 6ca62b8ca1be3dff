/*
 * At Start, rewrites TextMeshPro tags: each </x> becomes </style>, then each <x> becomes
 * <style='x'>.
 */
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;

namespace Garrato.Utility
{
	public class ShortTextStyle : MonoBehaviour
	{
		TMP_Text text;

		void Start()
		{
			text = GetComponent<TMP_Text>();
			text.text = Regex.Replace(Regex.Replace(text.text, "<\\/(.*?)>", "</style>"), "<(?!\\/)(.*?)>", "<style='$1'>");
		}
	}
}
