using UnityEngine;
using GPUInstancer;
using System.Collections.Generic;
using System;
using ImGuiNET;

namespace Garrato.FoliageV2
{
  [ExecuteInEditMode]
  public abstract class FoliageRenderer : GPUInstancerManager
  {
    public static string editorfoliageprefs = "garrato.foliagesystem.editor-show-foliage"; //Used for level-editor prefs

    public float distanceMultiplier = 2; //Used to modify the render distance, for example by load settings
    public float LODBiasMultiplier = 1; //Used to modify the lod bias multiplier, for example by load settings

    public int layer;
    //Render Settings
    public bool enableShadowBuffer;

    //Debug Settings
    public bool enableDebugGizmos;

    protected Dictionary<int, List<FoliageInstance>> activeInstances = new Dictionary<int, List<FoliageInstance>>();

    public enum FoliagePrecision
    {
      Cell = 0,
      Instance = 1,
    }

    //PROPERTIES

    protected abstract bool ShadowsEnabled { get; }
    protected abstract float ShadowDistance { get; }
    protected abstract float InternalDistanceMultiplier { get; }


    //METHODS

    public override void Awake()
    {
      base.Awake();
      // Prototypes are built before the runtime data, because InitializeRuntimeDataAndBuffers
      // walks prototypeList.
      GeneratePrototypes(true); //Force generation of the prototypes, based on set assets, on awake
      InitializeRuntimeDataAndBuffers(true); //Force initialization of the buffers based on the assets from start
      InitializeRenderer();

      if (Application.isPlaying)
      {
        CameraManager.OnCameraChange -= OnCurrentCameraChange;
        CameraManager.OnCameraChange += OnCurrentCameraChange;
        // The camera comes from CameraManager and is kept current by the change event, so auto
        // selection is turned off.
        autoSelectCamera = false;
        SetCamera(CameraManager.CurrentCamera); //Set rendering camera
      }
    }

    private bool hasEnabled;
    private bool editorSimulationStarted;

    public void DisableRendering()
    {
      gameObject.SetActive(false);
      // This flag makes the next OnEnable rebuild everything through Awake, then clears itself.
      disabledRendering = true;
    }

    public void EnableRendering()
    {
      gameObject.SetActive(true);
    }

    private bool disabledRendering;

    private void OnCurrentCameraChange()
    {
      if (this == null)
      {
        CameraManager.OnCameraChange -= OnCurrentCameraChange;
        return;
      }
      SetCamera(CameraManager.CurrentCamera);
    }

    //Method for initializing and optimizing the rendering based on camera, also making sure the rendering cells are updated
    public override void OnEnable()
    {
      base.OnEnable();

      // In the editor, or after DisableRendering turned the object off, enabling runs Awake again
      // to rebuild prototypes and buffers; at runtime a normal enable skips this.
      if (!Application.isPlaying || disabledRendering)
      {
        Awake();
        disabledRendering = false;
      }
    }

    protected virtual void InitializeRenderer()
    {

    }

    public override void InitializeRuntimeDataAndBuffers(bool forceNew = true)
    {
      base.InitializeRuntimeDataAndBuffers(forceNew);
      GeneratePrototypes(forceNew);

      // The runtime list is rebuilt from scratch, so every call makes one runtime data entry per
      // prototype, in prototype order.
      runtimeDataList = new List<GPUInstancerRuntimeData>();

      if (prototypeList != null && prototypeList.Count > 0)
      {
        for (int i = 0; i < prototypeList.Count; i++)
        {
          //Set foliage specific stuff
          prototypeList[i].isShadowCasting = ShadowsEnabled;
          prototypeList[i].useCustomShadowDistance = true;
          prototypeList[i].shadowDistance = ShadowDistance;

          //Feed shadowmap from foliage asset
          var foliagePrototype = prototypeList[i] as GPUInstancerFoliagePrototype;
          // The cast assumes every prototype is a GPUInstancerFoliagePrototype; any other type
          // gives null here and this line throws.
          if(foliagePrototype.foliageAsset.enableShadowLODMap)
          {
            prototypeList[i].shadowLODMap = foliagePrototype.foliageAsset.shadowLODMap;
          }

          GPUInstancerRuntimeData rd = new GPUInstancerRuntimeData(prototypeList[i]);
          rd.CreateRenderersFromGameObject(prototypeList[i], true); //Initialize lods. If renderers are to be enabled, please provide false as an argument.
          // A shadow caster buffer is only made when the prototype casts shadows and the buffer is
          // also switched on for this renderer.
          rd.hasShadowCasterBuffer = prototypeList[i].isShadowCasting && enableShadowBuffer;
          
          rd.shadowCasterMaterial = foliagePrototype.foliageAsset.shadowCasterMaterial; //Get shadow caster material from foliage asset

          runtimeDataList.Add(rd);
          runtimeDataDictionary.Add(prototypeList[i], rd);
        }
      }

      isInitialized = true;
    }

    //Methods to be implented in relation to the current needs of the foliage system, in the future we may rewrite the render pipeline completely of systems, we treat the foliage system module
    //as another module, these methods are deifned in their own context

