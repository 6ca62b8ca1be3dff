/*
 * Builds the wheel each time the object is enabled and lays the favourites out on a circle. Every
 * frame it maps the mouse's angle around this object's position to the nearest entry and tints
 * that entry. SelectIfPossible then passes that slot to the QuickSlotController. favorites,
 * entries and highlighted share indices: entry i shows favorites[i], and highlighted is either -1
 * or an index into favorites. The list is rebuilt only in OnEnable, so it shows the favourites as
 * they were when it was enabled.
 */
using System.Collections.Generic;
using Garrato.Item;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Garrato.UI
{
    /// <summary>
    /// The favourites wheel shown while the favourites key is held: the player's favourite slots
    /// around a circle, the one in the mouse's direction from the centre highlighted. Releasing
    /// the key selects the highlighted slot.
    /// </summary>
    public class QuickSlotListUI : MonoBehaviour
    {
        public GameObject entryPrefab;
        public Transform entryRoot;
        public float radius = 150f;
        /// <summary>
        /// Mouse distance from the centre, in pixels, below which nothing is highlighted.
        /// </summary>
        public float deadZone = 30f;
        public Color entryColor = Color.white;
        public Color highlightColor = Color.yellow;
        public TMP_Text nameText;

        private readonly List<QuickSlot> favorites = new List<QuickSlot>();
        private readonly List<Image> entries = new List<Image>();
        /// <summary>
        /// -1 means nothing is highlighted: the mouse is inside the dead zone, or there are no
        /// favourites.
        /// </summary>
        private int highlighted = -1;

        public int Highlighted => highlighted;

        private void OnEnable()
        {
            Build();
        }

        private void Build()
        {
            // OnEnable runs on every opening, so the previous entries are destroyed first to avoid
            // stacking copies.
            foreach (Image entry in entries)
            {
                if (entry != null) Destroy(entry.gameObject);
            }
            entries.Clear();
            favorites.Clear();
            highlighted = -1;

            if (PlayerCharacter.instance == null) return;
            foreach (QuickSlot slot in PlayerCharacter.instance.QuickSlotController.GetFavorites())
            {
                // Slots with no stack or no item are skipped. Later code reads
                // favorites[i].Stack.Item without null checks.
                if (slot?.Stack?.Item != null) favorites.Add(slot);
            }

            // Without a prefab, favorites is still filled, so Update, nameText and
            // SelectIfPossible keep working with no icons drawn.
            if (entryPrefab == null) return;
            for (int i = 0; i < favorites.Count; i++)
            {
                GameObject entryObject = Instantiate(entryPrefab, entryRoot != null ? entryRoot : transform);
                // Example with 4 favourites and radius 150: entry 1 is at angle pi/2, Sin gives 1
                // and Cos gives 0, so it sits at (150, 0), to the right of the centre.
                entryObject.transform.localPosition = Direction(i) * radius;
                Image image = entryObject.GetComponentInChildren<Image>();
                if (image != null) image.sprite = favorites[i].Stack.Item.itemData.icon.Get();
                entries.Add(image);
            }
            UpdateHighlight();
        }

        private void Update()
        {
            if (favorites.Count == 0) return;
            // Mouse coordinates are screen pixels. This matches only while the object's position
            // is also in screen pixels, as on a screen space overlay canvas.
            Vector2 fromCentre = (Vector2)(Input.mousePosition - transform.position);
            int newHighlight = -1;
            if (fromCentre.magnitude >= deadZone)
            {
                // Angle clockwise from the top, matched to the nearest entry.
                float angle = Mathf.Atan2(fromCentre.x, fromCentre.y) * Mathf.Rad2Deg;
                // Atan2 returns -180 to 180 degrees. Adding 360 to negative values gives 0 to 360,
                // the same clockwise-from-top convention as Direction.
                if (angle < 0f) angle += 360f;
                float step = 360f / favorites.Count;
                // Example with 4 favourites, so step is 90: an angle of 350 gives 3.89, which
                // rounds to 4, and modulo 4 gives entry 0. Angles just left of the top wrap to the
                // first entry.
                newHighlight = Mathf.RoundToInt(angle / step) % favorites.Count;
            }
            // Tints and the name text are rewritten only when the highlight changes.
            if (newHighlight != highlighted)
            {
                highlighted = newHighlight;
                UpdateHighlight();
            }
        }

        /// <summary>
        /// Selects the highlighted favourite, if there is one.
        /// </summary>
        public void SelectIfPossible()
        {
            if (highlighted < 0 || highlighted >= favorites.Count || PlayerCharacter.instance == null) return;
            PlayerCharacter.instance.QuickSlotController.SelectSlot(favorites[highlighted]);
        }

        private Vector2 Direction(int index)
        {
            // Entry 0 is at the top, and indices advance clockwise. Sine is used for x and cosine
            // for y, matching the Atan2(x, y) in Update.
            float angle = index * Mathf.PI * 2f / favorites.Count;
            return new Vector2(Mathf.Sin(angle), Mathf.Cos(angle));
        }

        private void UpdateHighlight()
        {
            for (int i = 0; i < entries.Count; i++)
            {
                if (entries[i] != null) entries[i].color = i == highlighted ? highlightColor : entryColor;
            }
            if (nameText != null)
            {
                nameText.text = highlighted >= 0 ? favorites[highlighted].Stack.Item.itemData.GetItemName() : string.Empty;
            }
        }
    }
}
