/*
 * Test helper: a fresh install of the app for each test (its own data folder), the server stand-in
 * on a local port that the app reaches through http_proxy, and the start's driver to tap, wait and look.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using StandIn;
using UnityEngine.Purchasing;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class Session : IDisposable
{
	static readonly int port;
	static AppServer server;
	public readonly List<string> log = new List<string>();
	readonly string dir;

	static Session()
	{
		TcpListener l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		port = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		// Mono reads the proxy once, at the first request of the process.
		Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + port);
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
