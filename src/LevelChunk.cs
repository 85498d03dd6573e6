/*
 * Marks a level piece as start or main and grades its difficulty.
 */
using UnityEngine;

public class LevelChunk : Level
{
		public enum Difficulty{A, B, C, D, E, F, G, H}
		public bool m_isStartChunk = false;
		public Difficulty m_difficulty = Difficulty.A;
}
