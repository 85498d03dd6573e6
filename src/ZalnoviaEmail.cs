using System.Collections;
using UnityEngine;
using Prime31;

public static class ZalnoviaEmail
{
	#region Constants and Enumerations
	
	/// Name of ascii file containing device information and metadata.
	const string k_sMetadataFilename = "metadata.txt";
	
	//  Integer constants to indicate transaction status.
	public enum EmailStatus
	{
		kSent = 0,					// Email was sent
							
		kEmailClientUnavailble,				// Email client not available.
	}
	
	#endregion
	
	#region Overriden Methods
	/// <summary>
	/// Opens an email application on the device to send an email with the given parameters.
	/// </summary>
	/// <param name="sEmailAddress"></param>
	/// <param name="sSubject"></param>
	/// <param name="sBody"></param>
	/// <param name="bIncludeDeviceDetails"></param>
	public static EmailStatus Send(string sEmailAddress, string sSubject, string sBody, bool bIncludeDeviceDetails = false)
	{
		return Send(sEmailAddress, sSubject, sBody, null, bIncludeDeviceDetails);
	}
	
	/// <summary>
	/// Opens an email application on the device to send an email with the given parameters.
	/// </summary>
	/// <param name="sEmailAddress"></param>
	/// <param name="sSubject"></param>
	/// <param name="jsonBody">json</param>
	/// <param name="bIncludeDeviceDetails"></param>
	public static EmailStatus Send(string sEmailAddress, string sSubject, Hashtable jsonBody, bool bIncludeDeviceDetails = false)
	{
		return Send(sEmailAddress, sSubject, Json.jsonEncode(jsonBody), null, bIncludeDeviceDetails);
	}
	#endregion
	
	#region Public Methods
	/// <summary>
	/// Opens an email application on the device to send an email with the given parameters.
	/// Metadata is handled as a string with your own formatting.
	/// </summary>
	/// <param name="sEmailAddress"></param>
	/// <param name="sSubject"></param>
	/// <param name="sBody"></param>
	/// <param name="sMetadata">Text to attach as metadata</param>
	/// <param name="bIncludeDeviceDetails"></param>
	public static EmailStatus SendWithMetadata(string sEmailAddress, string sSubject, string sBody,
		string sMetadata, bool bIncludeDeviceDetails = false)
	{
		return Send(sEmailAddress, sSubject, sBody, sMetadata, bIncludeDeviceDetails);
	}
	
	/// <summary>
	/// Opens an email application on the device to send an email with the given parameters.
	/// </summary>
	/// <param name="sEmailAddress"></param>
	/// <param name="sSubject"></param>
	/// <param name="sBody"></param>
	/// <param name="jsonMetadata">Hasharray [Key][Value] Strings to attach as Json Metadata</param>
	/// <param name="bIncludeDeviceDetails"></param>
	public static EmailStatus SendWithMetadata(string sEmailAddress, string sSubject, string sBody,
		Hashtable jsonMetadata, bool bIncludeDeviceDetails = false)
	{
		return Send(sEmailAddress, sSubject, sBody, Json.jsonEncode(jsonMetadata), bIncludeDeviceDetails);
	}
	#endregion
	
	private static ZalnoviaEmail.EmailStatus Send(string sEmailAddress, string sSubject, string sBody,
		string sMetaData = null, bool bIncludeDeviceDetails = false)
	{
		// An attachment is written only when device details were asked for or metadata is
		// non-empty. Otherwise the composer opens with no attachment.
		if (bIncludeDeviceDetails || !string.IsNullOrEmpty(sMetaData) )
		{
			if (string.IsNullOrEmpty (sMetaData))
			{
				sMetaData = string.Empty;
			}
			
			if (bIncludeDeviceDetails)
			{
				// Device JSON comes first and caller metadata is appended straight after it with
				// no separator.
				sMetaData = GetDeviceDetailsMetadata() + sMetaData;
			}
			CreateTextAttachment (k_sMetadataFilename, sMetaData);
			// This path must match the one CreateTextAttachment writes to (persistentDataPath +
			// "/" + k_sMetadataFilename). Both are built separately.
			EtceteraAndroid.showEmailComposer (sEmailAddress, sSubject, sBody, 
				false, Application.persistentDataPath + "/metadata.txt");
		}
		else
		{
			EtceteraAndroid.showEmailComposer (sEmailAddress, sSubject, sBody, false);
		}
		
		// kSent is always returned. It only means the composer was asked to open, not that mail
		// was sent.
		return EmailStatus.kSent;
	}
	
	private static void CreateTextAttachment(string sFilename, string sContents)
	{
		// resolve the full path to the file and if it exists delete it
		sFilename = Application.persistentDataPath + "/" + sFilename;
		// The previous attachment is removed so an old file's contents are never attached.
		// WriteAllText would overwrite it anyway.
		if (System.IO.File.Exists (sFilename))
		{
			System.IO.File.Delete(sFilename);
		}
		
		System.IO.File.WriteAllText(sFilename, sContents);
	}
	
	private static string GetDeviceDetailsMetadata()
	{
		Hashtable hash = new Hashtable();
		hash.Add ("manufacturer", ZalnoviaCore.g_sManufacturer);
		hash.Add ("model", ZalnoviaCore.g_sModel);
		hash.Add ("device", UnityEngine.SystemInfo.deviceModel);
		hash.Add ("os", UnityEngine.SystemInfo.operatingSystem);
		// Example cpu value: processor type followed by "(x8)" for eight cores.
		hash.Add ("cpu", UnityEngine.SystemInfo.processorType + "(x" + UnityEngine.SystemInfo.processorCount + ")");
		hash.Add ("gpu", UnityEngine.SystemInfo.graphicsDeviceName);
		hash.Add ("sysmem", UnityEngine.SystemInfo.systemMemorySize.ToString());
		hash.Add ("graphicsmem", UnityEngine.SystemInfo.graphicsMemorySize.ToString());
		hash.Add ("shaderlevel", UnityEngine.SystemInfo.graphicsShaderLevel.ToString());
		hash.Add ("version", ZalnoviaCore.GetBundleVersion());
		
		return Json.jsonEncode(hash);
	}
}
