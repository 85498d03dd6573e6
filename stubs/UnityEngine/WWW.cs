// Stand-in for UnityEngine.WWW (Unity engine): there is no network; a file:// address is read from disk, any other fails as on a device that is offline.
using System;
using System.IO;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		readonly byte[] m_bytes;

		/// <summary>Fetches the address at once: the request is done when made.</summary>
		public WWW(string url)
		{
			Uri uri;
			if (Uri.TryCreate(url, UriKind.Absolute, out uri) && uri.IsFile)
			{
				try
				{
					m_bytes = File.ReadAllBytes(uri.LocalPath);
				}
				catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
				{
					error = "Cannot open file " + uri.LocalPath + ": " + e.Message;
				}
			}
			else
			{
				error = "Cannot resolve destination host";
			}
		}

		public string error { get; }

		public byte[] bytes
		{
			get { return m_bytes ?? new byte[0]; }
		}

		public override bool keepWaiting
		{
			get { return false; }
		}

		public void Dispose()
		{
		}
	}
}
