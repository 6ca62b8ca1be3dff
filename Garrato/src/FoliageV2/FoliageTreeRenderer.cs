using UnityEngine;
using GPUInstancer;
using System.Collections.Generic;
using System;
using System.Linq;

namespace Garrato.FoliageV2
{
  public class FoliageTreeRenderer : FoliageRenderer, IOcclusionCullingBatched, IFoliageRenderer
  {
    //Trees
    public List<TreeAsset> treeAssets;
    public bool enableDebugGameObject { get; private set; }

    //DEBUG
    public bool affectsStaticOcclusionCulling;
    public List<Material> debugMaterials;
    public GameObject debugGameObject;

    //SHADOWS
    private bool shadowsEnabled = true;
    private float shadowDistance = 100;
    protected override bool ShadowsEnabled { get { return shadowsEnabled; } }
    protected override float ShadowDistance { get { return shadowDistance; } }

    //Further increase view distance if needed for the gpuinstancing, multiply by base and load settings view distance to get the real distance, is not exposed ever
    private float internalDistanceMultiplier = 1;
    protected override float InternalDistanceMultiplier { get { return internalDistanceMultiplier; } }

    //Shader properties
    public string leafColorPropertyID = "_LeafColor";

    //Runtime Debug Probing
    public bool enableDebugMaterial { get; private set; }
    public bool enableDebugImpostorMaterial { get; private set; }
    public int debugMaterialIndex { get; set; }

    //Private
    private CellData[] cellbuffer = new CellData[10000]; //Defined cell buffer
    protected List<ITreeVariationData> _variationDataList;
    protected List<GameObject> occlusionMeshes;

    [NonSerialized]
    public float debugDistanceMultiplier = 1;

    void IFoliageRenderer.SetAssets(List<IFoliageAsset> assets)
    {
      treeAssets = assets.Cast<TreeAsset>().ToList();
    }

    List<IFoliageAsset> IFoliageRenderer.GetAssets()
    {
      return treeAssets.Cast<IFoliageAsset>().ToList();
    }

    IFoliageAsset IFoliageRenderer.GetAssetAt(int index)
    {
      return treeAssets[index];
    }

    //Implementation for making trees occlusion culled in the static occlusion map
    void IOcclusionCullingBatched.PreBatch(List<CellData> cells)
    {
      occlusionMeshes = new List<GameObject>();

      // The list is always made, so PostBatch has one to clear even when occlusion baking is
      // turned off.
      if (!affectsStaticOcclusionCulling)
        return;

      var mat = new UnityEngine.Material(Shader.Find("Diffuse"));

      foreach (var cell in cells)
      {
        if (cell == null || cell.foliageCellData == null)
          continue;

        for (int i = 0; i < treeAssets.Count; i++)
        {
          if (treeAssets[i].occlusionMesh == null)
            continue;

          List<TreeFoliageInstance> foliage = cell.foliageCellData.GetTreeInstanceList(i);
          if (foliage != null)
            for (int f = 0; f < foliage.Count; f++)
            {
              var go = new GameObject();
              go.name = "Temporary Occlusion Mesh";
              // Marked static so static occlusion baking counts these temporary meshes as
              // occluders.
              go.isStatic = true;
              go.transform.parent = this.transform;
              go.AddComponent<MeshFilter>().sharedMesh = treeAssets[i].occlusionMesh;
              go.AddComponent<MeshRenderer>().sharedMaterial = mat;
              go.transform.position = foliage[f].Position;
              go.transform.rotation = foliage[f].Rotation;
              go.transform.localScale = foliage[f].GetRealScale(treeAssets[i]);
              occlusionMeshes.Add(go);
            }
        }
      }

      Debug.Log("Batched " + occlusionMeshes.Count);
    }

    void IOcclusionCullingBatched.PostBatch(List<CellData> cells)
    {
      if (occlusionMeshes == null)
        return;

      foreach (GameObject go in occlusionMeshes)
        GameObject.DestroyImmediate(go);

      occlusionMeshes = null;
    }

    //Use this method to enable debug probing
    #region Debug Probing

    public void EnableDebugMaterialRender(bool debugMainMeshes)
    {
      if (debugMainMeshes)
        enableDebugMaterial = true;
      else
        enableDebugImpostorMaterial = true;

      UpdateFoliageAssets();
    }

    public void DisableDebugMaterialRender(bool debugMainMeshes)
    {
      if (debugMainMeshes)
        enableDebugMaterial = false;
      else
        enableDebugImpostorMaterial = false;

      UpdateFoliageAssets();
    }

    public void EnableDebugMeshRender()
    {
      enableDebugGameObject = true;
      UpdateFoliageAssets();
    }

