/*
 * Base for note layouts: holds the text and image prefabs and tracks every object BuildPage
 * spawns, so ClearPages can destroy them before the next render. Init does nothing here and is
 * meant for subclasses to override.
 */
using System.Collections.Generic;
using Garrato.Item;
using UnityEngine;

namespace Garrato.UI
{
	public class NoteStyle : MonoBehaviour
	{
		[Header("Prefabs")]
		public GameObject textContentPrefab;
		public GameObject imageContentPrefab;

		protected List<GameObject> spawnedObjects = new List<GameObject>();

		public virtual void Init(NoteItem.NoteContents contents)
		{

		}

		protected void ClearPages()
		{
			foreach (var spawnedObject in spawnedObjects)
			{
				Destroy(spawnedObject);
			}

			spawnedObjects = new List<GameObject>();
		}


		protected void BuildPage(Transform root, List<NoteItem.NoteSection> sections)
		{
			foreach (var section in sections)
			{
				// A section can give both text and an image, and each non-empty part gets its own
				// instance under root, text first.
				if (section.textContent != "")
				{
					GameObject textInstance = Instantiate(textContentPrefab, root);
					// Scale and active state are forced so the instance shows at unit local scale
					// even if the prefab is saved inactive.
					textInstance.transform.localScale = Vector3.one;
					textInstance.SetActive(true);
					textInstance.GetComponentInChildren<TMPro.TMP_Text>().text = section.textContent;

					spawnedObjects.Add(textInstance);
				}
					
				if (section.imageContent != null)
				{
					GameObject imageInstance = Instantiate(imageContentPrefab, root);
					imageInstance.transform.localScale = Vector3.one;
					imageInstance.SetActive(true);
					imageInstance.GetComponentInChildren<UnityEngine.UI.Image>().sprite = section.imageContent;

					spawnedObjects.Add(imageInstance);
				}
			}
		}
	}
}
