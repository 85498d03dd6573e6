// Stand-in for Prime31's EtceteraAndroid (Prime31 Etcetera plug-in for Android): there is no mail app here, so the composer request is logged.
using UnityEngine;

namespace Prime31
{
	public static class EtceteraAndroid
	{
		public static void showEmailComposer(string toAddress, string subject, string text, bool isHTML, string attachmentFilePath = null)
		{
			Debug.Log("EtceteraAndroid: email composer to " + toAddress + ", subject '" + subject + "', " + (isHTML ? "html" : "text") + " body '" + text + "'" + (attachmentFilePath != null ? ", attachment " + attachmentFilePath : ""));
		}
	}
}
