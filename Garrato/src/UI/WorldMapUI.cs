/*
 * Renders a pannable, zoomable map in UI space. Init lays out the map's pre-stitched texture parts
 * under mapPartRoot, optionally builds a fog-of-war texture, and centres the view on the player's
 * map position. All placement goes through GlobalPositionToMapPosition, which subtracts the centre
 * world position, divides by the map's worldMapDivision, adds the drag offset and multiplies by
 * zoom. UpdateTransforms reapplies this to map parts, icons, the player icon and fog whenever any
 * of them change. Update follows the player, pans while the left button is held after a
 * pointer-down from WorldMapUIClickDetection, turns a nearly still press-and-release into onClick,
 * and clamps scroll zoom to the map's limits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using Garrato.RecordSystem;

namespace Garrato.UI
{
    /// <summary>
    /// Pairs a spawned icon with the world position that WorldMapUI converts to map space; as a
    /// struct it is copied on assignment, so setting worldPosition on a copy leaves the stored one
    /// unchanged.
    /// </summary>
    public struct WorldMapIcon
    {
        public GameObject iconObject;
        public Vector3 worldPosition;

        public WorldMapIcon(GameObject iconObject, Vector3 worldPosition)
        {
            this.iconObject = iconObject;
            this.worldPosition = worldPosition;
        }
    }

    public class WorldMapUI : MonoBehaviour
    {
        public float scrollSensitivity; 
        public float dragSensitivity; 
        [Header("Settings")]
        public float zoomMultiplier = 1f; 
        public float zoomScrollExtraMultiplier = 1f;
        public bool enableInterface = true;
        /// <summary>
        /// Scale applied to map parts and map positions; OnEnable sets it from the map's
        /// defaultMapZoom times zoomMultiplier, and scrolling changes it within the map's min/max
        /// range.
        /// </summary>
        private float zoom = 2;
        public Image backgroundImage;
        public bool alwaysOverlap = true;
        public float clickMaxDelta = 0.1f;

        /// <summary>
        /// UI units per grid cell, used to size both the map parts and the fog image.
        /// </summary>
        private int cellSize = 50;

        public Transform maskRoot;
        public Transform mapPartRoot;
        public Transform fogOfWarRoot;
        public Transform iconListRoot;

        [Header("Fog Of War")]
        public bool enableFogOfWar;
        public Gradient fogOfWarColor;
        public float fogOfWarColorScale = 1;
        public float fogOfWarAlphaScale = 1;
        public float fogOfWarAlphaAmount = 0.2f;
        public FilterMode fogOfWarFilter;

        List<WorldMapIcon> icons;
        WorldMapIcon playerIcon;
        MapData map;
        bool isOverriden;

        MapData lastMapZoom;
        bool detectedMouseDown;
        Vector2 lastMousePosition;
        Vector2 lastMousePositionUp;

        /// <summary>
        /// centerOffset is the pan in map units before zoom. centerWorldPosition is the world point
        /// at the view origin: Init sets it from the player's map position, and without the
        /// interface Update sets it each frame.
        /// </summary>
        Vector2 centerOffset;
        Vector3 centerWorldPosition;

        Texture2D fogOfWarTexture;
        GameObject fogOfWarObj;

        // Used for map overriding
        CellData anchoredCell;
        /// <summary>
        /// Pairs of (door position in the current cell, connected portal position on the displayed
        /// map), rebuilt when the current cell changes.
        /// </summary>
        List<(Vector3, Vector3)> anchorPositionMappings;

        public Action onClick;

        private void GenerateFogOfWarImage()
        {
            // The fog texture has fowSubCellCount texels per grid cell on each axis, e.g. a 10x8
            // grid with 4 sub-cells gives a 40x32 texture.
            Vector2Int textureSize = new Vector2Int(
                map.gridSize.x * map.mapSettings.fowSubCellCount,
                map.gridSize.y * map.mapSettings.fowSubCellCount);

            if (fogOfWarTexture == null)
            {
                fogOfWarTexture = new Texture2D(textureSize.x, textureSize.y, TextureFormat.RGBA32, false);
                fogOfWarTexture.filterMode = fogOfWarFilter;
            }
            else
            {
                if (fogOfWarTexture.width != textureSize.x || fogOfWarTexture.height != textureSize.y)
                {
                    fogOfWarTexture.Resize(textureSize.x, textureSize.y);
                }
            }

            var pixels = new Color[textureSize.x * textureSize.y];

            // Indexed [x][y] over sub-cells; the map must already have an entry in the fog
            // manager, and the arrays must cover the texture size.
            bool[][] enteredCells =  WorldManager.instance.fogOfWarManager.enteredSubCells[map];

            for(int x = 0; x < textureSize.x; x++)
            {
                for(int y = 0; y < textureSize.y; y++)
                {
                    // Entered sub-cells keep the default transparent color, so the map shows
                    // through them.
                    if (enteredCells[x][y] == false)
                    {
                        // Each entered neighbour on the four sides multiplies the fog alpha by
                        // 0.75 to soften the edge; two entered neighbours give 0.5625.
                        float multi = 1;
                        if (x > 0)
                        {
                            if (enteredCells[x - 1][y] == true)
                            {
                                multi *= 0.75f;
                            }
                        }
                        if (y > 0)
                        {
                            if (enteredCells[x][y - 1] == true)
                            {
                                multi *= 0.75f;
                            }
                        }
                        if (x < textureSize.x - 1)
                        {
                            if (enteredCells[x + 1][y] == true)
                            {
                                multi *= 0.75f;
                            }
                        }
                        if (y < textureSize.y-1)
                        {
                            if (enteredCells[x][y + 1] == true)
                            {
                                multi *= 0.75f;
                            }
                        }

                        // Pixels are row-major at x + y * width. Color and alpha use separate
                        // Perlin samples: alpha is 1 minus noise times fogOfWarAlphaAmount, e.g.
                        // noise 0.5 with amount 0.2 gives 0.9 before the neighbour factor.
                        pixels[x + y * textureSize.x] = fogOfWarColor.Evaluate(Mathf.PerlinNoise(x * fogOfWarColorScale, y * fogOfWarColorScale));
                        pixels[x + y * textureSize.x].a = (1 - Mathf.PerlinNoise(x * fogOfWarAlphaScale, y * fogOfWarAlphaScale) * fogOfWarAlphaAmount) * multi;
                    }
                }
            }

            fogOfWarTexture.SetPixels(pixels);
            fogOfWarTexture.Apply();

            // A new GameObject is created on each call; Init destroys the previous one before
            // calling this.
            fogOfWarObj = new GameObject();
            fogOfWarObj.transform.SetParent(fogOfWarRoot);
            fogOfWarObj.transform.localScale = new Vector3(1, 1, 1);

            var image = fogOfWarObj.AddComponent<RawImage>();
            image.texture = fogOfWarTexture;

            // The image spans cellSize UI units per grid cell, matching the map parts;
            // UpdateTransforms positions and scales it later.
            int imgSizeX = Mathf.FloorToInt(this.cellSize * map.gridSize.x);
            int imgSizeY = Mathf.FloorToInt(this.cellSize * map.gridSize.y);

            image.GetComponent<RectTransform>().sizeDelta = new Vector2(imgSizeX, imgSizeY);
        }

        /// <summary>
        /// Returns the player's position in the displayed map's world coordinates: the real
        /// position when not overriding, and otherwise a position mapped through portal anchors.
        /// </summary>
        public Vector3 GetPlayerMapPosition()
        {
            if(!isOverriden && PlayerCharacter.instance != null)
            {
                return PlayerCharacter.instance.Transform.position;
            }

            // Anchors are recomputed only when the current cell changes. Each enabled Door whose
            // connected portal has a PortalRecord on this map adds one pair.
            if (anchoredCell != WorldManager.instance.currentCell)
            {
                anchorPositionMappings = new List<(Vector3, Vector3)>();
                var portals = GameObject.FindObjectsOfType<Door>();
                foreach(var p in portals)
                {
                    if (p.enablePortal && p.connectedPortal != null)
                    {
                        var record = p.connectedPortal.GetRecord<PortalRecord>();
                        if(record != null)
                        {
                            if(record.transform.mapID == map.id)
                            {
                                anchorPositionMappings.Add((p.transform.position, record.transform.position));
                            }
                        }
                    }
                }

                anchoredCell = WorldManager.instance.currentCell;
            }

            // With one anchor, the player's offset from the door is added to the portal position,
            // scaled by the cell's mapUIScaling when that is positive. With no anchors, a warning
            // is logged and the origin is returned.
            if (anchorPositionMappings.Count < 2) 
            {
                if (anchorPositionMappings.Count == 1)
                {
                    Vector3 offset = PlayerCharacter.instance.Transform.position - anchorPositionMappings[0].Item1;

                    if (anchoredCell.cellSettings.mapUIScaling > 0)
                    {
                        offset *= anchoredCell.cellSettings.mapUIScaling;
                    }

                    return anchorPositionMappings[0].Item2 + offset;
                }

                Debug.Log("Warning: Could not correctly calculate player overriden map position - no portals found.");

                return new Vector3(0, 0, 0);
            } 

            // With two or more anchors only the first two are used. scale is their distance on the
            // map divided by their distance in the cell, e.g. doors 10 apart and portals 50 apart
            // give 5. The player's offset from the first door is then scaled and added to the
            // first portal. No rotation is applied, and a zero cell distance counts as 1.
            var vec1 = anchorPositionMappings[0];
            var vec2 = anchorPositionMappings[1];

            Vector3 dist = vec1.Item1 - vec2.Item1;
            Vector3 dist2 = vec1.Item2 - vec2.Item2;

            float scale = dist2.magnitude / (dist.magnitude == 0 ? 1 : dist.magnitude);

            Vector3 distP = PlayerCharacter.instance.Transform.position - vec1.Item1;

            return vec1.Item2 + distP * scale;
        }

        /// <summary>
        /// Stores the given list as is and reparents each icon under iconListRoot at unit scale
        /// before positioning them.
        /// </summary>
        public void SetIcons(List<WorldMapIcon> icons)
        {
            this.icons = icons;

            foreach (var i in this.icons)
            {
                i.iconObject.transform.SetParent(iconListRoot);
                i.iconObject.transform.localScale = Vector3.one;
            }

            UpdateTransforms();
        }

        public void Init(MapData map, bool isOverriden, WorldMapIcon playerIcon)
		{
            this.map = map;
            this.isOverriden = isOverriden;
            this.playerIcon = playerIcon;
            icons = new List<WorldMapIcon>() { };
            // The view is centred on the player's map position at init; when the interface is
            // enabled, later panning changes centerOffset rather than this value.
            centerWorldPosition = GetPlayerMapPosition();

            // Removes parts from a previous Init so that reinitialising does not stack old
            // textures.
            for (int i = 0; i < mapPartRoot.childCount;i++)
            {
                Destroy(mapPartRoot.GetChild(i).gameObject);
            }
            Destroy(fogOfWarObj);

            // Without GeneratedMapAssets both arrays are empty and no parts are placed.
            Texture2D[] oldParts = map.GeneratedMapAssets ? map.GeneratedMapAssets.stitchedMapTextureParts : new Texture2D[] { };
            Vector2Int[] oldPartPositions = map.GeneratedMapAssets ? map.GeneratedMapAssets.stitchedMapTexturePartPositions : new Vector2Int[] { };

            Bounds generatedBounds = new Bounds(new Vector3(0, 0, 0), new Vector3(0, 0, 0));

            for (int i = 0; i < oldParts.Length; i++)
            {
                Texture2D texture = oldParts[i];
                GameObject gridPart = new GameObject();

                gridPart.transform.SetParent(mapPartRoot);

                Vector2Int partRealSize = map.GeneratedMapAssets.stitchedMapTexturePartSize;
                Vector2Int partNormalSize = map.GeneratedMapAssets.stitchedMapTextureNormalSize;

                // A part's displayed size scales its texture pixels by cellSize per normal part
                // size per grid cell, e.g. texture width 512, normal size 1024, cellSize 50 and
                // gridSize.x 20 give 512 * (50/1024) * 20 = 500.
                int imgSizeX = Mathf.FloorToInt(texture.width * (this.cellSize / (float)partNormalSize.x) * map.gridSize.x);
                int imgSizeY = Mathf.FloorToInt(texture.height * (this.cellSize / (float)partNormalSize.y) * map.gridSize.y);

                int partImgSizeX = Mathf.FloorToInt(partRealSize.x / (float)partNormalSize.x * this.cellSize * map.gridSize.x);
                int partImgSizeY = Mathf.FloorToInt(partRealSize.y / (float)partNormalSize.y * this.cellSize * map.gridSize.y);

                // Part positions are in real-size part units and are converted to UI units through
                // the part's real displayed size.
                int absPosX = Mathf.FloorToInt(oldPartPositions[i].x / (float)partRealSize.x * partImgSizeX);
                int absPosY = Mathf.FloorToInt(oldPartPositions[i].y / (float)partRealSize.y * partImgSizeY);

                gridPart.transform.localPosition = new Vector3(absPosX, absPosY, 0);
                gridPart.transform.localScale = new Vector3(1, 1, 1);

                var image = gridPart.AddComponent<RawImage>();
                image.texture = texture;

                gridPart.GetComponent<RectTransform>().sizeDelta = new Vector2(imgSizeX, imgSizeY);

                Bounds partBounds = new Bounds(new Vector3(absPosX, absPosY, 0), new Vector3(imgSizeX, imgSizeY, 0));
                generatedBounds.Encapsulate(partBounds);
            }

            if(enableFogOfWar)
            {
                GenerateFogOfWarImage();
            }

            backgroundImage.color = map.GeneratedMapAssets? map.GeneratedMapAssets.edgeMapChunkColor : map.mapSettings.minimapColor;
            playerIcon.iconObject.transform.SetParent(iconListRoot);
            playerIcon.iconObject.transform.localScale = Vector3.one;
            centerOffset = Vector2.zero;
            playerIcon.worldPosition = centerWorldPosition;

            UpdateTransforms();
        }

        private void OnEnable()
        {
            if (lastMapZoom != map)
            {
                // Zoom goes back to the map's default scaled by zoomMultiplier, and the player
                // icon returns to the view centre.
                zoom = map.mapSettings.defaultMapZoom * zoomMultiplier;
                playerIcon.worldPosition = centerWorldPosition;

                UpdateTransforms();
            }
        }

        private void OnDestroy()
        {
            Destroy(fogOfWarTexture);
        }

        /// <summary>
        /// WorldMapUIClickDetection calls this when the pointer goes down on the map; Update then
        /// handles dragging until the left button is released.
        /// </summary>
        public void OnPointerDown()
        {
            detectedMouseDown = true;
            lastMousePosition = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
        }

        private void Update()
        {
            Vector3 cenPos = GetPlayerMapPosition();

            // Without the interface, the view itself follows the player rather than only the icon,
            // and no pan, click or zoom input is read.
            if (!enableInterface)
            {
                if(centerWorldPosition != cenPos)
                {
                    centerWorldPosition = cenPos;
                    playerIcon.worldPosition = centerWorldPosition;
                    UpdateTransforms();
                }
                return;
            }

            if (playerIcon.worldPosition != cenPos)
            {
                playerIcon.worldPosition = cenPos;
                UpdateTransforms();
            }

            Vector2 mousePosition = new Vector2(Input.mousePosition.x, Input.mousePosition.y);

            if (detectedMouseDown)
            {
                if (Input.GetMouseButton(0))
                {
                    Vector2 delta = lastMousePosition - mousePosition;

                    // The offset moves with the mouse and is divided by zoom, so a drag pans the
                    // same screen distance at any zoom. A maxMapDistance of 0 means no limit;
                    // otherwise the offset is clamped to a circle of that radius.
                    centerOffset -= delta * dragSensitivity / zoom;
                    if(map.mapSettings.maxMapDistance != 0 && centerOffset.magnitude > map.mapSettings.maxMapDistance)
                    {
                        centerOffset = centerOffset.normalized * map.mapSettings.maxMapDistance;
                    }
                    UpdateTransforms();
                }
                else
                {
                    detectedMouseDown = false;

                    // A release counts as a click only if the mouse is within clickMaxDelta of
                    // where it was before the press, because lastMousePositionUp stops updating
                    // while the button is down.
                    if (IsMouseOverlap(mousePosition) && (Vector2.Distance(lastMousePositionUp, mousePosition) < clickMaxDelta))
                        onClick?.Invoke();
                }

                lastMousePosition = mousePosition;
            }
            else
            {
                lastMousePositionUp = mousePosition;
            }

            if(IsMouseOverlap(mousePosition) && Input.mouseScrollDelta != Vector2.zero)
            {
                // Each scroll step adds a fixed amount plus a share of the current zoom, so
                // zooming speeds up as zoom grows. For example, zoom 2, sensitivity 0.1, extra
                // multiplier 0.1 and scroll +1 give 2 + 0.1 + 0.2 = 2.3, before clamping.
                zoom += Input.mouseScrollDelta.y * scrollSensitivity + Input.mouseScrollDelta.y * (zoomScrollExtraMultiplier*zoom);

                if (zoom < map.mapSettings.minMapZoom * zoomMultiplier)
                    zoom = map.mapSettings.minMapZoom * zoomMultiplier;
                if (zoom > map.mapSettings.maxMapZoom * zoomMultiplier)
                    zoom = map.mapSettings.maxMapZoom * zoomMultiplier;

                UpdateTransforms();
            }
        }

        private void UpdateTransforms()
        {
            // Grid offset and size are in cells; multiplying by the map's cellSize gives world
            // units on the x/z plane.
            Vector3 worldGridMapPos = new Vector3(map.gridOffset.x, 0, map.gridOffset.y) * map.mapSettings.cellSize;
            Vector3 worldGridMapSize = new Vector3(map.gridSize.x, 0, map.gridSize.y) * map.mapSettings.cellSize;

            // The map part root is anchored at the grid offset plus a sixth of the grid size,
            // while the fog image is placed at the grid centre.
            Vector3 gridOffsetModified = worldGridMapPos + worldGridMapSize / 6;

            var mapPartRect = mapPartRoot.GetComponent<RectTransform>();
            mapPartRect.localPosition = GlobalPositionToMapPosition(gridOffsetModified);
            mapPartRect.localScale = new Vector3(zoom, zoom, 1);

            foreach (var i in icons)
            {
                i.iconObject.transform.localPosition = GlobalPositionToMapPosition(i.worldPosition);
            }

            playerIcon.iconObject.transform.localPosition = GlobalPositionToMapPosition(playerIcon.worldPosition);

            if (enableFogOfWar)
            {
                fogOfWarObj.GetComponent<RectTransform>().localPosition = GlobalPositionToMapPosition(worldGridMapPos + worldGridMapSize / 2);
                fogOfWarObj.GetComponent<RectTransform>().localScale = new Vector3(zoom, zoom, 1);
            }
        }

        /// <summary>
        /// Inverse of GlobalPositionToMapPosition: undo zoom, remove the pan offset, scale by
        /// worldMapDivision and add the centre; the result has y = 0.
        /// </summary>
        public Vector3 MapPositionToGlobalPosition(Vector2 mapPosition)
        {
            var mapper = map.mapSettings.worldMapDivision;
            Vector2 posv = new Vector2(mapPosition.x, mapPosition.y);

            posv /= zoom;
            posv -= centerOffset;

            Vector2 worldCen = new Vector2(centerWorldPosition.x, centerWorldPosition.z);
            Vector2 wposv = new Vector2(posv.x * mapper.x, posv.y * mapper.y) + worldCen;

            return new Vector3(wposv.x, 0, wposv.y);
        }

        /// <summary>
        /// World x/z relative to the centre is divided by worldMapDivision, shifted by the pan and
        /// scaled by zoom. For example, centre (0,0), point (100,0,40), division (10,10), no pan
        /// and zoom 2 give (20, 8).
        /// </summary>
        public Vector2 GlobalPositionToMapPosition(Vector3 globalPosition)
        {
            var mapper = map.mapSettings.worldMapDivision;

            Vector2 worldCen = new Vector2(centerWorldPosition.x, centerWorldPosition.z);
            Vector2 posv = new Vector2(globalPosition.x, globalPosition.z) - worldCen;

            return (new Vector2(posv.x / mapper.x, posv.y / mapper.y) + centerOffset) * zoom;
        }

        private bool IsMouseOverlap(Vector2 mousePosition)
        {
            // With alwaysOverlap set, scroll and clicks are accepted anywhere on screen.
            if (alwaysOverlap)
                return true;

            return GetComponent<RectTransform>().rect.Contains(GetLocalMousePosition(mousePosition));
        }

        public Vector2 GetLocalMousePosition(Vector2 mousePosition)
        {
            RectTransform rt = GetComponent<RectTransform>();
            // The mouse position is taken relative to the rect's world position and divided by its
            // lossy scale; IsMouseOverlap tests the result against the rect.
            Vector2 fakeOffset = mousePosition - new Vector2(rt.position.x, rt.position.y);
            fakeOffset = new Vector2(fakeOffset.x / rt.lossyScale.x, fakeOffset.y / rt.lossyScale.y);
            return fakeOffset;
        }
    }
}