    public void DisableDebugMeshRender()
    {
      enableDebugGameObject = false;
      UpdateFoliageAssets();
    }
    #endregion

    //Initialization
    #region Initialization

    public override void Awake()
    {
      base.Awake();

      //Add on settings change delegate
      if (UnityEngine.Application.isPlaying)
      {
        GarratoSettings.AddToSettingsChange(OnSettingsChange, true);
      }
      else
      {
        internalDistanceMultiplier = 1; //When in level editor set distance multiplier to 1
      }
    }

    public override void OnEnable()
    {
      base.OnEnable();

      //Force call on availability of the correct gpu buffers, on awake sw is not initialized yet
      if(UnityEngine.Application.isPlaying)
      {
        // At runtime on enable, quick play needs the assets rebuilt here, because the streamer is
        // not ready during Awake.
        if(WorldStreamer.instance.quickPlay)
        {
          UpdateFoliageAssets(); //We need to call this after OnEnable so that we can see the foliage in quickplay
        }
      }
    }

    public override void OnDisable()
    {
      if (UnityEngine.Application.isPlaying)
      {
        // Unsubscribes the cell events that InitializeRenderer added, so a disabled renderer does
        // not rebuild on cell loads.
        WorldManager.instance.OnCellLoad -= UpdateActiveCells;
        WorldManager.instance.OnCellUnLoad -= UpdateActiveCells;
      }

      base.OnDisable();
    }

    //Update and get all settings from grapchis options saved, e.g levels of detail and foliage view distance and shadow distance

    protected virtual void OnSettingsChange()
    {
      //Gat all settings from garrato settings class
      internalDistanceMultiplier = GarratoSettings.currentGraphicsSettings.foliageDistanceMultiplier;
      shadowsEnabled = GarratoSettings.currentGraphicsSettings.foliageShadows == GraphicSettings.FoliageShadows.None ? false : true;
      shadowDistance = UnityEngine.QualitySettings.shadowDistance + GarratoSettings.advancedGraphicSettings.GetFoliageShadowDistance(GarratoSettings.currentGraphicsSettings.shadowQuality);

      UpdateFoliageAssets();
      // Cells are gathered again because the changed distance multiplier alters each prototype's
      // maxDistance, which decides which cells pass.
      UpdateActiveCells();
    }

    protected override void InitializeRenderer()
    {
      //Logic for setting active and unactive trees for the renderer, using the already provided information from WorldManager
      if (UnityEngine.Application.isPlaying)
      {
        //Delegate syncing
        WorldManager.instance.OnCellLoad -= UpdateActiveCells;
        WorldManager.instance.OnCellUnLoad -= UpdateActiveCells;
        WorldManager.instance.OnCellLoad += UpdateActiveCells;
        WorldManager.instance.OnCellUnLoad += UpdateActiveCells;
        UpdateActiveCells();
      }
    }

    #endregion

    //Use this method to eapply the color variations and instance color after a buffer change or a cell change

    #region Color Variation

    protected void ApplyColorVariation(bool force)
    {
      for (int i = 0; i < treeAssets.Count; i++)
      {
        if (treeAssets[i].enableLeafColor)
          ApplyColorVariation(leafColorPropertyID, i, force);
      }
    }


    protected void ApplyColorVariation(string propertyID, int assetIndex, bool force)
    {
      if (runtimeDataList == null)
        return;

      if (assetIndex >= runtimeDataList.Count || assetIndex < 0)
        return;

      var instanceCount = runtimeDataList[assetIndex].instanceCount;

      TreeVariationData<Color> variationData = null;

      //Find already existing variation data
      if (_variationDataList != null)
      {
        for (int i = 0; i < _variationDataList.Count; i++)
        {
          // An entry is reused only when prototype, property name and colour type all match, so
          // each prototype keeps one buffer per property.
          if (_variationDataList[i] != null && _variationDataList[i].GetPrototype() == prototypeList[assetIndex] && _variationDataList[i].GetBufferName() == propertyID && _variationDataList[i] is TreeVariationData<Color>)
          {
            variationData = _variationDataList[i] as TreeVariationData<Color>;
            break;
          }
        }
      }

      if (variationData == null) //None found, create a new one, we should not have several instances of variation buffers connected to the same prototype, slows down the rendering
      {
        // Magenta is the default colour given to the buffer.
        variationData = new TreeVariationData<Color>(prototypeList[assetIndex], propertyID, Color.magenta);
      }

      //Apply data to prototype
      var rd = runtimeDataList[assetIndex];

      Color[] colorData = new Color[instanceCount];

      for (int i = 0; i < instanceCount; i++)
      {
        // Relies on activeInstances holding at least instanceCount entries for this asset, all of
        // them TreeFoliageInstance.
        colorData[i] = (activeInstances[assetIndex][i] as TreeFoliageInstance).LeafColor(treeAssets[assetIndex], force);
      }

      variationData.SetArrayAndInitializeBuffer(colorData);
      variationData.SetBufferData(0, 0, instanceCount);

      for (int i = 0; i < rd.instanceLODs.Count; i++)
      {
        for (int j = 0; j < rd.instanceLODs[i].renderers.Count; j++)
        {
          variationData.SetVariation(rd.instanceLODs[i].renderers[j].mpb);
        }
      }

      if (_variationDataList == null)
        _variationDataList = new List<ITreeVariationData>();

      // A found entry is added again here; SetActiveCells clears the whole list on each cell
      // change.
      _variationDataList.Add(variationData);
    }

