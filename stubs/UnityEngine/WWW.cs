// Stand-in for the Unity engine: WWW, real HTTP (System.Net.Http) and file:// reads, polled by the game and the player loop
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public enum ThreadPriority { Normal }

	public class WWW : IDisposable
	{
		static readonly HttpClient client = new HttpClient();

		byte[] body = new byte[0];
		Dictionary<string, string> headersIn = new Dictionary<string, string>();
		string failure;
		volatile bool done;

		public string url { get; private set; }
		public ThreadPriority threadPriority { get; set; } = ThreadPriority.Normal;

		public WWW(string url) : this(url, null, null) { }

		// With post data the request is a POST, else a GET; headers go with it.
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			Task.Run(() => Fetch(postData, headers));
		}

		async Task Fetch(byte[] postData, Dictionary<string, string> headers)
		{
			try
			{
				if (url.StartsWith("file://") || Path.IsPathRooted(url))
				{
					string path = url.StartsWith("file://") ? Uri.UnescapeDataString(url.Substring(7)) : url;
					body = File.ReadAllBytes(path);
					return;
				}
				var request = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, url);
				if (postData != null) request.Content = new ByteArrayContent(postData);
				if (headers != null)
					foreach (KeyValuePair<string, string> h in headers)
					{
						if (h.Key.Equals("Content-Length", StringComparison.OrdinalIgnoreCase)) continue;
						if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
						{
							if (request.Content != null) request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
							continue;
						}
						request.Headers.TryAddWithoutValidation(h.Key, h.Value);
					}
				using (HttpResponseMessage response = await client.SendAsync(request))
				{
					body = await response.Content.ReadAsByteArrayAsync();
					var received = new Dictionary<string, string>();
					foreach (var h in response.Headers.Concat(response.Content.Headers))
						received[h.Key.ToUpperInvariant()] = h.Value.Last();
					received["STATUS"] = "HTTP/" + response.Version + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
					headersIn = received;
					if (!response.IsSuccessStatusCode) failure = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				failure = e is HttpRequestException || e is IOException ? e.Message : e.GetType().Name + ": " + e.Message;
			}
			finally
			{
				done = true;
			}
		}

		public bool isDone { get { return done; } }

		/// <summary>
		/// Only 0 or 1 here; Unity's progress climbs through fractions as the download goes on.
		/// </summary>
		public float progress { get { return done ? 1f : 0f; } }

		public string error { get { return done ? failure : null; } }

		public byte[] bytes { get { return done ? body : new byte[0]; } }

		public int bytesDownloaded { get { return bytes.Length; } }

		public int size { get { return bytes.Length; } }

		public string text
		{
			get
			{
				byte[] b = bytes;
				int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(b, skip, b.Length - skip);
			}
		}

		public Dictionary<string, string> responseHeaders { get { return done ? headersIn : new Dictionary<string, string>(); } }

		public Texture2D texture
		{
			get
			{
				var tex = new Texture2D(2, 2);
				tex.LoadImage(bytes);
				return tex;
			}
		}

		public void LoadImageIntoTexture(Texture2D tex) { tex.LoadImage(bytes); }

		public AssetBundle assetBundle { get { return done && failure == null ? AssetBundle.LoadFromMemory(body) : null; } }

		public static string EscapeURL(string s) { return WebUtility.UrlEncode(s); }

		/// <summary>
		/// Does nothing here, so an unfinished fetch still runs to its end; Unity's Dispose aborts
		/// a download in progress.
		/// </summary>
		public void Dispose() { }
	}

	public static class WWWAudioExtensions
	{
		// No sound data is decoded: the clip is a blank placeholder, present when bytes came.
		public static AudioClip GetAudioClip(this WWW www, bool threeD, bool stream, AudioType audioType)
		{
			if (!www.isDone || www.error != null || www.bytes.Length == 0) return null;
			return new AudioClip { name = Path.GetFileNameWithoutExtension(www.url) };
		}
	}

	public sealed class WWWForm
	{
		readonly StringBuilder fields = new StringBuilder();

		public void AddField(string fieldName, string value)
		{
			if (fields.Length > 0) fields.Append('&');
			fields.Append(WebUtility.UrlEncode(fieldName)).Append('=').Append(WebUtility.UrlEncode(value ?? ""));
		}

		public byte[] data { get { return Encoding.UTF8.GetBytes(fields.ToString()); } }

		public Dictionary<string, string> headers
		{
			get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; }
		}
	}
}