    //Update definitions when foliage assets hasnt changed, but info needs to change, e.g in editor when editing prefabs or change details in the asset itself
    public virtual void UpdateFoliageAssets()
    {
      GeneratePrototypes(true);
      InitializeRuntimeDataAndBuffers(true);
      // Running it again pushes the current instances into the rebuilt buffers, which would
      // otherwise start empty.
      ReapplyActiveInstances();
    }

    //Update definitions when cell is set to active or unactive (e.g streaming)
    public virtual void UpdateActiveCells()
    {

    }

    //Is used for versatility, e.g when if we plan to have other settings in use when displaying foliage at a distance using player position, camera etc...
    public virtual void SetActiveCells(List<CellData> cells, CellData centerCell)
    {

    }

    //Changes the runtime info from the active instances and applies the updated information to the gpu instancing system
    protected void ReapplyActiveInstances()
    {
      if (runtimeDataList == null || activeInstances == null)
        return;

      // Each key is an index into runtimeDataList, so the asset at index i must map to prototype
      // and runtime data i; keys at or past the list count are skipped quietly.
      foreach (KeyValuePair<int, List<FoliageInstance>> instances in activeInstances)
      {
        //Update Transform Matrix Array
        if (runtimeDataList.Count > instances.Key)
        {
          // A fresh matrix array is sized to the current instance count, so a list that shrinks
          // leaves no stale matrices behind.
          runtimeDataList[instances.Key].instanceDataArray = new Matrix4x4[instances.Value.Count];

          for (int i = 0; i < instances.Value.Count; i++)
          {
            runtimeDataList[instances.Key].instanceDataArray[i] = instances.Value[i].Matrix;
          }

          runtimeDataList[instances.Key].instanceCount = instances.Value.Count;
          runtimeDataList[instances.Key].bufferSize = instances.Value.Count;

          // The old GPU buffers are released before new ones are made, because bufferSize may have
          // changed; an empty list gives a count and buffer size of zero.
          GPUInstancerUtility.ReleaseInstanceBuffers(runtimeDataList[instances.Key]);
          GPUInstancerUtility.InitializeGPUBuffer(runtimeDataList[instances.Key]);
        }
      }
    }

    #region Debug
    public void DrawDearDebugger()
    {
      if (runtimeDataList == null || runtimeDataList.Count == 0)
        return;

      //Draw rendered instancs details
      int totalInstancesInScene = 0;

      for (int dataIndex = 0; dataIndex < runtimeDataList.Count; dataIndex++)
      {
        totalInstancesInScene += runtimeDataList[dataIndex].instanceCount;
      }

      ImGui.Text("Total Prototype Count: " + runtimeDataList.Count);
      ImGui.Text("Total Instance Count: " + totalInstancesInScene);

      if (showRenderedAmount)
      {
        ImGui.Text("Rendered Instance Count: " + GetRenderedAmountsGUITextFromArgs(runtimeDataList));

        ImGui.Text("Rendered Shadow Instance Count: " + GetRenderedAmountsGUITextFromArgs(runtimeDataList, true));
      }
    }

    /// <summary>
    /// Adds up the rendered counts per LOD level across all prototypes and formats them as "total
    /// (LOD0: a, LOD1: b)", for example "150 (LOD0: 100, LOD1: 50)".
    /// </summary>
    private static string GetRenderedAmountsGUITextFromArgs<T>(List<T> runtimeData, bool isShadow = false) where T : GPUInstancerRuntimeData
    {
      int rendererdInstances = 0;

      //Calculate Max lodcount
      int maxLODCount = 1;
      for (int dataIndex = 0; dataIndex < runtimeData.Count; dataIndex++)
        if (maxLODCount < runtimeData[dataIndex].instanceLODs.Count)
          maxLODCount = runtimeData[dataIndex].instanceLODs.Count;

      int[] rendererdInstancesPairLOD = new int[maxLODCount]; //Define rendererd farray depending on max args graph inside the buffer

      //Draw rendered instances
      for (int dataIndex = 0; dataIndex < runtimeData.Count; dataIndex++)
      {
        if (isShadow)
        {
          if (runtimeData[dataIndex].shadowArgs != null && runtimeData[dataIndex].shadowArgs.Length != 0)
            for (int i = 0; i < runtimeData[dataIndex].instanceLODs.Count; i++)
              rendererdInstancesPairLOD[i] += (int)runtimeData[dataIndex].shadowArgs[runtimeData[dataIndex].instanceLODs[i].argsBufferOffset + 1];
        }
        else
        {
          if (runtimeData[dataIndex].args != null && runtimeData[dataIndex].args.Length != 0)
            for (int i = 0; i < runtimeData[dataIndex].instanceLODs.Count; i++)
              rendererdInstancesPairLOD[i] += (int)runtimeData[dataIndex].args[runtimeData[dataIndex].instanceLODs[i].argsBufferOffset + 1];
        }
      }

      string lods = "";
      for (int i = 0; i < rendererdInstancesPairLOD.Length; i++)
      {
        rendererdInstances += rendererdInstancesPairLOD[i];
        lods += "LOD" + i + ": " + rendererdInstancesPairLOD[i] + (i == rendererdInstancesPairLOD.Length - 1 ? "" : ", ");
      }

      return rendererdInstances + " (" + lods + ")";
    }
    #endregion
  }
}
