// Stand-in for Unity's UnityWebRequest and its DownloadHandler: real HTTP through HttpClient on a task; the next frame waits for it, so game time does not run past a request.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking {
	public class DownloadHandler {
		public byte[] data { get; internal set; }
		public string text { get { return data != null ? Encoding.UTF8.GetString(data) : string.Empty; } }
	}

	public class UnityWebRequestAsyncOperation : AsyncOperation {
	}

	public class UnityWebRequest : IDisposable {
		static readonly HttpClient s_Client = new HttpClient();
		static readonly List<Task> s_Pending = new List<Task>();

		// Requests in flight are finished (up to 30 s real time) before the next frame's Update.
		static UnityWebRequest() {
			// Unity never holds a frame for a request; here the frame blocks until pending
			// requests finish, so isDone is usually already set when scripts next check it.
			EngineHost.PreUpdate += () => {
				Task[] pending;
				lock (s_Pending) {
					s_Pending.RemoveAll(t => t.IsCompleted);
					pending = s_Pending.ToArray();
				}
				if (pending.Length > 0) {
					Task.WaitAll(pending, TimeSpan.FromSeconds(30));
				}
			};
		}

		readonly List<KeyValuePair<string, string>> m_Headers = new List<KeyValuePair<string, string>>();
		readonly string m_Url;
		readonly string m_Method;
		readonly byte[] m_Body;
		UnityWebRequestAsyncOperation m_Operation;

		public DownloadHandler downloadHandler { get; private set; }
		public long responseCode { get; private set; }
		public string error { get; private set; }
		public bool isNetworkError { get; private set; }

		UnityWebRequest(string url, string method, byte[] body) {
			m_Url = url;
			m_Method = method;
			m_Body = body;
			downloadHandler = new DownloadHandler();
		}

		public static UnityWebRequest Put(string uri, string bodyData) {
			return new UnityWebRequest(uri, "PUT", Encoding.UTF8.GetBytes(bodyData));
		}

		public void SetRequestHeader(string name, string value) {
			m_Headers.RemoveAll(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase));
			m_Headers.Add(new KeyValuePair<string, string>(name, value));
		}

		public UnityWebRequestAsyncOperation Send() {
			if (m_Operation != null) {
				return m_Operation;
			}
			m_Operation = new UnityWebRequestAsyncOperation();
			Task task = Task.Run(Run);
			lock (s_Pending) {
				s_Pending.Add(task);
			}
			return m_Operation;
		}

		async Task Run() {
			try {
				using (HttpRequestMessage request = BuildRequest())
				using (HttpResponseMessage response = await s_Client.SendAsync(request).ConfigureAwait(false)) {
					byte[] body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
					responseCode = (long)response.StatusCode;
					downloadHandler.data = body;
					if (responseCode >= 400) {
						error = "HTTP/" + response.Version.Major + "." + response.Version.Minor + " " + responseCode + " " + response.ReasonPhrase;
					}
				}
			}
			catch (Exception e) {
				isNetworkError = true;
				error = e.InnerException != null ? e.InnerException.Message : e.Message;
			}
			m_Operation.isDone = true;
		}

		HttpRequestMessage BuildRequest() {
			HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(m_Method), m_Url);
			string contentType = null;
			foreach (KeyValuePair<string, string> header in m_Headers) {
				if (string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) {
					contentType = header.Value;
				}
				else {
					request.Headers.TryAddWithoutValidation(header.Key, header.Value);
				}
			}
			if (m_Body != null) {
				request.Content = new ByteArrayContent(m_Body);
				request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(contentType ?? "application/octet-stream");
			}
			return request;
		}

		/// <summary>
		/// Dispose does nothing in this stub; Unity's version releases the request's native
		/// resources.
		/// </summary>
		public void Dispose() { }
	}
}
