/*
 * Loads a mesh and a material for the current targetLOD through LodResourceLoader.MainLoader and
 * applies them to meshFilter and meshRenderer. LoadTargetLOD cancels pending works and then either
 * uses cached results or starts new loads. The loads are two separate requests when
 * meshAndMaterialAreNotSynced is set, and one combined request otherwise. Each result passes
 * through LoadMaterialCompletion and LoadMeshCompletion. These share lodMesh, lodMaterial and
 * _meshIsSet, so the mesh is assigned once both parts exist, whatever order they arrive in.
 * FinishLoad then raises LoadingComplete when both parts are present and clears IsLoading.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
namespace Evrerel {
public sealed class LodResourceLoaderObject : BaseResourceLoaderObject {
    // MESH
    public MeshFilter meshFilter;
    // MATERIAL
    public MeshRenderer meshRenderer;
    /// <summary>
    /// Shader names indexed by LOD. ShaderByLOD walks from the requested index down toward zero,
    /// passing over null or empty entries.
    /// </summary>
    public string[] shaders;

    // CONTENT TYPES
    public string meshPath;
    public ResourceSourceType meshType;
    public string texturesPath;
    public ResourceSourceType texturesType;
    
    // CALLBACKS
    public Action<int> MeshLoaded;
    public Action<int> MaterialLoaded;
    /// <summary> param int - lod, return - param of textures </summary>
    public Func<int, Dictionary<string, LodMaterialTextureLoadParams>> materialTextureNameParams;
    
    /// <summary>
    /// The mesh and material currently applied. IsReady needs both, and each completion method
    /// checks the other field to decide whether the mesh can be assigned yet.
    /// </summary>
    private LodResource<Mesh> lodMesh;
    private LodResource<Material> lodMaterial;
    /// <summary>
    /// Per-LOD caches. Only LOD zero entries are ever written, and only when CacheZeroLodIsEnabled
    /// is set. ClearLodCache empties them.
    /// </summary>
    private Dictionary<int, LodResource<Mesh>> _meshLodCache = new Dictionary<int, LodResource<Mesh>>();
    private Dictionary<int, LodResource<Material>> _materialLodCache = new Dictionary<int, LodResource<Material>>();

    /// <summary>
    /// Works still pending from the last LoadTargetLOD call. Each new call cancels and clears them
    /// before it starts its own.
    /// </summary>
    public List<ICancelable> _loadWorks = new List<ICancelable>();
    
    /// <summary> Если меш и материалы в разных зеркалах (mesh - в s3, materials - в assetBundles) </summary>
    public bool meshAndMaterialAreNotSynced = false;
    /// <summary>
    /// Set when LoadMeshCompletion assigns the mesh. LoadMaterialCompletion then assigns the mesh
    /// only if this is still false, which happens when the mesh arrived before any material.
    /// </summary>
    private bool _meshIsSet;
    
    protected override void LoadTargetLOD() {
        for (int i = 0; i < _loadWorks.Count; i++) {
            _loadWorks[i].Cancel();
        }
        _loadWorks.Clear();
        
        // Lod stays null when the base reports none; otherwise the requested targetLOD is used.
        // The shader and texture parameters always follow targetLOD.
        int? lod = Lod;
        if (lod != null)
            lod = targetLOD;

        // Mesh and material are requested separately here. A cached LOD zero material is applied
        // first, but only if no material is set yet.
        if (meshAndMaterialAreNotSynced) {
            // if there is _materialLodCache[0] - setting it at first
            if (lodMaterial == null && _materialLodCache.ContainsKey(0)) {
                lodMaterial = _materialLodCache[0];
                if (meshRenderer != null) {
                    meshRenderer.material = lodMaterial.Asset;
                    MaterialLoaded?.Invoke(0);
                }
            }
            
            // Null means that part has not reported yet. finalHandler calls FinishLoad only after
            // both are set, whether they were set synchronously or from a callback.
            bool? matIsOk = null, meshIsOk = null; 
            Action finalHandler = () => {
                if (meshIsOk == null || matIsOk == null)
                    return;
                FinishLoad(matIsOk.Value, meshIsOk.Value);
            };
            
            // mesh loading
            if (lod != null && _meshLodCache.ContainsKey(lod.Value))
                meshIsOk = LoadMeshCompletion(_meshLodCache[lod.Value]);
            else {
                LodResourceLoadWork<LodResource<Mesh>> workMesh =
                    LodResourceLoader.MainLoader.LoadMeshAsync(meshPath, lod, (meshRes)=>{
                        meshIsOk = LoadMeshCompletion(meshRes);
                        finalHandler();
                    }, meshType);
                
                // A work can already be complete when it is returned. In that case its result is
                // handled here and the work is not added to _loadWorks.
                if (workMesh.IsCompleted)
                    meshIsOk = LoadMeshCompletion(workMesh.LoadedResource);
                else _loadWorks.Add(workMesh);
            }
            
            // material loading
            LodMaterialLoadParams matParams =
                materialTextureNameParams == null? null :
                    new LodMaterialLoadParams() {
                        MaterialTextureNameToParams = materialTextureNameParams(targetLOD)
                    };
            LodResourceLoadWork<LodResource<Material>> workMat =
                LodResourceLoader.MainLoader.EnqueueLoadMaterialAsync(ShaderByLOD(targetLOD), texturesPath,
                    lod, (matRes) =>{
                        matIsOk = LoadMaterialCompletion(matRes);
                        finalHandler();
                    }, texturesType, matParams);
                
            if (workMat.IsCompleted)
                matIsOk = LoadMaterialCompletion(workMat.LoadedResource);
            else _loadWorks.Add(workMat);

            // Needed for the case where both results were handled synchronously above.
            finalHandler();
            return;
        }
        
        // if meshes and materials are in the same bundle
        if (lod != null && _meshLodCache.ContainsKey(lod.Value)
                        && _materialLodCache.ContainsKey(lod.Value)) {
            LoadCompletion(_meshLodCache[lod.Value], _materialLodCache[lod.Value]);
            return;
        }
        LodMaterialLoadParams lodParams =
            materialTextureNameParams == null? null :
                new LodMaterialLoadParams() {
                    MaterialTextureNameToParams = materialTextureNameParams(targetLOD)
                };
        LodResourceLoadWork<LodMeshAndMaterial> work =
            LodResourceLoader.MainLoader.EnqueueLoadMeshAndMaterialAsync(
                ShaderByLOD(targetLOD), texturesPath, meshPath, lod,
                (meshAndMatRes) =>{
                    // Null-conditional access passes null parts through, and LoadCompletion then
                    // reports those parts as not present.
                    LoadCompletion(meshAndMatRes?.LodMesh, meshAndMatRes?.LodMaterial);
                }, meshType, texturesType, null, lodParams);
                
        if (work.IsCompleted) {
            LodMeshAndMaterial meshAndMatRes = work.LoadedResource;
            LoadCompletion(meshAndMatRes?.LodMesh, meshAndMatRes?.LodMaterial);
        }
        else _loadWorks.Add(work);
    }

    // returns true if the resource is present, whether applied or skipped in favour of a more detailed one
    private bool LoadMeshCompletion(LodResource<Mesh> meshRes) {
        if (meshRes != null) {
            int tLod = targetLOD;
            bool ok = true;
            // Example: targetLOD 2, lodMesh.Lod 3 and meshRes.Lod 1 give ok false, so the result
            // is not applied but still returns true.
            if (meshRes.Lod != null && tLod > meshRes.Lod)
                if (lodMesh != null && lodMesh.Lod != null && lodMesh.Lod > meshRes.Lod)
                    ok = false;
            if (!ok) return true;
            
            lodMesh = meshRes;

            // Caches only a LOD zero result, as the material path does.
            if (CacheZeroLodIsEnabled)
                if (meshRes.Lod != null && meshRes.Lod == 0)
                    _meshLodCache[0] = meshRes;
                
            // The mesh is assigned only once a material exists. Otherwise LoadMaterialCompletion
            // assigns it when the material arrives.
            if (lodMaterial != null && meshFilter != null) {
                meshFilter.mesh = lodMesh.Asset;
                _meshIsSet = true;
            }
            MeshLoaded?.Invoke(targetLOD);
            return true;
        }
        return meshRes != null;
    }
    
    // returns true if the resource is present, whether applied or skipped in favour of a more detailed one
    private bool LoadMaterialCompletion(LodResource<Material> matRes) {
        if (matRes != null) {
            // zero lod
            if (CacheZeroLodIsEnabled)
                if (matRes.Lod != null && matRes.Lod == 0)
                    _materialLodCache[0] = matRes;
            // any
            int tLod = targetLOD;
            bool ok = true;
            if (matRes.Lod != null && tLod > matRes.Lod)
                if (lodMaterial != null && lodMaterial.Lod != null && lodMaterial.Lod > matRes.Lod)
                    ok = false;
            // A negative targetLOD keeps the material from being applied, though it still counts
            // as present.
            if (!ok || tLod < 0) return true;
            
            lodMaterial = matRes;
            if (meshRenderer != null) {
                meshRenderer.material = lodMaterial.Asset;
            }
            if (meshFilter != null && !_meshIsSet && lodMesh != null)
                meshFilter.mesh = lodMesh.Asset;
            MaterialLoaded?.Invoke(targetLOD);
            return true;
        }
        return matRes != null;
    }
    
    private void LoadCompletion(LodResource<Mesh> meshRes, LodResource<Material> matRes) {
        // The material is handled first so that LoadMeshCompletion finds lodMaterial set and
        // assigns the mesh itself.
        bool matIsOk = LoadMaterialCompletion(matRes);
        bool meshIsOk = LoadMeshCompletion(meshRes);
        FinishLoad(matIsOk, meshIsOk);
    }
    
    private void FinishLoad(bool matIsOk, bool meshIsOk) {
        // LoadingComplete fires only when both parts are present, but IsLoading is cleared in
        // every case.
        if (LoadingComplete != null && matIsOk && meshIsOk) {
            LoadingComplete(targetLOD);
        }
        IsLoading = false;
    }
    
    public override void UnloadResources() {
        // Clears the applied assets and _meshIsSet so the next load assigns the mesh again.
        meshRenderer.materials = new Material[0];
        lodMaterial = null;
        meshFilter.mesh = null;
        _meshIsSet = false;
        lodMesh = null;
        base.UnloadResources();
    }
    
    private string ShaderByLOD(int lod) {
        // Example: shaders {"a", "", null} with lod 5 clamps to 2, steps past null and the empty
        // entry, and returns "a". If no entry qualifies, shaders[0] is returned as it is.
        lod = Mathf.Clamp(lod, 0, shaders.Length - 1);
        for (; lod >= 0; lod--) {
            if (shaders[lod] != null && shaders[lod] != String.Empty)
                return shaders[lod];
        }
        return shaders[0];
    }

    public override bool IsReady => lodMesh != null && lodMaterial != null;

    protected override void ClearLodCache() {
        base.ClearLodCache();
        _meshLodCache.Clear();
        _materialLodCache.Clear();
    }
}
}
