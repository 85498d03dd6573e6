using System;

/// <summary>
/// The surfaces of LevelSection.SurfaceType as bits, so that a truck can name several terrains it is good at. None is
/// the first value; the flags follow in the order of the surfaces.
/// </summary>
[Flags]
public enum SurfaceTypeFlags
{
	None = 0,
	Tarmac = 1 << 0,
	Sand = 1 << 1,
	Ice = 1 << 2,
	Snow = 1 << 3,
	Mud = 1 << 4,
	Rock = 1 << 5
}
