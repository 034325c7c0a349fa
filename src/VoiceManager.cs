/*
 * Loads one ADX2 cue sheet at startup and plays voice cues through two players: a common one for
 * general lines and a config one used only for the volume-preview cue. Both start at half the
 * saved voice volume from UserData, and each can be re-levelled on its own through its setter,
 * which returns the volume it had before. The sheet and both players are created in Start and
 * disposed in OnDestroy, so the play and volume methods need Start to have run first.
 */
using UnityEngine;

public class VoiceManager : SingletonMonoBehaviour<VoiceManager>
{

    /// <summary>
    /// Sizes both acbPath and acb, so every ACB_ index passed to the play methods must stay below
    /// it.
    /// </summary>
    const int VOICE_ACBMAX = 1;

    //キーとなるIndex値を定義
    public const int ACB_CHARACTERVOICE = 0;

    /// <summary>
    /// Cue numbers within the character-voice sheet, passed as cueNo with ACB_CHARACTERVOICE.
    /// </summary>
    public const int CHAR_TITLECALL = 0;
    public const int CHAR_CORPORATECALL = 1;
    public const int CHAR_BOOKMARK1 = 2;
    public const int CHAR_BOOKMARK2 = 3;
    public const int CHAR_BOOKMARK3 = 4;
    public const int CHAR_BOOKMARK4 = 5;
    public const int CHAR_BOOKMARK5 = 6;
    public const int CHAR_BOOKMARK6 = 7;
    public const int CHAR_BOOKMARK7 = 8;
    public const int CHAR_BOOKMARK8 = 9;
    public const int CHAR_URGEDMEMBER = 10;
    public const int CHAR_CONFIGVOICE = 11;

    public const int CHAR_KANAME = 12;
    public const int CHAR_SHIRATORI = 13;
    public const int CHAR_NAGUMO = 14;
    public const int CHAR_UMEHARA = 15;
    public const int CHAR_IWAI = 16;
    public const int CHAR_SHIOZAWA = 17;



    CriAtomExAcb[] acb;
    CriAtomExPlayer cmnPlayer;
    CriAtomExPlayer cfgPlayer;

    CriAtomExPlayback cfgPB;

    string[] acbPath;




    void Start () {	
		Debug.Log ("VoiceManager Start!!");

		acbPath = new string[VOICE_ACBMAX]{ //acbのパスを設定
			"VseCueSheet.acb"
		};


		// Only the millisecond part of the time is used, so the seed is always between 0 and 999.
		CriAtomEx.SetRandomSeed( (uint)System.DateTime.UtcNow.Millisecond );
		Debug.Log ("UTC.millisecond:" + System.DateTime.UtcNow.Millisecond );



		//サウンドファイル読み込み				
		acb = new CriAtomExAcb[VOICE_ACBMAX];
		for(int i = 0; i < VOICE_ACBMAX; i++){
			acb[i] = CriAtomExAcb.LoadAcbFile( null, acbPath[i] , string.Empty );
		}

		cmnPlayer = new CriAtomExPlayer();
		cfgPlayer = new CriAtomExPlayer();

		// Scales the saved level, for example a saved 1.0 becomes a player volume of 0.5.
		SetVoiceVolCommon( UserData.VoiceVolume * 0.5f );

		SetVoiceVolConfing( UserData.VoiceVolume * 0.5f);
	}


	void OnDestroy () {
		//アプリ側が破棄されるときはDispose()を呼ぶ
		Debug.Log( "VoiceManager OnDestroy" );

		// 役目を終えたサウンドデータは破棄
		for(int i = 0; i < VOICE_ACBMAX; i++)
		{
			if( acb[i] != null )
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



	void Update () {
	}

	public CriAtomExPlayback PlayVoiceCommon(int acbNo, int cueNo){
		Debug.Log( "PlaySe!! acbNo:" +  acbNo + ", voiceNo:" + cueNo);

		cmnPlayer.SetCue(acb[acbNo], cueNo);
		return cmnPlayer.Start();
	}

	public CriAtomExPlayback PlayVoiceCommon(int acbNo, string cueName ){
		Debug.Log( "PlayVoice!! acbNo:" +  acbNo + ", voiceName:" + cueName);

		cmnPlayer.SetCue(acb[acbNo], cueName );
		return cmnPlayer.Start();
	}

	public void PlayVoiceConfig(){
		Debug.Log( "PlayVoiceConfig!!");


		// Stops any preview still playing, so repeated calls restart the cue instead of stacking
		// copies.
		cfgPlayer.Stop();
		cfgPlayer.SetCue(acb[ACB_CHARACTERVOICE], CHAR_CONFIGVOICE );

		// The playback handle is kept so SetVoiceVolConfing can change the volume of the sound
		// that is already playing.
		cfgPB = cfgPlayer.Start();

	}


	public void StopVoiceCommon(){
		cmnPlayer.Stop();
	}


	public void StopVoiceConfig(){
		cfgPlayer.Stop();
	}



	public float SetVoiceVolConfing(float volume){
		float ret = cfgPlayer.GetParameterFloat32( CriAtomEx.Parameter.Volume );

		cfgPlayer.SetVolume( volume );
		// Pushes the new volume onto the current preview playback; the common setter has no such
		// step, so its change only affects playbacks started later.
		cfgPlayer.Update(cfgPB);

		return ret;
	}


	public float SetVoiceVolCommon(float volume){
		float ret = cmnPlayer.GetParameterFloat32( CriAtomEx.Parameter.Volume );

		cmnPlayer.SetVolume( volume );

		return ret;
	}

}
