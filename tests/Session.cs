/*
 * Test helper: a fresh install of the app for each test (its own data folder), the server stand-in
 * on a local port that the app reaches through https_proxy, and the start's driver to tap, wait and look.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using StandIn;
using UnityEngine.Purchasing;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class Session : IDisposable
{
	static readonly int port;
	static AppServer server;
	static TcpListener gateway;
	public readonly List<string> log = new List<string>();
	readonly string dir;

	static Session()
	{
		TcpListener l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		port = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		// Mono reads the proxy once, at the first request of the process.
		Environment.SetEnvironmentVariable("https_proxy", "http://127.0.0.1:" + port);
		Environment.SetEnvironmentVariable("APP_TRUSTED_CERT", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "server-data", "server.crt"));
		Environment.SetEnvironmentVariable("no_proxy", null);
	}

	public Session()
	{
		dir = Path.Combine(Path.GetTempPath(), "app-test-" + Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable("APP_DATA_DIR", dir);
		StandInStore.Paid = false;
		ServerUp(false);
		Engine.OnLog = line => { lock (log) log.Add(line); };
	}

	public static void ServerUp(bool maintenance)
	{
		ServerDown();
		server = new AppServer(port, maintenance);
		server.Start();
	}

	public static void ServerDown()
	{
		if (server != null) server.Stop();
		server = null;
		if (gateway != null) gateway.Stop();
		gateway = null;
	}

	/// <summary>In the server's place, a gateway whose tunnels answer every request with its own HTML error page.</summary>
	public static void GatewayErrorUp()
	{
		ServerDown();
		X509Certificate2 certificate = new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "server-data", "server.pfx"), string.Empty);
		TcpListener listener = gateway = new TcpListener(IPAddress.Loopback, port);
		listener.Start();
		new Thread(() =>
		{
			while (gateway == listener)
			{
				try
				{
					using (TcpClient client = listener.AcceptTcpClient())
					using (SslStream tls = new SslStream(client.GetStream()))
					{
						Exchange(client.GetStream(), "HTTP/1.1 200 Connection established\r\n\r\n");
						tls.AuthenticateAsServer(certificate);
						string page = "<html><body>502 Bad Gateway</body></html>";
						Exchange(tls, "HTTP/1.1 502 Bad Gateway\r\nContent-Type: text/html\r\nContent-Length: " + page.Length + "\r\nConnection: close\r\n\r\n" + page);
					}
				}
				catch (Exception)
				{
				}
			}
		}) { IsBackground = true }.Start();
	}

	/// <summary>Reads a request's head, up to its empty line, and writes the answer.</summary>
	static void Exchange(Stream stream, string answer)
	{
		string head = string.Empty;
		int b;
		while (!head.EndsWith("\r\n\r\n") && (b = stream.ReadByte()) >= 0) head += (char)b;
		byte[] bytes = Encoding.ASCII.GetBytes(answer);
		stream.Write(bytes, 0, bytes.Length);
	}

	/// <summary>Starts the app; skipLogos marks the first start as done, as a second start finds it.</summary>
	public void Start(bool skipLogos = true)
	{
		if (skipLogos)
		{
			UserData.FirstStartUp = 1;
			UserData.Save();
		}
		lock (log) log.Clear();
		Host.Driver.Start();
	}

	public string Do(string command)
	{
		return Host.Driver.Execute(command);
	}

	public void Tap(string name)
	{
		Assert.True(Until(() => Tappable(name)), name + " never became tappable:\n" + Look());
		Assert.Equal("tapped " + name, Do("tap " + name));
	}

	public string Look()
	{
		return Host.Driver.Look();
	}

	/// <summary>The button is on screen, enabled and not covered, and input is on.</summary>
	public bool Tappable(string name)
	{
		string look = Look();
		return !look.StartsWith("scenes:") || !look.Split('\n')[0].Contains("(input off)")
			&& Regex.IsMatch(look, "^  button " + Regex.Escape(name) + "( \"[^\"]*\")?$", RegexOptions.Multiline);
	}

	public bool Until(Func<bool> condition, float seconds = 15)
	{
		DateTime end = DateTime.Now.AddSeconds(seconds);
		while (!condition())
		{
			if (DateTime.Now > end) return false;
			Engine.Frame();
		}
		return true;
	}

	public bool Logged(string fragment)
	{
		lock (log) return log.Exists(l => l.Contains(fragment));
	}

	public bool UntilLogged(string fragment, float seconds = 15)
	{
		return Until(() => Logged(fragment), seconds);
	}

	public bool UntilShows(string fragment, float seconds = 15)
	{
		return Until(() => Look().Contains(fragment), seconds);
	}

	/// <summary>From a start, through the title (registering on a new install), to a ready Menu.</summary>
	public void ToMenu()
	{
		Start();
		Tap("Button_top");
		while (Until(() => Tappable("Button_submit") || Tappable("Button_start")) && !Tappable("Button_start"))
		{
			Tap("Button_submit");
		}
		Assert.True(Tappable("Button_start"), Look() + string.Join("\n", log));
	}

	public void Dispose()
	{
		Engine.OnLog = null;
		Engine.Reset();
		try
		{
			Directory.Delete(dir, true);
		}
		catch (IOException)
		{
		}
	}
}
