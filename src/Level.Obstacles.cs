/*
 * Builds pooled scene objects for the level's obstacle sections: ravine tiles with death triggers,
 * rope and crumbling bridges, bridge platforms, drawbridges, loops, split and double loops,
 * boosters, flip flaps and switchbacks. Each Generate method loads one prefab by environment name
 * and sizes a pool from how many level sections use that obstacle, capped by k_maxPooledInstances
 * unless track prebuilding is on. It then instantiates hidden copies and places them on their
 * sections only when each section has its own copy. A failed load in most of these methods clears
 * aez.m_render, which makes every later method guarded by that flag do nothing.
 * SetAllLoopSectionsVar reads the arrays that the loop generators fill, so it must run after them.
 */
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public partial class Level : MonoBehaviour
{
    private sealed partial class cz
    {
        /// <summary>
        /// Ravine tiles are created whenever rendering is on, but the death triggers and both
        /// bridge kinds are only built in play mode. Bridge platforms are handled after the
        /// play-mode block, so they are built in either mode. A missing ravine prefab turns
        /// rendering off and skips all of this, including bridges and platforms.
        /// </summary>
        internal void GenerateRavineObstacles()
        {
            if (aez.m_render && aez.m_ravineLevelSections.Count > 0)
            {
                // Unity objects convert to false when null, so the check below catches a prefab
                // that was not found under any of the three names passed.
                GameObject ravinePrefab = ResourceManager.LoadResource<GameObject>(aez.m_environmentType + "Ravine", false, fallbackEnvironment + "Ravine", defaultEnvironment + "Ravine");
                if (!ravinePrefab)
                {
                    Debug.LogWarning("No ravine tile found with name " + aez.m_environmentType + "Ravine.");
                    aez.m_render = false;
                    return;
                }

                // Without prebuilding, the pool holds at most k_maxPooledInstances ravines. For
                // example, 7 ravine sections with a cap of 5 give a pool of 5. With prebuilding,
                // every ravine section gets its own pair of tiles.
                int ravinePoolCount = !aez.m_preBuildTrackOn ? Mathf.Min(aez.m_ravineLevelSections.Count, k_maxPooledInstances) : aez.m_ravineLevelSections.Count;
                // Each ravine uses two tiles, a start edge and an end edge, so both arrays hold
                // twice the pool count. Ravine j owns slots j*2 and j*2+1.
                aez.m_ravineInstances = new GameObject[ravinePoolCount * 2];
                aez.m_ravineSections = new RavineSection[ravinePoolCount * 2];
                for (int i = 0; i < ravinePoolCount * 2; i++)
                {
                    aez.m_ravineInstances[i] = Object.Instantiate<GameObject>(ravinePrefab, Vector3.zero, Quaternion.identity);
                    aez.m_ravineInstances[i].tag = "LevelAsset";
                    aez.m_ravineInstances[i].hideFlags = HideFlags.HideInHierarchy;
                    aez.m_ravineSections[i] = aez.m_ravineInstances[i].GetComponent<RavineSection>();
                    // All tiles are copies of one prefab, so the offset read from the last copy is
                    // the one kept in aez.m_bridgeOffset.
                    aez.m_bridgeOffset = aez.m_ravineSections[i].m_bridgeOffset;
                }

                for (int j = 0; j < ravinePoolCount; j++)
                {
                    // Each odd slot is the end-edge tile. Mirroring it on X makes the same prefab
                    // face the other way across the gap.
                    aez.m_ravineInstances[j * 2 + 1].transform.localScale = new Vector3(-1f, 1f, 1f);
                }

                // This placement runs only when the pool has a pair for every ravine section.
                // Otherwise the loop is skipped and every tile stays at Vector3.zero, where it was
                // instantiated.
                if (aez.m_ravineLevelSections.Count <= k_maxPooledInstances || aez.m_preBuildTrackOn)
                {
                    for (int j = 0; j < aez.m_ravineLevelSections.Count; j++)
                    {
                        aez.m_ravineInstances[j * 2].transform.position = aez.m_levelSections[aez.m_ravineLevelSections[j]].m_startPos;
                        aez.m_ravineInstances[j * 2 + 1].transform.position = aez.m_levelSections[aez.m_ravineLevelSections[j]].m_endPos;
                        // The start tile takes the surface of the section just before the ravine.
                        // The end tile takes the surface of the section just after it, unless the
                        // ravine is narrower than 0.3, in which case -2 is passed instead of a
                        // section's surface ID.
                        aez.m_ravineSections[j * 2].SetSurfaceType(aez.GetSurfaceTypeID(aez.m_ravineLevelSections[j] - 1));
                        aez.m_ravineSections[j * 2 + 1].SetSurfaceType((aez.m_levelSections[aez.m_ravineLevelSections[j]].m_ravineWidth < 0.3f) ? -2 : aez.GetSurfaceTypeID(aez.m_ravineLevelSections[j] + 1));
                    }
                }

                // There is one trigger per ravine, not per tile, so its length is ravinePoolCount
                // rather than ravinePoolCount * 2.
                aez.m_ravineTriggers = new EdgeCollider2D[ravinePoolCount];
                // Outside play mode, the trigger array stays allocated but holds only null
                // entries, and no trigger objects or bridges are created.
                if (Application.isPlaying)
                {
                    aez.m_ravineTriggerObject = new GameObject("RavineTriggerParent");
                    aez.m_ravineTriggerObject.tag = "LevelAsset";
                    aez.m_ravineTriggerObject.hideFlags = HideFlags.HideInHierarchy;
                    for (int j = 0; j < ravinePoolCount; j++)
                    {
                        GameObject deathTrigger = new GameObject("RavineDeathTrigger");
                        deathTrigger.transform.parent = aez.m_ravineTriggerObject.transform;
                        deathTrigger.tag = "RavineDeathTrigger";
                        // Each trigger is a bare object holding only an EdgeCollider2D set as a
                        // trigger. Its shape is filled in by GenerateHillCollider below from the
                        // ravine section's index.
                        aez.m_ravineTriggers[j] = deathTrigger.AddComponent<EdgeCollider2D>();
                        aez.m_ravineTriggers[j].isTrigger = true;
                    }

                    if (aez.m_ravineLevelSections.Count <= k_maxPooledInstances || aez.m_preBuildTrackOn)
                    {
                        for (int j = 0; j < aez.m_ravineLevelSections.Count; j++)
                        {
                            // Trigger j is shaped to ravine section j, so triggers and tile pairs
                            // share the same index.
                            aez.GenerateHillCollider(aez.m_ravineTriggers[j], null, aez.m_ravineLevelSections[j]);
                        }
                    }

                    if (aez.m_bridgeLevelSections.Count > 0)
                    {
                        // Rope bridges are only looked for inside the ravine branch, so a level
                        // with bridge sections but no ravine sections builds none.
                        GameObject bridgeSectionPrefab = ResourceManager.LoadResource<GameObject>(aez.m_environmentType + "BridgeSection", false, fallbackEnvironment + "BridgeSection", defaultEnvironment + "BridgeSection");
                        if (!bridgeSectionPrefab)
                        {
                            Debug.LogWarning("No bridge section found with name " + aez.m_environmentType + "BridgeSection.");
                        }
                        else if (bridgeSectionPrefab.GetComponent<RopeBridgeSection>() && bridgeSectionPrefab.GetComponent<Rigidbody2D>() && bridgeSectionPrefab.GetComponent<Collider2D>() && bridgeSectionPrefab.GetComponent<HingeJoint2D>() && bridgeSectionPrefab.GetComponent<MeshRenderer>())
                        {
                            GameObject bridgeSectionParent = new GameObject("BridgeSectionParent");
                            bridgeSectionParent.tag = "LevelAsset";
                            bridgeSectionParent.hideFlags = HideFlags.HideInHierarchy;
                            // Each pooled bridge gets a run of m_bridgeSectionPoolSize planks in
                            // each lane. For example, a pool size of 10 and 3 bridges give 30
                            // player planks and 30 opponent planks, with bridge b owning slots
                            // b*10 to b*10+9.
                            int bridgePoolCount = !aez.m_preBuildTrackOn ? Mathf.Min(aez.m_bridgeLevelSections.Count, k_maxPooledInstances) : aez.m_bridgeLevelSections.Count;
                            aez.m_bridgeSectionsPlayer = new RopeBridgeSection[aez.m_bridgeSectionPoolSize * bridgePoolCount];
                            aez.m_bridgeSectionsOpponent = new RopeBridgeSection[aez.m_bridgeSectionPoolSize * bridgePoolCount];
                            for (int k = 0; k < aez.m_bridgeSectionPoolSize * bridgePoolCount; k++)
                            {
                                GameObject playerPlank = Object.Instantiate<GameObject>(bridgeSectionPrefab, Vector3.zero, Quaternion.identity);
                                GameObject opponentPlank = Object.Instantiate<GameObject>(bridgeSectionPrefab, Vector3.zero, Quaternion.identity);
                                playerPlank.transform.parent = bridgeSectionParent.transform;
                                opponentPlank.transform.parent = bridgeSectionParent.transform;
                                playerPlank.tag = "LevelAsset";
                                opponentPlank.tag = "LevelAsset";
                                // The two lanes get separate layers, so each lane's planks sit on
                                // the layer named for that racer.
                                playerPlank.layer = LayerMask.NameToLayer("Player Only");
                                opponentPlank.layer = LayerMask.NameToLayer("Opponent Only");
                                playerPlank.hideFlags = HideFlags.HideInHierarchy;
                                opponentPlank.hideFlags = HideFlags.HideInHierarchy;
                                // Planks start inactive, so pool slots that are never positioned
                                // stay out of the scene.
                                playerPlank.SetActive(false);
                                opponentPlank.SetActive(false);
                                aez.m_bridgeSectionsPlayer[k] = playerPlank.GetComponent<RopeBridgeSection>();
                                aez.m_bridgeSectionsOpponent[k] = opponentPlank.GetComponent<RopeBridgeSection>();
                                // Every slot that is a multiple of poolSize starts a new bridge.
                                // With a pool size of 10, those are 0, 10, 20 and so on. Every
                                // other plank hangs from the plank before it in its own chain.
                                if (k % aez.m_bridgeSectionPoolSize != 0)
                                {
                                    aez.m_bridgeSectionsPlayer[k - 1].m_hingeJoint.connectedBody = aez.m_bridgeSectionsPlayer[k].m_rigidbody;
                                    aez.m_bridgeSectionsOpponent[k - 1].m_hingeJoint.connectedBody = aez.m_bridgeSectionsOpponent[k].m_rigidbody;
                                }
                                else
                                {
                                    // The first plank of each run is kinematic, has no collider
                                    // and is not drawn. It acts as a fixed anchor, and its hinge
                                    // connects to the next plank's rigidbody.
                                    aez.m_bridgeSectionsPlayer[k].m_rigidbody.isKinematic = (aez.m_bridgeSectionsOpponent[k].m_rigidbody.isKinematic = true);
                                    aez.m_bridgeSectionsPlayer[k].m_collider.enabled = (aez.m_bridgeSectionsOpponent[k].m_collider.enabled = false);
                                    aez.m_bridgeSectionsPlayer[k].m_renderer.enabled = (aez.m_bridgeSectionsOpponent[k].m_renderer.enabled = false);
                                }
                            }

                            if (aez.m_bridgeLevelSections.Count <= k_maxPooledInstances || aez.m_preBuildTrackOn)
                            {
                                for (int l = 0; l < aez.m_bridgeLevelSections.Count; l++)
                                {
                                    // The player lane is placed at negative Z_LANE_OFFSET and the
                                    // opponent lane at positive, using the bridge's index l to
                                    // pick its run of planks.
                                    aez.PositionRopeBridge(aez.m_bridgeSectionsPlayer, l, aez.m_levelSections[aez.m_bridgeLevelSections[l]], -Z_LANE_OFFSET);
                                    aez.PositionRopeBridge(aez.m_bridgeSectionsOpponent, l, aez.m_levelSections[aez.m_bridgeLevelSections[l]], Z_LANE_OFFSET);
                                }
                            }
                        }
                        else
                        {
                            // This branch runs when the prefab lacks any of the five components
                            // checked above. The prefab is unloaded, the plank arrays are not
                            // assigned here, and ravines are still built.
                            Debug.LogWarning("Bridge section with name " + aez.m_environmentType + "BridgeSection requires a Rigidbody2D and a HingeJoint2D.");
                            Resources.UnloadAsset(bridgeSectionPrefab);
                        }
                    }

                    if (aez.m_bridgeCrumbleLevelSections.Count > 0)
                    {
                        GameObject crumblePrefab = ResourceManager.LoadResource<GameObject>(aez.m_environmentType + "BridgeCrumble", false, fallbackEnvironment + "BridgeCrumble", defaultEnvironment + "BridgeCrumble");
                        if (!crumblePrefab)
                        {
                            Debug.LogWarning("No crumble section found with name " + aez.m_environmentType + "BridgeCrumble.");
                        }
                        else if (crumblePrefab.GetComponent<CrumbleBridgeSection>() && crumblePrefab.GetComponent<Rigidbody2D>() && crumblePrefab.GetComponent<Collider2D>())
                        {
                            // Crumble pieces are pooled like rope planks, m_bridgeCrumblePoolSize
                            // per bridge and lane, but they are not linked by joints.
                            int crumblePoolCount = !aez.m_preBuildTrackOn ? Mathf.Min(aez.m_bridgeCrumbleLevelSections.Count, k_maxPooledInstances) : aez.m_bridgeCrumbleLevelSections.Count;
                            aez.m_crumbleSectionsPlayer = new CrumbleBridgeSection[aez.m_bridgeCrumblePoolSize * crumblePoolCount];
                            aez.m_crumbleSectionsOpponent = new CrumbleBridgeSection[aez.m_bridgeCrumblePoolSize * crumblePoolCount];
                            GameObject crumbleSectionParent = new GameObject("BridgeCrumbleSectionParent");
                            crumbleSectionParent.tag = "LevelAsset";
                            crumbleSectionParent.hideFlags = HideFlags.HideInHierarchy;
                            for (int m = 0; m < aez.m_bridgeCrumblePoolSize * crumblePoolCount; m++)
                            {
                                GameObject playerCrumblePiece = Object.Instantiate<GameObject>(crumblePrefab, Vector3.zero, Quaternion.identity);
                                GameObject opponentCrumblePiece = Object.Instantiate<GameObject>(crumblePrefab, Vector3.zero, Quaternion.identity);
                                playerCrumblePiece.transform.parent = crumbleSectionParent.transform;
                                opponentCrumblePiece.transform.parent = crumbleSectionParent.transform;
                                playerCrumblePiece.tag = "LevelAsset";
                                opponentCrumblePiece.tag = "LevelAsset";
                                playerCrumblePiece.layer = LayerMask.NameToLayer("Player Only");
                                opponentCrumblePiece.layer = LayerMask.NameToLayer("Opponent Only");
                                playerCrumblePiece.hideFlags = HideFlags.HideInHierarchy;
                                opponentCrumblePiece.hideFlags = HideFlags.HideInHierarchy;
                                playerCrumblePiece.SetActive(false);
                                opponentCrumblePiece.SetActive(false);
                                aez.m_crumbleSectionsPlayer[m] = playerCrumblePiece.GetComponent<CrumbleBridgeSection>();
                                aez.m_crumbleSectionsOpponent[m] = opponentCrumblePiece.GetComponent<CrumbleBridgeSection>();
                            }

                            if (aez.m_bridgeCrumbleLevelSections.Count <= k_maxPooledInstances || aez.m_preBuildTrackOn)
                            {
                                for (int n = 0; n < aez.m_bridgeCrumbleLevelSections.Count; n++)
                                {
                                    // As with rope bridges, the player lane is offset by
                                    // -Z_LANE_OFFSET and the opponent lane by +Z_LANE_OFFSET, and
                                    // index n picks that bridge's run of pieces.
                                    aez.PositionCrumbleBridge(aez.m_crumbleSectionsPlayer, n, aez.m_levelSections[aez.m_bridgeCrumbleLevelSections[n]], -Z_LANE_OFFSET);
                                    aez.PositionCrumbleBridge(aez.m_crumbleSectionsOpponent, n, aez.m_levelSections[aez.m_bridgeCrumbleLevelSections[n]], Z_LANE_OFFSET);
                                }
                            }
                        }
                        else
                        {
                            Debug.LogWarning("Crumble section with name " + aez.m_environmentType + "BridgeCrumble is missing one or more required components.");
                            Resources.UnloadAsset(crumblePrefab);
                        }

                        // This call runs whenever crumble sections exist, including when the
                        // prefab failed to load or lacked components and the crumble arrays were
                        // not assigned here.
                        aez.UpdatePerTruckCrumbleValues();
                    }
                }

                // Platforms sit outside the play-mode block, so they are instantiated in the
                // editor too. A missing platform prefab only logs a warning and leaves rendering
                // on.
                if (aez.m_bridgePlatformLevelSections.Count > 0)
                {
                    GameObject platformPrefab = ResourceManager.LoadResource<GameObject>(aez.m_environmentType + "BridgePlatform", false, fallbackEnvironment + "BridgePlatform", defaultEnvironment + "BridgePlatform");
                    if (!platformPrefab)
                    {
                        Debug.LogWarning("No platform bridge section found with name " + aez.m_environmentType + "BridgePlatform.");
                    }
                    else
                    {
                        int platformPoolCount = !aez.m_preBuildTrackOn ? Mathf.Min(aez.m_bridgePlatformLevelSections.Count, k_maxPooledInstances) : aez.m_bridgePlatformLevelSections.Count;
                        aez.m_platformInstances = new GameObject[platformPoolCount];
                        for (int i = 0; i < platformPoolCount; i++)
                        {
                            aez.m_platformInstances[i] = Object.Instantiate<GameObject>(platformPrefab, Vector3.zero, Quaternion.identity);
                            aez.m_platformInstances[i].tag = "LevelAsset";
                            aez.m_platformInstances[i].hideFlags = HideFlags.HideInHierarchy;
                        }
                    }

                    // The prefab is checked again here because the pool array is only created when
                    // the load succeeded.
                    if (platformPrefab && (aez.m_bridgePlatformLevelSections.Count <= k_maxPooledInstances || aez.m_preBuildTrackOn))
                    {
                        for (int j = 0; j < aez.m_bridgePlatformLevelSections.Count; j++)
                        {
                            aez.PositionBridgePlatform(aez.m_platformInstances[j], aez.m_levelSections[aez.m_bridgePlatformLevelSections[j]]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Drawbridges are built only in play mode. Each pooled prefab copy contains one
        /// DrawBridgeSection per lane, and each of those carries its own EdgeCollider2D trigger.
        /// </summary>
        internal void GenerateDrawBridgeObjects()
        {
            if (aez.m_render && aez.m_drawbridgeLevelSections.Count > 0 && Application.isPlaying)
            {
                GameObject drawbridgePrefab = ResourceManager.LoadResource<GameObject>(aez.m_environmentType + "Drawbridge", false, fallbackEnvironment + "Drawbridge", defaultEnvironment + "Drawbridge");
                if (!drawbridgePrefab)
                {
                    Debug.LogWarning("No drawbridge found with name " + aez.m_environmentType + "Drawbridge.");
                    aez.m_render = false;
                    return;
                }

                // The five arrays share one index per pooled drawbridge: the instance, its player
                // and opponent halves, and their triggers.
                int drawbridgePoolCount = !aez.m_preBuildTrackOn ? Mathf.Min(aez.m_drawbridgeLevelSections.Count, k_maxPooledInstances) : aez.m_drawbridgeLevelSections.Count;
                aez.m_drawbridgeInstances = new GameObject[drawbridgePoolCount];
                aez.m_drawbridgesPlayer = new DrawBridgeSection[drawbridgePoolCount];
                aez.m_drawbridgesOpponent = new DrawBridgeSection[drawbridgePoolCount];
                aez.m_drawbridgeTriggersPlayer = new EdgeCollider2D[drawbridgePoolCount];
                aez.m_drawbridgeTriggersOpponent = new EdgeCollider2D[drawbridgePoolCount];
                for (int i = 0; i < drawbridgePoolCount; i++)
                {
                    aez.m_drawbridgeInstances[i] = Object.Instantiate<GameObject>(drawbridgePrefab, Vector3.zero, Quaternion.identity);
                    aez.m_drawbridgeInstances[i].tag = "LevelAsset";
                    aez.m_drawbridgeInstances[i].hideFlags = HideFlags.HideInHierarchy;
                    DrawBridgeSection[] drawbridgeHalves = aez.m_drawbridgeInstances[i].GetComponentsInChildren<DrawBridgeSection>();
                    for (int j = 0; j < drawbridgeHalves.Length; j++)
                    {
                        // A half is assigned to a lane by the name of its layer. A layer such as
                        // "Player Only" counts as player. If several halves match one lane, the
                        // last one found is kept.
                        if (LayerMask.LayerToName(drawbridgeHalves[j].gameObject.layer).Contains("Player"))
                        {
                            aez.m_drawbridgesPlayer[i] = drawbridgeHalves[j];
                        }
                        else if (LayerMask.LayerToName(drawbridgeHalves[j].gameObject.layer).Contains("Opponent"))
                        {
                            aez.m_drawbridgesOpponent[i] = drawbridgeHalves[j];
                        }
                    }

                    // Every instance comes from the same prefab, so a missing half here means the
                    // prefab itself does not supply both lanes.
                    if (aez.m_drawbridgesPlayer[i] == null || aez.m_drawbridgesOpponent[i] == null)
                    {
                        Debug.LogWarning("One or both drawbridge objects are missing a DrawBridgeSection script.");
                        // Every instance is a copy of the same prefab, so this stops at the first
                        // one. Without a pool, the level's reset and streaming place no drawbridge.
                        Object.Destroy(aez.m_drawbridgeInstances[i]);
                        aez.m_drawbridgeInstances = null;
                        aez.m_render = false;
                        return;
                    }

                    // GetComponent returns null when a half has no EdgeCollider2D, and that null
                    // would later be passed to GenerateHillCollider.
                    aez.m_drawbridgeTriggersPlayer[i] = aez.m_drawbridgesPlayer[i].GetComponent<EdgeCollider2D>();
                    aez.m_drawbridgeTriggersOpponent[i] = aez.m_drawbridgesOpponent[i].GetComponent<EdgeCollider2D>();
                }

                if (aez.m_drawbridgesPlayer == null || aez.m_drawbridgesOpponent == null)
                {
                    Debug.LogWarning("One or both drawbridge objects are missing a DrawBridgeSection script.");
                    aez.m_render = false;
                    return;
                }

                if (aez.m_drawbridgeLevelSections.Count <= k_maxPooledInstances || aez.m_preBuildTrackOn)
                {
                    for (int k = 0; k < aez.m_drawbridgeLevelSections.Count; k++)
                    {
                        // Both halves get the values of the same level section before the instance
                        // is moved there, so the lanes stay matched.
                        aez.SetDrawbridgeValues(aez.m_drawbridgesPlayer[k], aez.m_levelSections[aez.m_drawbridgeLevelSections[k]]);
                        aez.SetDrawbridgeValues(aez.m_drawbridgesOpponent[k], aez.m_levelSections[aez.m_drawbridgeLevelSections[k]]);
                        // Turning the instance off and on again runs OnDisable and OnEnable on its
                        // components after the new values are set.
                        aez.m_drawbridgeInstances[k].SetActive(false);
                        aez.m_drawbridgeInstances[k].SetActive(true);
                        aez.m_drawbridgeInstances[k].transform.position = aez.m_levelSections[aez.m_drawbridgeLevelSections[k]].m_startPos;
                        // Each lane's trigger is shaped along the drawbridge's section by the same
                        // collider builder used for ravine triggers.
                        aez.GenerateHillCollider(aez.m_drawbridgeTriggersPlayer[k], null, aez.m_drawbridgeLevelSections[k]);
                        aez.GenerateHillCollider(aez.m_drawbridgeTriggersOpponent[k], null, aez.m_drawbridgeLevelSections[k]);
                    }
                }

                // Per-truck drawbridge values are refreshed only after all halves exist, and only
                // on this path, which requires play mode.
                aez.UpdatePerTruckDrawbridgeValues();
            }
        }

        /// <summary>
        /// Loops need a LoopSection on the prefab. A missing component turns rendering off just as
        /// a missing prefab does.
        /// </summary>
        internal void GenerateLoopObjects()
        {
            if (aez.m_render && aez.m_loopLevelSections.Count > 0)
            {
                GameObject loopPrefab = ResourceManager.LoadResource<GameObject>(aez.m_environmentType + "Loop", false, fallbackEnvironment + "Loop", defaultEnvironment + "Loop");
                if (!loopPrefab)
                {
                    Debug.LogWarning("No loop found with name " + aez.m_environmentType + "Loop.");
                    aez.m_render = false;
                    return;
                }

                if (!loopPrefab.GetComponent<LoopSection>())
                {
                    Debug.LogWarning("No LoopSection script found on " + loopPrefab.name);
                    aez.m_render = false;
                    return;
                }

                int loopPoolCount = !aez.m_preBuildTrackOn ? Mathf.Min(aez.m_loopLevelSections.Count, k_maxPooledInstances) : aez.m_loopLevelSections.Count;
                aez.m_loopInstances = new GameObject[loopPoolCount];
                aez.m_loopSections = new LoopSection[loopPoolCount];
                for (int i = 0; i < loopPoolCount; i++)
                {
                    aez.m_loopInstances[i] = Object.Instantiate<GameObject>(loopPrefab, Vector3.zero, Quaternion.identity);
                    aez.m_loopInstances[i].tag = "LevelAsset";
                    aez.m_loopInstances[i].hideFlags = HideFlags.HideInHierarchy;
                    aez.m_loopSections[i] = aez.m_loopInstances[i].GetComponent<LoopSection>();
                }

                if (aez.m_loopLevelSections.Count <= k_maxPooledInstances || aez.m_preBuildTrackOn)
                {
                    for (int j = 0; j < aez.m_loopLevelSections.Count; j++)
                    {
                        aez.m_loopInstances[j].transform.position = aez.m_levelSections[aez.m_loopLevelSections[j]].m_startPos;
                        // The loop copy is placed at the section start, and its LoopSection
                        // receives both ends of the section.
                        aez.m_loopSections[j].StartPos = aez.m_levelSections[aez.m_loopLevelSections[j]].m_startPos;
                        aez.m_loopSections[j].EndPos = aez.m_levelSections[aez.m_loopLevelSections[j]].m_endPos;
                    }
                }
            }
        }

        /// <summary>
        /// Both the pool cap and the placement check here use aez.m_preBuildTrack rather than the
        /// m_preBuildTrackOn field read by ravines, bridges, drawbridges and loops.
        /// </summary>
        internal void GenerateLoopSplitObjects()
        {
            if (aez.m_render && aez.m_loopSplitLevelSections.Count > 0)
            {
                GameObject loopSplitPrefab = ResourceManager.LoadResource<GameObject>(aez.m_environmentType + "LoopSplit", false, fallbackEnvironment + "LoopSplit", defaultEnvironment + "LoopSplit");
                if (!loopSplitPrefab)
                {
                    Debug.LogWarning("No loop found with name " + aez.m_environmentType + "LoopSplit.");
                    aez.m_render = false;
                    return;
                }

                // Split loops get no component lookup. Only the GameObjects are pooled and placed
                // at their section starts.
                int loopSplitPoolCount = !aez.m_preBuildTrack ? Mathf.Min(aez.m_loopSplitLevelSections.Count, k_maxPooledInstances) : aez.m_loopSplitLevelSections.Count;
                aez.m_loopSplitInstances = new GameObject[loopSplitPoolCount];
                for (int i = 0; i < loopSplitPoolCount; i++)
                {
                    aez.m_loopSplitInstances[i] = Object.Instantiate<GameObject>(loopSplitPrefab, Vector3.zero, Quaternion.identity);
                    aez.m_loopSplitInstances[i].tag = "LevelAsset";
                    aez.m_loopSplitInstances[i].hideFlags = HideFlags.HideInHierarchy;
                }

                if (aez.m_loopSplitLevelSections.Count <= k_maxPooledInstances || aez.m_preBuildTrack)
                {
                    for (int j = 0; j < aez.m_loopSplitLevelSections.Count; j++)
                    {
                        aez.m_loopSplitInstances[j].transform.position = aez.m_levelSections[aez.m_loopSplitLevelSections[j]].m_startPos;
                    }
                }
            }
        }

        /// <summary>
        /// Double loops use the same LoopSection type as plain loops and fill their own array,
        /// which SetAllLoopSectionsVar later merges with the plain loops.
        /// </summary>
        internal void GenerateLoopDoubleObjects()
        {
            if (aez.m_render && aez.m_loopDoubleLevelSections.Count > 0)
            {
                GameObject loopDoublePrefab = ResourceManager.LoadResource<GameObject>(aez.m_environmentType + "LoopDouble", false, fallbackEnvironment + "LoopDouble", defaultEnvironment + "LoopDouble");
                if (!loopDoublePrefab)
                {
                    Debug.LogWarning("No loop found with name " + aez.m_environmentType + "LoopDouble.");
                    aez.m_render = false;
                    return;
                }

                int loopDoublePoolCount = !aez.m_preBuildTrack ? Mathf.Min(aez.m_loopDoubleLevelSections.Count, k_maxPooledInstances) : aez.m_loopDoubleLevelSections.Count;
                aez.m_loopDoubleInstances = new GameObject[loopDoublePoolCount];
                aez.m_loopDoubleSections = new LoopSection[loopDoublePoolCount];
                for (int i = 0; i < loopDoublePoolCount; i++)
                {
                    aez.m_loopDoubleInstances[i] = Object.Instantiate<GameObject>(loopDoublePrefab, Vector3.zero, Quaternion.identity);
                    aez.m_loopDoubleInstances[i].tag = "LevelAsset";
                    aez.m_loopDoubleInstances[i].hideFlags = HideFlags.HideInHierarchy;
                    // The prefab is not checked for a LoopSection first, so a prefab without one
                    // leaves null entries in this array.
                    aez.m_loopDoubleSections[i] = aez.m_loopDoubleInstances[i].GetComponent<LoopSection>();
                }

                if (aez.m_loopDoubleLevelSections.Count <= k_maxPooledInstances || aez.m_preBuildTrack)
                {
                    for (int j = 0; j < aez.m_loopDoubleLevelSections.Count; j++)
                    {
                        aez.m_loopDoubleInstances[j].transform.position = aez.m_levelSections[aez.m_loopDoubleLevelSections[j]].m_startPos;
                        aez.m_loopDoubleSections[j].StartPos = aez.m_levelSections[aez.m_loopDoubleLevelSections[j]].m_startPos;
                        aez.m_loopDoubleSections[j].EndPos = aez.m_levelSections[aez.m_loopDoubleLevelSections[j]].m_endPos;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the combined list on each call. Plain loops come first, then double loops, so
        /// plain loop i stays at list index i. When rendering is off, the previous list is left
        /// untouched.
        /// </summary>
        internal void SetAllLoopSectionsVar()
        {
            if (aez.m_render)
            {
                aez.m_allLoopSections = new List<LoopSection>();
                // Either array may be null when its generator returned early or its section list
                // was empty. Both are checked so the list simply skips them.
                if (aez.m_loopSections != null && aez.m_loopSections.Length > 0)
                {
                    for (int i = 0; i < aez.m_loopSections.Length; i++)
                    {
                        aez.m_allLoopSections.Add(aez.m_loopSections[i]);
                    }
                }

                if (aez.m_loopDoubleSections != null && aez.m_loopDoubleSections.Length > 0)
                {
                    for (int i = 0; i < aez.m_loopDoubleSections.Length; i++)
                    {
                        aez.m_allLoopSections.Add(aez.m_loopDoubleSections[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Boosters need a BoosterSection on the prefab. Its BoostForce is copied from the level
        /// section each copy is placed on.
        /// </summary>
        internal void GenerateBoosterObjects()
        {
            if (aez.m_render && aez.m_boosterLevelSections.Count > 0)
            {
                GameObject boosterPrefab = ResourceManager.LoadResource<GameObject>(aez.m_environmentType + "Booster", false, fallbackEnvironment + "Booster", defaultEnvironment + "Booster");
                if (!boosterPrefab)
                {
                    Debug.LogWarning("No booster found with name " + aez.m_environmentType + "Booster.");
                    aez.m_render = false;
                    return;
                }

                if (!boosterPrefab.GetComponent<BoosterSection>())
                {
                    Debug.LogWarning("No BoosterSection script found on " + boosterPrefab.name);
                    aez.m_render = false;
                    return;
                }

                int boosterPoolCount = !aez.m_preBuildTrack ? Mathf.Min(aez.m_boosterLevelSections.Count, k_maxPooledInstances) : aez.m_boosterLevelSections.Count;
                aez.m_boosterInstances = new GameObject[boosterPoolCount];
                aez.m_boosterSections = new BoosterSection[boosterPoolCount];
                for (int i = 0; i < boosterPoolCount; i++)
                {
                    aez.m_boosterInstances[i] = Object.Instantiate<GameObject>(boosterPrefab, Vector3.zero, Quaternion.identity);
                    aez.m_boosterInstances[i].tag = "LevelAsset";
                    aez.m_boosterInstances[i].hideFlags = HideFlags.HideInHierarchy;
                    aez.m_boosterSections[i] = aez.m_boosterInstances[i].GetComponent<BoosterSection>();
                }

                if (aez.m_boosterLevelSections.Count <= k_maxPooledInstances || aez.m_preBuildTrack)
                {
                    for (int j = 0; j < aez.m_boosterLevelSections.Count; j++)
                    {
                        aez.m_boosterInstances[j].transform.position = aez.m_levelSections[aez.m_boosterLevelSections[j]].m_startPos;
                        // The force is set per copy, so boosters on different sections can push
                        // with different strengths from the same prefab.
                        aez.m_boosterSections[j].BoostForce = aez.m_levelSections[aez.m_boosterLevelSections[j]].m_boostForce;
                    }
                }
            }
        }

        /// <summary>
        /// This only forwards to UpdatePerTruckBoosterValues while rendering is on, so it has no
        /// effect once an earlier generator has turned rendering off.
        /// </summary>
        internal void SetBoosterObjectsByTruck()
        {
            if (aez.m_render)
            {
                aez.UpdatePerTruckBoosterValues();
            }
        }

        /// <summary>
        /// Flip flaps are pooled and placed at their section starts only. No component on the
        /// copies is read or configured here.
        /// </summary>
        internal void GenerateFlipFlapObjects()
        {
            if (aez.m_render && aez.m_flipFlapLevelSections.Count > 0)
            {
                GameObject flipFlapPrefab = ResourceManager.LoadResource<GameObject>(aez.m_environmentType + "FlipFlaps", false, fallbackEnvironment + "FlipFlaps", defaultEnvironment + "FlipFlaps");
                if (!flipFlapPrefab)
                {
                    Debug.LogWarning("No flip flaps found with name " + aez.m_environmentType + "FlipFlaps.");
                    aez.m_render = false;
                    return;
                }

                // Pool sizing follows m_preBuildTrack, the same flag used by split loops, double
                // loops, boosters and switchbacks.
                int flipFlapPoolCount = !aez.m_preBuildTrack ? Mathf.Min(aez.m_flipFlapLevelSections.Count, k_maxPooledInstances) : aez.m_flipFlapLevelSections.Count;
                aez.m_flipFlapInstances = new GameObject[flipFlapPoolCount];
                for (int i = 0; i < flipFlapPoolCount; i++)
                {
                    aez.m_flipFlapInstances[i] = Object.Instantiate<GameObject>(flipFlapPrefab, Vector3.zero, Quaternion.identity);
                    aez.m_flipFlapInstances[i].tag = "LevelAsset";
                    aez.m_flipFlapInstances[i].hideFlags = HideFlags.HideInHierarchy;
                }

                if (aez.m_flipFlapLevelSections.Count <= k_maxPooledInstances || aez.m_preBuildTrack)
                {
                    for (int j = 0; j < aez.m_flipFlapLevelSections.Count; j++)
                    {
                        aez.m_flipFlapInstances[j].transform.position = aez.m_levelSections[aez.m_flipFlapLevelSections[j]].m_startPos;
                    }
                }
            }
        }

        /// <summary>
        /// Switchbacks follow the same pattern as flip flaps: load by environment name, pool hidden
        /// copies, then place each at its section start when the pool covers every section.
        /// </summary>
        internal void GenerateSwitchbackObjects()
        {
            if (aez.m_render && aez.m_switchbackLevelSections.Count > 0)
            {
                GameObject switchbackPrefab = ResourceManager.LoadResource<GameObject>(aez.m_environmentType + "Switchback", false, fallbackEnvironment + "Switchback", defaultEnvironment + "Switchback");
                if (!switchbackPrefab)
                {
                    Debug.LogWarning("No switchback found with name " + aez.m_environmentType + "Switchback.");
                    aez.m_render = false;
                    return;
                }

                // For example, 3 switchback sections with the cap at 5 give a pool of 3, so the
                // loop below places all three copies.
                int switchbackPoolCount = !aez.m_preBuildTrack ? Mathf.Min(aez.m_switchbackLevelSections.Count, k_maxPooledInstances) : aez.m_switchbackLevelSections.Count;
                aez.m_switchbackInstances = new GameObject[switchbackPoolCount];
                for (int i = 0; i < switchbackPoolCount; i++)
                {
                    aez.m_switchbackInstances[i] = Object.Instantiate<GameObject>(switchbackPrefab, Vector3.zero, Quaternion.identity);
                    aez.m_switchbackInstances[i].tag = "LevelAsset";
                    aez.m_switchbackInstances[i].hideFlags = HideFlags.HideInHierarchy;
                }

                if (aez.m_switchbackLevelSections.Count <= k_maxPooledInstances || aez.m_preBuildTrack)
                {
                    for (int j = 0; j < aez.m_switchbackLevelSections.Count; j++)
                    {
                        aez.m_switchbackInstances[j].transform.position = aez.m_levelSections[aez.m_switchbackLevelSections[j]].m_startPos;
                    }
                }
            }
        }
    }
}
