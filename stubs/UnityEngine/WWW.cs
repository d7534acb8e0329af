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
		readonly Task<string[]> request;
		readonly string immediateError;
		bool done;
		string err;
		string body = "";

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
				string[] r = request.Result;
				err = r[0];
				body = r[1] ?? "";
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

		static async Task<string[]> Send(string target, WWWForm form)
		{
			try {
				HttpResponseMessage resp = form == null ? await client.GetAsync(target)
					: await client.PostAsync(target, new FormUrlEncodedContent(form.fields));
				string text = await resp.Content.ReadAsStringAsync();
				string e = resp.IsSuccessStatusCode ? null : (int)resp.StatusCode + " " + resp.ReasonPhrase;
				return new string[] { e, text };
			} catch (TaskCanceledException) {
				return new string[] { "Request timeout", "" };
			} catch (Exception ex) {
				return new string[] { ex.Message, "" };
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
