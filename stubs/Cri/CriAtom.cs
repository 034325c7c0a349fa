/*
 * Stand-in for the CRI ADX2 audio runtime: reads the text cue sheets described in DESIGN.md and
 * plays no sound. A playback's time runs on the real clock from its start time and stops at the
 * cue's length; the pause flag is the player's, so a Start while paused waits for Resume. Every
 * Start is logged with its sheet, cue, start time and volume.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

public static class CriWare
{
	public static string streamingAssetsPath
	{
		get { return UnityEngine.Application.streamingAssetsPath; }
	}
}

public static class CriAtomEx
{
	public enum Parameter
	{
		Volume,
	}

	public struct CueInfo
	{
		public int id;
		public string name;
		public long length;
		public string userData;
	}

	// No cue of the stand-in is picked at random, so the seed steers nothing.
	public static void SetRandomSeed(uint seed)
	{
	}
}

public class CriAtomExAcb
{
	internal string name;
	List<CriAtomEx.CueInfo> cues = new List<CriAtomEx.CueInfo>();

	// A line "cue INDEX NAME LENGTH_MS" opens a cue; the lines after it are its user data.
	public static CriAtomExAcb LoadAcbFile(object binder, string acbPath, string awbPath)
	{
		string path = Path.Combine(CriWare.streamingAssetsPath, acbPath);
		if (!File.Exists(path))
		{
			UnityEngine.Debug.LogError("CRI: cue sheet not found: " + path);
			return null;
		}

		CriAtomExAcb acb = new CriAtomExAcb();
		acb.name = Path.GetFileName(path);
		foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
		{
			if (line.StartsWith("cue "))
			{
				string[] f = line.Split(' ');
				CriAtomEx.CueInfo info = new CriAtomEx.CueInfo();
				info.id = int.Parse(f[1]);
				info.name = f[2];
				info.length = long.Parse(f[3]);
				acb.cues.Add(info);
			}
			else if (acb.cues.Count > 0)
			{
				CriAtomEx.CueInfo last = acb.cues[acb.cues.Count - 1];
				last.userData = last.userData == null ? line : last.userData + "\n" + line;
				acb.cues[acb.cues.Count - 1] = last;
			}
		}
		return acb;
	}

	public bool GetCueInfo(int id, out CriAtomEx.CueInfo info)
	{
		return Find(id, null, out info);
	}

	public bool GetCueInfo(string cueName, out CriAtomEx.CueInfo info)
	{
		return Find(-1, cueName, out info);
	}

	bool Find(int id, string cueName, out CriAtomEx.CueInfo info)
	{
		foreach (CriAtomEx.CueInfo c in cues)
		{
			if (cueName == null ? c.id == id : c.name == cueName)
			{
				info = c;
				if (info.userData == null)
				{
					info.userData = string.Empty;
				}
				return true;
			}
		}
		info = new CriAtomEx.CueInfo();
		return false;
	}

	public void Dispose()
	{
		cues.Clear();
	}
}

public class CriAtomExPlayback
{
	public enum Status
	{
		Prep,
		Playing,
		Removed,
	}

	internal string label;
	long start;
	long length;
	bool stopped;
	Stopwatch clock = new Stopwatch();

	internal CriAtomExPlayback(string label, long start, long length)
	{
		this.label = label;
		this.start = start;
		this.length = length;
	}

	internal long Time
	{
		get { return Math.Min(start + clock.ElapsedMilliseconds, length); }
	}

	internal bool Stopped
	{
		get { return stopped; }
	}

	internal bool Ended
	{
		get { return Time >= length; }
	}

	internal void Run(bool run)
	{
		if (stopped)
		{
			return;
		}
		if (run)
		{
			clock.Start();
		}
		else
		{
			clock.Stop();
		}
	}

	internal void Stop()
	{
		clock.Stop();
		stopped = true;
	}

	public Status GetStatus()
	{
		return (stopped || Ended) ? Status.Removed : Status.Playing;
	}
}

public class CriAtomExPlayer
{
	public enum Status
	{
		Stop,
		Prep,
		Playing,
		PlayEnd,
	}

	string sheet;
	string wanted;
	bool found;
	CriAtomEx.CueInfo cue;
	long startTime;
	float volume = 1.0f;
	bool paused;
	CriAtomExPlayback playback;

	public void SetCue(CriAtomExAcb acb, int id)
	{
		found = acb != null && acb.GetCueInfo(id, out cue);
		sheet = acb != null ? acb.name : "(no sheet)";
		wanted = id.ToString();
	}

	public void SetCue(CriAtomExAcb acb, string cueName)
	{
		found = acb != null && acb.GetCueInfo(cueName, out cue);
		sheet = acb != null ? acb.name : "(no sheet)";
		wanted = cueName;
	}

	// Starting replaces the playback before; a missing cue gives a playback removed at once.
	public CriAtomExPlayback Start()
	{
		if (playback != null)
		{
			playback.Stop();
		}
		if (!found)
		{
			UnityEngine.Debug.Log("CRI play: " + sheet + " cue " + wanted + " not found");
			playback = new CriAtomExPlayback(sheet + " cue " + wanted, 0, 0);
			playback.Stop();
			return playback;
		}

		playback = new CriAtomExPlayback(sheet + " cue " + cue.id + " (" + cue.name + ")", startTime, cue.length);
		UnityEngine.Debug.Log("CRI play: " + playback.label + " from " + startTime + " ms, volume " + volume + (paused ? ", paused" : string.Empty));
		playback.Run(!paused);
		return playback;
	}

	public void Stop()
	{
		if (playback != null)
		{
			playback.Stop();
		}
	}

	public void Pause()
	{
		paused = true;
		if (playback != null)
		{
			playback.Run(false);
		}
	}

	public void Resume()
	{
		paused = false;
		if (playback != null)
		{
			playback.Run(true);
		}
	}

	public void SetStartTime(long ms)
	{
		startTime = ms;
	}

	public long GetTime()
	{
		return playback != null ? playback.Time : 0;
	}

	public Status GetStatus()
	{
		if (playback == null || playback.Stopped)
		{
			return Status.Stop;
		}
		return playback.Ended ? Status.PlayEnd : Status.Playing;
	}

	public void SetVolume(float volume)
	{
		this.volume = volume;
	}

	public float GetParameterFloat32(CriAtomEx.Parameter parameter)
	{
		return volume;
	}

	// Pushes the player's volume onto a playback already started.
	public void Update(CriAtomExPlayback playback)
	{
		if (playback != null && playback.GetStatus() != CriAtomExPlayback.Status.Removed)
		{
			UnityEngine.Debug.Log("CRI volume: " + playback.label + " at " + volume);
		}
	}

	public void SetAisacControl(uint control, float value)
	{
		UnityEngine.Debug.Log("CRI aisac " + control + ": " + value);
	}

	public void Dispose()
	{
		Stop();
	}
}
