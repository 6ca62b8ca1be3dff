/*
 * Converts a number to Roman numerals by rounding it, then peeling off the largest fitting symbol
 * and recursing on the rest.
 */
using System;
using UnityEngine;

namespace Garrato
{
	public class RomanNumerals
	{
		public static string ToRoman(float number)
		{
			
			number = Mathf.Round(number);
			// Rounded values below 0 or above 3999 throw; 0 returns an empty string.
			if ((number < 0) || (number > 3999)) throw new ArgumentOutOfRangeException("insert value betwheen 1 and 3999");
			if (number < 1) return string.Empty;
			// Example: 1994 gives M, then CM for 994, XC for 94 and IV for 4, which is MCMXCIV.
			if (number >= 1000) return "M" + ToRoman(number - 1000);
			if (number >= 900) return "CM" + ToRoman(number - 900);
			if (number >= 500) return "D" + ToRoman(number - 500);
			if (number >= 400) return "CD" + ToRoman(number - 400);
			if (number >= 100) return "C" + ToRoman(number - 100);
			if (number >= 90) return "XC" + ToRoman(number - 90);
			if (number >= 50) return "L" + ToRoman(number - 50);
			if (number >= 40) return "XL" + ToRoman(number - 40);
			if (number >= 10) return "X" + ToRoman(number - 10);
			if (number >= 9) return "IX" + ToRoman(number - 9);
			if (number >= 5) return "V" + ToRoman(number - 5);
			if (number >= 4) return "IV" + ToRoman(number - 4);
			if (number >= 1) return "I" + ToRoman(number - 1);
			return string.Empty;
		}
	
	}
}
