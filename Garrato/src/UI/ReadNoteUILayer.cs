using Garrato.Item;
using UnityEngine;

namespace Garrato.UI
{
/// <summary>
/// Displays a note through its own prefab; it must be opened with Open, which opens the layer and
/// then sets up the content, so the style finds its spawned rows active.
/// </summary>
public class ReadNoteUILayer : LayerUI
{
    public GameObject prefabPlacement;

	private GameObject prefab;

	public void Open(NoteItem note)
    {
        // Only one note prefab exists at a time; the previous one is destroyed.
        if (prefab != null)
        {
			Destroy(prefab);
        }

		prefab = Instantiate(note.itemData.notePrefab.Get());

		prefab.transform.SetParent(prefabPlacement.transform);
		prefab.transform.localPosition = Vector3.zero;
		prefab.transform.localScale = Vector3.one;

		base.OpenLayer();
		prefab.GetComponent<NoteStyle>().Init(note.itemData.noteContents.Get());
    }

	/// <summary>
	/// Plain OpenLayer is blocked so the layer never opens without a note; Open calls the base
	/// version directly.
	/// </summary>
	public override void OpenLayer()
	{
		Debug.LogError("Run 'Open()' for ReadNoteUILayer");
	}
    public override PauseType PausesGame()
    {
        return PauseType.Pause;
    }
}
}
