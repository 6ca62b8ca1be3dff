using System;
using Garrato.Avatar;
using Sirenix.OdinInspector;
using UnityEngine;
namespace Garrato.Animation
{
	/// <summary>
	/// An asset that describes one animation event and which optional object, float and int
	/// parameters it shows in the inspector.
	/// </summary>
	[CreateAssetMenu(menuName = "Garrato/Animation/Animation Event Asset")]
	public class AnimationEventAsset : SerializedScriptableObject
	{
		/// <summary>
		/// Function that is run by an animation event to trigger an event.
		/// </summary>
		public string id;
		/// <summary>
		/// Enable an object parameter for this event.
		/// </summary>
		public bool enableObject;
		/// <summary>
		/// A label to give the inspector to tell the user what the purpose of the object parameter is.
		/// </summary>
		public string objectLabel;
		/// <summary>
		/// The type of asset we expect to see for the object parameter.
		/// </summary>		
		public Type objectType;
		/// <summary>
		/// Enable a float value.
		/// </summary>
		public bool enableFloat;
		/// <summary>
		/// A label to give the inspector to tell the user what the purpose of the float parameter is.
		/// </summary>
		public string floatLabel;
		/// <summary>
		/// Should a slider be used for the float parameter?
		/// </summary>
		public bool floatSlider;
		/// <summary>
		/// The minimal value float value
		/// </summary>
		public float floatMinValue = 1.0f;
		/// <summary>
		/// The maximum value for a float parameter, shouldn't beless or the same as the min value
		/// </summary>
		public float floatMaxValue;
		/// <summary>
		/// Enable an int value.
		/// </summary>
		public bool enableInt;
		/// <summary>
		/// A label to give the inspector to tell the user what the purpose of the int parameter is.
		/// </summary>
		public string intLabel;
		/// <summary>
		/// Should a slider be used for an int parameter?
		/// </summary>
		public bool intSlider;
		/// <summary>
		/// The maximum int value, defaults to -1
		/// </summary>
		public int intMaxValue = -1;
		/// <summary>
		/// The minimal int value, defaults to -1
		/// </summary>
		public int intMinValue = -1;
	}
}
