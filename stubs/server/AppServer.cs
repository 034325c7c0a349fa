/*
 * Stand-in for the app's server: a small HTTP program answering the /v1/ calls of HttpRequestManager
 * with the [Serializable] classes of Common.cs, from server-data/episodes.json, and serving the episode
 * and icon files named there. The app reaches it through https_proxy: the port takes each CONNECT
 * tunnel, ends its TLS with data/server.pfx (a self-signed certificate for the two host names of the
 * app's URLs, whose public part data/server.crt the WWW stand-in trusts through APP_TRUSTED_CERT),
 * and hands the requests inside on to an HttpListener on a free port. The host names of the URLs are
 * kept and only the paths are matched. Tokens and the subscription live in memory: a restarted server
 * refuses the old tokens. Start: mono Server.exe --port N [--maintenance]
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

public class AppServer
{
	class Entry
	{
		public EpisodeList episode;
		public string image_url;
		public string[] episode_file;
		public string[] update_file;
	}

	class Data
	{
		public string subscription_product;
		public Entry[] episodes;
	}

	int port;
	bool maintenance;
	string dataDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "server-data");
	Data data;
	HttpListener listener;
	TcpListener front;
	int inner;
	X509Certificate2 certificate;
	HashSet<string> tokens = new HashSet<string>();
	UserStatus status = new UserStatus { subscribe = false, expired_at = string.Empty };

	public AppServer(int port, bool maintenance)
	{
		this.port = port;
		this.maintenance = maintenance;
		data = JsonConvert.DeserializeObject<Data>(File.ReadAllText(Path.Combine(dataDir, "episodes.json")));
		certificate = new X509Certificate2(Path.Combine(dataDir, "server.pfx"), string.Empty);
	}

	public void Start()
	{
		// The HttpListener takes a free port; the given port takes the tunnels.
		front = new TcpListener(IPAddress.Loopback, 0);
		front.Start();
		inner = ((IPEndPoint)front.LocalEndpoint).Port;
		front.Stop();
		listener = new HttpListener();
		listener.Prefixes.Add("http://*:" + inner + "/");
		listener.Start();
		new Thread(Listen) { IsBackground = true }.Start();
		front = new TcpListener(IPAddress.Loopback, port);
		front.Start();
		new Thread(Accept) { IsBackground = true }.Start();
		Console.WriteLine("server: listening on port " + port + (maintenance ? " (maintenance)" : string.Empty));
	}

	public void Stop()
	{
		front.Stop();
		listener.Close();
	}

	void Accept()
	{
		while (true)
		{
			TcpClient client;
			try
			{
				client = front.AcceptTcpClient();
			}
			catch (Exception)
			{
				return;
			}
			new Thread(() => Tunnel(client)) { IsBackground = true }.Start();
		}
	}

	// Only tunnels are taken: the app's URLs are all https. A broken connection just ends its tunnel.
	void Tunnel(TcpClient client)
	{
		try
		{
			using (client)
			{
				Stream app = client.GetStream();
				if (!ReadHead(app).StartsWith("CONNECT ")) return;
				byte[] ok = Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n");
				app.Write(ok, 0, ok.Length);
				using (SslStream tls = new SslStream(app))
				using (TcpClient server = new TcpClient("127.0.0.1", inner))
				{
					tls.AuthenticateAsServer(certificate);
					Stream to = server.GetStream();
					Task.WaitAny(tls.CopyToAsync(to), to.CopyToAsync(tls));
				}
			}
		}
		catch (Exception)
		{
		}
	}

	static string ReadHead(Stream stream)
	{
		StringBuilder head = new StringBuilder();
		int b;
		while (!head.ToString().EndsWith("\r\n\r\n") && (b = stream.ReadByte()) >= 0)
		{
			head.Append((char)b);
		}
		return head.ToString();
	}

	void Listen()
	{
		while (true)
		{
			HttpListenerContext context;
			try
			{
				context = listener.GetContext();
			}
			catch (Exception)
			{
				return;
			}
			int code;
			try
			{
				code = Answer(context.Request, context.Response);
			}
			catch (Exception e)
			{
				code = Send(context.Response, 500, new APIError { errors = new Error { message = e.Message, code = 500 } });
			}
			Console.WriteLine("server: " + context.Request.HttpMethod + " " + context.Request.UserHostName + context.Request.Url.AbsolutePath + " " + code);
		}
	}

	int Answer(HttpListenerRequest request, HttpListenerResponse response)
	{
		string path = request.Url.AbsolutePath;
		bool post = request.HttpMethod == "POST";
		if (maintenance) return Fail(response, 503, "UNDER MAINTENANCE");

		if (post && path == "/v1/users") return Send(response, 200, new ResponseUUID { uuid = Guid.NewGuid().ToString() });
		if (post && path == "/v1/login")
		{
			string token = Guid.NewGuid().ToString("N");
			tokens.Add(token);
			return Send(response, 200, new ResponseToken { token = token });
		}
		if (post && path == "/v1/receipts/users/android")
		{
			return Send(response, 200, new ResponseFirstStartReciept { uuid = Guid.NewGuid().ToString(), user_status = status });
		}
		if (path.StartsWith("/v1/"))
		{
			string auth = request.Headers["Authorization"] ?? string.Empty;
			if (!auth.StartsWith("Bearer ") || !tokens.Contains(auth.Substring(7))) return Fail(response, 401, "TOKEN INVALID");
		}

		if (path == "/v1/users") return Send(response, 200, new ResponseSubscribe { user_status = status });
		if (path == "/v1/episodes")
		{
			List<EpisodeList> list = new List<EpisodeList>();
			List<string> images = new List<string>();
			foreach (Entry entry in Published())
			{
				list.Add(entry.episode);
				images.Add(entry.image_url);
			}
			return Send(response, 200, new ResponseEpisodeList { episode_list = list.ToArray(), image_list = images.ToArray() });
		}
		if (path.StartsWith("/v1/episodes/"))
		{
			foreach (Entry entry in Published())
			{
				if (path != "/v1/episodes/" + entry.episode.id) continue;
				if (post) return Send(response, 200, new ResponseUpdateFile { update_file = entry.update_file ?? new string[0] });
				return Send(response, 200, new ResponseEpisode { episode_file = entry.episode_file });
			}
			return Fail(response, 404, "EPISODE NOT FOUND");
		}
		if (post && path == "/v1/subscriptions/android")
		{
			Dictionary<string, string> form = ReadForm(request);
			Payload payload = JsonConvert.DeserializeObject<Payload>(form["Payload"]);
			Json json = JsonConvert.DeserializeObject<Json>(payload.json);
			if (json.productId == data.subscription_product && json.purchaseState == 0)
			{
				status = new UserStatus { subscribe = true, expired_at = DateTime.Now.AddMonths(1).ToString("yyyy-MM-dd HH:mm:ss") };
			}
			return Send(response, 200, new ResponseSubscribe { user_status = status });
		}

		foreach (Entry entry in data.episodes)
		{
			List<string> urls = new List<string>(entry.episode_file);
			urls.Add(entry.image_url);
			foreach (string url in urls)
			{
				if (new Uri(url).AbsolutePath != path) continue;
				byte[] file = File.ReadAllBytes(Path.Combine(dataDir, "files", Path.GetFileName(path)));
				return Write(response, 200, "application/octet-stream", file);
			}
		}
		return Fail(response, 404, "NOT FOUND");
	}

	List<Entry> Published()
	{
		List<Entry> list = new List<Entry>();
		foreach (Entry entry in data.episodes)
		{
			if (DateTime.ParseExact(entry.episode.publish_end, "yyyy-MM-dd HH:mm:ss", null) > DateTime.Now) list.Add(entry);
		}
		return list;
	}

	static Dictionary<string, string> ReadForm(HttpListenerRequest request)
	{
		Dictionary<string, string> form = new Dictionary<string, string>();
		string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
		foreach (string field in body.Split('&'))
		{
			string[] pair = field.Split(new char[] { '=' }, 2);
			if (pair.Length == 2) form[Unescape(pair[0])] = Unescape(pair[1]);
		}
		return form;
	}

	static string Unescape(string s)
	{
		return Uri.UnescapeDataString(s.Replace('+', ' '));
	}

	static int Fail(HttpListenerResponse response, int code, string message)
	{
		return Send(response, code, new APIError { errors = new Error { message = message, code = code } });
	}

	static int Send(HttpListenerResponse response, int code, object body)
	{
		return Write(response, code, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body)));
	}

	// Each answer closes its connection, so a stopped server leaves no kept-alive connection behind.
	static int Write(HttpListenerResponse response, int code, string type, byte[] bytes)
	{
		response.StatusCode = code;
		response.KeepAlive = false;
		response.ContentType = type;
		response.ContentLength64 = bytes.Length;
		response.OutputStream.Write(bytes, 0, bytes.Length);
		response.Close();
		return code;
	}

	public static void Main(string[] args)
	{
		int port = 8080;
		bool maintenance = false;
		for (int i = 0; i < args.Length; i++)
		{
			if (args[i] == "--port") port = int.Parse(args[++i]);
			if (args[i] == "--maintenance") maintenance = true;
		}
		new AppServer(port, maintenance).Start();
		Thread.Sleep(Timeout.Infinite);
	}
}
