// Stands in for the Realtek camera module (the drone's Wi-Fi camera) as RealtekRemoteDevice reaches it: POSTs of JSON
// (raw slices for firmware.cgi) to /cgi-bin/*.cgi behind HTTP Digest authentication, on 127.0.0.1.
// By hand: dotnet run --project stubs/RealtekCamera -- [port]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Serves a camera's CGI commands over HTTP on the loopback address, on a free port that Start
/// finds when none is given. Each request is handled on its own task: the body is read, the request
/// waits while Hung is set, then it gets 500 if Failing is set, or a Digest challenge counted in
/// Challenges if its Authorization header does not match this instance's nonce and credentials.
/// Authorized requests are answered one at a time under a lock, by the path and "command" pair, as
/// a JSON object whose "status" is "succeed" or "failed". Accepted settings, firmware slices,
/// reboots and control frames are kept in the public fields. Stop closes the listener and releases
/// any requests still waiting.
/// </summary>
public class RealtekCamera
{
	public const string Realm = "Realtek IPCam";
	public string Username = "admin", Password = "<password>";
	public string Resolution = "1280x720", FwVersion = "1.0.0";
	public long Fps = 30, BitRate = 1048576, Channel = 6, Protocol = 0;
	public bool SdCardInserted = true, CardRecording;
	public int RebootCount, FirmwareSlices, ControlFrames, Challenges;
	public long FirmwareBytes;
	public DateTime? TimeSet;
	public byte[] LastControlFrame;
	public Action<string> Log;
	public string UrlBase { get; private set; }

	// A hung camera: requests wait unanswered while this is true.
	public bool Hung { get => !answering.IsSet; set { if (value) answering.Reset(); else answering.Set(); } }

	// A failing camera: requests are answered 500, with no challenge, while this is true.
	public bool Failing;

