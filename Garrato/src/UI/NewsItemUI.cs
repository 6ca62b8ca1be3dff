/*
 * Shows a patch's version and creates one category prefab under categoryParent for each category,
 * passing each its category model.
 */
using TMPro;
using UnityEngine;

namespace Garrato.UI
{
	public class NewsItemUI : MonoBehaviour
	{
		[SerializeField] private TMP_Text versionText;

		[SerializeField] private GameObject categoryPrefab;
		[SerializeField] private Transform categoryParent;

		public void Init(NewsUI.PatchModel patch)
		{
			versionText.text = patch.version;

			for (int i = 0; i < patch.categories.Length; i++)
			{
				GameObject categoryPrefabUI = Instantiate(categoryPrefab, categoryParent);
				// The category prefab must carry a NewsItemCategoryUI component for this Init
				// call.
				categoryPrefabUI.GetComponent<NewsItemCategoryUI>().Init(patch.categories[i]);
			}
		}
	}
}
