/// <summary>
/// The trucks, in the order of their coins; None is 0, so the ten values index a lookup of ten slots with slot 0 left
/// empty.
/// </summary>
public enum VehicleType
{
	None,
	Micro,
	MonsterRod,
	APC,
	Buggy,
	Tank,
	Bouncer,
	BigRig,
	OpenClassic,
	Supercar
}
