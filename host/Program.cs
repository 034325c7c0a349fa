/*
 * The start: runs the app's frames on the real clock and reads the typed commands (one a line, typed
 * or piped from a file); the end of input quits the app as Application.Quit would.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using StandIn;

namespace Host
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			BlockingCollection<string> lines = new BlockingCollection<string>();
			Thread reader = new Thread(() =>
			{
				string line;
				while ((line = Console.ReadLine()) != null) lines.Add(line);
				lines.CompleteAdding();
			});
			reader.IsBackground = true;
			reader.Start();

			Driver.Start();
			while (!Engine.HasQuit)
			{
				string line;
				if (lines.TryTake(out line))
				{
					Console.WriteLine("> " + line);
					string output = Driver.Execute(line);
					if (output != string.Empty) Console.WriteLine(output.TrimEnd('\n'));
				}
				else if (lines.IsCompleted)
				{
					Driver.Execute("quit");
				}
				else
				{
					Engine.Frame();
				}
			}
		}
	}
}
