/*
 * Runs an audio-drama player screen as a per-frame state machine. It first asks the server for the
 * user's subscription status, then plays a CRI Atom cue. The cue's user data is parsed into timed
 * blocks and two-way choice points; playback pauses to show choice buttons and then jumps to the
 * chosen branch. Position, choice state and block history are copied onto the SoundPlayer
 * singleton by setPData and getPData and written to a database row, so the screen can resume after
 * leaving, backgrounding or quitting. The next-story path chains episode-list, episode-file and
 * update-check requests, queues downloads and re-enters the scene through the Loading scene. Each
 * server result ends in the DIALOG state, whose callback picks the next step, and scene exits wait
 * for the Wipe fade to finish.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using NendUnityPlugin.AD;
using System;
using System.Collections;

public class Player : MonoBehaviour
{
	//UI
	public GameObject[] choices;	//  選択肢オブジェクト
	/// <summary>
	/// Shown by OnClick_LOCK and hidden by OnClick_UNLOCK, so the locked state is visible.
	/// </summary>
	public GameObject[] lockScreen;	//  ロック用スクリーン
	/// <summary>
	/// OnClick_LOCK and OnClick_UNLOCK switch all of these; OnClick_CHOICE re-enables only the
	/// entries whose GameObject name is one of four listed button names.
	/// </summary>
	public GameObject[] disableButton;	//  操作無効にするボタン
    /// <summary>
    /// Index 0 is activated by OnClick_STOP and index 1 by OnClick_PLAY, each time hiding the
    /// other, so at least two entries are required.
    /// </summary>
    public GameObject[] playStop;   //  再生 停止ボタン
    /// <summary>
    /// Activated by OnClick_STOP and deactivated by OnClick_PLAY.
    /// </summary>
    public GameObject[] grayButton; //  灰色にしたいボタン
	public GameObject   choiceBg;   //  選択肢背景
    public NendAdBanner nendBanner; //  バナー広告
    /// <summary>
    /// Activated when the subscription check reports a non-subscriber; nothing in this class
    /// deactivates it again.
    /// </summary>
    public GameObject   noSubscriberButton;  //  非会員用ボタン 設定へ遷移させる

    //  システムダイアログ 選択肢
    private int dialogMesId;
    /// <summary>
    /// Set only by OnClick_NEXTSTORY. While false, the run entered the player directly: a
    /// subscription result then goes straight to INIT, and a failure dialog's top choice loads the
    /// Loading scene at once instead of fading.
    /// </summary>
    private bool branchProc;            //  戻る系の処理（trueならＡＰＩユーザー情報取得後の分岐先処理）

	//  DB
	private ComepUserTable	dbTable;

    //  スクリプト
	private VoiceManager				voice;
	private SoundPlayer					sound;
    private SeManager                   se;
	private HttpRequestManager			http;

	//	プレイヤー
	private CriAtomExPlayback			pb;
	/// <summary>
	/// Raised in Start and by OnClick_NEXTSTORY; lowered when the subscription check finishes on a
	/// direct entry or when the newest-episode notice is closed.
	/// </summary>
	public GameObject					touchGuard;

	//	画面制御
	private STEP											step = STEP.API_USERIAPINFO;
	/// <summary>
	/// Each server step has a twin ending in an underscore. The plain step starts the request
	/// coroutine, and the underscore step polls http.ProcEnd every frame until a result arrives.
	/// DIALOG shows a dialog once and then parks in DIALOG_, which does nothing, so only the dialog
	/// callback moves the state on.
	/// </summary>
	private enum STEP {
		INIT,
		OPEN,
		MAIN,
		BACK,
		MENU,
		NEXT_CONFIG,
		NEXT_WINBOOKMARK,
		NEXT_TOP,
		ENTERAGAIN,
        //  botapiより取得
        API_USERIAPINFO,
        API_USERIAPINFO_,
        API_GETEPISODELIST,	             //	エピソードリストより取得(api/episode/list/get)
        API_GETEPISODELIST_,
        API_GETEPISODE,					 //	エピソード構成ファイルリスト/物語データ取得(api/episode/get)
        API_GETEPISODE_,
        API_EPIUPDATECHECK,	             //	エピソード更新ファイルチェック(api/episode/update/check)
        API_EPIUPDATECHECK_,
        //  ダイアログ
        DIALOG,
        DIALOG_
	}

	//	プレイヤー強制停止
	private long												tmp_save_time = -1;

	//	同時再生
	private int													dataCnt;
	/// <summary>
	/// One row per timeline line of the cue user data, split on commas: column 0 is the block start
	/// time, 1 its end time, 2 the time to jump to after it, and 3 a tag such as SelectA, SelectB
	/// or a Select(...) choice spec. Times are read with TimeSpan.Parse.
	/// </summary>
	private string[][]											userData;
	private int													selectCnt;
	/// <summary>
	/// Per choice point, the Select(...) contents split on semicolons: slot no*2 holds the button
	/// label for answer no and slot no*2+1 the start time of that branch.
	/// </summary>
	private string[][]											selectData;
	/// <summary>
	/// Row index in userData of each choice point, parallel to selectData; both are allocated with
	/// room for 10 entries.
	/// </summary>
	private int[]												selectNo;

	/// <summary>
	/// Row of the block that contains the play time; it keeps its last value on frames where no row
	/// contains the time.
	/// </summary>
	private int													nowBlock;
	/// <summary>
	/// Index into selectNo and selectData of the next choice point to reach.
	/// </summary>
	private int													selectNow;
	/// <summary>
	/// While true, MAIN stops playback at the end of the choice row if no answer has been picked
	/// yet.
	/// </summary>
	private bool												selectBtnMode;	//	selectModeに関わらず、選択肢ボタンを表示させる場合に使用
	/// <summary>
	/// True from the moment the choices appear until the chosen branch's end block has been reached
	/// and the jump made.
	/// </summary>
	private bool												selectMode;
	/// <summary>
	/// Answer picked: 0 for the first button, 1 for the second, -1 while unanswered.
	/// </summary>
	private int													selectAns;
	/// <summary>
	/// Row of the SelectA or SelectB block that matches the answer, found during play; -1 until
	/// found. When play passes its end time, playback jumps to its column 2 time.
	/// </summary>
	private int													selectAnsEnd;

	/// <summary>
	/// True once playback has stopped at the end of an unanswered choice row; saving then takes the
	/// position from tmp_save_time instead of the stopped player.
	/// </summary>
	private bool												silentMode;

    //  進行管理(プレイヤー)
    public static int                                           player_bmType;
    public static int                                           BOOKMARK_NONE = 0;
    public static int                                           BOOKMARK_OPEN = 1;
    /// <summary>
    /// Only read in this class: on the frame it is seen, MAIN shows the banner and moves to
    /// BOOKMARK_END_, and one frame later to BOOKMARK_NONE. This class itself assigns only NONE,
    /// OPEN and END_.
    /// </summary>
    public static int                                           BOOKMARK_END = 2;   //  一瞬しか値を持たない
    public static int                                           BOOKMARK_END_ = 3;  //  BOOKMARK_ENDを消すための値

    //	履歴系
    private int													hisCnt;
	/// <summary>
	/// For block i, [i,0] is the previous block and [i,1] the next one, or -1 if none. Built by
	/// createHistory, patched by OnClick_CHOICE and read by the previous and next buttons.
	/// </summary>
	private int[,]												hisNo;

	//	プレイヤーステータス用
	private bool												playendf = false;
	private SOUND_STATUS										sound_st;
    private enum SOUND_STATUS
    {
        PLAYING,
        STOP,
        PAUSE
    }
    
    //  バナー広告表示用フラグ
    private bool                                                lockFlag;

	// Use this for initialization
	void Start () {
		voice = SingletonMonoBehaviour<VoiceManager>.Instance;
		sound = SingletonMonoBehaviour<SoundPlayer>.Instance;
        se   =  SingletonMonoBehaviour<SeManager>.Instance;
		http = SingletonMonoBehaviour<HttpRequestManager>.Instance;

		//  DBテーブル取得
		dbTable = MyDatabase.Instance.GetComepUserTable();

        //  フラグ
        branchProc = false;

        // ガード開始
        touchGuard.SetActive(true);

        // Cleared so the Android back key is handled until OnClick_LOCK sets it.
        lockFlag = false;
    }

	// スタートタイム（ミリ秒）
	private double												PREV_TIME = 500;

	// Update is called once per frame
	void Update () {
	    switch(step) {
		case STEP.INIT:
			//	音量制御
			sound.SetAisac(2u,UserData.VoiceVolume * 0.5f);
			sound.SetAisac(3u,UserData.BgmVolume * 0.5f);
			sound.SetAisac(4u,UserData.SeVolume * 0.5f);

            // The prologue cue sheet is loaded from streaming assets; every other sheet comes from
            // the persistent data path, the same folder where the next-story path checks for the
            // voice file.
            if(sound.save_acbFileName == "prologue_cue.acb")
            {
                Debug.Log("プロローグ：" + System.IO.Path.Combine(CriWare.streamingAssetsPath,sound.save_acbFileName));
		        sound.SetAcb(System.IO.Path.Combine(CriWare.streamingAssetsPath,sound.save_acbFileName));
            }
            else
            {
                Debug.Log("プロローグ以外：" + System.IO.Path.Combine(Application.persistentDataPath,sound.save_acbFileName));
                sound.SetAcb(System.IO.Path.Combine(Application.persistentDataPath,sound.save_acbFileName));
                
            }   
		    Debug.Log(System.IO.Path.Combine(Application.persistentDataPath,sound.save_acbFileName));

			//	再生情報読み込み
            Debug.Log("update :  sound.fContinue = " + sound.fContinue);
			// Resuming rebuilds the timeline from the cue first. getPData then overwrites the
			// fresh history and choice state with the saved copy and fills the hisNo array that
			// initUserData allocated, so this order must be kept.
			if(sound.fContinue) {
				//	途中から再開
				initUserData();					//	同時再生設定読み込み
				createHistory();				//	履歴生成
				getPData();						//	プレイヤー情報復帰

				// Stopped at an unanswered choice: the buttons are shown again, but playback is
				// not restarted, so nothing plays until a choice is made.
				if(silentMode) {
					//	強制停止状態だった
                    Screen.sleepTimeout = SleepTimeout.SystemSetting;

					//	再生位置
					for(int i = 0; i < 2; i++) {
						Text txt = choices[i].GetComponentInChildren<Text>();
						// Slot i*2 is the label of choice i.
						txt.text = selectData[selectNow][(i * 2) + 0];
					}
					choiceBg.SetActive(true);
					
					//	ボタン表示
					for(int k = 0; k < 2; k++) {
						choices[k].SetActive(true);
					}

					//	モード再設定
					selectMode				= true;
					selectBtnMode			= true;
					selectAns				= -1;
					selectAnsEnd			= -1;
				}
				else if(selectBtnMode) {
					//	選択モードだった
					Screen.sleepTimeout = SleepTimeout.NeverSleep;

					// Choice buttons were showing: they are restored and playback resumes, so the
					// stop at the end of the choice row can happen again.
					for(int i = 0; i < 2; i++) {
						Text txt = choices[i].GetComponentInChildren<Text>();
						txt.text = selectData[selectNow][(i * 2) + 0];
					}
					choiceBg.SetActive(true);
					
					//	ボタン表示
					for(int k = 0; k < 2; k++) {
						choices[k].SetActive(true);
					}

					//	モード再設定
					selectMode				= true;
					selectBtnMode			= true;
					selectAns				= -1;
					selectAnsEnd			= -1;

					//	再生位置セットは行う
					if(sound.save_blockStart) {
						// With save_blockStart set, playback restarts at the start of the saved
						// block instead of the exact saved time.
						System.TimeSpan st  =  System.TimeSpan.Parse(userData[nowBlock][0]);
	                    sound.SetStartTime((long)st.TotalMilliseconds);
                    }
                    else {
						sound.SetStartTime(sound.save_time);
                    }	
                    sound.Resume();
                    sound.Play();

				} else {

					// Normal resume with no choice pending.
					Screen.sleepTimeout = SleepTimeout.NeverSleep;

					onAdBanner();

                    if(sound.save_blockStart) {
						System.TimeSpan st  =  System.TimeSpan.Parse(userData[nowBlock][0]);
	                    sound.SetStartTime((long)st.TotalMilliseconds);
                    }
                    else {
						sound.SetStartTime(sound.save_time);
                    }
					sound.Resume();
					sound.Play();
				}

			} else {
                // Fresh start: the timeline and history are built from the cue data, and playback
                // begins at time 0.
                onAdBanner();

				Screen.sleepTimeout = SleepTimeout.NeverSleep;
				//	初期化呼ぶ
				initUserData();					//	同時再生設定読み込み
				sound.SetStartTime(0);
				createHistory();				//	履歴生成
				sound.Resume();
				sound.Play();
			}

			//	アプリ内起動状態を取る
			Common.player_st = Common.PLAYERST_PLAYING;

	     	// OPEN fades in for one frame and then hands over to MAIN.
	     	step = STEP.OPEN;
		    break;
     	case STEP.OPEN:
	     	Wipe.FadeIn();
     		step = STEP.MAIN;
	     	break;
	  	case STEP.MAIN:
            //  ネイティブのバックボタン対応
            if(!lockFlag && Application.platform == RuntimePlatform.Android && Input.GetKeyDown(KeyCode.Escape) && player_bmType == BOOKMARK_NONE) {
                // The Android back key acts only while the lock is off and no bookmark state is
                // pending, including the two frames of BOOKMARK_END and BOOKMARK_END_.
                OnClick_BACK();
            }

            //  バナー広告表示
            if(player_bmType == BOOKMARK_END) {
                 // Banner comes back for a non-subscriber on the single frame the end marker is
                 // seen.
                 onAdBanner();
                 player_bmType = BOOKMARK_END_;
            }
            else if(player_bmType == BOOKMARK_END_) {
                 player_bmType = BOOKMARK_NONE;

            }

	        //	状態取得
	        CriAtomExPlayer.Status status  = sound.GetStatus();

			//	最後まで再生終わったら
			if(status == CriAtomExPlayer.Status.Stop || status == CriAtomExPlayer.Status.PlayEnd) {
                // While the player reports Stop, none of the timeline checks below run. Only
                // PlayEnd rewinds the story and marks it finished.
                if(status == CriAtomExPlayer.Status.PlayEnd) {
                    Debug.Log("update : PlayEnd");
                    OnClick_STOP();
					// OnClick_STOP runs first, so the button state and Common.player_st read as
					// paused while the story is set back to time 0.
					OnClick_STORYTOP();

					playendf = true;
					Screen.sleepTimeout = SleepTimeout.SystemSetting;

					Common.player_st = Common.PLAYERST_BTN_PAUSE;
                }
			}
			else if(dataCnt > 0) {
				//	カウンター表示
				long		playTime = sound.GetTime();

				//	現在ブロック判定
				int			nowBlk = -1;
				// The current block is the first row with start < playTime <= end. For a row from
				// 00:00:10 to 00:00:25, playTime 10000 is outside it, while 10001 and 25000 are
				// inside.
				for(int i = 0; i < userData.Length; i++) {
			        System.TimeSpan st  =  System.TimeSpan.Parse(userData[i][0]);
			        System.TimeSpan et  =  System.TimeSpan.Parse(userData[i][1]);
			        if(st.TotalMilliseconds < playTime && playTime <= et.TotalMilliseconds) {
			        	nowBlk = i;
			        	nowBlock = nowBlk;
			        	break;
					}
				}

                //  途中で購読をやめた人が、プロローグまたは配信済みの話を選択肢以降へ進もうとするとダイアログを表示して非会員用の設定画面に飛ぶ
                if(sound.fNewEpisode && !Common.SUBSCRIBERDEBUGFLAG && UserData.Subscriber == "NO" && nowBlock >= selectNo[0]) {

                    // Gate for non-subscribers on an episode flagged fNewEpisode, unless the debug
                    // flag is set. Once the block reaches the first choice row, progress is
                    // written to database row 9, a common voice plays and dialog message 11 is
                    // queued; returning skips the choice handling this frame.
                    setPData();
                    sound.Stop();
                    
                    Screen.sleepTimeout = SleepTimeout.SystemSetting;

                    // save_blockStart follows playendf, so the resume starts at the block start
                    // only after the story has ended.
                    sound.save_blockStart = playendf ? true : false;  //  sound.GetDBSaveData()でplayendfを見るのをやめる
                    ComepUserData tmpDB;
                    tmpDB = sound.GetDBSaveData();
                    tmpDB.id = 9;
                    tmpDB.initial = false;
                    tmpDB.DebugPrint();
                    dbTable.Update(tmpDB);
                    
                    voice.StopVoiceCommon();
                    voice.PlayVoiceCommon(0,10);
                    dialogMesId = 11;
                    step = STEP.DIALOG;   //ダイアログ表示
                    return;
                }


				//	選択肢チェック
				if(selectMode == false) {
					//	まだ選択肢が決まってない
					if(selectCnt > selectNow) {
						// A choice appears only when the current block is the pending choice row
						// and at least PREV_TIME (500 ms) of it has played. For a row starting at
						// 00:01:00, that is from playTime 60500.
						if(selectNo[selectNow] == nowBlk) {

					        System.TimeSpan bt  =  System.TimeSpan.Parse(userData[selectNo[selectNow]][0]);
							//	選択肢の開始時間過ぎて時間が停止できる位置を過ぎている
							if(playTime >= bt.TotalMilliseconds + PREV_TIME) {
								
								//	選択肢表示
								for(int k = 0; k < 2; k++) {
									Text txt = choices[k].GetComponentInChildren<Text>();
									txt.text = selectData[selectNow][(k * 2) + 0];
								}
								choiceBg.SetActive(true);

								//	ボタン表示
								for(int k = 0; k < 2; k++) {
									choices[k].SetActive(true);
								}

								//	モード設定
								selectMode					= true;
								selectBtnMode				= true;
								selectAns					= -1;
								selectAnsEnd				= -1;

                                // The banner is hidden while the choice buttons are on screen and
                                // shown again by OnClick_CHOICE.
                                offAdBanner();
							}

						}
					}
				} else {
					//	選択肢が選ばれたら
					if(nowBlk >= 0) {
						// Each frame, a block tagged for the picked side is recorded as that
						// branch's end block.
						if(selectAns == 0) {
							if(userData[nowBlk][3].Equals("SelectA")) {
								selectAnsEnd = nowBlk;
							}
						}
						else if(selectAns == 1) {
							if(userData[nowBlk][3].Equals("SelectB")) {
								selectAnsEnd = nowBlk;
							}
						}
					}

					if(selectAnsEnd > -1) {
						//	「おわり」見つかった
						if(selectAnsEnd <= nowBlock) {
					        // The jump happens once play reaches the end time of that block;
					        // playback restarts at the block's column 2 time and the choice state
					        // is cleared.
					        System.TimeSpan et  =  System.TimeSpan.Parse(userData[selectAnsEnd][1]);
							if(playTime >= et.TotalMilliseconds) {
								sound.Stop();

						        System.TimeSpan jt  =  System.TimeSpan.Parse(userData[selectAnsEnd][2]);
								sound.SetStartTime((long)jt.TotalMilliseconds);
								sound.Play();

								selectMode  = false;
								selectAns   = -1;
								selectAnsEnd = -1;

								//	選択肢次番号
								for(int k = selectCnt - 1; k >= 0; k--) {
									if(selectNo[k] <= nowBlock) {
										selectNow = k + 1;
										break;
									}
								}
							}
						}
					} else if(selectBtnMode) {
						//	まだ選択肢無視モード
						//  現在のブロックの終了時刻で停止
				        System.TimeSpan et  =  System.TimeSpan.Parse(userData[selectNo[selectNow]][1]);
						if(playTime >= et.TotalMilliseconds) {
							Screen.sleepTimeout = SleepTimeout.SystemSetting;

							silentMode = true;
							tmp_save_time = sound.GetTime();
							Debug.Log("tmp_save_time:" + tmp_save_time);

							sound.Stop();
						}						
					}

				}
			}
	     	break;
	  	case STEP.BACK:
	  		// BACK returns to the scene that Loading reports as the one before, but only once the
	  		// fade has ended.
	  		if(Wipe.IsEnd()) {
				Loading.SetLevelName(Loading.GetBeforeLevelName(), false);
				UnityEngine.SceneManagement.SceneManager.LoadScene("Loading");
	  		}
	     	break;
	  	case STEP.MENU:
	  		if(Wipe.IsEnd()) {
				Loading.SetLevelName("Menu", false);
				UnityEngine.SceneManagement.SceneManager.LoadScene("Loading");
	  		}
	     	break;
	  	case STEP.NEXT_CONFIG:
            // The indicator is hidden on every frame while the fade runs.
            http.HideIndicator();
	  		if(Wipe.IsEnd()) {
				Loading.SetLevelName("Config", false);
				UnityEngine.SceneManagement.SceneManager.LoadScene("Loading");
	  		}
	     	break;
	  	case STEP.NEXT_WINBOOKMARK:
            // The bookmark screen is loaded additively on top of this scene, and the state goes
            // straight back to MAIN.
            UnityEngine.SceneManagement.SceneManager.LoadScene("WinBookmark", LoadSceneMode.Additive);    //  ブックマーク画面へ飛ぶ
            step = STEP.MAIN;
	     	break;
	  	case STEP.NEXT_TOP:
            http.HideIndicator();
	  		if(Wipe.IsEnd()) {
				Loading.SetLevelName("Top", false);
				UnityEngine.SceneManagement.SceneManager.LoadScene("Loading");
	  		}
        	break;
        // Reloads this same Player scene through Loading. It is reached after download URLs were
        // queued or after the update check found nothing.
        case STEP.ENTERAGAIN:
            http.HideIndicator();
	  		if(Wipe.IsEnd()) {
				Loading.SetLevelName("Player", false);
				UnityEngine.SceneManagement.SceneManager.LoadScene("Loading");
	  		}
        	break;
        //  botapiより取得
        case STEP.API_USERIAPINFO :
            // Only on a direct entry is Common.player_st assigned here before the request.
            if(branchProc){
            }else{
                //  アプリ内起動状態
                Common.player_st = 1;
            }

            http.ShowIndicator();
            // The request runs as a coroutine; the next state polls its result.
            StartCoroutine(http.ProcessGetIAPInfo());
	     	step = STEP.API_USERIAPINFO_;
            break;
        case STEP.API_USERIAPINFO_:
            if(http.ProcEnd) {
	  		    //	通信完了
                if(http.State == 2) {
                    // Here State 2 is handled as success and -1 as failure; any other value keeps
                    // polling on later frames.
                    Debug.Log(http.ResponseText);

                    //	サーバからのレスポンス解析
                    ResponseSubscribe data = JsonUtility.FromJson<ResponseSubscribe>(http.ResponseText);
                    //  取得した最後の購読状態を保存
                    UserData.Subscriber = data.user_status.subscribe ?  "YES" : "NO";
                    // The result is stored, and onAdBanner, offAdBanner and the subscriber gate in
                    // MAIN read it.
                    UserData.Save();

                    //  次へボタンで来た場合
                    if(branchProc){
                        // 購読状態チェック
                        if(UserData.Subscriber == "NO" && !Common.SUBSCRIBERDEBUGFLAG) {
                            //非会員なのでダイアログ表示して設定画面へ
                            noSubscriberButton.SetActive(true);
                            // Non-subscriber on the next-story path: the settings button appears
                            // and dialog 8 is queued instead of the episode requests.
                            dialogMesId = 8;
                            step = STEP.DIALOG;   //ダイアログ表示
                        }else{
                            //会員なので次API
                            step = STEP.API_GETEPISODELIST;
                        }                                 
                    }else {
                        //--ショートカットから起動した場合
                        if(UserData.Subscriber == "NO" && !Common.SUBSCRIBERDEBUGFLAG) {
                            //  現在再生中の話は最後まで再生できるため、ダイアログは出さずに、設定画面に飛べるボタンだけ追加する
                            noSubscriberButton.SetActive(true);                            
                        }
                        //  ガード解除
                        touchGuard.SetActive(false);
                        http.HideIndicator();
                        // A direct entry goes on to INIT even for a non-subscriber; only the
                        // settings button is added.
                        step = STEP.INIT;
                    }
                }else if(http.State == -1) {
                    // Error code 4 queues dialog 15; any other error queues dialog 2.
                    if(http.ErrorCode == 4){
                        dialogMesId = 15;
	                    step = STEP.DIALOG;
                    }else{
                        //	エラー
                        dialogMesId = 2;
	                    step = STEP.DIALOG;
                    }
                }
            }
            break;
        //  エピソードリスト一覧更新
        case STEP.API_GETEPISODELIST:
		    http.ShowIndicator();
            StartCoroutine(http.ProcessGetEpisodeList());
            step = STEP.API_GETEPISODELIST_;
            break;
        case STEP.API_GETEPISODELIST_:
		    if(http.ProcEnd) {
	  		    //	通信完了
                if(http.State == HttpRequestManager.FINISH) {
			        Debug.Log(http.ResponseText);

			        //	サーバからのレスポンス解析
				    Common.episodeList = JsonUtility.FromJson<ResponseEpisodeList>(http.ResponseText);

                    //  配列の中から再生中のエピソードIDが一致するものを探す
                    int prev_id = -2;
                    // Finds the list index of the loaded episode by id; -2 remains if no entry
                    // matches.
                    for(int i = 0; i < Common.episodeList.episode_list.Length; i++){
                        if(Common.episodeList.episode_list[i].id == sound.save_listId){
                            prev_id = i;
                            break;
                        }
                    }

                    //  プロローグの対策
                    if(sound.save_listId == 0) {
                        // List id 0 is treated as the prologue: prev_id -1 makes prev_id+1 select
                        // element 0.
                        Debug.Log("プロローグのデータなのでエピソードリストの先頭要素(一番古い話)を設定します");
                        //プロローグならば最初の配列番号（最初の要素=リストで一番古い話のデータ）を参照する
                        prev_id = -1;
                    }

                    // Worked cases with a list of 3: prev_id 2 is the last element, so the
                    // newest-episode notice is queued. prev_id 1 selects element 2, which is also
                    // the newest, so fNewEpisode is set. prev_id -1 selects element 0. With an
                    // empty list and the prologue, Length-1 and prev_id are both -1, so the
                    // newest-episode branch is taken.
                    if(prev_id >= -1) {
                        //  再生してる話が最新話かどうか？
                        if(Common.episodeList.episode_list.Length - 1 == prev_id)
                        {
                            Debug.Log("このエピソードが最新話");
                            sound.fNewEpisode = true;
                            dialogMesId = Common.SELFEPISODEISNEW;
                            step = STEP.DIALOG;   //ダイアログ表示
                        }else{
                            Debug.Log("このエピソードは最新話ではない");
                            sound.fNewEpisode = false;
                            if(Common.episodeList.episode_list.Length - 1 == prev_id + 1)
                            {
                                Debug.Log("次の話が最新話");
                                sound.fNewEpisode = true;
                            }                        
                            // fContinue is cleared so that INIT in the reloaded scene starts the
                            // selected episode from 0.
                            sound.fContinue = false;
                            sound.save_listId = Common.episodeList.episode_list[prev_id + 1].id;
	                        sound.save_type = Common.episodeList.episode_list[prev_id + 1].type;
                            sound.save_acbFileName = Common.episodeList.episode_list[prev_id + 1].voice_file;
                            sound.save_title = Common.episodeList.episode_list[prev_id + 1].title;

			                //  ボイスファイルがローカルに無ければダウンロード処理へ飛ぶ
			                if(!System.IO.File.Exists(System.IO.Path.Combine(Application.persistentDataPath,Common.episodeList.episode_list[prev_id + 1].voice_file))) {
				                // Without a local voice file the full episode file list is
				                // fetched; otherwise only the update check runs.
				                step = STEP.API_GETEPISODE;
			                }else {
                                //ボイスファイルはあるが、構成ファイルが漏れてるかもしれないから念のため
				                step = STEP.API_EPIUPDATECHECK;
                            }
                        } 
                    }else {//  一致するエピソードが見つからない場合
                        dialogMesId = Common.SELFEPISODEISPUBLISHEND;
                        step = STEP.DIALOG;   //ダイアログ表示
                    }

		        }else if(http.State == HttpRequestManager.ERROR) {
                    if(http.ErrorCode == HttpRequestManager.MAINTENANCE){
                        dialogMesId = Common.SERVERMAINTENANCE;
	                    step = STEP.DIALOG;
                    }else{
                        //	エラー
                        dialogMesId = Common.EPILISTERROR;
	                    step = STEP.DIALOG;
                    }
		        }
		    }
            break;
        //  再生したい話のデータを取得する
        case STEP.API_GETEPISODE:
		        http.ShowIndicator();
                // save_listId now holds the id of the episode that was just selected.
                StartCoroutine(http.ProcessGetEpisode(sound.save_listId));   //引数で過去のデータを指定する
                step = STEP.API_GETEPISODE_;
                break;
        case STEP.API_GETEPISODE_:
		    if(http.ProcEnd) {
	  		    //	通信完了
                if(http.State == HttpRequestManager.FINISH) {
			        Debug.Log(http.ResponseText);

                    //	サーバからのレスポンス解析
			        ResponseEpisode data = JsonUtility.FromJson<ResponseEpisode>(http.ResponseText);

                    //  取得開始
                    Debug.Log(data.episode_file);
                    for(int i = 0; i < data.episode_file.Length ; i = i + 1)
                    {
                                // Each URL is queued with Loading.AddDownloadUrl before the scene
                                // reloads through Loading.
                                Loading.AddDownloadUrl(data.episode_file[i]);
                        Debug.Log("ダウンロード追加：" + data.episode_file[i]);
                    }
                
                    //  進行状況保存
                    for( int i = 0; i < Common.DB_SAVEDATAMAX; i ++) //  1〜9しかDBに登録されていないのでその数まで
                    {
                        ComepUserData tmpDB;
                        // Database rows 1 to DB_SAVEDATAMAX are read by key. Each used row saved
                        // for this episode id gets save_time set to THISEPISODE_UPDATED.
                        tmpDB = dbTable.SelectFromPrimaryKey(i+1);
                        if(tmpDB.initial == false && tmpDB.save_listId == sound.save_listId)
                        {
                            tmpDB.save_time = Common.THISEPISODE_UPDATED;
                            dbTable.Update(tmpDB);
                        }
                    }

			        // Fade out first, because ENTERAGAIN waits for the fade before reloading.
			        Wipe.FadeOut();
                    step = STEP.ENTERAGAIN;

                }else if(http.State == HttpRequestManager.ERROR) {
                    if(http.ErrorCode == HttpRequestManager.MAINTENANCE){
                        dialogMesId = Common.SERVERMAINTENANCE;
	                    step = STEP.DIALOG;
                    }else{
			        //	エラー
                        dialogMesId = Common.EPIERROR;
	                    step = STEP.DIALOG;
                    }
		        }
		    }
		    break;
        //  更新ファイルのチェック処理
        case STEP.API_EPIUPDATECHECK:
		    http.ShowIndicator();
            StartCoroutine(http.ProcessCheckUpdateEpisode(sound.save_listId));  //引数でファイルの差分を指定する
            step = STEP.API_EPIUPDATECHECK_;
            break;
        case STEP.API_EPIUPDATECHECK_:
            if(http.ProcEnd) {
	  		    //	通信完了
                if(http.State == HttpRequestManager.FINISH) {
			        Debug.Log(http.ResponseText);

                    //	サーバからのレスポンス解析
			        ResponseUpdateFile data = JsonUtility.FromJson<ResponseUpdateFile>(http.ResponseText);

                    //  必要な更新ファイルがあれば取得する
                    Debug.Log(data.update_file);
			        // With no update files nothing is queued, and the scene still reloads the same
			        // way.
			        if(data.update_file.Length > 0) {
                        //  取得開始
                        for(int i = 0; i < data.update_file.Length ; i = i + 1)
                        {
                                    Loading.AddDownloadUrl(data.update_file[i]);
                            Debug.Log("ダウンロード追加：" + data.update_file[i]);
                        }

                        //  進行状況保存
                        for( int i = 0; i < Common.DB_SAVEDATAMAX; i ++) //  1〜9しかDBに登録されていないのでその数まで
                        {
                            ComepUserData tmpDB;
                            tmpDB = dbTable.SelectFromPrimaryKey(i+1);
                            if(tmpDB.initial == false && tmpDB.save_listId == sound.save_listId)
                            {
                                tmpDB.save_time = Common.THISEPISODE_UPDATED;
                                dbTable.Update(tmpDB);
                            }
                        }

			        }else {
                        //  必要な更新ファイルが無ければ何もせず再生開始する
			        }

                    //  再生開始
			        Wipe.FadeOut();
                    step = STEP.ENTERAGAIN;  

                }else if(http.State == HttpRequestManager.ERROR) {
                    if(http.ErrorCode == HttpRequestManager.MAINTENANCE){
                        dialogMesId = Common.SERVERMAINTENANCE;
	                    step = STEP.DIALOG;
                    }else{
			        //	エラー
                        dialogMesId = Common.EPIUPDATECHECKERROR;
	                    step = STEP.DIALOG;
                    }
		        }
		    }
            break;
        //  システムダイアログ 選択肢
        case STEP.DIALOG:
            // The first switch sets the button labels and the second shows the dialog. An id that
            // matches none of the cases gets no dialog, and the state still moves to DIALOG_.
            Debug.Log(Common.dialogMes[dialogMesId]);
            switch(dialogMesId) {
            case Common.IAPINFOERROR:
            case Common.EPILISTERROR:
            case Common.EPIERROR:
            case Common.EPIUPDATECHECKERROR:
                DialogManager.Instance.SetLabel("はい","トップへ","");
                break;
            case Common.EXPIRATIONERROR:         //  非会員が次へボタン押下 飛ぶ先＝設定画面
            case Common.PROMPTSUBSCRIBER:        //  非会員で選択肢ボタンが現れた 飛ぶ先＝設定画面
                DialogManager.Instance.SetLabel("設定へ","トップへ","");
                break;
            case Common.SELFEPISODEISPUBLISHEND:
            case Common.SERVERMAINTENANCE:
                DialogManager.Instance.SetLabel("","","トップへ");
                break;
            case Common.SELFEPISODEISNEW:
                DialogManager.Instance.SetLabel("","","閉じる");
                break;
            }

            switch(dialogMesId) {
            case Common.IAPINFOERROR: //  リトライの2択
            case Common.EPILISTERROR: //  リトライの2択
            case Common.EPIERROR: //  リトライの2択
            case Common.EPIUPDATECHECKERROR: //  リトライの2択
            case Common.EXPIRATIONERROR: //  非会員が次へボタン
            case Common.PROMPTSUBSCRIBER://  非会員専用選択肢選んだ
                //ダイアログ表示
                DialogManager.Instance.ShowSelectDialog(Common.dialogMes[dialogMesId],(bool result) => 
                {
                    Debug.Log(result);
                    //  submit選択時の処理
                    if(result) 
                    {
                        se.PlaySeCommon((int)Common.SOUND.YESNO, (int)Common.SOUNDYN.YES);
                        switch(dialogMesId)
                        {
                        // Retry: each error id goes back to the request step that failed.
                        case Common.IAPINFOERROR: //    「はい」→ ＡＰＩ情報取得をリトライ
                            step = STEP.API_USERIAPINFO;
                            break;
                        case Common.EPILISTERROR: //    「はい」→ エピソードリストのＡＰＩをリトライ
                            step = STEP.API_GETEPISODELIST;
                            break;
                        case Common.EPIUPDATECHECKERROR: //    「はい」更新ファイルリストを確認しリトライ
                            step = STEP.API_EPIUPDATECHECK;
                            break;
                        case Common.EPIERROR: //    「はい」もう一度通信してみる
                            step = STEP.API_GETEPISODE;
                            break;        
                        case Common.EXPIRATIONERROR: //    「設定へ」設定画面（非会員）へ
                        case Common.PROMPTSUBSCRIBER://    「設定へ」設定画面（非会員）へ
                            // fContinue is set so that a later INIT in this scene takes the resume
                            // path.
                            offAdBanner();
                            sound.Stop();
                            sound.fContinue = true;
            	            Wipe.FadeOut();
                            step = STEP.NEXT_CONFIG;
                            break;
                        }
                    }
                    //  cancel選択時の処理
                    else 
                    {
                        se.PlaySeCommon((int)Common.SOUND.YESNO, (int)Common.SOUNDYN.NO);
                        switch(dialogMesId)
                        {
                        case Common.IAPINFOERROR: //   「トップへ」
                        case Common.EPILISTERROR: //   「トップへ」
                        case Common.EPIERROR: //   「トップへ」
                        case Common.EPIUPDATECHECKERROR: //   「トップへ」
                            // On the next-story path, the top screen is reached through a fade; on
                            // a direct entry the Loading scene is loaded at once.
                            if(branchProc) {              
                                offAdBanner();
                                Screen.sleepTimeout = SleepTimeout.SystemSetting;
		                        Wipe.FadeOut();
			                    step = STEP.NEXT_TOP;
                            }else {//ショートカットからの起動
                                http.HideIndicator();
		                        Loading.SetLevelName("Top", false);
	                            UnityEngine.SceneManagement.SceneManager.LoadScene("Loading");
                            }
                            break;

                        case Common.EXPIRATIONERROR: //   「トップへ」
                        case Common.PROMPTSUBSCRIBER://   「トップへ」
                            sound.Stop();
                            offAdBanner();
		                    Wipe.FadeOut();
                            step = STEP.NEXT_TOP;
                            break;
                        }
                        // Runs after every cancel, whichever case matched.
                        sound.Stop();
                    }
                });
                break;

            case Common.SELFEPISODEISNEW://  最新話を再生中
            case Common.SELFEPISODEISPUBLISHEND://  次の話が見つからない
            case Common.SERVERMAINTENANCE://  通信できなかった
                //ダイアログ表示
                DialogManager.Instance.ShowSubmitDialog(Common.dialogMes[dialogMesId],(bool result) => 
                {
                    se.PlaySeCommon((int)Common.SOUND.YESNO, (int)Common.SOUNDYN.YES);
                    switch(dialogMesId)
                    {
                    case Common.SELFEPISODEISPUBLISHEND://    「トップへ」
                        offAdBanner();
                        sound.Stop();
		                Wipe.FadeOut();
                        step = STEP.NEXT_TOP;
                        break;
                    case Common.SELFEPISODEISNEW://    「閉じる」
                        //  ガード解除
                        touchGuard.SetActive(false);
                        // Closing the newest-episode notice lifts the guard and returns to MAIN;
                        // audio resumes only when both status checks pass.
                        if(sound.GetPlayStatus() == 2 && Common.player_st == Common.PLAYERST_PLAYING) {
                            Screen.sleepTimeout = SleepTimeout.NeverSleep;
		                    sound.Resume();
                        }
                        http.HideIndicator();
                        step = STEP.MAIN;
                        break;
                    case Common.SERVERMAINTENANCE://    「トップへ」通信失敗
                        // Same split as the cancel case: fade out when branchProc is set,
                        // otherwise load the Loading scene at once.
                        if(branchProc) {
                            Screen.sleepTimeout = SleepTimeout.SystemSetting;
                            offAdBanner();
                            sound.Stop();
		                    Wipe.FadeOut();
			                step = STEP.NEXT_TOP;
                        }else {
                            http.HideIndicator();
		                    Loading.SetLevelName("Top", false);
	                        UnityEngine.SceneManagement.SceneManager.LoadScene("Loading");
                        }
                        break;
                    }
                });
                break;
            }
            // Parks until the dialog callback sets another step.
            step = STEP.DIALOG_;
            break;
        case STEP.DIALOG_:
            break;
        }
    }

    /// <summary>
    /// アプリ終了を認識
    /// </summary>
    private void OnApplicationQuit()
    {
        Debug.Log("アプリケーション終了検知");

        // Saves only when the player status is not Stop, or when playback stopped at an unanswered
        // choice.
        if(sound.GetStatus() != CriAtomExPlayer.Status.Stop || silentMode) {
            Debug.Log("データセーブします");
            //  プレイヤー情報セーブ
            setPData();
            //  プレイヤー情報をユーザーＤＢへ
            sound.save_blockStart = true;

            // save_blockStart defaults to true, so the resume starts at the block start. When
            // GetPlayStatus() returns 2, it follows playendf instead.
            if(sound.GetPlayStatus() == 2) {
                sound.save_blockStart = playendf ? true : false;  //  sound.GetDBSaveData()でplayendfを見るのをやめる
            }

            ComepUserData tmpDB;
            tmpDB = sound.GetDBSaveData();
            // Progress always goes to the DB_CONTINUE row.
            tmpDB.id = Common.DB_CONTINUE;
            tmpDB.initial = false;
            tmpDB.DebugPrint();
            dbTable.Update(tmpDB);
        }
    }
    /// <summary>
    /// スリープからの復帰と、アプリの切り替えを認識
    /// </summary>
    private void OnApplicationPause(bool pauseState) {
        if(pauseState)
        {
            Debug.Log("バッググラウンド移行");
            Screen.sleepTimeout = SleepTimeout.SystemSetting;

            // Same save sequence as OnApplicationQuit, run when the app moves to the background.
            if(sound.GetStatus() != CriAtomExPlayer.Status.Stop || silentMode) {
            Debug.Log("データセーブします");
                //  プレイヤー情報セーブ
                setPData();
                //  プレイヤー情報をユーザーＤＢへ
                sound.save_blockStart = true;

                if(sound.GetPlayStatus() == 2) {
                    sound.save_blockStart = playendf ? true : false;  //  sound.GetDBSaveData()でplayendfを見るのをやめる
                }

                ComepUserData tmpDB;
                tmpDB = sound.GetDBSaveData();
                tmpDB.id = Common.DB_CONTINUE;
                tmpDB.initial = false;
                tmpDB.DebugPrint();
                dbTable.Update(tmpDB);
            }
        }else {
            Debug.Log("フォアグラウンド復帰");
            //  再生中のときだけスリープしない
            if(sound.GetPlayStatus() == 1) {
                Screen.sleepTimeout = SleepTimeout.NeverSleep;
            }
        }
    }
	//	戻る
	public void OnClick_BACK() {
        // Input is switched off for the rest of the scene. Progress is saved to the DB_CONTINUE
        // row with fContinue set so that INIT resumes later; then playback stops and BACK waits
        // for the fade.
        se.PlaySeCommon((int)Common.SOUND.YESNO, (int)Common.SOUNDYN.NO);
	    //	操作禁止
	    EventSystem.current.enabled = false;

		//プレイヤー情報セーブ
		setPData();
        //  プレイヤー情報をユーザーＤＢへ
        sound.save_blockStart = playendf ? true : false;  //  sound.GetDBSaveData()でplayendfを見るのをやめる

        sound.fContinue = true;
        ComepUserData tmpDB;
        tmpDB = sound.GetDBSaveData();
        tmpDB.id = Common.DB_CONTINUE;
        tmpDB.initial = false;
        tmpDB.DebugPrint();
        dbTable.Update(tmpDB);

	    sound.Stop();
        offAdBanner();
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
	    Wipe.FadeOut();
		step = STEP.BACK;
	}

	//	メニュー
	public void OnClick_MENU() {
        // Same save sequence as OnClick_BACK, ending in the MENU transition.
        se.PlaySeCommon((int)Common.SOUND.YESNO, (int)Common.SOUNDYN.YES);
	    //	操作禁止
	    EventSystem.current.enabled = false;

		//プレイヤー情報セーブ
		setPData();
        //  プレイヤー情報をユーザーＤＢへ
        sound.save_blockStart = playendf ? true : false;  //  sound.GetDBSaveData()でplayendfを見るのをやめる

        sound.fContinue = true;
        ComepUserData tmpDB;
        tmpDB = sound.GetDBSaveData();
        tmpDB.DebugPrint();
        tmpDB.id = Common.DB_CONTINUE;
        tmpDB.initial = false;
        dbTable.Update(tmpDB);

	    sound.Stop();
        offAdBanner();
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
	    Wipe.FadeOut();
		step = STEP.MENU;
	}

	//	設定
	public void OnClick_CONFIG() {
        // Same save sequence as OnClick_BACK, ending in the settings transition.
        se.PlaySeCommon((int)Common.SOUND.YESNO, (int)Common.SOUNDYN.YES);
	    //	操作禁止
	    EventSystem.current.enabled = false;

		//	プレイヤー情報セーブ
		setPData();
        //  プレイヤー情報をユーザーＤＢへ
        sound.save_blockStart = playendf ? true : false;  //  sound.GetDBSaveData()でplayendfを見るのをやめる

        sound.fContinue = true;
        ComepUserData tmpDB;
        tmpDB = sound.GetDBSaveData();
        tmpDB.id = Common.DB_CONTINUE;
        tmpDB.initial = false;
        tmpDB.DebugPrint();
        dbTable.Update(tmpDB);

	    sound.Stop();
        offAdBanner();
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
	    Wipe.FadeOut();
	    step = STEP.NEXT_CONFIG;
	}

	//	しおり
	public void OnClick_BOOKMARK() {
        se.PlaySeCommon((int)Common.SOUND.YESNO, (int)Common.SOUNDYN.YES);

        // The additive load happens on the next Update, after this method has saved the state and
        // paused playback.
        step = STEP.NEXT_WINBOOKMARK;

        //  バナー非表示
        offAdBanner();

		// プレイヤー情報セーブ
        player_bmType = BOOKMARK_OPEN;
		setPData();

        //  再生中なら一時停止する
        CriAtomExPlayer.Status status  = sound.GetStatus();
        // Pauses only when the player is actually playing and the state is PLAYING. The state
        // becomes PLAYERST_BM_PAUSE, which is kept apart from the button pause.
        if(status == CriAtomExPlayer.Status.Playing && sound.GetPlayStatus() == 1 && Common.player_st == Common.PLAYERST_PLAYING) {
            Screen.sleepTimeout = SleepTimeout.SystemSetting;
            Common.player_st = Common.PLAYERST_BM_PAUSE;
            sound.Pause();
        }
	}

    //  バナー表示非表示用のロック処理
    public void OnClick_LOCK() {
        //  ボタンを押下できなくする
        for (int i = 0; i < disableButton.Length; i++)
        {
            // GetComponent<Button> is used on each entry, so every entry needs a Button.
            Button dButton = disableButton[i].GetComponent<Button>();
            dButton.interactable = false;
        }
        //  背景用Objectを表示してあることがわかるようにする
        for (int i = 0; i < lockScreen.Length; i++)
        {
            lockScreen[i].SetActive(true);
        }
        //  バナー非表示
        lockFlag = true;
        // lockFlag also blocks the Android back key in MAIN.
        offAdBanner();
    }
    //  バナー非表示用のアンロック処理
    public void OnClick_UNLOCK() {
        //  ボタンを押下できるようにする
        for (int i = 0; i < disableButton.Length; i++)
        {
            Button dButton = disableButton[i].GetComponent<Button>();
            dButton.interactable = true;
        }
        //  背景用Objectを非表示にする
        for (int i = 0; i < lockScreen.Length; i++)
        {
            lockScreen[i].SetActive(false);
        }
        //  バナー表示
        lockFlag = false;
        // Lifting the lock shows the banner again, but only for non-subscribers.
        onAdBanner();
    }

	//	お話最初から再生
	public void OnClick_STORYTOP() {
		sound.Stop();
		// Clears all choice progress so that the first choice row is pending again.
		selectNow						= 0;
		selectMode						= false;
		selectAns						= -1;
		selectAnsEnd					= -1;
		nowBlock						= 0;
		silentMode						= false;
		tmp_save_time					= -1;

		//	選択肢の非表示
		for(int i = 0; i < choices.Length; i++) {
			choices[i].SetActive(false);
		}
		selectBtnMode					= false;
		choiceBg.SetActive(false);

		// Restarts the cue from time 0; the block history is left as it is.
		sound.SetStartTime(0);
		sound.Play();
	}


    //  次を続けて聞く
    public void OnClick_NEXTSTORY() {
        // Progress is written with fContinue cleared, so the current episode is not resumed on
        // re-entry. branchProc makes the subscription result lead on to the episode-list request.
        sound.Pause();
        Screen.sleepTimeout = SleepTimeout.SystemSetting;

		// プレイヤー情報セーブ
		setPData();

        //  プレイヤー情報をユーザーＤＢへ
        sound.save_blockStart = playendf ? true : false;  //  sound.GetDBSaveData()でplayendfを見るのをやめる

        sound.fContinue = false;
        ComepUserData tmpDB;
        tmpDB = sound.GetDBSaveData();
        tmpDB.id = Common.DB_CONTINUE;
        tmpDB.initial = false;
        tmpDB.DebugPrint();
        dbTable.Update(tmpDB);

        //  ガード開始
        touchGuard.SetActive(true);

        branchProc = true;

        //次APIへ
	    step = STEP.API_USERIAPINFO;
    }
    //  プレイ
    public void OnClick_PLAY() {
        Debug.Log("再生");
        if(playendf) {
            playendf = false;
        }

        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        // Marks the player as playing; OnClick_BOOKMARK and the newest-episode notice check this
        // value.
        Common.player_st = Common.PLAYERST_PLAYING;
        sound.Resume();

        //  ボタン変更
        playStop[0].SetActive(false);
        // Swaps the button pair so that index 1 shows while playing.
        playStop[1].SetActive(true);

        //  触って良いボタン表示
        for(int i = 0; i < grayButton.Length; i++) {
            grayButton[i].SetActive(false);
        }
    }
    //  ストップ
    public void OnClick_STOP() {
        Debug.Log("停止");
        Screen.sleepTimeout = SleepTimeout.SystemSetting;

        Common.player_st = Common.PLAYERST_BTN_PAUSE;
        sound.Pause();

        //  ボタン変更
        playStop[0].SetActive(true);
        playStop[1].SetActive(false);

        //  触れなくするボタン表示
        for(int i = 0; i < grayButton.Length; i++) {
            grayButton[i].SetActive(true);
        }
    }

	// 次へ
	public void OnClick_NEXTBLOCK() {
		Debug.Log("OnClick_NextBlock:");
		// Next is refused while the current block is any choice row.
		for(int i = 0; i < selectCnt; i++) {
				if(selectNo[i] == nowBlock) {
				//	選択肢にいるので次はない
				return;
			}
		}

		sound.Stop();

		// The next block comes from the history; -1 falls back to restarting the current block.
		int			next_block	=	hisNo[nowBlock,1];
		if(next_block == -1) {
			next_block = nowBlock;
		}

        System.TimeSpan st  =  System.TimeSpan.Parse(userData[next_block][0]);
		sound.SetStartTime((long)st.TotalMilliseconds);
		sound.Play();

		Debug.Log("OnClick_NEXTBLOCK: next_block = " + next_block);
	}

	//	前へ
	public void OnClick_PREVBLOCK() {
		Debug.Log("OnClick_PREVBLOCK:");
		sound.Stop();

		// Time is read after stopping, and PREV_TIME (500 ms) decides. With the block starting at
		// 00:01:00, playTime 60800 restarts this block, while 60300 goes to the previous one.
		long		playTime = sound.GetTime();
        System.TimeSpan st  =  System.TimeSpan.Parse(userData[nowBlock][0]);

		if(playTime - st.TotalMilliseconds >= PREV_TIME) {
			//	現在ブロックの先頭に戻せる場合
			sound.SetStartTime((long)st.TotalMilliseconds);
		} else {
			//	前のブロックへ戻る
			int			prev_block	=	hisNo[nowBlock,0];
			// With no recorded previous block, the current block restarts.
			if(prev_block == -1) {
				prev_block = nowBlock;
			}

			//	前に戻った先が選択肢の場合はそこがNOWのはず
			for(int i = 0; i < selectCnt; i++) {
				// Landing on a choice row makes it the pending choice again; if several entries
				// match, the last index wins.
				if(selectNo[i] == prev_block) {
					selectMode						= false;
					selectNow						= i;
				}
			}

			System.TimeSpan st2  =  System.TimeSpan.Parse(userData[prev_block][0]);
			sound.SetStartTime((long)st2.TotalMilliseconds);

			Debug.Log("OnClick_PREVBLOCK: next_block = " + prev_block);

			// Landing on a SelectA or SelectB block re-arms the end jump: selectMode is set and
			// that block becomes selectAnsEnd, so MAIN jumps at its end.
			if(prev_block >= 0) {
				if(userData[prev_block][3].Equals("SelectA")) {
					selectMode	= true;
					selectAnsEnd		= prev_block;
				}
				else if(userData[prev_block][3].Equals("SelectB")) {
					selectMode	= true;
					selectAnsEnd		= prev_block;
				}
			}
		}
		sound.Play();
	}

	//	選択肢
	public void OnClick_CHOICE(int no) {
        se.PlaySeCommon((int)Common.SOUND.YESNO, (int)Common.SOUNDYN.YES);
	    //	選択肢を選んだ結果
	    selectAns = no;
		Debug.Log("OnClickSEL:" + no);

		string	jump = "SelectA";
		// Answer 1 picks the SelectB side; any other value is treated as SelectA.
		if(no == 1) jump = "SelectB";		//	2個の場合は後ろを開始とする

		//	選んだ側の終わりから続くブロックへ前ブロックの履歴を残す
		for(int i = selectNo[selectNow]; i < dataCnt; i++) {
			if(userData[i][3].Equals(jump)) {
				for(int k = i + 1; k < dataCnt; k++) {
			        System.TimeSpan st1  =  System.TimeSpan.Parse(userData[i][2]);
			        System.TimeSpan st2  =  System.TimeSpan.Parse(userData[k][0]);

					if(st1.TotalMilliseconds == st2.TotalMilliseconds) {
						hisNo[k,0] = i;
						break;
					}
				}
			}
		}
		//	飛び先の履歴残し
		for(int i = 0; i < dataCnt; i++) {
			// The choice row's next link is set to the block starting at the chosen branch's time.
			System.TimeSpan st1  =  System.TimeSpan.Parse(userData[i][0]);
			System.TimeSpan st2  =  System.TimeSpan.Parse(selectData[selectNow][(no * 2) + 1]);

			if(st1.TotalMilliseconds == st2.TotalMilliseconds) {
				hisNo[selectNo[selectNow],1] = i;
				break;
			}
		}

		silentMode						= false;
		tmp_save_time					= -1;

		//	選択肢の非表示
		for(int i = 0; i < choices.Length; i++) {
			choices[i].SetActive(false);
		}
		selectBtnMode					= false;
		choiceBg.SetActive(false);

		//	無効ボタンがあったら回復させる
		string[]	buttonNames = new string[] { "Button_storytop" ,"Button_prevblock", "Button_nextblock" , "Button_nextstory" };
		// Only entries whose GameObject name is in this list are re-enabled.
		for(int i = 0; i < disableButton.Length; i++) {
			if (Array.IndexOf (buttonNames, disableButton[i].gameObject.name) != -1) {
				Button bt = disableButton[i].GetComponent<Button>();
				bt.interactable = true;
			}
		}

		// Playback restarts at the chosen branch's start time from selectData slot no*2+1.
		sound.Stop();
        onAdBanner();

        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        System.TimeSpan st3  =  System.TimeSpan.Parse(selectData[selectNow][(no * 2) + 1]);
		sound.SetStartTime((long)st3.TotalMilliseconds);
		sound.Play();

	}


	//	====================================================
	//  初期化
	private void initUserData()
	{
		//	ユーザーデータ構造体
		CriAtomEx.CueInfo info;
		info = new CriAtomEx.CueInfo();
		// The user data of cue index 0 holds the timeline text.
		bool flag = sound.GetCueInfo(0, out info);
		Debug.Log("OnClickTest:flag = " + flag);			//	キュー情報取得可否
		Debug.Log("OnClickTest:info = " + info.userData);

		string	strData;
		int		i;

		strData = info.userData;

		//	ユーザーデータ内は後ろに終了を表すデータが入っている
		int				enData = 0;
		string[]		lines = strData.Split('\n');
		// Scans back from the last line for the first line containing End or end. dataCnt becomes
		// its index plus one, so that line counts and any lines after it are dropped; without such
		// a line, dataCnt is 0.
		for(i = lines.Length - 1; i >= 0; i--) {
			if(lines[i].IndexOf("End") != -1 || lines[i].IndexOf("end") != -1) {
				enData = i + 1;
				break;
			}
		}

		dataCnt							= enData;
		userData						= new string[dataCnt][];
		selectCnt						= 0;
		// Choice storage has a fixed capacity of 10.
		selectData						= new string[10][];
		selectNo						= new int[10];

		//	履歴作成
		hisCnt							= dataCnt;
		// History gets one pair of links per counted line, and createHistory fills them.
		hisNo							= new int[hisCnt,2];

		int		dataNo					= 0;

		for(i = 0; i < dataCnt; i++) {
			// Only lines containing a comma become rows, stored in order in userData.
			if(lines[i].IndexOf(',') != -1) {
				userData[dataNo]		= lines[i].Split(',');
				// Example: a tag Select(Left;00:01:00;Right;00:02:00) becomes {Left, 00:01:00,
				// Right, 00:02:00}, and the row index goes into selectNo.
				if(userData[dataNo][3].IndexOf("Select(") > -1) {
					string	tmp = userData[dataNo][3].Replace("Select(",string.Empty);
					tmp = tmp.Replace(")",string.Empty);
					selectData[selectCnt]	= tmp.Split(';');
					selectNo[selectCnt]		= dataNo;
					selectCnt++;
				}

				dataNo++;
			}
		}

		// Choice and position state start fresh; on the resume path getPData then replaces them.
		selectNow						= 0;
		selectMode						= false;
		selectBtnMode					= false;
		selectAns						= -1;
		selectAnsEnd					= -1;
		nowBlock						= 0;

		playendf						= false;
		silentMode						= false;
		tmp_save_time					= -1;
        // Clears any bookmark state left in the static field.
        player_bmType                   = BOOKMARK_NONE;

		string 	 PrevScene				= Loading.GetPrevLevelName();
		Debug.Log("Player : prevScene = " + PrevScene);
	}
    //  ブロック間の前後関係（履歴）を作る
	private void createHistory()
	{
		// Previous is the first row whose jump time (column 2) equals this row's start; next is
		// the first row whose start equals this row's jump time. Matching uses the exact time
		// strings, unlike OnClick_CHOICE, which compares parsed milliseconds.
		for(int i = 0; i < hisCnt; i++) {
			for(int j = 0; j < 2; j++) {
				hisNo[i,j] = -1;
			}

			for(int k = 0; k < 2; k++) {

				if(k == 0) {
					for(int m = 0; m < hisCnt; m++) {
                        //このブロックの開始時刻==他ブロックの飛び先時刻なら前のブロックとする
						if(userData[i][0].Equals(userData[m][2])) {
							hisNo[i,k] = m;
							break;
						}
					}
				} else if(k == 1) {
					for(int m = 0; m < hisCnt; m++) {
                        //このブロックの飛び先時刻==他ブロックの開始時刻なら次のブロックとする
						if(userData[i][2].Equals(userData[m][0])) {
							hisNo[i,k] = m;
							break;
						}
					}
				}
			}
		}

		//	選択肢の初めと終わりを結んでおく
		for(int i = 0; i < selectCnt; i++) {
			// Blocks that start at either branch time of a choice get the choice row as previous,
			// replacing any link found above.
			for(int j = 0; j < hisCnt; j++) {
				if(selectData[i][1].Equals(userData[j][0])) {
					hisNo[j,0] = selectNo[i];
				} else if(selectData[i][3].Equals(userData[j][0])) {
					hisNo[j,0] = selectNo[i];
				}
			}
		}
	}
	//	プレイヤー状態保存
	private void setPData() {
		long	times = sound.GetTime();

		sound.save_silentMode = silentMode;
		// When stopped at a choice, the time captured at that stop is saved, because the player
		// itself is already stopped.
		if(silentMode) {
			times = tmp_save_time;
		}

		sound.save_time= times;
		sound.save_hisCnt = hisCnt;

		// The history is copied element by element into a newly allocated array on the SoundPlayer
		// singleton.
		sound.save_hisNo = new int[sound.save_hisCnt, 2];
		for(int i = 0; i < sound.save_hisCnt; i++) {
			for(int j = 0; j < 2; j++) {
				sound.save_hisNo[i,j] = hisNo[i,j];
			}
		}
		sound.save_selectNow = selectNow;
		sound.save_selectBtnMode = selectBtnMode;
		sound.save_selectMode = selectMode;
		sound.save_selectAns= selectAns;
		sound.save_selectAnsEnd= selectAnsEnd;
		sound.save_playendf = playendf;
	}
	//	プレイヤー状態復帰
	private void getPData() {
		// Needs hisNo already allocated by initUserData with at least save_hisCnt rows.
		hisCnt = sound.save_hisCnt;
		for(int i = 0; i < hisCnt; i++) {
			for(int j = 0; j < 2; j++) {
				hisNo[i,j] = sound.save_hisNo[i,j];
			}
		}
	
		//	時間位置から現在のブロック番号復帰
		long	times = sound.save_time;
		// Same containment rule as MAIN; if no row contains the saved time, nowBlock keeps the 0
		// set by initUserData.
		for(int i = 0; i < userData.Length; i++) {
		    System.TimeSpan st  =  System.TimeSpan.Parse(userData[i][0]);
		    System.TimeSpan et  =  System.TimeSpan.Parse(userData[i][1]);
		    if(st.TotalMilliseconds < times && times <= et.TotalMilliseconds) {
		    	nowBlock = i;
		    	break;
			}
		}

		selectNow = sound.save_selectNow;
		selectBtnMode = sound.save_selectBtnMode;
		selectMode = sound.save_selectMode;
		selectAns= sound.save_selectAns;
		selectAnsEnd= sound.save_selectAnsEnd;
		playendf = sound.save_playendf;

		silentMode= sound.save_silentMode;
    }

    //  バナー広告表示処理
    private void onAdBanner() {
        // Only non-subscribers see the banner, unless the debug flag is set; the same test guards
        // hiding it.
        if(!Common.SUBSCRIBERDEBUGFLAG && UserData.Subscriber == "NO"){
            nendBanner.Show();
        }
    }
    //  バナー広告非表示処理
    private void offAdBanner() {
        if(!Common.SUBSCRIBERDEBUGFLAG && UserData.Subscriber == "NO"){
            nendBanner.Hide();
        }
    }

	//	====================

	private IEnumerator DelayFrameMethod(int delayFrameCount, Action action)
	{
		// Waits each frame until pb reports Removed, then waits delayFrameCount more frames before
		// running action; a count of 0 runs it on the first frame after removal.
		while(pb.GetStatus() != CriAtomExPlayback.Status.Removed) {
			Debug.Log(pb.GetStatus());
			yield return null;
		}
		for (var i = 0; i < delayFrameCount; ++i)
		{
		  yield return null;
		}
		action();
	}
	private IEnumerator DelayTimeMethod(float delayTime, Action action)
	{
		// Same wait for pb, then a delay of delayTime seconds of scaled game time before running
		// action.
		while(pb.GetStatus() != CriAtomExPlayback.Status.Removed) {
			Debug.Log(pb.GetStatus());
			yield return null;
		}
		  yield return new WaitForSeconds(delayTime);
		action();
	}
	private void Urgedmember() {
        // The current common voice is stopped first so that the character voice does not overlap
        // it.
        voice.StopVoiceCommon();
		voice.PlayVoiceCommon(VoiceManager.ACB_CHARACTERVOICE, VoiceManager.CHAR_URGEDMEMBER);
  	}
}
