/// <summary>
/// Holds the product name, bundle identifier and version as read-only static strings.
/// </summary>
public static class ZalnoviaBundleInfo { 
	public static readonly string productName = "Platform Test";
	public static readonly string identifier = "com.zenvalia.platform";
    public static readonly string version = "0.00.01";
}
