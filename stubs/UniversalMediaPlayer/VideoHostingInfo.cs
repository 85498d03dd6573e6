// Stand-in for VideoHostingInfo (the Universal Media Player plug-in: what its parser finds of a video on a hosting site): only the video formats that the callers name.
/// <summary>
/// A video found on a hosting site.
/// </summary>
public class VideoHostingInfo
{
	public enum ParsedVideoType
	{
		Mp4
	}
}
