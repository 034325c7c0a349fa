/*
 * Plays an episode's cue sheet through one CRI player and keeps the progress that Player saves and
 * restores in the save_* fields. GetDBSaveData and SetDBSaveData move that progress to and from a
 * row of the user table, save_hisNo as rows "prev,next" joined by ';'. The pause flag stays on the
 * player, so a Play while paused waits for Resume.
 */
using UnityEngine;

/* エピソード再生を管理するクラス */
public class SoundPlayer : SingletonMonoBehaviour<SoundPlayer>
{
	//	再生情報（セーブ用）
	public long save_time;
	public int save_hisCnt;
	/// <summary>
	/// Holds save_hisCnt rows of two ints; GetDBSaveData reads only the first save_hisCnt rows.
	/// </summary>
	public int[,] save_hisNo;
	public int save_selectNow;
	public bool save_selectBtnMode;
	public bool save_selectMode;
	public int save_selectAns;
	public int save_selectAnsEnd;
	public bool save_playendf;
	public int save_listId;
	public string save_acbFileName = string.Empty;
	public string save_title = string.Empty;
	public bool save_blockStart;
	public int save_type;
	public bool save_silentMode;

	public bool fContinue;		//	途中から再開
	public bool fNewEpisode;	//	最新話を再生中

	CriAtomExAcb acb;
	CriAtomExPlayer player;
	/// <summary>
	/// Set by Pause and cleared by Resume; GetPlayStatus needs it because the player's status alone
	/// does not tell a pause apart from playing.
	/// </summary>
	bool paused;


	void Start()
	{
		Debug.Log("SoundPlayer Start!!");
		// The player exists only from Start until OnDestroy, so every other method must run in
		// between.
		player = new CriAtomExPlayer();
	}

	void OnDestroy()
	{
		Debug.Log("SoundPlayer OnDestroy");
		if (acb != null)
		{
			acb.Dispose();
			acb = null;
		}

		player.Dispose();
		player = null;
	}

	public void SetAcb(string path)
	{
		Debug.Log("SetAcb!! " + path);
		// A new sheet replaces the loaded one; if the load returns null, Play gets no cue and
		// GetCueInfo returns false.
		if (acb != null)
		{
			acb.Dispose();
		}
		acb = CriAtomExAcb.LoadAcbFile(null, path, string.Empty);
	}

	public void SetAisac(uint control, float value)
	{
		player.SetAisacControl(control, value);
	}

	public void SetStartTime(long time)
	{
		// Takes effect on the next Play, which starts the cue from this time instead of zero.
		player.SetStartTime(time);
	}

	//	キュー0を開始時間から再生
	public void Play()
	{
		player.SetCue(acb, 0);
		player.Start();
	}

	public void Stop()
	{
		player.Stop();
	}

	public void Pause()
	{
		paused = true;
		player.Pause();
	}

	public void Resume()
	{
		paused = false;
		player.Resume();
	}

	public CriAtomExPlayer.Status GetStatus()
	{
		return player.GetStatus();
	}

	public long GetTime()
	{
		return player.GetTime();
	}

	/* 1:再生中 2:一時停止中 0:それ以外 */
	public int GetPlayStatus()
	{
		// Stop and PlayEnd both give 0; only a Playing status is split into 1 or 2 by the pause
		// flag.
		if (player.GetStatus() != CriAtomExPlayer.Status.Playing)
		{
			return 0;
		}
		return paused ? 2 : 1;
	}

	public bool GetCueInfo(int index, out CriAtomEx.CueInfo info)
	{
		// The out value must be set even when a null acb skips GetCueInfo, so a default CueInfo is
		// assigned first.
		info = new CriAtomEx.CueInfo();
		return acb != null && acb.GetCueInfo(index, out info);
	}

	//	セーブ情報をDBデータへ（save_dateは呼び出し側で）
	public ComepUserData GetDBSaveData()
	{
		ComepUserData data = new ComepUserData();
		// The database field is an int, so the long time is narrowed by this cast.
		data.save_time = (int)save_time;
		data.save_hisCnt = save_hisCnt;
		// Example: with save_hisCnt 2 and rows {3,4},{5,6}, the result is "3,4;5,6"; a count of 0
		// gives an empty string.
		string[] rows = new string[save_hisCnt];
		for (int i = 0; i < save_hisCnt; i++)
		{
			rows[i] = save_hisNo[i, 0] + "," + save_hisNo[i, 1];
		}
		data.save_hisNo = string.Join(";", rows);
		data.save_selectNow = save_selectNow;
		data.save_selectBtnMode = save_selectBtnMode;
		data.save_selectMode = save_selectMode;
		data.save_selectAns = save_selectAns;
		data.save_selectAnsEnd = save_selectAnsEnd;
		data.save_playendf = save_playendf;
		data.save_listId = save_listId;
		data.save_acbFileName = save_acbFileName;
		data.save_title = save_title;
		data.save_blockStart = save_blockStart;
		data.save_type = save_type;
		data.save_silentMode = save_silentMode;
		return data;
	}

	//	DBデータからセーブ情報を復帰
	public void SetDBSaveData(ComepUserData data)
	{
		save_time = data.save_time;
		save_hisCnt = data.save_hisCnt;
		// The array is sized from the stored count, not from the string, so only save_hisCnt rows
		// are parsed.
		save_hisNo = new int[save_hisCnt, 2];
		string[] rows = data.save_hisNo.Split(';');
		for (int i = 0; i < save_hisCnt; i++)
		{
			// Example: "3,4;5,6" with count 2 fills [3,4] and [5,6]; a row without a comma or a
			// non-number makes the parse throw.
			string[] no = rows[i].Split(',');
			save_hisNo[i, 0] = int.Parse(no[0]);
			save_hisNo[i, 1] = int.Parse(no[1]);
		}
		save_selectNow = data.save_selectNow;
		save_selectBtnMode = data.save_selectBtnMode;
		save_selectMode = data.save_selectMode;
		save_selectAns = data.save_selectAns;
		save_selectAnsEnd = data.save_selectAnsEnd;
		save_playendf = data.save_playendf;
		save_listId = data.save_listId;
		save_acbFileName = data.save_acbFileName;
		save_title = data.save_title;
		save_blockStart = data.save_blockStart;
		save_type = data.save_type;
		save_silentMode = data.save_silentMode;
	}
}
