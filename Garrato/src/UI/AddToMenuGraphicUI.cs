/*
 * Registers the serialized images and texts with the shared MenuGraphicTimedUI instance when the
 * component starts, and removes the same ones again when it is destroyed, so they stay registered
 * only while this object exists.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Garrato.UI
{
	public class AddToMenuGraphicUI : MonoBehaviour 
	{
		[SerializeField]
		private List<Image> images;
		[SerializeField]
		private List<Text> texts;
	
		void Start () 
		{
			foreach (Image img in images)
			{
				MenuGraphicTimedUI.instance.AddImage(img);
			}
			foreach (Text text in texts)
			{
				MenuGraphicTimedUI.instance.AddText(text);
			}
		}

		private void OnDestroy()
		{
			foreach (Image img in images)
			{
				MenuGraphicTimedUI.instance.RemoveImage(img);
			}
			foreach (Text text in texts)
			{
				MenuGraphicTimedUI.instance.RemoveText(text);
			}
		}
	
	}
}