    public override void ClearInstancingData()
    {
      base.ClearInstancingData();

      if (_variationDataList != null)
      {
        foreach (var data in _variationDataList)
        {
          data.ReleaseBuffer();
        }
      }
    }
    #endregion

    #region Prototypes and Asset Update

    public override void GeneratePrototypes(bool forceNew = false)
    {
      base.GeneratePrototypes(forceNew);

      // Both debug materials come from the same debugMaterialIndex, which must be a valid index
      // into debugMaterials while either debug flag is on.
      var mat = enableDebugMaterial ? debugMaterials[debugMaterialIndex] : null;
      var impMat = enableDebugImpostorMaterial ? debugMaterials[debugMaterialIndex] : null;
      var dGo = enableDebugGameObject ? debugGameObject : null;

      //Instatiate all prototypes
      for (int i = 0; i < treeAssets.Count; i++)
      {
        var prot = treeAssets[i].CreateGPUInstancerPrototype(mat, impMat, dGo); //Create shallow GPUInstancerPrototype, references information from asset, no cloned data
        if (prot.prefabObject.layer != layer)
        { //Ugly hack to show error if the tree asset is not the same layer as the generated foliage prefab
          Debug.LogError("Tree Prefab (" + prot.prefabObject.name + ") must be the correct layer (" + LayerMask.LayerToName(layer) + ")");
        }

        // The three multipliers stack, for example a base of 200 with 2, 1.5 and 1 gives 600.
        prot.maxDistance *= distanceMultiplier * InternalDistanceMultiplier * debugDistanceMultiplier; //Add overall distance multiplier to prototype, set by load settings
        prot.lodBiasAdjustment *= LODBiasMultiplier; //Add overall lod multiplier to prototype, set by load settings

        prototypeList.Add(prot); //add to prototypelist
        GPUInstancerUtility.GenerateInstancedShadersForGameObject(prot); //Generate instanced data
        treeAssets[i].OnPrototypeCreationCompletion(); //Update internal meshdata for asset for simpler gathering in the future
      }
    }

    //Overwrided implemenatation of the UpdateFoliageAsset, handles color variation applycation
    public override void UpdateFoliageAssets()
    {
      base.UpdateFoliageAssets();
      ApplyColorVariation(true);
    }

    #endregion

    #region Active Cells

    //Override to be specific to how WorldManager works
    public override void UpdateActiveCells()
    {
      if (UnityEngine.Application.isPlaying)
      {
        List<CellData> loadedCells = new List<CellData>();

        //Get active and unactive cells from the worldmanager directly in one thread unsafe method
        var centerCell = WorldManager.instance.currentCell;
        // The grid offset moves the cell's grid position into the map's grid before the radius
        // lookup.
        var gridPos = centerCell.GridPositionInt + centerCell.map.gridOffset;

        // Results go into the shared 10000-slot cellbuffer, and only the returned count of entries
        // is read.
        var numberOfCells = WorldManager.instance.loadedMap.GetCellsInRadius(cellbuffer, gridPos, GarratoSettings.currentGraphicsSettings.distantTerrainDistance);

        for (int i = 0; i < numberOfCells; i++)
        {
          loadedCells.Add(cellbuffer[i]);
        }

        SetActiveCells(loadedCells, WorldManager.instance.currentCell);
      }
    }

