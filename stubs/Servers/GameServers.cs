// Stand-in for the game's outside web services, on a free 127.0.0.1 port: the licence service behind unlock codes (it always refuses) and the game's own server for timings and hat exchange (it keeps what it is sent and answers from it).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Servers {
	public class GameServers : IDisposable {
		// The address to put in FastestTimeSender.apiURL.
		public readonly string url;
		// Body of the last unlock request, as sent.
		public string lastUnlockRequest;
		// The last timings upload of each device, by device_id.
		public readonly Dictionary<string, JObject> timings = new Dictionary<string, JObject>();

		readonly Dictionary<string, string> deviceToHatCode = new Dictionary<string, string>();
		readonly Dictionary<string, string> hatCodeToDevice = new Dictionary<string, string>();
		readonly HashSet<string> hatClaims = new HashSet<string>();
		readonly Random random = new Random();
		readonly object gate = new object();
		readonly HttpListener listener = new HttpListener();

		public GameServers() {
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			this.url = "http://127.0.0.1:" + port;
			this.listener.Prefixes.Add(this.url + "/");
			this.listener.Start();
			new Thread(this.Serve) { IsBackground = true }.Start();
		}

		// Gives a device its own 8-digit hat code, the same one each time it asks.
		public string RegisterHatCode(string deviceId) {
			lock (this.gate) {
				string code;
				if (!this.deviceToHatCode.TryGetValue(deviceId, out code)) {
					do {
						code = this.random.Next(0, 100000000).ToString("D8");
					} while (this.hatCodeToDevice.ContainsKey(code));
					this.deviceToHatCode[deviceId] = code;
					this.hatCodeToDevice[code] = deviceId;
				}
				return code;
			}
		}

		void Serve() {
			while (this.listener.IsListening) {
				HttpListenerContext context;
				try {
					context = this.listener.GetContext();
				} catch (Exception) {
					return;
				}
				string body;
				using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) {
					body = reader.ReadToEnd();
				}
				string answer = this.Answer(context.Request.Url.AbsolutePath, body);
				context.Response.StatusCode = answer == null ? 404 : 200;
				byte[] bytes = Encoding.UTF8.GetBytes(answer ?? "{\"status\":\"failure\",\"failure_reason\":\"Not found\"}");
				context.Response.ContentType = "application/json";
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				context.Response.Close();
			}
		}

		string Answer(string path, string body) {
			if (path == "/v1/unlocks/unlock_request") {
				// The licence service: no code is valid here.
				this.lastUnlockRequest = body;
				return Failure("Code not valid");
			}
			JObject request;
			try {
				request = JObject.Parse(body);
			} catch (JsonException) {
				return path.StartsWith("/v1/") ? Failure("Request could not be parsed") : null;
			}
			string deviceId = (string)request["device_id"];
			if (string.IsNullOrEmpty(deviceId) && path.StartsWith("/v1/")) {
				return Failure("Missing device_id");
			}
			switch (path) {
				case "/v1/timings":
					lock (this.gate) {
						this.timings[deviceId] = request;
					}
					return "{\"status\":\"success\"}";
				case "/v1/hats/register":
					return JsonConvert.SerializeObject(new { status = "success", code = this.RegisterHatCode(deviceId) });
				case "/v1/hats/claim":
					return this.Claim(deviceId, (string)request["code"]);
				default:
					return null;
			}
		}

		// Another device's registered code can be claimed once by each device.
		string Claim(string deviceId, string code) {
			lock (this.gate) {
				string owner;
				if (code == null || !this.hatCodeToDevice.TryGetValue(code, out owner)) {
					return Failure("Unknown code");
				}
				if (owner == deviceId) {
					return Failure("You cannot claim your own code");
				}
				if (!this.hatClaims.Add(deviceId + "/" + code)) {
					return Failure("Code already claimed");
				}
				return "{\"status\":\"success\"}";
			}
		}

		static string Failure(string reason) {
			return JsonConvert.SerializeObject(new { status = "failure", failure_reason = reason });
		}

		public void Dispose() {
			this.listener.Close();
		}
	}
}
