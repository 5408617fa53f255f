// Stand-in for the Unity engine: WWW (a GET, or a POST of a WWWForm, to http(s):// or file://, on its own thread) and WWWForm.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
		volatile bool mDone;
		float mProgress;
		byte[] mBytes = new byte[0];
		string mError;
		readonly string url;

		public bool isDone => mDone;
		public float progress => mDone ? 1f : mProgress;
		public string error => mDone ? mError : null;
		public byte[] bytes => mDone ? mBytes : new byte[0];
		public string text => Encoding.UTF8.GetString(bytes);
		public Texture2D texture { get { Texture2D t = new Texture2D(2, 2); t.LoadImage(bytes); return t; } }

		public WWW(string url) : this(url, null) { }

		public WWW(string url, WWWForm form)
		{
			this.url = url;
			Task.Run(() => Run(form));
		}

		public static string EscapeURL(string s) => WebUtility.UrlEncode(s);

		async Task Run(WWWForm form)
		{
			try
			{
				Uri uri = new Uri(url);
				if (uri.IsFile)
				{
					mBytes = File.ReadAllBytes(uri.LocalPath);
					return;
				}
				using HttpRequestMessage req = new HttpRequestMessage(form == null ? HttpMethod.Get : HttpMethod.Post, uri);
				if (form != null) req.Content = form.ToContent();
				using HttpResponseMessage res = await client.SendAsync(req, HttpCompletionOption.ResponseHeadersRead);
				long total = res.Content.Headers.ContentLength ?? -1;
				using Stream s = await res.Content.ReadAsStreamAsync();
				MemoryStream ms = new MemoryStream();
				byte[] buf = new byte[16384];
				int n;
				while ((n = await s.ReadAsync(buf)) > 0)
				{
					ms.Write(buf, 0, n);
					if (total > 0) mProgress = Math.Min(0.99f, (float)ms.Length / total);
				}
				mBytes = ms.ToArray();
				if (!res.IsSuccessStatusCode) mError = (int)res.StatusCode + " " + res.ReasonPhrase;
			}
			catch (Exception e)
			{
				mError = e.Message;
			}
			finally
			{
				mDone = true;
			}
		}
	}

	public class WWWForm
	{
		readonly List<KeyValuePair<string, string>> mFields = new List<KeyValuePair<string, string>>();
		readonly List<(string field, byte[] data, string fileName, string mimeType)> mFiles = new List<(string, byte[], string, string)>();

		public void AddField(string fieldName, string value) => mFields.Add(new KeyValuePair<string, string>(fieldName, value));

		public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null) =>
			mFiles.Add((fieldName, contents, fileName ?? "file.dat", mimeType ?? "application/octet-stream"));

		internal HttpContent ToContent()
		{
			if (mFiles.Count == 0) return new FormUrlEncodedContent(mFields);
			MultipartFormDataContent m = new MultipartFormDataContent();
			foreach (KeyValuePair<string, string> f in mFields) m.Add(new StringContent(f.Value ?? ""), f.Key);
			foreach ((string field, byte[] data, string fileName, string mimeType) in mFiles)
			{
				ByteArrayContent c = new ByteArrayContent(data);
				c.Headers.ContentType = new MediaTypeHeaderValue(mimeType);
				m.Add(c, field, fileName);
			}
			return m;
		}
	}
}