    //Method for handling overriding of defautl cells that should be set to active or unactive, provides a list of loaded cells and are a master in the foliage scene
    public override void SetActiveCells(List<CellData> cells, CellData centerCell)
    {
      //Clear last inserted gpu buffer data
      if (_variationDataList != null)
        foreach (var data in _variationDataList)
        {
          data.ReleaseBuffer();
        }

      //Initialize instances dictionary and variation data list
      activeInstances = new Dictionary<int, List<FoliageInstance>>();
      _variationDataList = new List<ITreeVariationData>();
      // Every asset index gets a list, even an empty one, so ReapplyActiveInstances resets buffers
      // for assets that no longer have trees in range.
      for (int i = 0; i < treeAssets.Count; i++)
      {
        activeInstances.Add(i, new List<FoliageInstance>());
      }

      //Iterate over all loaded cells
      foreach (var cell in cells)
      {
        //Make sure we are not missing an instance of foliage data
        if (cell == null || cell.foliageCellData == null)
          continue;

        //distance calculation, only used if grandcenter is used
        float realWorldDistance = -1;
        if (centerCell != null)
        {
          // One cell size is taken off the centre-to-centre distance, so a cell whose near part
          // may be in range is kept; for example 500 m between centres with 128 m cells gives 372.
          realWorldDistance = Vector3.Distance(cell.GetWorldPositionCenter(), centerCell.GetWorldPositionCenter()) - cell.map.mapSettings.cellSize;
        }

        for (int i = 0; i < treeAssets.Count; i++)
        {
          // A distance of -1 means there is no centre cell, so every cell is taken.
          if (prototypeList[i].maxDistance >= realWorldDistance || realWorldDistance == -1) //We don't take calculation cell sizes into account, might lead to pop-ins
          {
            activeInstances[i].AddRange(cell.foliageCellData.GetTreeInstanceList(i));
          }
        }
      }

      ReapplyActiveInstances();
      // Not forced here, so colour work is lighter on cell changes than on asset updates.
      ApplyColorVariation(false); //Apply non-forced
    }

    #endregion

    //Get Info
    #region Get Info

    public List<FoliageInstance> GetFoliageInArea(List<int> assets, Rect area, FoliageRenderer.FoliagePrecision precision = FoliagePrecision.Instance, List<CellData> loadedCells = null)
    {
      List<FoliageInstance> foliage = new List<FoliageInstance>();

      foreach (int asset in assets)
        foliage.AddRange(GetFoliageInArea(asset, area, precision, loadedCells));

      return foliage;
    }

    public List<FoliageInstance> GetAllFoliageInArea(Rect area, FoliageRenderer.FoliagePrecision precision = FoliagePrecision.Instance, List<CellData> loadedCells = null)
    {
      List<FoliageInstance> foliage = new List<FoliageInstance>();

      for (int i = 0; i < treeAssets.Count; i++)
      {
        foliage.AddRange(GetFoliageInArea(i, area, precision, loadedCells));
      }

      return foliage;
    }

    public List<FoliageInstance> GetFoliageInArea(int assetID, Rect area, FoliageRenderer.FoliagePrecision precision = FoliagePrecision.Instance, List<CellData> loadedCells = null)
    {
      if (loadedCells == null) //If loadedCells is null we assume we only want the ones in WorldManager, or the ones is use in the level editor
        loadedCells = WorldManager.instance.loadedCells;

      List<FoliageInstance> foliage = new List<FoliageInstance>();

      foreach (CellData cell in loadedCells)
      {
        if (cell == null || cell.foliageCellData == null || !cell.Overlaps2D(area))
          continue;

        foreach (TreeFoliageInstance instance in cell.foliageCellData.GetTreeInstanceList(assetID))
        {
          // At Cell precision every tree in an overlapping cell is returned, even ones outside the
          // rect; Instance precision tests each X/Z position.
          if (precision > FoliagePrecision.Cell && !area.Contains(new Vector2(instance.Position.x, instance.Position.z)))
            continue;

          foliage.Add(instance);
        }
      }

      return foliage;
    }

    //Level editor Add/Remove buffer

    public void EditorAddInstance(int assetID, int colorVariation, Vector3 position, Quaternion rotation, float scale, CellData cell)
    {
      if (cell.foliageCellData == null)
      {
        Debug.LogError("Cell " + cell.id + " does not have foliage data attached");
        return;
      }

      // A new Random is made for each placement, so the leaf colour value differs from one tree to
      // the next.
      var random = new System.Random();
      var instance = new TreeFoliageInstance(assetID);
      instance.UpdateTransform(position, rotation, scale, treeAssets[assetID]);
      instance.SetLeafColor((float)random.NextDouble(), colorVariation);

      cell.foliageCellData.GetTreeInstanceList(assetID).Add(instance);
    }

    public void EditorRemoveInstance(FoliageInstance inst, CellData cell)
    {
      if (cell.foliageCellData == null)
      {
        Debug.LogWarning("Cell " + cell.id + " does not have foliage data attached");
        return;
      }

      cell.foliageCellData.RemoveTree(inst.AssetID, inst as TreeFoliageInstance);
    }

    #endregion
  }
}
