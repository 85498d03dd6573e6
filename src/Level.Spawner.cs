/*
 * Builds the level's visible and physical pieces, loading each asset by the level's environment
 * name with fallback names and turning every created object into a hidden object tagged
 * LevelAsset. Hills come first: six surface tiles are chosen by quality level, one material is
 * made per hill section, and a pool of mesh, edge collider and area effector objects is created.
 * The pool has one entry per section when the track is pre-built, and at most k_maxPooledInstances
 * entries otherwise. Background, startline or launcher, finish line and car-crushing pieces
 * follow, placed from level section data. The loaders share m_render, which the finish-line and
 * car-crushing loaders clear when their asset is missing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public partial class Level : MonoBehaviour
{
    /// <summary>
    /// Defines four loaders as local lambdas and runs them in a fixed order, then hands this level
    /// and the two environment names to a new cz object and calls its GenerateAll.
    /// </summary>
    void OnSpawnerResourcesLoaded()
    {
        // Second name tried by the background, startline, finish-line and car-crushing loads when
        // the environment-specific asset is missing; it is also passed on to the cz object.
        string fallbackEnvironment = "Shanty";

        // Last name tried after the level's environment and the fallback environment.
        string defaultEnvironment = "Snow";

        // Load remaining level elements
        Action loadHills = () =>
        {
            // These surface names serve two purposes: they build the tile resource paths and they
            // are passed to GetTileAssets.
            string tileAName = LevelSection.SurfaceType.Tarmac.ToString();
            string tileBName = LevelSection.SurfaceType.Sand.ToString();
            string tileCName = LevelSection.SurfaceType.Ice.ToString();
            string tileDName = LevelSection.SurfaceType.Snow.ToString();
            string tileEName = LevelSection.SurfaceType.Mud.ToString();
            string tileFName = LevelSection.SurfaceType.Rock.ToString();

            // With no hill sections, no tiles, materials or pooled hill objects are created, and
            // every hill array keeps its previous value.
            if (m_hillLevelSections.Count > 0)
            {
                // Quality level 0 selects the "Low" tile variant. For example, if
                // m_environmentType were "Snow", level 0 gives "SnowTileTarmacLow" and any higher
                // level gives "SnowTileTarmac".
                int qualityLevel = QualitySettings.GetQualityLevel();
                string tileAPath = qualityLevel > 0 ? m_environmentType + "Tile" + tileAName : m_environmentType + "Tile" + tileAName + "Low";
                string tileBPath = qualityLevel > 0 ? m_environmentType + "Tile" + tileBName : m_environmentType + "Tile" + tileBName + "Low";
                string tileCPath = qualityLevel > 0 ? m_environmentType + "Tile" + tileCName : m_environmentType + "Tile" + tileCName + "Low";
                string tileDPath = qualityLevel > 0 ? m_environmentType + "Tile" + tileDName : m_environmentType + "Tile" + tileDName + "Low";
                string tileEPath = qualityLevel > 0 ? m_environmentType + "Tile" + tileEName : m_environmentType + "Tile" + tileEName + "Low";
                string tileFPath = qualityLevel > 0 ? m_environmentType + "Tile" + tileFName : m_environmentType + "Tile" + tileFName + "Low";

                // Find tile assets and create materials for surface types required for this level
                GameObject tileAAsset = ResourceManager.LoadResource<GameObject>(tileAPath, false, Game.GetFallbackPath(tileAPath, false), Game.GetFallbackPath(tileAPath, true));
                // Unlike the other loaders, the tile loads get their two fallback paths from
                // Game.GetFallbackPath, called once with false and once with true.
                GameObject tileBAsset = ResourceManager.LoadResource<GameObject>(tileBPath, false, Game.GetFallbackPath(tileBPath, false), Game.GetFallbackPath(tileBPath, true));
                GameObject tileCAsset = ResourceManager.LoadResource<GameObject>(tileCPath, false, Game.GetFallbackPath(tileCPath, false), Game.GetFallbackPath(tileCPath, true));
                GameObject tileDAsset = ResourceManager.LoadResource<GameObject>(tileDPath, false, Game.GetFallbackPath(tileDPath, false), Game.GetFallbackPath(tileDPath, true));
                GameObject tileEAsset = ResourceManager.LoadResource<GameObject>(tileEPath, false, Game.GetFallbackPath(tileEPath, false), Game.GetFallbackPath(tileEPath, true));
                GameObject tileFAsset = ResourceManager.LoadResource<GameObject>(tileFPath, false, Game.GetFallbackPath(tileFPath, false), Game.GetFallbackPath(tileFPath, true));

                // A tile asset that fails to load is skipped, so the mesh and material fields for
                // that surface keep whatever they held before.
                if (tileAAsset)
                {
                    // Fills the body, start and end source meshes and the source material for this
                    // surface through the ref parameters.
                    GetTileAssets(tileAAsset, ref m_tileASourceMesh, ref m_tileAStartSourceMesh, ref m_tileAEndSourceMesh, ref m_tileASourceMaterial, tileAName);
                }
                if (tileBAsset)
                {
                    GetTileAssets(tileBAsset, ref m_tileBSourceMesh, ref m_tileBStartSourceMesh, ref m_tileBEndSourceMesh, ref m_tileBSourceMaterial, tileBName);
                }
                if (tileCAsset)
                {
                    GetTileAssets(tileCAsset, ref m_tileCSourceMesh, ref m_tileCStartSourceMesh, ref m_tileCEndSourceMesh, ref m_tileCSourceMaterial, tileCName);
                }
                if (tileDAsset)
                {
                    GetTileAssets(tileDAsset, ref m_tileDSourceMesh, ref m_tileDStartSourceMesh, ref m_tileDEndSourceMesh, ref m_tileDSourceMaterial, tileDName);
                }
                if (tileEAsset)
                {
                    GetTileAssets(tileEAsset, ref m_tileESourceMesh, ref m_tileEStartSourceMesh, ref m_tileEEndSourceMesh, ref m_tileESourceMaterial, tileEName);
                }
                if (tileFAsset)
                {
                    GetTileAssets(tileFAsset, ref m_tileFSourceMesh, ref m_tileFStartSourceMesh, ref m_tileFEndSourceMesh, ref m_tileFSourceMaterial, tileFName);
                }

                // Every hill section gets a material, even when fewer pooled meshes exist, so a
                // pooled mesh can switch to any section's material.
                m_hillMaterials = new Material[m_hillLevelSections.Count];
                for (int i = 0; i < m_hillMaterials.Length; ++i)
                {
                    m_hillMaterials[i] = CreateHillMaterial(m_hillLevelSections[i]);
                }

                // Pre-building gives every section its own mesh. Otherwise the pool is capped; for
                // example, with 10 sections the pool size is Mathf.Min(10, k_maxPooledInstances).
                int numberOfHillParts = m_preBuildTrackOn // Stop kicking when level is pre-built.
                    ? m_hillLevelSections.Count
                    : Mathf.Min(m_hillLevelSections.Count, k_maxPooledInstances); // Create max 3 hill meshes and change their surface types, instead of constantly creating new ones.
                m_hillMeshes = new Mesh[numberOfHillParts];
                m_hillMeshRenderers = new MeshRenderer[numberOfHillParts];
                // Each hill part has two colliders and two effectors. The even index (i * 2) is
                // the props object and the odd index (i * 2 + 1) is the player object.
                m_hillColliders = new EdgeCollider2D[numberOfHillParts * 2];
                m_hillEffectorColliders = new EdgeCollider2D[numberOfHillParts * 2];
                m_hillEffectors = new AreaEffector2D[numberOfHillParts * 2];
                // Holds the hill section value each pooled slot was last built from.
                m_hillIDs = new int[numberOfHillParts];

                for (int i = 0; i < numberOfHillParts; ++i)
                {
                    // Hill mesh
                    GameObject hillMeshObject = new GameObject(m_environmentType + "Hill");
                    hillMeshObject.tag = "LevelAsset";
                    hillMeshObject.layer = LayerMask.NameToLayer("Ground Mesh");
                    // Pooled hill objects are hidden from the hierarchy, and every level piece
                    // here carries the LevelAsset tag.
                    hillMeshObject.hideFlags = HideFlags.HideInHierarchy;
                    m_hillMeshRenderers[i] = hillMeshObject.AddComponent<MeshRenderer>();
                    MeshFilter hillMeshFilter = hillMeshObject.AddComponent<MeshFilter>();

                    // In edit mode a new Mesh is assigned straight to sharedMesh. In play mode the
                    // filter's mesh property supplies the mesh that is stored and later deformed.
                    if (!Application.isPlaying)
                    {
                        hillMeshFilter.sharedMesh = new Mesh();
                        m_hillMeshes[i] = hillMeshFilter.sharedMesh;
                    }
                    else
                    {
                        m_hillMeshes[i] = hillMeshFilter.mesh;
                    }

                    // Hill collider
                    GameObject hillColliderObjectProps = new GameObject(m_environmentType + "HillColliderProps");
                    GameObject hillColliderObjectPlayer = new GameObject(m_environmentType + "HillColliderPlayer");
                    hillColliderObjectProps.tag = hillColliderObjectPlayer.tag = "LevelAsset";
                    hillColliderObjectProps.hideFlags = hillColliderObjectPlayer.hideFlags = HideFlags.HideInHierarchy;

                    // The props and player colliders sit on separate layers ("Hill Props" and
                    // "Hill Player"), so the same hill shape can collide with different sets of
                    // objects.
                    hillColliderObjectProps.layer = LayerMask.NameToLayer("Hill Props");
                    hillColliderObjectPlayer.layer = LayerMask.NameToLayer("Hill Player");

                    m_hillColliders[i * 2] = hillColliderObjectProps.AddComponent(typeof(EdgeCollider2D)) as EdgeCollider2D;
                    m_hillColliders[i * 2 + 1] = hillColliderObjectPlayer.AddComponent(typeof(EdgeCollider2D)) as EdgeCollider2D;

                    // Hill effector
                    GameObject hillEffectorObjectProps = new GameObject(m_environmentType + "HillEffectorProps");
                    GameObject hillEffectorObjectPlayer = new GameObject(m_environmentType + "HillEffectorPlayer");
                    hillEffectorObjectProps.tag = hillEffectorObjectPlayer.tag = "LevelAsset";
                    hillEffectorObjectProps.hideFlags = hillEffectorObjectPlayer.hideFlags = HideFlags.HideInHierarchy;

                    // Hill Prop
                    m_hillEffectorColliders[i * 2] = hillEffectorObjectProps.AddComponent(typeof(EdgeCollider2D)) as EdgeCollider2D;
                    m_hillEffectorColliders[i * 2 + 1] = hillEffectorObjectPlayer.AddComponent(typeof(EdgeCollider2D)) as EdgeCollider2D;
                    // Effector colliders are triggers marked usedByEffector, which lets the
                    // AreaEffector2D on the same object act through them instead of blocking
                    // bodies.
                    m_hillEffectorColliders[i * 2].isTrigger = m_hillEffectorColliders[i * 2 + 1].isTrigger = true;
                    m_hillEffectorColliders[i * 2].usedByEffector = m_hillEffectorColliders[i * 2 + 1].usedByEffector = true;

                    m_hillEffectors[i * 2] = hillEffectorObjectProps.AddComponent(typeof(AreaEffector2D)) as AreaEffector2D;
                    m_hillEffectors[i * 2 + 1] = hillEffectorObjectPlayer.AddComponent(typeof(AreaEffector2D)) as AreaEffector2D;
                    // Effectors start with zero force and target the collider rather than the
                    // rigidbody.
                    m_hillEffectors[i * 2].forceMagnitude = m_hillEffectors[i * 2 + 1].forceMagnitude = 0.0f;
                    m_hillEffectors[i * 2].forceTarget = m_hillEffectors[i * 2 + 1].forceTarget = EffectorSelection2D.Collider;
                    // The props effector affects only the "Player Only" and "Opponent Only"
                    // layers, and the player effector affects only "Player Near", "Player Far" and
                    // "Antenna Player".
                    m_hillEffectors[i * 2].colliderMask = LayerMask.GetMask(new string[] { "Player Only", "Opponent Only" });
                    m_hillEffectors[i * 2 + 1].colliderMask = LayerMask.GetMask(new string[] { "Player Near", "Player Far", "Antenna Player" });

                    // When pre-building, these objects start inactive and are switched on below
                    // once their section has been built.
                    if (m_preBuildTrackOn)
                    {
                        hillMeshObject.SetActive(false);
                        hillColliderObjectProps.SetActive(false);
                        hillEffectorObjectProps.SetActive(false);
                        hillEffectorObjectPlayer.SetActive(false);
                    }
                }

                // Meshes are built here only when the pool covers every section, either because
                // there are few sections or because the track is pre-built. In both cases
                // numberOfHillParts equals the section count, so index i stays inside the pooled
                // arrays.
                if (m_hillLevelSections.Count <= k_maxPooledInstances || m_preBuildTrackOn) // Only if we doesn't have alot of shapes or if we pre-build them.
                {
                    for (int i = 0; i < m_hillLevelSections.Count; ++i)
                    {
                        // Order matters for each section: the mesh is prepared before it is
                        // deformed, and the colliders and effectors are generated from the same
                        // section.
                        PrepareMesh(m_hillMeshes[i], m_hillMeshRenderers[i], i);

                        DeformMesh(m_hillMeshes[i], m_hillLevelSections[i]);
                        GenerateHillCollider(m_hillColliders[i * 2], m_hillColliders[i * 2 + 1], m_hillLevelSections[i]);
                        GenerateHillEffector(m_hillEffectorColliders[i * 2], m_hillEffectorColliders[i * 2 + 1], m_hillLevelSections[i]);

                        // Records which section this slot now shows.
                        m_hillIDs[i] = m_hillLevelSections[i];

                        if (m_preBuildTrackOn)
                        {
                            m_hillMeshRenderers[i].gameObject.SetActive(true);
                            m_hillColliders[i * 2].gameObject.SetActive(true);
                            m_hillColliders[i * 2 + 1].gameObject.SetActive(true);
                            m_hillEffectors[i * 2].gameObject.SetActive(true);
                            m_hillEffectors[i * 2 + 1].gameObject.SetActive(true);
                        }
                    }
                    // Called once, after every section has been built.
                    UpdateHillPhysics();

                    // Marks the last section as the most recently built one.
                    m_previousHillSection = m_hillLevelSections.Count - 1;
                }
            }
        };

        Action loadBackgroundAndStartline = () =>
        {
            // Unlike the hill loader, this loader checks m_render itself, so with rendering off no
            // background or startline is created.
            if (m_render)
            {
                // Background
                float bgHeightOffset = GetBackgroundHeightOffset();
                // m_lowestPointInLevel takes the raw offset, before it is adjusted by the ground
                // level and the extra offset.
                m_lowestPointInLevel = bgHeightOffset;

                BackgroundSettings bgSettings = null;

                GameObject backgroundAsset = ResourceManager.LoadResource<GameObject>(
                    m_environmentType + "Background",
                    false,
                    fallbackEnvironment + "Background",
                    defaultEnvironment + "Background");
                if (backgroundAsset)
                {
                    m_backgroundInstance = Instantiate(backgroundAsset, Vector3.zero, Quaternion.identity);
                    m_backgroundInstance.tag = "LevelAsset";
                    m_backgroundInstance.hideFlags = HideFlags.HideInHierarchy;
                    // If the prefab has BackgroundSettings, its ground level is subtracted so the
                    // prefab's ground sits at the level offset. For example, an offset of -5,
                    // ground level 2 and m_backgroundHeightOffset 1 give -5 - 2 + 1 = -6.
                    if ((bool)(bgSettings = m_backgroundInstance.GetComponent<BackgroundSettings>()))
                    {
                        bgHeightOffset -= bgSettings.m_groundLevel;
                    }

                    bgHeightOffset += m_backgroundHeightOffset;

                    m_backgroundInstance.transform.position = new Vector3(0.0f, bgHeightOffset, 0.0f);
                    // The final offset is also published as a global shader float, so shaders can
                    // read the same height that positions the background.
                    Shader.SetGlobalFloat("_BackgroundHeightOffset", bgHeightOffset);
                }

                // Startline
                string startlineAssetName = m_useLauncher ? "Launcher" : "Startline";

                GameObject startlineAsset = ResourceManager.LoadResource<GameObject>(
                    m_environmentType + startlineAssetName,
                    false,
                    fallbackEnvironment + startlineAssetName,
                    defaultEnvironment + startlineAssetName);
                if (startlineAsset)
                {
                    m_startlineInstance = Instantiate(startlineAsset, Vector3.zero, Quaternion.identity);
                    m_startlineInstance.tag = "LevelAsset";
                    m_startlineInstance.hideFlags = HideFlags.HideInHierarchy;

                    // Store startline collider
                    m_startlineCollider = m_startlineInstance.GetComponent<Collider2D>();
                    // The startline's physics material is swapped while its collider is disabled.
                    // The material comes from the startline surface type, the same type that is
                    // passed to the StartlineSection below.
                    m_startlineCollider.enabled = false;
                    m_startlineCollider.sharedMaterial = GetHillPhysicsMaterial(m_startlineSurfaceType, true);
                    m_startlineCollider.enabled = true;
                    StartlineSection startSection = m_startlineInstance.GetComponent<StartlineSection>();
                    if (startSection)
                    {
                        startSection.SetSurfaceType(m_startlineSurfaceType);
                    }
                }
            }
        };

        // Finish line
        Action loadFinishLine = () =>
        {
            // Runs only when rendering is on and at least one finish-line section exists.
            if (m_render && m_finshLineLevelSections.Count > 0)
            {
                GameObject finishline = ResourceManager.LoadResource<GameObject>(
                    m_environmentType + "FinishLine",
                    false,
                    fallbackEnvironment + "FinishLine",
                    defaultEnvironment + "FinishLine");
                // A missing finish-line asset clears m_render. Because this loader runs before the
                // car-crushing loader, that also stops car-crushing pieces from being created.
                if (!finishline)
                    m_render = false;
                else
                {
                    m_finishLineInstance = Instantiate(finishline, Vector3.zero, Quaternion.identity);
                    m_finishLineInstance.tag = "LevelAsset";
                    m_finishLineInstance.hideFlags = HideFlags.HideInHierarchy;
                    m_finishLineSection = m_finishLineInstance.GetComponent<FinishLineSection>();
                    // The finish line is placed at the start position of the first finish-line
                    // section, which indexes m_levelSections.
                    m_finishLineInstance.transform.position = m_levelSections[m_finshLineLevelSections[0]].m_startPos;
                }
            }
        };

        // Car crushing
        Action loadCarCrushing = () =>
        {
            if (m_render && m_carCrushingLevelSections.Count > 0)
            {
                GameObject carCrushing = ResourceManager.LoadResource<GameObject>(
                    m_environmentType + "CarCrushing",
                    false,
                    fallbackEnvironment + "CarCrushing",
                    defaultEnvironment + "CarCrushing");
                // A missing asset, or an asset without a CarCrushingSection, logs a warning and
                // clears m_render.
                if (!carCrushing)
                {
                    Debug.LogWarning("No car crushing tile found with name " + m_environmentType + "CarCrushing.");
                    m_render = false;
                }
                else if (!carCrushing.GetComponent<CarCrushingSection>())
                {
                    Debug.LogWarning("No CarCrushingSection script found on " + carCrushing.name);
                    m_render = false;
                }
                else
                {
                    // Uses the same pooling rule as the hills: one instance per section when
                    // pre-built, otherwise at most k_maxPooledInstances.
                    int numberOfCarCrushingParts = m_preBuildTrackOn
                        ? m_carCrushingLevelSections.Count
                        : Mathf.Min(m_carCrushingLevelSections.Count, k_maxPooledInstances); // Create a max of three and move to different positions.
                    m_carCrushingInstances = new GameObject[numberOfCarCrushingParts];
                    m_carCrushingSections = new CarCrushingSection[numberOfCarCrushingParts];
                    // The controller list is recreated on every load and filled only when sections
                    // are set up below.
                    m_carCrushingControllers = new List<CarCrushController>();
                    for (int i = 0; i < numberOfCarCrushingParts; ++i)
                    {
                        m_carCrushingInstances[i] = Instantiate(carCrushing, Vector3.zero, Quaternion.identity);
                        m_carCrushingInstances[i].tag = "LevelAsset";
                        m_carCrushingInstances[i].hideFlags = HideFlags.HideInHierarchy;
                        m_carCrushingSections[i] = m_carCrushingInstances[i].GetComponent<CarCrushingSection>();
                        // Pooled instances start inactive. The ones placed below are turned on
                        // after they have been configured.
                        m_carCrushingInstances[i].SetActive(false);
                    }

                    // As with the hills, sections are placed here only when the pool covers all of
                    // them, which keeps index i inside the instance arrays.
                    if (m_carCrushingLevelSections.Count <= k_maxPooledInstances || m_preBuildTrackOn) // Only if we doesn't have alot of shapes or if we pre-build them.
                    {
                        for (int i = 0; i < m_carCrushingLevelSections.Count; ++i)
                        {
                            // The instance is kept inactive while its configuration and position
                            // are set, and activated only after both are done.
                            m_carCrushingInstances[i].SetActive(false);

                            // The configuration comes from the config ID of the level section this
                            // entry points to.
                            m_carCrushingSections[i].SetConfiguration(m_levelSections[m_carCrushingLevelSections[i]].m_configID);
                            m_carCrushingInstances[i].transform.position = m_levelSections[m_carCrushingLevelSections[i]].m_startPos;
                            m_carCrushingInstances[i].SetActive(true);
                            // Passing true also collects controllers on inactive children.
                            CarCrushController[] carCrushControllers = m_carCrushingInstances[i].GetComponentsInChildren<CarCrushController>(true);
                            if (carCrushControllers != null)
                            {
                                for (int j = 0; j < carCrushControllers.Length; ++j)
                                {
                                    // Max range seems to increase far enough so cars appear from somewhere before they become visible
                                    carCrushControllers[j].UseDistanceOptimisation = true;
                                    // Every controller of every placed instance is gathered into
                                    // m_carCrushingControllers.
                                    m_carCrushingControllers.Add(carCrushControllers[j]);
                                }
                            }
                        }
                    }
                }
            }
        };

        // The hill loader checks m_render only here, at the call site. It runs first, before the
        // finish-line and car-crushing loaders can clear m_render.
        if (m_render)
        {
            loadHills();
        }
        loadBackgroundAndStartline();
        loadFinishLine();
        loadCarCrushing();
        // Runs last, after all four loaders, and receives this level plus the same fallback and
        // default environment names.
        new cz { aez = this, fallbackEnvironment = fallbackEnvironment, defaultEnvironment = defaultEnvironment }.GenerateAll();
    }
}
