/*
 * Plays sound effects from a loaded CRI cue sheet through two players: a common player for any
 * cue by number, and a config player fixed to the preview cue SE_DECIDE of sheet ACB_SYSTEM. Start
 * loads the sheet and creates both players, and OnDestroy disposes them, so the play methods work
 * only in between. The volume setters return the player's previous volume.
 */
using UnityEngine;

/* Seを管理するクラス */
public class SeManager : SingletonMonoBehaviour<SeManager>
{
	public const int ACB_SYSTEM = 0;

	// Cues within ACB_SYSTEM are 0 the title tap, 1 back or no, 2 yes or decide; the preview plays
	// the last.
	public const int SE_DECIDE = 2;

	CriAtomExPlayback pbCfg;

	CriAtomExAcb[] acb;
	CriAtomExPlayer cmnPlayer;
	CriAtomExPlayer cfgPlayer;

	string[] acbPath;

	private const int SE_ACBMAX = 1;


	void Start()
	{
		Debug.Log("SeManager Start!!");
		acbPath = new string[SE_ACBMAX]
		{
			"SeCueSheet.acb",
		};

		acb = new CriAtomExAcb[SE_ACBMAX];

		for (int i = 0; i < SE_ACBMAX; i++)
		{
			acb[i] = CriAtomExAcb.LoadAcbFile(null, acbPath[i], string.Empty);
		}

		cmnPlayer = new CriAtomExPlayer();
		cfgPlayer = new CriAtomExPlayer();

		// Both players start at half of the stored SeVolume.
		SetSeVolCommon(UserData.SeVolume * 0.5f);
		SetSeVolConfing(UserData.SeVolume * 0.5f);
	}

	void OnDestroy()
	{
		Debug.Log("SeManager OnDestroy");
		for (int i = 0; i < SE_ACBMAX; i++)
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

	public CriAtomExPlayback PlaySeCommon(int acbNo, int cueNo)
	{
		Debug.Log("PlaySe!! acbNo:" + acbNo + ", seNo:" + cueNo);
		cmnPlayer.SetCue(acb[acbNo], cueNo);
		return cmnPlayer.Start();
	}

	public void PlaySeConfig()
	{
		Debug.Log("PlaySeConfig!!");
		// Stopping first keeps only one preview, whose handle is kept in pbCfg for volume updates.
		cfgPlayer.Stop();
		cfgPlayer.SetCue(acb[ACB_SYSTEM], SE_DECIDE);
		pbCfg = cfgPlayer.Start();
	}

	public void StopSeConfig()
	{
		cfgPlayer.Stop();
	}


	/* SEボリュームを変更する */
	public float SetSeVolConfing(float volume)
	{
		float NowVolume = cfgPlayer.GetParameterFloat32(CriAtomEx.Parameter.Volume);
		cfgPlayer.SetVolume(volume);
		// Update pushes the new volume onto the current preview; the common setter makes no such
		// call.
		cfgPlayer.Update(pbCfg);

		return NowVolume;
	}

	public float SetSeVolCommon(float volume)
	{
		float NowVolume = cmnPlayer.GetParameterFloat32(CriAtomEx.Parameter.Volume);
		cmnPlayer.SetVolume(volume);

		return NowVolume;
	}

}
