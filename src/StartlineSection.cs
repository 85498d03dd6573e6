/*
 * Shows one ground tile variant on a start line: SetSurfaceType activates the tile whose surface
 * matches and deactivates the other four, skipping any unassigned tile slot, so a surface value
 * with no tile here hides them all.
 */
using UnityEngine;

public class StartlineSection : MonoBehaviour {
  public LevelSection.SurfaceType m_surfaceType;
  public GameObject m_tarmacTile;
  public GameObject m_sandTile;
  public GameObject m_iceTile;
  public GameObject m_snowTile;
  public GameObject m_mudTile;

  public void SetSurfaceType(LevelSection.SurfaceType surfaceType) {
    if (m_tarmacTile)
      m_tarmacTile.SetActive(surfaceType == LevelSection.SurfaceType.Tarmac);
    if (m_sandTile)
      m_sandTile.SetActive(surfaceType == LevelSection.SurfaceType.Sand);
    if (m_iceTile)
      m_iceTile.SetActive(surfaceType == LevelSection.SurfaceType.Ice);
    if (m_snowTile)
      m_snowTile.SetActive(surfaceType == LevelSection.SurfaceType.Snow);
    if (m_mudTile)
      m_mudTile.SetActive(surfaceType == LevelSection.SurfaceType.Mud);
  }
}
