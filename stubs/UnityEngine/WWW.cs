// Stand-in for the Unity engine (UnityEngine): WWW and WWWForm. Real HTTP only to hosts mapped by BOMBOOM_HOSTS; any other host fails at once.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };

		readonly string url;
		readonly Task<Tuple<string, byte[]>> request;
		readonly string immediateError;
		bool done;
		string err;
		string body = "";
		byte[] bytes = new byte[0];

		public WWW(string url) : this(url, null)
		{
		}

		public WWW(string url, WWWForm form)
		{
			this.url = url;
			string target = MapUrl(url, out immediateError);
			if (target != null) request = Task.Run(() => Send(target, form));
			Scene.AddWWW(this);
		}

		public string error { get { return done ? err : null; } }

		public string text { get { return done ? body : ""; } }

		public bool isDone { get { return done; } }

		// The answer as an image: a PNG's size is read from its header; anything else gives Unity's 8x8 "?" texture.
		public Texture2D texture
		{
			get {
				bool png = bytes.Length >= 24 && bytes[1] == 'P' && bytes[2] == 'N' && bytes[3] == 'G';
				Texture2D t = png ? new Texture2D(bigEndian(16), bigEndian(20)) : new Texture2D(8, 8);
				t.name = url;
				return t;
			}
		}

		int bigEndian(int at)
		{
			return bytes[at] << 24 | bytes[at + 1] << 16 | bytes[at + 2] << 8 | bytes[at + 3];
		}

		// Unity's form encoding: space -> '+', reserved and non-ASCII bytes -> %xx.
		public static string EscapeURL(string s)
		{
			if (s == null) return null;
			const string forbidden = "@&;:<>=?\"'/\\!#%+$,{}|^[]`";
			StringBuilder sb = new StringBuilder();
			foreach (byte b in Encoding.UTF8.GetBytes(s)) {
				if (b == (byte)' ') sb.Append('+');
				else if (b < 32 || b > 126 || forbidden.IndexOf((char)b) >= 0) sb.Append('%').Append(b.ToString("x2"));
				else sb.Append((char)b);
			}
			return sb.ToString();
		}

		// Called on the main thread at the start of each frame; true once done.
		internal bool Poll()
		{
			if (done) return true;
			if (request == null) {
				err = immediateError;
				Debug.Log("WWW " + url + ": " + err);
				done = true;
			} else if (request.IsCompleted || request.Wait(TimeSpan.FromSeconds(6))) { // frames run faster than real time: the answer (or the timeout) comes by the next frame
				err = request.Result.Item1;
				bytes = request.Result.Item2;
				body = Encoding.UTF8.GetString(bytes);
				done = true;
			}
			return done;
		}

		static string MapUrl(string url, out string error)
		{
			error = null;
			Uri uri;
			if (url == null || !Uri.TryCreate(url, UriKind.Absolute, out uri) || (uri.Scheme != "http" && uri.Scheme != "https")) {
				error = "Invalid URL: " + url;
				return null;
			}
			string mapped;
			if (Headless.hosts.TryGetValue(uri.Authority, out mapped) || Headless.hosts.TryGetValue(uri.Host + ":" + uri.Port, out mapped)
				|| Headless.hosts.TryGetValue(uri.Host, out mapped))
				return "http://" + mapped + uri.PathAndQuery;
			error = "Cannot resolve destination host (" + uri.Host + " is not mapped by BOMBOOM_HOSTS)";
			return null;
		}

		static async Task<Tuple<string, byte[]>> Send(string target, WWWForm form)
		{
			try {
				HttpResponseMessage resp = form == null ? await client.GetAsync(target)
					: await client.PostAsync(target, new FormUrlEncodedContent(form.fields));
				byte[] data = await resp.Content.ReadAsByteArrayAsync();
				string e = resp.IsSuccessStatusCode ? null : (int)resp.StatusCode + " " + resp.ReasonPhrase;
				return Tuple.Create(e, data);
			} catch (TaskCanceledException) {
				return Tuple.Create("Request timeout", new byte[0]);
			} catch (Exception ex) {
				return Tuple.Create(ex.Message, new byte[0]);
			}
		}
	}

	public class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

		public WWWForm()
		{
		}

		public void AddField(string fieldName, string value)
		{
			fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
		}
	}
}
