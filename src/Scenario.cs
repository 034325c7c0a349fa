/*
 * Runs the episode-list screen as a state machine that Update advances one step per frame, driven
 * by the private step field. A first pass fetches the subscription status, then the episode list,
 * queues missing thumbnails for the Loading scene, builds one button per older episode and waits
 * in MAIN. Tapping an episode sets branchProc and re-runs the fetches: the fresh list is compared
 * with the cached one, and the episode audio is then queued for download, checked for updates or
 * the screen is reloaded. Each network step starts a coroutine on the shared HttpRequestManager
 * and polls its ProcEnd, State and ResponseText on later frames. Errors route through DIALOG,
 * whose callbacks assign the next step.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using NendUnityPlugin.AD;
using UnityEngine.SceneManagement;


/// <summary>
/// Because step starts at its default value, INIT, the first Update begins the network sequence;
/// Start only has to cache the singletons and components that later steps use.
/// </summary>
public class Scenario : MonoBehaviour
{				
	/// <summary>
	/// Cleared by OnClick_UP and set again when the UP scroll reaches zero; only the three episode
	/// handlers check it, so MENU and CONFIG still respond during the scroll.
	/// </summary>
	private bool touchable = true;
	
	/// <summary>
	/// Active while a fetch or transition is running, presumably to block taps; it is hidden again
	/// on entering MAIN.
	/// </summary>
	public GameObject touchGuard;	
	
	public GameObject epList;
	public GameObject scrollView;
	
	public NendAdBanner nendBanner;
	
	private RectTransform epListRectTransform ;
	private ScrollRect scrollViewRect;
	
	/// <summary>
	/// Used in INIT_LIST_ to offset the list position by its height minus one button.
	/// </summary>
	const float EPBUTTON_HEIGHT = 112f;
	
	public GameObject newEpiRecord;
	
	/// <summary>
	/// Set by Instantiate_EpisodeButton from the last list element and copied into scenarioNo and
	/// epiListArrayNo by OnClick_NEWEPISODE.
	/// </summary>
	private int newEpiNo;
	private int newEpiArrayNo;
	

	private int scenarioNo;
	/// <summary>
	/// Index into Common.episodeList.episode_list that API_GETEPISODELIST_ reads when branchProc is
	/// true, so it must be valid for the freshly fetched list.
	/// </summary>
	private int epiListArrayNo;
	
	SeManager se;
	VoiceManager voice;
	SoundPlayer sound;
	HttpRequestManager http;
	ComepUserTable dbTable;

	/// <summary>
	/// Chooses both the labels and the callback branch in DIALOG; the callbacks read it when the
	/// user answers, not when the dialog opens.
	/// </summary>
	private int dialogMesId;

	/// <summary>
	/// False during the first load of the screen and true once an episode has been chosen. It
	/// decides whether the fetched list is compared and played or simply displayed, which labels
	/// error dialogs get, and where "No" leads.
	/// </summary>
	private bool branchProc;

	private STEP step;

	
    /// <summary>
    /// Each request state X is paired with X_, which is entered on the next frame and polls until
    /// the coroutine reports ProcEnd.
    /// </summary>
    enum STEP
    {
        INIT,
		API_USERIAPINFO,
		API_USERIAPINFO_,
		API_GETEPISODELIST,
		API_GETEPISODELIST_,
        API_GETEPISODE,
        API_GETEPISODE_,
        API_EPIUPDATECHECK,
        API_EPIUPDATECHECK_,

		DIALOG,
		DIALOG_,
		
		INIT_LIST,
		INIT_LIST_,
		
		MAIN,
		
		UP,

		NEXT_MENU,
		NEXT_CONFIG,
        NEXT_PLAYER,
		NEXT_TOP,
		
		ENTERAGAIN,
    }	

    void Start()
    {
		// Set again here because a fresh scene instance must accept taps even if the field
		// initializer were changed.
		touchable = true;

        se = SingletonMonoBehaviour<SeManager>.Instance;
        voice = SingletonMonoBehaviour<VoiceManager>.Instance;
        sound = SingletonMonoBehaviour<SoundPlayer>.Instance;
		http = SingletonMonoBehaviour<HttpRequestManager>.Instance;
		dbTable = MyDatabase.Instance.GetComepUserTable();	
		
		epListRectTransform = epList.GetComponent<RectTransform>();
		scrollViewRect = scrollView.GetComponent<ScrollRect>();
		
		touchGuard.SetActive(true);		
    }

	
	// Update is called once per frame
    void Update()
    {
		// Any step that finds no match, such as DIALOG_, does nothing, so the machine simply idles
		// until a callback or button changes step.
		switch(step)
		{
			case STEP.INIT:
			{
				branchProc = false;
					
				step = STEP.API_USERIAPINFO;
				
				break;
			}
			case STEP.API_USERIAPINFO:
			{
				http.ShowIndicator();
				// The coroutine only starts here; its result is read in API_USERIAPINFO_ on later
				// frames.
				StartCoroutine(http.ProcessGetIAPInfo());
				
				step = STEP.API_USERIAPINFO_;
				
				break;
			}
			case STEP.API_USERIAPINFO_:
			{				
				//通信終了
				if(http.ProcEnd)
				{
					if(http.State == 2)
					{
						Debug.Log(http.ResponseText);

						ResponseSubscribe data = JsonUtility.FromJson<ResponseSubscribe>(http.ResponseText);
						
						// The status is stored as the strings "YES" or "NO", which every other
						// check in this class compares against.
						UserData.Subscriber = data.user_status.subscribe ? "YES" : "NO" ;
						UserData.Save();
						
						//リストの更新チェック処理へ移動している導線だったら。
						if(branchProc)
						{
							//購読していないなら警告
							if(UserData.Subscriber == "NO" && Common.SUBSCRIBERDEBUGFLAG == false)
							{
								dialogMesId = 8;
								step = STEP.DIALOG;
							}
							else
							{
								step = STEP.API_GETEPISODELIST;
							}
						}
						else
						{
							step = STEP.API_GETEPISODELIST;
						}
						
					}
					else if(http.State == -1)
					{
						// Error code 4 selects dialog 15 and any other code selects dialog 2.
						if (http.ErrorCode == 4)
						{
							dialogMesId = 15;
							step = STEP.DIALOG;						
						}
						else
						{
							dialogMesId = 2;
							step = STEP.DIALOG;
						}
					}
				}
				break;
			}
			case STEP.API_GETEPISODELIST:
			{
				http.ShowIndicator();
				StartCoroutine(http.ProcessGetEpisodeList());
				
				step = STEP.API_GETEPISODELIST_;
				
				break;
			}
			case STEP.API_GETEPISODELIST_:
			{				
				//通信終了
				if(http.ProcEnd)
				{
					if(http.State == HttpRequestManager.FINISH)
					{
						Debug.Log(http.ResponseText);


						//比較取っておく
						ResponseEpisodeList lastEpisodeList = Common.episodeList;
						Common.episodeList = JsonUtility.FromJson<ResponseEpisodeList>(http.ResponseText);


						//もし、リストの更新チェック処理へ移動していたら
						if(branchProc)
						{
							//リストの更新チェック処理へ移動している導線だったら。							
							bool listIsSame = Common.ComparisonEpisodeList(lastEpisodeList, Common.episodeList);		
							
							// An unchanged list means epiListArrayNo still points at the episode
							// the user saw, so its id, type, voice file and title are copied into
							// SoundPlayer for the Player scene.
							if(listIsSame)//リスト条項は更新されていないなら
							{					
								Debug.Log("リストは更新されてない");
								
								sound.fContinue = false;
								
								sound.save_listId = Common.episodeList.episode_list[epiListArrayNo].id;
								sound.save_type = Common.episodeList.episode_list[epiListArrayNo].type;
								sound.save_acbFileName = Common.episodeList.episode_list[epiListArrayNo].voice_file;								
								sound.save_title = Common.episodeList.episode_list[epiListArrayNo].title;
								
								// A missing voice file under persistentDataPath triggers a full
								// episode download; an existing one only asks the server for
								// updated files.
								if(File.Exists(Path.Combine(Application.persistentDataPath, Common.episodeList.episode_list[epiListArrayNo].voice_file)) == false)
								{	
									step = STEP.API_GETEPISODE;
									
									//エピソードがダウンロードされていないなら、ダウンロードしに行く
								}
								else
								{	//エピソードはダウンロードされているなら
									step = STEP.API_EPIUPDATECHECK;
									
									//ここでエピソードがアップデートしているなら、アップデートしに行く
								}
							}
							else//リスト条項は更新されているなら
							{
								Debug.Log("リストは更新されている");								

								// A changed list shows a notice whose only button reloads this
								// scene, so the user reselects from the new list.
								dialogMesId = Common.EPILISTUPDATE;
								step = STEP.DIALOG;
							}


						}
						else
						{
							//この導線のみ

							//データを取得して、足りてないデータは貯めて(覚えて)おき。
							//　エピソード一覧
							//　　イメージ関係
							//最後に入る画面で、追加分をダウンロードしに行く
							for(int i = 0; i < Common.episodeList.episode_list.Length; i++)
							{
								//ファイルが存在しないなら
								if(File.Exists(Path.Combine(Application.persistentDataPath, Common.episodeList.episode_list[i].image_file)) == false)
								{
									Loading.AddDownloadUrl(Common.episodeList.image_list[i]);
									Debug.Log("ダウンロード追加：" + Common.episodeList.image_list[i]);
								}
							}
							
							// If anything was queued, the Loading scene downloads it and then
							// returns to Scenario, which starts again at INIT. Otherwise the list
							// is built at once.
							if(Loading.GetDownloadUrlCnt() > 0)
							{
								http.HideIndicator();
								
								// The scene name passed here is the one Loading opens after its
								// downloads finish; the same call is used for Top, Menu, Config
								// and Player elsewhere.
								Loading.SetLevelName("Scenario", false);
								SceneManager.LoadScene("Loading");
							}
							else
							{
								step = STEP.INIT_LIST;
							}
						}
					}
					else if(http.State == HttpRequestManager.ERROR)
					{
						if (http.ErrorCode == HttpRequestManager.MAINTENANCE)
						{
							dialogMesId = Common.SERVERMAINTENANCE;
							step = STEP.DIALOG;						
						}
						else
						{
							dialogMesId = Common.EPILISTERROR;
							step = STEP.DIALOG;							
						}
					}
				}
				
				break;
			}
			case STEP.API_GETEPISODE:
			{				
				http.ShowIndicator();
				// Uses the list id copied into SoundPlayer in API_GETEPISODELIST_, so that copy
				// must happen before this step.
				StartCoroutine(http.ProcessGetEpisode(sound.save_listId));
				
				step = STEP.API_GETEPISODE_;
				
				break;

			}
			case STEP.API_GETEPISODE_:
			{
				//通信終了
				if(http.ProcEnd)
				{
					if(http.State == HttpRequestManager.FINISH)
					{
						Debug.Log(http.ResponseText);	
						
						ResponseEpisode responseEpisode = JsonUtility.FromJson<ResponseEpisode>(http.ResponseText);
						
						Debug.Log (responseEpisode.episode_file);
						
						// URLs are only queued here; the Loading scene opened by NEXT_PLAYER does
						// the downloading before Player starts.
						for(int i = 0; i < responseEpisode.episode_file.Length; i++)
						{
							Loading.AddDownloadUrl(responseEpisode.episode_file[i]);//ダウンロードアドレスをリストする。　あとで、ゴリゴリダウンロードするために。
							Debug.Log("ダウンロード追加：" + responseEpisode.episode_file[i]);
						}	

						
						//データベースを検索して、初回ユーザー(未プレイ)があったら消す。
						//9人分検索して、save_listIdが一緒で、fInitialが登録されていないユーザーを消す。
						
						for(int i = 0; i < Common.DB_SAVEDATAMAX; i++)
						{
							ComepUserData tUserData = dbTable.SelectFromPrimaryKey(i + 1);
							
							if(tUserData.initial == true)
							{}
							else
							{
								if(tUserData.save_listId == sound.save_listId)
								{
									tUserData.save_time = Common.THISEPISODE_UPDATED;
									dbTable.Update(tUserData);
								}
							}
						}
						
						
						// Starts the fade now; NEXT_PLAYER waits for Wipe.IsEnd before changing
						// scene.
						Wipe.FadeOut();
						step = STEP.NEXT_PLAYER;
					}
					else if(http.State == HttpRequestManager.ERROR)
					{
						if (http.ErrorCode == HttpRequestManager.MAINTENANCE)
						{
							dialogMesId = Common.SERVERMAINTENANCE;
							step = STEP.DIALOG;						
						}
						else
						{
							dialogMesId = Common.EPIERROR;
							step = STEP.DIALOG;							
						}
					}
				}
				
				break;
			}
			case STEP.API_EPIUPDATECHECK:
			{
				http.ShowIndicator();
				StartCoroutine(http.ProcessCheckUpdateEpisode(sound.save_listId));
				
				step = STEP.API_EPIUPDATECHECK_;
				
				break;
			}
			case STEP.API_EPIUPDATECHECK_:
			{
				//通信終了
				if(http.ProcEnd)
				{
					if(http.State == HttpRequestManager.FINISH)
					{
						Debug.Log(http.ResponseText);	
						
						ResponseUpdateFile responseUpdate = JsonUtility.FromJson<ResponseUpdateFile>(http.ResponseText);
						
						Debug.Log (responseUpdate.update_file);
						
						
						// With an empty update_file array nothing is queued and no save slot is
						// touched, but the flow still continues to the Player scene.
						if(responseUpdate.update_file.Length > 0)
						{
							for(int i = 0; i < responseUpdate.update_file.Length; i++)
							{
								Loading.AddDownloadUrl(responseUpdate.update_file[i]);//ダウンロードアドレスをリストする。　あとで、ゴリゴリダウンロードするために。
								Debug.Log("ダウンロード追加：" + responseUpdate.update_file[i]);
							}
							
							//データベースを検索して、初回ユーザー(未プレイ)があったら消す。
							//9人分検索して、save_listIdが一緒で、fInitialが登録されていないユーザーを消す。
							
							for(int i = 0; i < Common.DB_SAVEDATAMAX; i++)
							{
								ComepUserData tUserData = dbTable.SelectFromPrimaryKey(i + 1);
								
								if(tUserData.initial == true)
								{}
								else
								{
									if(tUserData.save_listId == sound.save_listId)
									{
										tUserData.save_time = Common.THISEPISODE_UPDATED;
										dbTable.Update(tUserData);
									}
								}
							}
						}
						else
						{
							//ダウンロードするアップデートはない。
						}
						
						
						Wipe.FadeOut();
						step = STEP.NEXT_PLAYER;
					}
					else if(http.State == HttpRequestManager.ERROR)
					{
						if (http.ErrorCode == HttpRequestManager.MAINTENANCE)
						{
							dialogMesId = Common.SERVERMAINTENANCE;
							step = STEP.DIALOG;						
						}
						else
						{
							dialogMesId = Common.EPIUPDATECHECKERROR;
							step = STEP.DIALOG;							
						}
						
					}
				}
				
				break;
			}
			case STEP.DIALOG:
			{
				
				Debug.Log(Common.dialogMes[dialogMesId]);
				//どのダイアログかで分岐・・・・タイトルバー分岐
				if(dialogMesId == Common.IAPINFOERROR || dialogMesId == Common.EPILISTERROR || dialogMesId == Common.EPIERROR || dialogMesId == Common.EPIUPDATECHECKERROR)
				{
					if(branchProc)
					{
						//はいのとき、思いの時・・ラベル変更
						DialogManager.Instance.SetLabel("はい", "いいえ", "");
					}
					else
					{
						//はいのとき、思いの時・・ラベル変更
						DialogManager.Instance.SetLabel("はい", "トップへ", "");	
					}
				}
				else if (dialogMesId == Common.EXPIRATIONERROR)
				{
						//はいのとき、思いの時・・ラベル変更
						DialogManager.Instance.SetLabel("設定へ", "閉じる", "");
				}
				else if (dialogMesId == Common.PROMPTPROCEDURE)
				{
						//はいのとき、思いの時・・ラベル変更
						DialogManager.Instance.SetLabel("設定へ", "キャンセル", "");
				}
				else if (dialogMesId == Common.EPILISTUPDATE)
				{					
						//はいのとき、思いの時・・ラベル変更
						DialogManager.Instance.SetLabel("", "", "閉じる");
				}
				else if (dialogMesId == Common.SERVERMAINTENANCE)
				{					
						//はいのとき、思いの時・・ラベル変更
						DialogManager.Instance.SetLabel("", "", "トップへ");
				}
				
				
				// Ids outside these lists and EPILISTUPDATE/SERVERMAINTENANCE open no dialog, so
				// the machine stays in DIALOG_ with no way forward.
				if(dialogMesId == Common.IAPINFOERROR || dialogMesId == Common.EPILISTERROR || dialogMesId == Common.EPIERROR || dialogMesId == Common.EPIUPDATECHECKERROR || dialogMesId == Common.EXPIRATIONERROR || dialogMesId == Common.PROMPTPROCEDURE)
				{
					DialogManager.Instance.ShowSelectDialog(	Common.dialogMes[dialogMesId], 
						(bool result) => {
														
														Debug.Log(result);
														
						                                if (result)
						                                {       
															//はい
															se.PlaySeCommon((int)Common.SOUND.YESNO, (int)Common.SOUNDYN.YES);
															
															// "Yes" on a retryable error re-enters the request
															// step that failed. For example, EPIERROR returns to
															// API_GETEPISODE with the same save_listId.
															if(dialogMesId == Common.IAPINFOERROR)
															{
																step = STEP.API_USERIAPINFO;
															}
															else if(dialogMesId == Common.EPILISTERROR)
															{
																step = STEP.API_GETEPISODELIST;
															}
															else if(dialogMesId == Common.EPIUPDATECHECKERROR)
															{
																step = STEP.API_EPIUPDATECHECK;
															}
															else if(dialogMesId == Common.EPIERROR)
															{																
																step = STEP.API_GETEPISODE;
															}
															else if(dialogMesId == Common.EXPIRATIONERROR)
															{	
																Wipe.FadeOut();
																step = STEP.NEXT_CONFIG;																
															}
															else if(dialogMesId == Common.PROMPTPROCEDURE)
															{	
																Wipe.FadeOut();
																step = STEP.NEXT_CONFIG;																
															}
						                                }
						                                else
						                                {
															//いいえ
															se.PlaySeCommon((int)Common.SOUND.YESNO, (int)Common.SOUNDYN.NO);
															
															// "No" after a failed request returns to the list if
															// one is already shown (branchProc true). On first
															// load it goes to Top through Loading.
															if(dialogMesId == Common.IAPINFOERROR || dialogMesId == Common.EPILISTERROR || dialogMesId == Common.EPIERROR || dialogMesId == Common.EPIUPDATECHECKERROR)
															{
																if(branchProc)
																{
																	touchGuard.SetActive(false);																
																	http.HideIndicator();
																	step = STEP.MAIN;
																}
																else
																{
																	http.HideIndicator();
																	Loading.SetLevelName("Top", false);
																
																	SceneManager.LoadScene("Loading");
																}
															}
															else if(dialogMesId == Common.PROMPTPROCEDURE)
															{
																touchGuard.SetActive(false);
																http.HideIndicator();
																step = STEP.MAIN;
															}
						                                    else if(dialogMesId == Common.EXPIRATIONERROR)
															{															
																Wipe.FadeOut();
																step = STEP.ENTERAGAIN;
															}
						                                    
						                                }
						                            });
				}
				
				else if(dialogMesId == Common.EPILISTUPDATE || dialogMesId == Common.SERVERMAINTENANCE)
				{
					DialogManager.Instance.ShowSubmitDialog(	Common.dialogMes[dialogMesId], 
						(bool result) => {           
															//はい
															se.PlaySeCommon((int)Common.SOUND.YESNO, (int)Common.SOUNDYN.YES);
															
															if(dialogMesId == Common.EPILISTUPDATE)
															{
																Wipe.FadeOut();
																step = STEP.ENTERAGAIN;
															}
															else if(dialogMesId == Common.SERVERMAINTENANCE)
															{
																// During selection the wipe plays before Top is
																// loaded; on first load the scene changes
																// immediately without fading.
																if(branchProc)
																{
																	Wipe.FadeOut();
																	step = STEP.NEXT_TOP;
																}
																else
																{
																	Loading.SetLevelName("Top", false);
																				
																	SceneManager.LoadScene("Loading");
																}
																
																http.HideIndicator();
															}
						                            });
				}
				
				
				// Set straight after opening the dialog so this step does not reopen it next
				// frame; the callback later replaces DIALOG_ with the real next step.
				step = STEP.DIALOG_;
				
				break;
			}
			
			case STEP.DIALOG_:
			{
				break;
			}
			case STEP.INIT_LIST:
			{
				Instantiate_EpisodeButton();
				
				step = STEP.INIT_LIST_;
				
				break;
			}
			case STEP.INIT_LIST_:
			{
				touchGuard.SetActive(false);
				
				// Runs on the frame after the buttons were added. It shifts the list down by its
				// height minus one button height; for example, a 560-unit list moves down 448
				// units.
				epListRectTransform.localPosition = new Vector2(epListRectTransform.localPosition.x, epListRectTransform.localPosition.y - (epListRectTransform.sizeDelta.y - EPBUTTON_HEIGHT));
				// Adjusts the scroll content height by the list height minus 280: a 560-unit list
				// adds 280, while a list shorter than 280 shrinks the content.
				scrollViewRect.content.sizeDelta = new Vector2(scrollViewRect.content.sizeDelta.x, scrollViewRect.content.sizeDelta.y - (280 - epListRectTransform.sizeDelta.y));	
				
				// The ad banner appears only for non-subscribers when the debug flag is off; each
				// navigation handler hides it under the same condition.
				if(Common.SUBSCRIBERDEBUGFLAG == false && UserData.Subscriber == "NO")
				{ 
					nendBanner.Show(); 
				}

				
				touchGuard.SetActive(false);		
				http.HideIndicator();

				Wipe.FadeIn();
				step = STEP.MAIN;

				break;				
			}
			
			case STEP.MAIN:
			{				
				// On Android the Escape key, the hardware back button, acts like the menu button,
				// but only while idle in MAIN.
				if(Application.platform == RuntimePlatform.Android)
				{
					if (Input.GetKeyDown(KeyCode.Escape))
					{
						OnClick_MENU();
					}									
				}
				
				break;
			}

			
			case STEP.UP:
			{
					Vector2 tPos = scrollViewRect.content.localPosition;
					
					// Moves the content toward y = 0 at 5000 units per second. At 60 fps that is
					// about 83 units per frame, so from y = 1000 the scroll takes about 12 frames.
					tPos.y = tPos.y - (5000 * Time.deltaTime);
					
					// Clamps at 0 so the last frame cannot overshoot, then restores touchable and
					// input handling.
					if(tPos.y <= 0)
					{
						tPos.y = 0;						
						touchable = true;
						step = STEP.MAIN;
					}
					
					scrollViewRect.content.localPosition = tPos;
				
				break;
			}

			case STEP.NEXT_MENU:
			{
				// The scene changes only after the fade started by the handler has finished, so
				// the same check repeats each frame.
				if(Wipe.IsEnd())
				{
					Loading.SetLevelName("Menu", false);
					
					SceneManager.LoadScene("Loading");
				}
				break;
			}
			
			case STEP.NEXT_CONFIG:
			{
				http.HideIndicator();
				if(Wipe.IsEnd())
				{
					Loading.SetLevelName("Config", false);
					
					SceneManager.LoadScene("Loading");
				}
				break;
			}
			
			case STEP.NEXT_PLAYER:
			{
				http.HideIndicator();
				if(Wipe.IsEnd())
				{
					Loading.SetLevelName("Player", false);
					
					SceneManager.LoadScene("Loading");
				}
				break;
			}

			case STEP.NEXT_TOP:
			{
				http.HideIndicator();
				if(Wipe.IsEnd())
				{
					Loading.SetLevelName("Top", false);
					
					SceneManager.LoadScene("Loading");
				}
				break;
			}
			
			// Reloads this same scene through Loading, which restarts at INIT with the new list.
			case STEP.ENTERAGAIN:
			{
				http.HideIndicator();
				if(Wipe.IsEnd())
				{
					Loading.SetLevelName("Scenario", false);
				
					SceneManager.LoadScene("Loading");
				}
				break;
			}
		}
    }

    #region ボタンコールバック
    public void OnClick_MENU()
    {
        // Disabling the current EventSystem blocks further UI clicks during the fade; the step
        // machine keeps running.
        EventSystem.current.enabled = false;
		
		se.PlaySeCommon((int)Common.SOUND.YESNO, (int)Common.SOUNDYN.YES);
		
		if(Common.SUBSCRIBERDEBUGFLAG == false && UserData.Subscriber == "NO")
		{ 
			nendBanner.Hide();
		}
		
		Wipe.FadeOut();
		step = STEP.NEXT_MENU;
		
    }

    public void OnClick_CONFIG()
    {
        EventSystem.current.enabled = false;
		
		se.PlaySeCommon((int)Common.SOUND.YESNO, (int)Common.SOUNDYN.YES);

		if(Common.SUBSCRIBERDEBUGFLAG == false && UserData.Subscriber == "NO")
		{ 
			nendBanner.Hide(); 
		}
		
		Wipe.FadeOut();
		step = STEP.NEXT_CONFIG;
    }

	public void OnClick_NEWEPISODE()
	{
		if(touchable == false)
		{ return; }
		
		se.PlaySeCommon((int)Common.SOUND.YESNO, (int)Common.SOUNDYN.YES);
		
		// Takes the newest episode recorded by Instantiate_EpisodeButton. It goes straight to the
		// list fetch and skips the subscription fetch that OnClick_PLAYER performs.
		scenarioNo = newEpiNo;
		epiListArrayNo = newEpiArrayNo;
		
		Debug.Log("エピソード番号：" + scenarioNo);
		Debug.Log("リスト要素番号：" + epiListArrayNo);
		
		if(Common.SUBSCRIBERDEBUGFLAG == false && UserData.Subscriber == "NO")
		{ 
			nendBanner.Hide(); 
		}


		// Flags SoundPlayer that the newest episode was chosen; the prologue handler clears this
		// flag.
		sound.fNewEpisode = true;
		
		touchGuard.SetActive(true);
	
		//進めるのはリストの同一性を調べるのみならもう一回リスト受信にいって、その後で音声処理へ
		branchProc = true;
					
		step = STEP.API_GETEPISODELIST;
	}
	
	/// <summary>
	/// Plays the prologue without any server request. Fixed values are written into SoundPlayer and
	/// the screen fades straight to Player, so the branchProc set below has no effect on this path.
	/// </summary>
	public void OnClick_PROLOGUE()
	{
		if(touchable == false)
		{ return; }
		
		sound.fContinue = false;
		sound.fNewEpisode = false;		

		//とりあえず無条件で00話の音声を再生する。
		sound.save_acbFileName = "prologue_cue.acb";	//エピソードのファイル名。
		sound.save_listId = 0;	//0はプロローグ。
		sound.save_type = (int)ComepConst.PLAYER_RECORD_TYPE.NORMAL;
		sound.save_title = "00話";
		
		
		touchGuard.SetActive(true); 
		
		//進めるのはリストの同一性を調べるのみならもう一回リスト受信にいって、その後で音声処理へ
		branchProc = true;
		
		se.PlaySeCommon((int)Common.SOUND.YESNO, (int)Common.SOUNDYN.YES);
		
		if(Common.SUBSCRIBERDEBUGFLAG == false && UserData.Subscriber == "NO")
		{ 
			nendBanner.Hide(); 
		}
		
		Wipe.FadeOut();
		step = STEP.NEXT_PLAYER;
	}

	/// <summary>
	/// sNo is the episode id and aNo its index in the episode list, as set on each EpisodeButton by
	/// Instantiate_EpisodeButton.
	/// </summary>
	public void OnClick_PLAYER(int sNo, int aNo)
	{
		if(touchable == false)
		{ return; }
		
		// The guard goes up before the subscription check. On the prompt path, "Cancel" takes it
		// down again and "Settings" leaves it while fading out.
		touchGuard.SetActive(true);
		
		// With the debug flag off, only a stored "YES" may continue; others get PROMPTPROCEDURE.
		// With the flag on, everyone continues.
		if(Common.SUBSCRIBERDEBUGFLAG == false)
		{
			if(UserData.Subscriber == "YES")
			{
				se.PlaySeCommon((int)Common.SOUND.YESNO, (int)Common.SOUNDYN.YES);
				
				scenarioNo = sNo;
				epiListArrayNo = aNo;
				
				Debug.Log("エピソード番号：" + scenarioNo);
				Debug.Log("リスト要素番号：" + epiListArrayNo);
				
				if(Common.SUBSCRIBERDEBUGFLAG == false && UserData.Subscriber == "NO")
				{ 
					nendBanner.Hide(); 
				}
				
				//進めるのはリストの同一性を調べるのみならもう一回リスト受信にいって、その後で音声処理へ
				branchProc = true;
				
				// Re-fetches the subscription status before the list, so a status that has changed
				// since the list was shown is checked again.
				step = STEP.API_USERIAPINFO;
			}
			else
			{
				dialogMesId = Common.PROMPTPROCEDURE;
				step = STEP.DIALOG;
			}
		}
		else
		{
			se.PlaySeCommon((int)Common.SOUND.YESNO, (int)Common.SOUNDYN.YES);
			
			scenarioNo = sNo;
			epiListArrayNo = aNo;
			
			Debug.Log("エピソード番号：" + scenarioNo);
			Debug.Log("リスト要素番号：" + epiListArrayNo);
			
			if(Common.SUBSCRIBERDEBUGFLAG == false && UserData.Subscriber == "NO")
			{ 
				nendBanner.Hide(); 
			}
			
			//進めるのはリストの同一性を調べるのみならもう一回リスト受信にいって、その後で音声処理へ
			branchProc = true;
			
			step = STEP.API_USERIAPINFO;
		}
	}
	
	/// <summary>
	/// Starts the animated scroll to the top handled by the UP step and blocks episode taps until
	/// it finishes.
	/// </summary>
	public void OnClick_UP()
	{
		touchable = false;
		
		se.PlaySeCommon((int)Common.SOUND.YESNO, (int)Common.SOUNDYN.YES);
		
		step = STEP.UP;
	}
	
	/// <summary>
	/// Stops any current voice line first, so repeated banner taps restart the clip instead of
	/// overlapping it.
	/// </summary>
	public void OnClick_BANNER()
	{
		voice.StopVoiceCommon();
				
		voice.PlayVoiceCommon((int)Common.VOICE.BANNERCLICK, (int)Common.VOICECHAR.BANNER);
	}
	
	//エピソードリストを元にインスタンス化する処理。
	public void Instantiate_EpisodeButton()
	{
		int epCnt = Common.episodeList.episode_list.Length;
		Scenario scenarioScript = this.GetComponent<Scenario>();
		
		
		// Subscribers, or everyone when SUBSCRIBERDEBUGFLAG is set, get the active button prefab;
		// others get the "off" variant.
		bool subScriberFlag = UserData.Subscriber == "YES" ? true : false ;
		
		
		//デバッグ時は購入者でなくとも、エピソードは全開放する。
		if(Common.SUBSCRIBERDEBUGFLAG) { subScriberFlag = true; }
				
		
		//アイテムを日付順にシフトしながらインスタンス化
		for(int i = epCnt - 1; i >= 0; i--)
		{
			if(i == (epCnt - 1))
			{
				//最新号のプレイヤーへのリンクはdateプロパティのみでインスタンス化
				newEpiRecord.GetComponent<Text>().text = Common.episodeList.episode_list[i].publish_start.Substring(0, 10).Replace("-", "/");		
				newEpiNo = Common.episodeList.episode_list[i].id;
				newEpiArrayNo = i;
			}
			else
			{
				GameObject epPrefab;
				
				if(subScriberFlag)
				{
					epPrefab = Resources.Load("Prefab/Button_episode") as GameObject;
				}
				else
				{
					epPrefab = Resources.Load("Prefab/Button_episode_off") as GameObject;
				}
				
				// The clone is created at the origin and then parented with worldPositionStays
				// false, so it keeps its prefab-local layout under epList.
				GameObject epButton = Instantiate(epPrefab, Vector3.zero, Quaternion.identity) as GameObject;
				epButton.transform.SetParent(epList.transform, false);
				
				EpisodeButton epButtonScript =  epButton.GetComponent<EpisodeButton>();
				
				
				string dateStr = Common.episodeList.episode_list[i].publish_start.Substring(0, 10);
				epButtonScript.Update_textDay(dateStr.Replace("-", "/"));
				
				
				epButtonScript.Update_textStroyNum(System.Text.RegularExpressions.Regex.Unescape(Common.episodeList.episode_list[i].title));
				
				epButtonScript.Update_textStoryTitle(System.Text.RegularExpressions.Regex.Unescape(Common.episodeList.episode_list[i].sub_title));
				epButtonScript.Update_storyIcon(Common.episodeList.episode_list[i].image_file);
				epButtonScript.ArrayId = i;
				
				epButtonScript.EpisodeId = Common.episodeList.episode_list[i].id;
				
				
				// Gives each button this component so its tap can call back into OnClick_PLAYER
				// with its EpisodeId and ArrayId.
				epButtonScript.MainScript = scenarioScript;		//作成したインスタンスに元のスクリプト内での自身等のアイテム番号を登録し、
				//その時に元スクリプトのインスタンス化したボタンを格納すれば、後でスクリプトでインスタンスを使いやすいのでは？。
			}
		}
	}  
    #endregion
}
