// Stand-in for VideoCompabilityStruct (the Universal Media Player plug-in as the maker extends it): the resolution and format that the player picks a hosted video in.
/// <summary>
/// The video that suits this device: its height in lines and its format.
/// </summary>
public struct VideoCompabilityStruct
{
	public int targetResolution;
	public VideoHostingInfo.ParsedVideoType targetVideoType;
}
