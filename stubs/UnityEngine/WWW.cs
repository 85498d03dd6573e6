// Stand-in for UnityEngine.WWW (Unity engine): there is no network; a file:// address is read from disk, any other fails as on a device that is offline.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		readonly byte[] m_bytes;

		public WWW(string url)
		{
			this.url = url;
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

		public string url { get; }
		public string error { get; }

		public bool isDone
		{
			get { return true; }
		}

		public byte[] bytes
		{
			get { return m_bytes ?? new byte[0]; }
		}

		public string text
		{
			get { return m_bytes == null ? "" : Encoding.UTF8.GetString(m_bytes); }
		}

		public override bool keepWaiting
		{
			get { return !isDone; }
		}

		public void Dispose()
		{
		}
	}
}
