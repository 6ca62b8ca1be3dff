/*
 * Feeds a character's five starting attributes, each scaled by maxSize, into the radar chart in
 * the order strength, endurance, agility, intelligence, charisma.
 */
using UnityEngine;

namespace Garrato.UI
{
	public class AttributeRadarChart : MonoBehaviour 
	{
		public RadarChart chart;

		public float maxSize = 1;

		public void SetStats(CharacterBase character)
		{
			float[] parameters = new float[5];

			CharAttributeDataList attribs = character.characterData.startingAttributes.Get();

			parameters[0] =  attribs.strength * maxSize;
			parameters[1] =  attribs.endurance * maxSize;
			parameters[2] =  attribs.agility * maxSize;
			parameters[3] =  attribs.intelligence * maxSize;
			parameters[4] =  attribs.charisma * maxSize;
			
			chart.SetParameters(parameters);
		}
	}
}
