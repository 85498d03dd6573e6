/*
 * Keeps an ordered list of level chunks and sorts their positions in that list into index filters:
 * one for start chunks, one for the rest, and, for each of the eight grades, a start list and a
 * main list. UpdateLevelChunkFilters rebuilds every filter from scratch, both in Awake and from
 * the inspector's context menu. The properties hand out the live lists, so a caller reads an index
 * from a filter and looks it up in LevelChunks. Any change to the chunk list needs a rebuild
 * before the filters match it again.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable()]
public class LevelChunkLibrary : MonoBehaviour
{
		public enum SortMode{Difficulty, StartChunksFirst, Unsorted}
		public SortMode m_sortMode	= SortMode.Difficulty;
		
		/// <summary>
		/// Source list: every filter below holds positions in it rather than chunk references, so
		/// reordering it makes them stale.
		/// </summary>
		[SerializeField]private List<LevelChunk> m_levelChunks		= new List<LevelChunk>();
		/// <summary>
		/// Serialized so that a rebuild done in the editor is saved with the component and shown in
		/// the inspector.
		/// </summary>
		[SerializeField]private List<int> m_startFilter 			= new List<int>();
		[SerializeField]private List<int> m_mainFilter 				= new List<int>();
		[SerializeField]private List<int> m_startAFilter 			= new List<int>();
		[SerializeField]private List<int> m_startBFilter			= new List<int>();
		[SerializeField]private List<int> m_startCFilter			= new List<int>();
		[SerializeField]private List<int> m_startDFilter			= new List<int>();
		[SerializeField]private List<int> m_startEFilter			= new List<int>();
		[SerializeField]private List<int> m_startFFilter			= new List<int>();
		[SerializeField]private List<int> m_startGFilter			= new List<int>();
		[SerializeField]private List<int> m_startHFilter 			= new List<int>();
		[SerializeField]private List<int> m_mainAFilter 			= new List<int>();
		[SerializeField]private List<int> m_mainBFilter				= new List<int>();
		[SerializeField]private List<int> m_mainCFilter				= new List<int>();
		[SerializeField]private List<int> m_mainDFilter				= new List<int>();
		[SerializeField]private List<int> m_mainEFilter				= new List<int>();
		[SerializeField]private List<int> m_mainFFilter				= new List<int>();
		[SerializeField]private List<int> m_mainGFilter				= new List<int>();
		[SerializeField]private List<int> m_mainHFilter 			= new List<int>();
		
		private void Awake()
		{
				// Rebuilding on load keeps the filters in step with the chunk list even if their
				// saved values are stale.
				UpdateLevelChunkFilters();
		}
		
		/// <summary>
		/// Lets the filters be rebuilt from the component's menu in the editor.
		/// </summary>
		[ContextMenu("Update Level Chunk Filters")]
		public void UpdateLevelChunkFilters()
		{
				// Clearing first keeps a rerun from adding each index a second time.
				m_startFilter.Clear();
				m_mainFilter.Clear();
				m_startAFilter.Clear();
				m_startBFilter.Clear();
				m_startCFilter.Clear();
				m_startDFilter.Clear();
				m_startEFilter.Clear();
				m_startFFilter.Clear();
				m_startGFilter.Clear();
				m_startHFilter.Clear();
				m_mainAFilter.Clear();
				m_mainBFilter.Clear();
				m_mainCFilter.Clear();
				m_mainDFilter.Clear();
				m_mainEFilter.Clear();
				m_mainFFilter.Clear();
				m_mainGFilter.Clear();
				m_mainHFilter.Clear();
				
				// Each chunk goes into exactly one of the start or main lists and, when its grade
				// is A to H, into one grade list; for chunks [start A, main B, start A] this gives
				// start [0, 2], startA [0, 2], main [1], mainB [1].
				for(int n = 0; n < m_levelChunks.Count; n++)
				{
						// Every slot must hold a chunk; an empty slot throws here.
						if(m_levelChunks[n].m_isStartChunk)
						{
								m_startFilter.Add(n);
								
								if(m_levelChunks[n].m_difficulty == LevelChunk.Difficulty.A)
										m_startAFilter.Add(n);
								if(m_levelChunks[n].m_difficulty == LevelChunk.Difficulty.B)
										m_startBFilter.Add(n);
								if(m_levelChunks[n].m_difficulty == LevelChunk.Difficulty.C)
										m_startCFilter.Add(n);
								if(m_levelChunks[n].m_difficulty == LevelChunk.Difficulty.D)
										m_startDFilter.Add(n);
								if(m_levelChunks[n].m_difficulty == LevelChunk.Difficulty.E)
										m_startEFilter.Add(n);
								if(m_levelChunks[n].m_difficulty == LevelChunk.Difficulty.F)
										m_startFFilter.Add(n);
								if(m_levelChunks[n].m_difficulty == LevelChunk.Difficulty.G)
										m_startGFilter.Add(n);
								if(m_levelChunks[n].m_difficulty == LevelChunk.Difficulty.H)
										m_startHFilter.Add(n);
						}
						else
						{
								// Every chunk not flagged as a start chunk lands here, whatever
								// its grade.
								m_mainFilter.Add(n);
								
								if(m_levelChunks[n].m_difficulty == LevelChunk.Difficulty.A)
										m_mainAFilter.Add(n);
								if(m_levelChunks[n].m_difficulty == LevelChunk.Difficulty.B)
										m_mainBFilter.Add(n);
								if(m_levelChunks[n].m_difficulty == LevelChunk.Difficulty.C)
										m_mainCFilter.Add(n);
								if(m_levelChunks[n].m_difficulty == LevelChunk.Difficulty.D)
										m_mainDFilter.Add(n);
								if(m_levelChunks[n].m_difficulty == LevelChunk.Difficulty.E)
										m_mainEFilter.Add(n);
								if(m_levelChunks[n].m_difficulty == LevelChunk.Difficulty.F)
										m_mainFFilter.Add(n);
								if(m_levelChunks[n].m_difficulty == LevelChunk.Difficulty.G)
										m_mainGFilter.Add(n);
								if(m_levelChunks[n].m_difficulty == LevelChunk.Difficulty.H)
										m_mainHFilter.Add(n);
						}
				}
		}
		
		/// <summary>
		/// Returns the live list, so edits through it need a call to UpdateLevelChunkFilters
		/// afterwards.
		/// </summary>
		public List<LevelChunk> LevelChunks
		{
				get{return m_levelChunks;}
		}
		
		/// <summary>
		/// Like the other filter getters, returns the stored list itself; a caller that modifies it
		/// changes the library until the next rebuild.
		/// </summary>
		public List<int> StartFilter
		{
				get{return m_startFilter;}
		}
		
		public List<int> MainFilter
		{
				get{return m_mainFilter;}
		}
		
		public List<int> StartAFilter
		{
				get{return m_startAFilter;}
		}
		public List<int> StartBFilter
		{
				get{return m_startBFilter;}
		}
		public List<int> StartCFilter
		{
				get{return m_startCFilter;}
		}
		public List<int> StartDFilter
		{
				get{return m_startDFilter;}
		}
		public List<int> StartEFilter
		{
				get{return m_startEFilter;}
		}
		public List<int> StartFFilter
		{
				get{return m_startFFilter;}
		}
		public List<int> StartGFilter
		{
				get{return m_startGFilter;}
		}
		public List<int> StartHFilter
		{
				get{return m_startHFilter;}
		}
		
		/// <summary>
		/// Main grade lists mirror the start grade lists but hold only chunks without the start
		/// flag.
		/// </summary>
		public List<int> MainAFilter
		{
				get{return m_mainAFilter;}
		}
		public List<int> MainBFilter
		{
				get{return m_mainBFilter;}
		}
		public List<int> MainCFilter
		{
				get{return m_mainCFilter;}
		}
		public List<int> MainDFilter
		{
				get{return m_mainDFilter;}
		}
		public List<int> MainEFilter
		{
				get{return m_mainEFilter;}
		}
		public List<int> MainFFilter
		{
				get{return m_mainFFilter;}
		}
		public List<int> MainGFilter
		{
				get{return m_mainGFilter;}
		}
		/// <summary>
		/// An empty list here means no main chunk has grade H.
		/// </summary>
		public List<int> MainHFilter
		{
				get{return m_mainHFilter;}
		}
}
