/*
 * Plays background music from a loaded CRI cue sheet through two players: a common player for any
 * cue by number or name, and a config player fixed to cue M01 of sheet ACB_SYSTEM. Start loads the
 * sheets and creates both players, and OnDestroy disposes them, so the play methods work only in
 * between. The volume setters return the player's previous volume.
 */
using UnityEngine;

/* Bgmを管理するクラス */
public class BgmManager : SingletonMonoBehaviour<BgmManager>
{
	public const int ACB_SYSTEM = 0;

	public const string M01 = "M01";

	CriAtomExPlayback pbCfg;

	CriAtomExAcb[] acb;
	CriAtomExPlayer cmnPlayer;
	CriAtomExPlayer cfgPlayer;

	string[] acbPath;

	private const int BGM_ACBMAX = 1;


	void Start()
	{
		Debug.Log("BgmManager Start!!");
		acbPath = new string[]
		{
			"BgmCueSheet.acb",
		};

		// acbPath must have at least BGM_ACBMAX entries, since the load loop indexes it up to that
		// count.
		acb = new CriAtomExAcb[BGM_ACBMAX];

		for (int i = 0; i < BGM_ACBMAX; i++)
		{
			acb[i] = CriAtomExAcb.LoadAcbFile(null, acbPath[i], string.Empty);
		}

		cmnPlayer = new CriAtomExPlayer();
		cfgPlayer = new CriAtomExPlayer();

		// Both players start at half of the stored BgmVolume.
		SetBgmVolCommon(UserData.BgmVolume *0.5f);
		SetBgmVolConfing(UserData.BgmVolume *0.5f);
	}

	void OnDestroy()
	{
		Debug.Log("BgmManager OnDestroy");
		for (int i = 0; i < BGM_ACBMAX; i++)
		{
			if (acb[i] != null)
			{
				acb[i].Dispose();
				acb[i] = null;
			}
		}

		cmnPlayer.Dispose();
		cmnPlayer = null;

		cfgPlayer.Dispose();
		cfgPlayer = null;
	}

	void Update()
	{
	}

	public CriAtomExPlayback PlayBgmCommon(int acbNo, int cueNo)
	{
		Debug.Log("PlayBgm!! acbNo:" + acbNo + ", bgmNo:" + cueNo);
		cmnPlayer.SetCue(acb[acbNo], cueNo);
		return cmnPlayer.Start();
	}

	public CriAtomExPlayback PlayBgmCommon(int acbNo, string cueName)
	{
		Debug.Log("PlayBgm!! acbNo:" + acbNo + ", bgmName:" + cueName);
		cmnPlayer.SetCue(acb[acbNo], cueName);
		return cmnPlayer.Start();
	}

	public void PlayBgmConfig()
	{
		Debug.Log("PlayBgmConfig!!");
		// Stopping first keeps only one config playback, whose handle is kept in pbCfg for volume
		// updates.
		cfgPlayer.Stop();
		cfgPlayer.SetCue(acb[ACB_SYSTEM], M01);
		pbCfg = cfgPlayer.Start();
	}
	

	public void StopBgmCommon()
	{
		cmnPlayer.Stop();
	}

	public void StopBgmConfig()
	{
		cfgPlayer.Stop();
	}


	/* BGMボリュームを変更する */
	public float SetBgmVolConfing(float volume)
	{
		float NowVolume = cfgPlayer.GetParameterFloat32(CriAtomEx.Parameter.Volume);
		cfgPlayer.SetVolume(volume);
		// Update pushes the new volume onto the current config playback; the common setter makes
		// no such call.
		cfgPlayer.Update(pbCfg);

		return NowVolume;
	}

	public float SetBgmVolCommon(float volume)
	{
		float NowVolume = cmnPlayer.GetParameterFloat32(CriAtomEx.Parameter.Volume);
		cmnPlayer.SetVolume(volume);

		return NowVolume;
	}

}
