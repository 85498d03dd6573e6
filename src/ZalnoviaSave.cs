using System;

/// <summary>
/// The base of the records that ZalnoviaSaveManager saves: the save itself and the records it holds. A record is
/// saved as Unity serializes it: its public fields and the fields marked [SerializeField].
/// </summary>
[Serializable]
public class ZalnoviaSave
{
}
