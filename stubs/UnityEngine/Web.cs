// Stand-in for the engine's web access (WWWForm, WWW, Ping) and the one HTTP path every stand-in
// uses: each URL the game names is routed to GAME_SERVER (path and query kept) when that is set.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public static class WebRouting
	{
		static readonly HttpClient client = new HttpClient();

		/// <summary>The URL as it is sent: scheme and host replaced by GAME_SERVER when it is set.</summary>
		public static string Route(string url)
		{
			string server = Environment.GetEnvironmentVariable("GAME_SERVER");
			if (string.IsNullOrEmpty(server)) return url;
			if (!url.Contains("://")) url = "http://" + url;
			if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri)) return url;
			return server.TrimEnd('/') + uri.PathAndQuery;
		}

		public class Reply
		{
			public int status;
			public byte[] body = new byte[0];
			public string error;
			public string text { get { return Encoding.UTF8.GetString(body); } }
		}

		/// <summary>Sends a GET (no body) or a POST off the main thread; a non-2xx status or no answer is an error.</summary>
		public static async Task<Reply> Send(string url, byte[] body, IDictionary<string, string> headers)
		{
			var reply = new Reply();
			try
			{
				var request = new HttpRequestMessage(body == null ? HttpMethod.Get : HttpMethod.Post, Route(url));
				if (body != null)
				{
					request.Content = new ByteArrayContent(body);
					request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
				}
				if (headers != null)
					foreach (var h in headers)
						if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null)
						{
							request.Content.Headers.Remove(h.Key);
							request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
						}
				using (HttpResponseMessage response = await client.SendAsync(request).ConfigureAwait(false))
				{
					reply.status = (int)response.StatusCode;
					reply.body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
					if (!response.IsSuccessStatusCode) reply.error = reply.status + " " + response.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				reply.error = e.GetBaseException().Message;
			}
			return reply;
		}
	}

	public class WWWForm
	{
		readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		public Dictionary<string, string> headers { get; } = new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } };
		public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
		public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType = null) { AddField(fieldName, Convert.ToBase64String(contents)); }
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
		public byte[] data
		{
			get { return Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value)))); }
		}
	}

	public class WWW : IDisposable
	{
		WebRouting.Reply reply;
		public string url { get; }
		public WWW(string url) : this(url, null, null) { }
		public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			WebRouting.Send(url, postData, headers).ContinueWith(t => reply = t.Result);
		}
		public bool isDone { get { return reply != null; } }
		public string error { get { return reply?.error; } }
		public string text { get { return reply == null ? "" : reply.text; } }
		public byte[] bytes { get { return reply == null ? new byte[0] : reply.body; } }
		public Texture2D texture
		{
			get
			{
				var t = new Texture2D(2, 2) { name = url };
				t.LoadImage(bytes);
				return t;
			}
		}
		public void Dispose() { }
	}

	/// <summary>Done once the address answered over HTTP (any status).</summary>
	public sealed class Ping
	{
		volatile bool done;
		volatile int result = -1;
		// Completes whether or not the address answers; time stays -1 without an answer.
		public Ping(string address)
		{
			WebRouting.Send(address, null, null).ContinueWith(t => { if (t.Result.status != 0) result = 1; done = true; });
		}
		public bool isDone { get { return done; } }
		public int time { get { return done ? result : -1; } }
	}
}

namespace UnityEngine.Networking
{
	// The game names this namespace in using lines but calls nothing in it.
	internal static class NetworkingNamespace { }
}
