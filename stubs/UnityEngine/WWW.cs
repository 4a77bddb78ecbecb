// Part of the Unity engine's stand-in: WWW (real HTTP through HttpClient, file:// reads) and JsonUtility.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		static readonly HttpClient http = new HttpClient();
		readonly CancellationTokenSource cancel = new CancellationTokenSource();
		readonly Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		byte[] data = new byte[0];
		string err;
		volatile bool done;

		public WWW(string url) : this(url, null, null) { }
		public WWW(string url, byte[] postData) : this(url, postData, new Dictionary<string, string>()) { }

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			Task.Run(() => Fetch(postData, headers));
		}

		public string url { get; }
		/// <summary>
		/// Internal here; Unity's WWW makes isDone public.
		/// </summary>
		internal bool isDone => done;
		public string error => done ? err : null;
		public string text => done ? Encoding.UTF8.GetString(data) : "";
		public Dictionary<string, string> responseHeaders => done ? headers : new Dictionary<string, string>();
		public Texture2D textureNonReadable => done ? Texture2D.Bounds(data) : null;
		public void LoadImageIntoTexture(Texture2D texture) => texture.Load(data);
		public void Dispose() => cancel.Cancel();

		async Task Fetch(byte[] post, Dictionary<string, string> requestHeaders)
		{
			try
			{
				if (url.StartsWith("file://"))
				{
					var path = url.Substring(7);
					if (File.Exists(path)) data = File.ReadAllBytes(path);
					else err = "Couldn't open file " + path;
					return;
				}
				var request = new HttpRequestMessage(post == null ? HttpMethod.Get : HttpMethod.Post, url);
				if (post != null)
				{
					request.Content = new ByteArrayContent(post);
					request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
				}
				foreach (var h in requestHeaders ?? new Dictionary<string, string>())
					if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null)
					{
						request.Content.Headers.Remove(h.Key);
						request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
					}
				using (var response = await http.SendAsync(request, cancel.Token))
				{
					data = await response.Content.ReadAsByteArrayAsync(cancel.Token);
					headers["STATUS"] = "HTTP/" + response.Version + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
					foreach (var h in response.Headers.Concat(response.Content.Headers)) headers[h.Key] = string.Join(", ", h.Value);
					if (!response.IsSuccessStatusCode) err = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (Exception e) { err = e.Message; }
			finally { done = true; }
		}
	}

	public static class JsonUtility
	{
		static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true, AllowTrailingCommas = true };
		// As Unity's serializer does, leaves no string or array field null.
		public static T FromJson<T>(string json)
		{
			var o = JsonSerializer.Deserialize<T>(json, options);
			// Only T's own public fields get the empty default, and private [SerializeField]
			// fields are not read at all; Unity's JsonUtility also fills nested serializable
			// objects and honours [SerializeField].
			foreach (var f in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public))
				if (o != null && f.GetValue(o) == null && (f.FieldType == typeof(string) || f.FieldType.IsArray))
					f.SetValue(o, f.FieldType.IsArray ? Array.CreateInstance(f.FieldType.GetElementType(), 0) : "");
			return o;
		}
	}
}
