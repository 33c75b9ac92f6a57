// Stand-in for Unity's WWW and WWWForm: real HTTP through HttpClient (a few seconds' timeout) and file:// reads;
// without a network the request ends with an error, as on a phone offline. Requests to the addresses the game
// names go to this machine (EngineHost.ServerAddress) instead.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		static readonly HttpClient s_Client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
		static readonly List<Task> s_Pending = new List<Task>();

		readonly string m_Url;
		readonly int m_CacheVersion = -1;
		readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
		volatile bool m_Done;
		byte[] m_Bytes = new byte[0];
		string m_Error;
		AssetBundle m_Bundle;
		Texture2D m_Texture;

		public WWW(string url) : this(url, (byte[])null, null)
		{
		}

		public WWW(string url, WWWForm form) : this(url, form.data, form.headers)
		{
		}

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			m_Url = url;
			Start(postData, headers);
		}

		WWW(string url, int version)
		{
			m_Url = url;
			m_CacheVersion = version;
			if (Caching.IsVersionCached(url, version))
			{
				m_Done = true;
			}
			else
			{
				Start(null, null);
			}
		}

		public static WWW LoadFromCacheOrDownload(string url, int version)
		{
			return new WWW(url, version);
		}

		/// <summary>
		/// The crc argument is ignored in this stub, while Unity checks a downloaded bundle against
		/// a nonzero crc and fails the load on a mismatch.
		/// </summary>
		public static WWW LoadFromCacheOrDownload(string url, int version, uint crc)
		{
			return new WWW(url, version);
		}

		public static string EscapeURL(string s)
		{
			return Uri.EscapeDataString(s).Replace("%20", "+");
		}

		// An address the game names (not this machine) is sent to EngineHost.ServerAddress.
		static string Target(string url)
		{
			Uri uri;
			if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || (uri.Scheme != "http" && uri.Scheme != "https") || uri.IsLoopback)
			{
				return url;
			}
			string server = EngineHost.ServerAddress.TrimEnd('/');
			return server.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? server + uri.AbsolutePath : server + uri.PathAndQuery;
		}

		void Start(byte[] postData, Dictionary<string, string> headers)
		{
			string target = Target(m_Url);
			if (target.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
			{
				try
				{
					m_Bytes = File.ReadAllBytes(new Uri(target).LocalPath);
				}
				catch (Exception e)
				{
					m_Error = e.Message;
				}
				m_Done = true;
				return;
			}
			HttpRequestMessage message = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, target);
			if (postData != null)
			{
				message.Content = new ByteArrayContent(postData);
			}
			if (headers != null)
			{
				foreach (KeyValuePair<string, string> h in headers)
				{
					if (!message.Headers.TryAddWithoutValidation(h.Key, h.Value) && message.Content != null)
					{
						message.Content.Headers.Remove(h.Key);
						message.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
					}
				}
			}
			Task request = Task.Run(async () =>
			{
				try
				{
					using (HttpResponseMessage response = await s_Client.SendAsync(message, m_Cancel.Token))
					{
						m_Bytes = await response.Content.ReadAsByteArrayAsync();
						if (!response.IsSuccessStatusCode)
						{
							m_Error = (int)response.StatusCode + " " + response.ReasonPhrase;
						}
					}
				}
				catch (Exception e)
				{
					m_Error = e is TaskCanceledException ? "Request timeout" : e.Message;
				}
				m_Done = true;
			});
			lock (s_Pending)
			{
				s_Pending.Add(request);
			}
		}

		// The player loop waits here at the start of each frame, so a request takes one frame whatever the
		// machine's speed and runs stay repeatable; the client's timeout bounds the wait.
		internal static void WaitPending()
		{
			Task[] pending;
			lock (s_Pending)
			{
				pending = s_Pending.ToArray();
				s_Pending.Clear();
			}
			if (pending.Length > 0)
			{
				Task.WaitAll(pending, TimeSpan.FromSeconds(10));
			}
		}

		public bool isDone
		{
			get
			{
				if (m_Done && m_CacheVersion >= 0 && m_Error == null)
				{
					Caching.MarkCached(m_Url, m_CacheVersion);
				}
				return m_Done;
			}
		}

		/// <summary>
		/// Progress jumps straight from 0 to 1 when the request ends, while Unity reports the
		/// values in between during a download.
		/// </summary>
		public float progress
		{
			get { return m_Done ? 1f : 0f; }
		}

		public string error
		{
			get { return m_Done ? m_Error : null; }
		}

		public byte[] bytes
		{
			get { return m_Done ? m_Bytes : new byte[0]; }
		}

		public string text
		{
			get { return m_Done ? Encoding.UTF8.GetString(m_Bytes) : ""; }
		}

		public Texture2D texture
		{
			get
			{
				if (m_Texture == null)
				{
					m_Texture = new Texture2D(2, 2);
					LoadImageIntoTexture(m_Texture);
				}
				return m_Texture;
			}
		}

		public void LoadImageIntoTexture(Texture2D tex)
		{
			tex.LoadImage(bytes);
		}

		public AssetBundle assetBundle
		{
			get
			{
				// The bundle gets only a name, taken from the file name in the URL, and the
				// downloaded bytes are never read into it, while Unity loads the bundle's contents
				// from the data.
				if (m_Bundle == null && isDone && m_Error == null)
				{
					m_Bundle = new AssetBundle { name = Path.GetFileNameWithoutExtension(new Uri(m_Url, UriKind.RelativeOrAbsolute).IsAbsoluteUri ? new Uri(m_Url).AbsolutePath : m_Url) };
				}
				return m_Bundle;
			}
		}

		public void Dispose()
		{
			m_Cancel.Cancel();
		}
	}

	public class WWWForm
	{
		readonly List<KeyValuePair<string, byte[]>> m_Fields = new List<KeyValuePair<string, byte[]>>();
		readonly List<string[]> m_Files = new List<string[]>();
		readonly string m_Boundary = "----StandInFormBoundary" + Guid.NewGuid().ToString("N");
		bool m_Multipart;

		public void AddField(string fieldName, string value)
		{
			m_Fields.Add(new KeyValuePair<string, byte[]>(fieldName, Encoding.UTF8.GetBytes(value ?? "")));
			m_Files.Add(null);
		}

		public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
		{
			m_Multipart = true;
			m_Fields.Add(new KeyValuePair<string, byte[]>(fieldName, contents ?? new byte[0]));
			m_Files.Add(new[] { fileName ?? fieldName, mimeType ?? "application/octet-stream" });
		}

		public Dictionary<string, string> headers
		{
			get
			{
				return new Dictionary<string, string>
				{
					{ "Content-Type", m_Multipart ? "multipart/form-data; boundary=" + m_Boundary : "application/x-www-form-urlencoded" }
				};
			}
		}

		public byte[] data
		{
			get
			{
				MemoryStream stream = new MemoryStream();
				for (int i = 0; i < m_Fields.Count; i++)
				{
					KeyValuePair<string, byte[]> entry = m_Fields[i];
					if (m_Multipart)
					{
						string[] file = m_Files[i];
						string head = "--" + m_Boundary + "\r\nContent-Disposition: form-data; name=\"" + entry.Key + "\"" +
							(file != null ? "; filename=\"" + file[0] + "\"\r\nContent-Type: " + file[1] : "") + "\r\n\r\n";
						Write(stream, Encoding.UTF8.GetBytes(head));
						Write(stream, entry.Value);
						Write(stream, Encoding.UTF8.GetBytes("\r\n"));
					}
					else
					{
						string pair = (i > 0 ? "&" : "") + Uri.EscapeDataString(entry.Key) + "=" + Uri.EscapeDataString(Encoding.UTF8.GetString(entry.Value));
						Write(stream, Encoding.UTF8.GetBytes(pair));
					}
				}
				if (m_Multipart)
				{
					Write(stream, Encoding.UTF8.GetBytes("--" + m_Boundary + "--\r\n"));
				}
				return stream.ToArray();
			}
		}

		static void Write(Stream stream, byte[] bytes)
		{
			stream.Write(bytes, 0, bytes.Length);
		}
	}
}