	readonly int port;
	readonly string nonce = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(16));
	readonly ManualResetEventSlim answering = new ManualResetEventSlim(true);
	HttpListener listener;

	public RealtekCamera(int port = 0) { this.port = port; }

	public void Start()
	{
		int p = port;
		if (p == 0)
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			p = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
		}
		listener = new HttpListener { AuthenticationSchemes = AuthenticationSchemes.Anonymous };
		listener.Prefixes.Add($"http://127.0.0.1:{p}/");
		listener.Start();
		UrlBase = "http://127.0.0.1:" + p;
		_ = Serve(listener);
	}

	public void Stop()
	{
		listener?.Close();
		listener = null;
		answering.Set();
	}

	async Task Serve(HttpListener l)
	{
		try
		{
			while (true)
			{
				var context = await l.GetContextAsync();
				_ = Task.Run(() => Handle(context));
			}
		}
		catch (Exception e) when (e is HttpListenerException or ObjectDisposedException) { }
	}

	void Handle(HttpListenerContext context)
	{
		var request = context.Request;
		var response = context.Response;
		var body = new MemoryStream();
		request.InputStream.CopyTo(body);
		answering.Wait();
		string answer;
		if (Failing)
		{
			response.StatusCode = 500;
			answer = "500 Internal Server Error";
		}
		else if (Authorized(request.HttpMethod, request.Headers["Authorization"]))
			lock (this) answer = Answer(request.Url.AbsolutePath, body.ToArray());
		else
		{
			Interlocked.Increment(ref Challenges);
			response.StatusCode = 401;
			response.AddHeader("WWW-Authenticate", $"Digest realm=\"{Realm}\", nonce=\"{nonce}\"");
			answer = "401 Unauthorized";
		}
		Log?.Invoke($"{request.HttpMethod} {request.Url.AbsolutePath} ({body.Length} bytes) -> {response.StatusCode} {answer}");
		var bytes = Encoding.UTF8.GetBytes(answer);
		response.ContentType = response.StatusCode == 200 ? "application/json" : "text/plain";
		response.ContentLength64 = bytes.Length;
		response.OutputStream.Write(bytes);
		response.Close();
	}

	// No qop: response = MD5(HA1:nonce:HA2), as RealtekRemoteDevice computes it. The app answers one challenge and
	// reuses that header for every path, so the uri the header names is the one hashed.
	bool Authorized(string method, string authorization)
	{
		if (authorization == null || !authorization.StartsWith("Digest ")) return false;
		var f = authorization.Substring(7).Split(',').Select(s => s.Trim().Split('=', 2)).Where(kv => kv.Length == 2)
			.GroupBy(kv => kv[0]).ToDictionary(g => g.Key, g => g.First()[1].Trim('"'));
		return f.GetValueOrDefault("username") == Username && f.GetValueOrDefault("realm") == Realm
			&& f.GetValueOrDefault("nonce") == nonce && f.TryGetValue("uri", out var uri)
			&& f.GetValueOrDefault("response") == Md5(Md5($"{Username}:{Realm}:{Password}") + ":" + nonce + ":" + Md5(method + ":" + uri));
	}

	static string Md5(string s) => Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(s)));

	string Answer(string path, byte[] body)
	{
		if (path == "/cgi-bin/firmware.cgi")
		{
			if (body.Length == 0) return Fail("empty firmware slice");
			FirmwareSlices++;
			FirmwareBytes += body.Length;
			return Succeed(new JsonObject { ["received"] = FirmwareBytes });
		}
		try
		{
			var request = JsonNode.Parse(body).AsObject();
			var data = request["data"];
			switch (path + " " + (string)request["command"])
			{
				case "/cgi-bin/stream.cgi getParam":
					return (string)request["stream"] == "profile1" ? Succeed(Profile()) : Fail("unknown stream");
				case "/cgi-bin/stream.cgi setParam":
					if ((string)request["stream"] != "profile1") return Fail("unknown stream");
					foreach (var (key, value) in data.AsObject())
					{
						if (key == "resolution" && Regex.IsMatch((string)value, @"^[1-9]\d*x[1-9]\d*$")) Resolution = (string)value;
						else if (key == "fps" && (long)value is > 0 and <= 30) Fps = (long)value;
						else if (key == "bitRate" && (long)value > 0) BitRate = (long)value;
						else return Fail($"cannot set {key} to {value}");
					}
					return Succeed(Profile());
				case "/cgi-bin/status.cgi getStatus":
					return Info(data, "sysInfo", new JsonObject { ["fwVersion"] = FwVersion });
				case "/cgi-bin/network.cgi getInfo":
					return Info(data, "softapInfo", SoftAp());
				case "/cgi-bin/network.cgi setInfo":
					var ap = data["softapInfo"].AsObject();
					long channel = ap["channel"] is JsonNode c ? (long)c : Channel, protocol = ap["protocol"] is JsonNode p ? (long)p : Protocol;
					if (channel < 1 || channel > 13 || protocol < 0) return Fail("cannot set channel " + channel + ", protocol " + protocol);
					Channel = channel;
					Protocol = protocol;
					return Succeed(new JsonObject { ["softapInfo"] = SoftAp() });
				case "/cgi-bin/storage.cgi getInfo":
					return SdCardInserted ? Succeed(new JsonObject { ["sdCard"] = "inserted" }) : Fail("no SD card");
				case "/cgi-bin/alarm.cgi addAlarmRules":
					foreach (var rule in data.AsArray())
					{
						if ((string)rule["actions"] != "SAVESTREAM:SD" || (string)rule["enabled"] is not ("0" or "1")) return Fail("unsupported rule");
						if (!SdCardInserted) return Fail("no SD card");
						CardRecording = (string)rule["enabled"] == "1";
					}
					return Succeed(new JsonObject { ["cardRecording"] = CardRecording });
				case "/cgi-bin/reboot.cgi reboot":
					RebootCount++;
					return Succeed(new JsonObject());
				case "/cgi-bin/time.cgi setTime":
					if (!DateTime.TryParseExact((string)data, "yyyy-MM-dd-HH-mm-ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out var time)) return Fail("bad time");
					TimeSet = time;
					return Succeed(new JsonObject());
				case "/cgi-bin/ufoCtrl.cgi setParam":
					var frame = data.AsArray().Select(n => checked((byte)(long)n)).ToArray();
					if (frame.Length != 8) return Fail("a control frame is 8 bytes");
					LastControlFrame = frame;
					ControlFrames++;
					return Succeed(new JsonObject());
				default:
					return Fail("unknown command");
			}
		}
		catch (Exception e) when (e is JsonException or InvalidOperationException or ArgumentException or FormatException or OverflowException or NullReferenceException)
		{
			return Fail("bad request");
		}
	}

	JsonObject Profile() => new JsonObject { ["resolution"] = Resolution, ["fps"] = Fps, ["bitRate"] = BitRate };

	JsonObject SoftAp() => new JsonObject { ["channel"] = Channel, ["protocol"] = Protocol };

	static string Info(JsonNode data, string name, JsonObject info) =>
		data.AsArray().All(n => (string)n == name) ? Succeed(new JsonObject { [name] = info }) : Fail("unknown info");

	static string Succeed(JsonObject data) => new JsonObject { ["status"] = "succeed", ["data"] = data }.ToJsonString();

	static string Fail(string reason) => new JsonObject { ["status"] = "failed", ["data"] = new JsonObject { ["error"] = reason } }.ToJsonString();

	static void Main(string[] args)
	{
		var camera = new RealtekCamera(args.Length > 0 ? int.Parse(args[0]) : 0) { Log = Console.WriteLine };
		camera.Start();
		Console.WriteLine($"Realtek camera stand-in at {camera.UrlBase} (user {camera.Username}); Enter or Ctrl-C stops it");
		var done = new ManualResetEventSlim();
		Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set(); };
		new Thread(() => { if (Console.ReadLine() != null) done.Set(); }) { IsBackground = true }.Start();
		done.Wait();
		camera.Stop();
	}
}
