/*
 * Drives the main menu scene. On entry it asks the server for the user's subscription status and
 * stores it. It then unlocks the menu, with the invalidButton entries disabled for
 * non-subscribers. The CONTINUE button reruns the same state machine with branchProc set: after
 * the status check it fetches the episode list and moves a finished saved position on to the next
 * episode. It queues downloads in Loading for a missing or updated episode and then goes to
 * Player. Each server call is a coroutine on the shared HttpRequestManager that Update polls
 * through ProcEnd and State. Failures open dialogs whose callbacks set the next step, and other
 * buttons fade out and go through the Loading scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using System;
using System.IO;

public class Menu : MonoBehaviour
{
	private SeManager se;
	private SoundPlayer sound;
	private ComepUserTable dbTable;
	private HttpRequestManager http;
	public GameObject touchGuard;
	/// <summary>
	/// Disabled for non-subscribers. Element 0 is also disabled when the record at key 9 is still
	/// initial, or when the saved episode is no longer listed.
	/// </summary>
	public GameObject[] invalidButton;
	private int dialogMesId;
	/// <summary>
	/// False for the first status check on entering the menu and true after OnClick_CONTINUE. It
	/// picks the branch taken after the check and how dialogs leave the scene.
	/// </summary>
	private bool branchProc;

	private enum STEP
	{
		INIT = 0,
		API_USERIAPINFO,
		API_USERIAPINFO_,
		API_GETEPISODELIST,
		API_GETEPISODELIST_,
		API_GETEPISODE,
		API_GETEPISODE_,
		API_EPIUPDATECHECK,
		API_EPIUPDATECHECK_,
		MAIN,
		MAIN_,
		NEXT_PLAYER,
		NEXT_SCENARIO,
		NEXT_BOOKMARK,
		NEXT_OPTION,
		NEXT_CONFIG,
		NEXT_TOP,
		DIALOG,
		DIALOG_
	}

	private STEP step;

	void Start()
	{
		// The menu is the root of the back stack, so the scenes recorded earlier are dropped.
		Loading.ClearBeforeLevelName();

		se = SeManager.Instance;
		sound = SoundPlayer.Instance;
		dbTable = MyDatabase.Instance.GetComepUserTable();
		http = HttpRequestManager.Instance;
		// touchGuard blocks the menu until the status check resolves.
		touchGuard.SetActive(true);
		branchProc = false;
	}

	void Update()
	{
		switch (step)
		{
			case STEP.INIT:
				Debug.Log(DateTime.Now);
				step = STEP.API_USERIAPINFO;
				break;

			case STEP.API_USERIAPINFO:
				http.ShowIndicator();
				// Each API step starts its coroutine once and moves to the step with the trailing
				// underscore, which polls the result every frame.
				StartCoroutine(http.ProcessGetIAPInfo());
				step = STEP.API_USERIAPINFO_;
				break;

			case STEP.API_USERIAPINFO_:
				if (http.ProcEnd == true)
				{
					if (http.State == 2)
					{
						Debug.Log(http.ResponseText);
						ResponseSubscribe iapInfo = JsonUtility.FromJson<ResponseSubscribe>(http.ResponseText);
						// The previously saved status is kept before the server value overwrites
						// and saves it. In either branch, a stored YES that comes back with
						// subscribe false leads to dialog 8.
						bool pbefSub = UserData.Subscriber == "YES" ? true : false;	// 事前課金ユーザー
						UserData.Subscriber = iapInfo.user_status.subscribe == true ? "YES" : "NO";
						UserData.Save();
						if (branchProc == true)
						{
							if (pbefSub == true && iapInfo.user_status.subscribe == false)
							{
								dialogMesId = 8;
								step = STEP.DIALOG;
							}
							else if (sound.save_listId == 0)
							{
								Debug.Log("続きから：プロローグ");
								if (sound.save_playendf == true)
								{
									Debug.Log("続きから：プロローグの次の話");
									step = STEP.API_GETEPISODELIST;
								}
								else
								{
									Wipe.FadeOut();
									step = STEP.NEXT_PLAYER;
								}
							}
							else
							{
								Debug.Log("続きから：プロローグ以外");
								step = STEP.API_GETEPISODELIST;
							}
						}
						else
						{
							if (pbefSub == true && iapInfo.user_status.subscribe == false)
							{
								dialogMesId = 8;
								step = STEP.DIALOG;
							}
							else
							{
								touchGuard.SetActive(false);
								// The debug flag skips the subscriber lock on the buttons.
								if (Common.SUBSCRIBERDEBUGFLAG == false)
								{
									if (UserData.Subscriber == "NO")
									{
										for (int i = 0; i < invalidButton.Length; i++)
										{
											invalidButton[i].GetComponent<Button>().interactable = false;
										}
									}
								}
								// The record with primary key 9 decides whether the first
								// invalidButton is also disabled.
								ComepUserData userData = dbTable.SelectFromPrimaryKey(9);
								if (userData.initial == true)
								{
									invalidButton[0].GetComponent<Button>().interactable = false;
								}
								http.HideIndicator();
								Wipe.FadeIn();
								step = STEP.MAIN;
							}
						}
					}
					else if (http.State == -1)
					{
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

			case STEP.API_GETEPISODELIST:
				http.ShowIndicator();
				StartCoroutine(http.ProcessGetEpisodeList());
				step = STEP.API_GETEPISODELIST_;
				break;

			case STEP.API_GETEPISODELIST_:
				if (http.ProcEnd == true)
				{
					if (http.State == HttpRequestManager.FINISH)
					{
						Debug.Log(http.ResponseText);
						// Stored in Common so other scenes can read the same list.
						Common.episodeList = JsonUtility.FromJson<ResponseEpisodeList>(http.ResponseText);
						bool found = false;
						int foundIndex = 0;
						for (int i = 0; i < Common.episodeList.episode_list.Length; i++)
						{
							if (Common.episodeList.episode_list[i].id == sound.save_listId)
							{
								found = true;
								foundIndex = i;
								break;
							}
						}
						// List id 0 is not in the episode list. foundIndex -1 makes the
						// next-episode step below take index 0, the first element. When the list
						// is empty, Length - 1 is also -1, so the prologue is treated as the
						// latest episode and Player opens at once.
						if (sound.save_listId == 0)
						{
							Debug.Log("プロローグのデータなのでエピソードリストの先頭要素(一番古い話)を設定します");
							found = true;
							foundIndex = -1;
						}
						// If the saved episode is no longer listed, PUBLISHENDERROR is shown.
						if (found == true)
						{
							if (sound.save_playendf == true)
							{
								Debug.Log("セーブしてあるエピソードの再生が終了。次のエピソードを検索");
								// On the latest episode the position stays and fNewEpisode is set.
								// Otherwise the next element's id, type, voice file and title
								// replace the saved ones; a saved id at index 2 of 5, for example,
								// moves to index 3.
								if (foundIndex == Common.episodeList.episode_list.Length - 1)
								{
									Debug.Log("このエピソードが最新話");
									sound.fNewEpisode = true;
									sound.fContinue = false;
									if (foundIndex == -1)
									{
										Debug.Log("プロローグが最新話");
										Wipe.FadeOut();
										step = STEP.NEXT_PLAYER;
										break;
									}
								}
								else
								{
                                    Debug.Log("このエピソードは最新話ではない");
                                    sound.fNewEpisode = false;
									sound.fContinue = false;
									sound.save_listId = Common.episodeList.episode_list[foundIndex + 1].id;
									sound.save_type = Common.episodeList.episode_list[foundIndex + 1].type;
									sound.save_acbFileName = Common.episodeList.episode_list[foundIndex + 1].voice_file;
									sound.save_title = Common.episodeList.episode_list[foundIndex + 1].title;
								}
							}
							// A missing voice file means the episode was never fetched, so it goes
							// to API_GETEPISODE. An existing file is checked for updates instead.
							if (File.Exists(Path.Combine(Application.persistentDataPath, sound.save_acbFileName)) == false)
							{
								//未取得のプロローグの場合、ここを通る
								step = STEP.API_GETEPISODE;
							}
							else
							{
								step = STEP.API_EPIUPDATECHECK;
							}
						}
						else
						{
							dialogMesId = Common.PUBLISHENDERROR;
							step = STEP.DIALOG;
						}
					}
					else if (http.State == HttpRequestManager.ERROR)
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

			case STEP.API_GETEPISODE:
				http.ShowIndicator();
				StartCoroutine(http.ProcessGetEpisode(sound.save_listId));
				step = STEP.API_GETEPISODE_;
				break;

			case STEP.API_GETEPISODE_:
				if (http.ProcEnd == true)
				{
					if (http.State == HttpRequestManager.FINISH)
					{
						Debug.Log(http.ResponseText);
						ResponseEpisode epDetail = JsonUtility.FromJson<ResponseEpisode>(http.ResponseText);
						Debug.Log(epDetail.episode_file);
						for (int i = 0; i < epDetail.episode_file.Length; i++)
						{
							// Queued for the Loading scene, which downloads them before Player
							// opens.
							Loading.AddDownloadUrl(epDetail.episode_file[i]);
							Debug.Log("ダウンロード追加：" + epDetail.episode_file[i]);
						}
						// The fetched episode starts from the beginning. Every used save slot
						// (keys 1 to DB_SAVEDATAMAX) on the same episode gets THISEPISODE_UPDATED
						// as its time, so it also restarts when continued later.
						sound.fContinue = false;
						sound.save_time = 0;
						for (int i = 0; i < Common.DB_SAVEDATAMAX; i++)
						{
							ComepUserData d = dbTable.SelectFromPrimaryKey(i + 1);
							if (d.initial == false)
							{
								if (d.save_listId == sound.save_listId)
								{
									d.save_time = Common.THISEPISODE_UPDATED;
									dbTable.Update(d);
								}
							}
						}
						dialogMesId = Common.DIALOG_UPDATECONFIRMBEFORE;
						step = STEP.DIALOG;
					}
					else if (http.State == HttpRequestManager.ERROR)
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

			case STEP.API_EPIUPDATECHECK:
				http.ShowIndicator();
				StartCoroutine(http.ProcessCheckUpdateEpisode(sound.save_listId));
				step = STEP.API_EPIUPDATECHECK_;
				break;

			case STEP.API_EPIUPDATECHECK_:
				if (http.ProcEnd == true)
				{
					if (http.State == HttpRequestManager.FINISH)
					{
						Debug.Log(http.ResponseText);
						ResponseUpdateFile update = JsonUtility.FromJson<ResponseUpdateFile>(http.ResponseText);
						Debug.Log(update.update_file);
						// An update is handled like a fresh fetch: files are queued, the position
						// is reset and matching slots are marked. The break then leaves the switch
						// before the checks below.
						if (update.update_file.Length > 0)
						{
							for (int i = 0; i < update.update_file.Length; i++)
							{
								Loading.AddDownloadUrl(update.update_file[i]);
							}
							sound.fContinue = false;
							sound.save_time = 0;
							for (int i = 0; i < Common.DB_SAVEDATAMAX; i++)
							{
								ComepUserData d = dbTable.SelectFromPrimaryKey(i + 1);
								if (d.initial == false)
								{
									if (d.save_listId == sound.save_listId)
									{
										d.save_time = Common.THISEPISODE_UPDATED;
										dbTable.Update(d);
									}
								}
							}
							dialogMesId = Common.DIALOG_UPDATECONFIRMBEFORE;
							step = STEP.DIALOG;
							break;
						}
						// A saved time of THISEPISODE_UPDATED means this slot was marked when the
						// episode was updated through another slot, so it restarts from the top
						// after a dialog. Otherwise play resumes at the saved time.
						if (sound.save_time == Common.THISEPISODE_UPDATED)
						{
							Debug.Log("どこかで更新されたエピソード(先頭から始める)");
							sound.fContinue = false;
							dialogMesId = Common.DIALOG_UPDATECONFIRMAFTER;
							step = STEP.DIALOG;
						}
						else
						{
							Debug.Log("更新も取得もどこかで更新もないエピソード(続きから始める)");
							Wipe.FadeOut();
							step = STEP.NEXT_PLAYER;
						}
					}
					else if (http.State == HttpRequestManager.ERROR)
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
			
			case STEP.DIALOG:
				Debug.Log(Common.dialogMes[dialogMesId]);
				// The first switch only sets the button labels. The second picks a two-button
				// select dialog or a one-button submit dialog for the same id, so a new id has to
				// appear in both.
				switch (dialogMesId)
				{
				case Common.IAPINFOERROR:
					DialogManager.Instance.SetLabel("はい", "トップへ", "");
					break;
				case Common.EPILISTERROR:
				case Common.EPIERROR:
				case Common.EPIUPDATECHECKERROR:
					DialogManager.Instance.SetLabel("はい", "いいえ", "");
					break;
				case Common.PUBLISHENDERROR:
					DialogManager.Instance.SetLabel("", "", "閉じる");
					break;
				case Common.EXPIRATIONERROR:
					DialogManager.Instance.SetLabel("設定へ", "閉じる", "");
					break;
				case Common.SERVERMAINTENANCE:
					DialogManager.Instance.SetLabel("", "", "トップへ");
					break;
				case Common.DIALOG_UPDATECONFIRMBEFORE:
				case Common.DIALOG_UPDATECONFIRMAFTER:
					DialogManager.Instance.SetLabel("", "", "はい");
					break;
				}
				switch (dialogMesId)
				{
				case Common.IAPINFOERROR:
				case Common.EPILISTERROR:
				case Common.EPIERROR:
				case Common.EPIUPDATECHECKERROR:
				case Common.EXPIRATIONERROR:
					// Yes on a retryable error repeats the failed API step. No hides the indicator
					// and returns to the menu.
					DialogManager.Instance.ShowSelectDialog(Common.dialogMes[dialogMesId], (bool result) => {
						Debug.Log(result);
						if (result == true)
						{
							se.PlaySeCommon((int)Common.SOUND.YESNO, (int)Common.SOUNDYN.YES);
							switch (dialogMesId)
							{
							case Common.IAPINFOERROR:
								step = STEP.API_USERIAPINFO;
								break;
							case Common.EPILISTERROR:
								step = STEP.API_GETEPISODELIST;
								break;
							case Common.EPIERROR:
								step = STEP.API_GETEPISODE;
								break;
							case Common.EPIUPDATECHECKERROR:
								step = STEP.API_EPIUPDATECHECK;
								break;
							case Common.EXPIRATIONERROR:
								// With branchProc set the menu is already shown, so it fades out
								// first. On the first check no FadeIn has run in this scene, so
								// Loading is loaded directly; the maintenance case below follows
								// the same rule.
								if (branchProc == true)
								{
									Wipe.FadeOut();
									step = STEP.NEXT_CONFIG;
								}
								else
								{
									Loading.SetLevelName("Config", false);
									SceneManager.LoadScene("Loading");
								}
								http.HideIndicator();
								break;
							}
						}
						else
						{
							se.PlaySeCommon((int)Common.SOUND.YESNO, (int)Common.SOUNDYN.NO);
							switch (dialogMesId)
							{
							case Common.IAPINFOERROR:
								http.HideIndicator();
								Loading.SetLevelName("Top", false);
								SceneManager.LoadScene("Loading");
								break;
							case Common.EPILISTERROR:
							case Common.EPIERROR:
							case Common.EPIUPDATECHECKERROR:
								http.HideIndicator();
								touchGuard.SetActive(false);
								step = STEP.MAIN;
								break;
							case Common.EXPIRATIONERROR:
								touchGuard.SetActive(false);
								if (Common.SUBSCRIBERDEBUGFLAG == false)
								{
									if (UserData.Subscriber == "NO")
									{
										for (int i = 0; i < invalidButton.Length; i++)
										{
											invalidButton[i].GetComponent<Button>().interactable = false;
										}
									}
								}
								http.HideIndicator();
								// Only the first-entry path still needs the menu faded in.
								if (branchProc == true)
								{
									step = STEP.MAIN;
								}
								else
								{
									Wipe.FadeIn();
									step = STEP.MAIN;
								}
								break;
							}
						}
					});
					break;
				case Common.PUBLISHENDERROR:
				case Common.SERVERMAINTENANCE:
				case Common.DIALOG_UPDATECONFIRMBEFORE:
				case Common.DIALOG_UPDATECONFIRMAFTER:
					DialogManager.Instance.ShowSubmitDialog(Common.dialogMes[dialogMesId], (bool result) => {
						se.PlaySeCommon((int)Common.SOUND.YESNO, (int)Common.SOUNDYN.YES);
						switch (dialogMesId)
						{
						case Common.PUBLISHENDERROR:
							touchGuard.SetActive(false);
							invalidButton[0].GetComponent<Button>().interactable = false;
							// The DB_INITIALIZE record is written under the DB_CONTINUE key by
							// changing its id, which replaces the contents of the continue slot.
							ComepUserData p = dbTable.SelectFromPrimaryKey(Common.DB_INITIALIZE);
							p.id = Common.DB_CONTINUE;
							dbTable.Update(p);
							http.HideIndicator();
							step = STEP.MAIN;
							break;
						case Common.SERVERMAINTENANCE:
							if (branchProc == true)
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
							break;
						case Common.DIALOG_UPDATECONFIRMBEFORE:
						case Common.DIALOG_UPDATECONFIRMAFTER:
							Wipe.FadeOut();
							step = STEP.NEXT_PLAYER;
							break;
						}
					});
					break;
				}
				// Set after the dialog is shown. DIALOG_ then idles until a callback picks the
				// next step.
				step = STEP.DIALOG_;
				break;
			
			case STEP.DIALOG_:
				break;
			
			case STEP.MAIN:
				// While the quit dialog is open the step stays MAIN. The callback passes through
				// MAIN_ for one frame before returning here.
				if (Application.platform == RuntimePlatform.Android // Android版
					&& Input.GetKeyDown(KeyCode.Escape)) // 戻るボタン
				{
					DialogManager.Instance.SetLabel("OK", "キャンセル", "");
					DialogManager.Instance.ShowSelectDialog(Common.dialogMes[Common.DIALOG_APPQUIT], (bool result) => {
						if (result == true)
						{
							se.PlaySeCommon((int)Common.SOUND.YESNO, (int)Common.SOUNDYN.YES);
							Application.Quit(); // アプリ終了
						}
						else
						{
							se.PlaySeCommon((int)Common.SOUND.YESNO, (int)Common.SOUNDYN.NO);
						}
						step = STEP.MAIN_;
					});
				}
				break;

			case STEP.MAIN_:
				step = STEP.MAIN;
				break;

			// Each NEXT step waits for the fade-out, then loads Loading with the target name and
			// the load object hidden. NEXT_PLAYER, NEXT_CONFIG and NEXT_TOP also hide the network
			// indicator left over from the API steps.
			case STEP.NEXT_PLAYER:
				http.HideIndicator();
				if (Wipe.IsEnd() == true)
				{
					Loading.SetLevelName("Player", false);
					SceneManager.LoadScene("Loading");
				}
				break;

			case STEP.NEXT_SCENARIO:
				if (Wipe.IsEnd() == true)
				{
					Loading.SetLevelName("Scenario", false);
					SceneManager.LoadScene("Loading");
				}
				break;

			case STEP.NEXT_BOOKMARK:
				if (Wipe.IsEnd() == true)
				{
					Loading.SetLevelName("Bookmark", false);
					SceneManager.LoadScene("Loading");
				}
				break;

			case STEP.NEXT_OPTION:
				if (Wipe.IsEnd() == true)
				{
					Loading.SetLevelName("Option", false);
					SceneManager.LoadScene("Loading");
				}
				break;

			case STEP.NEXT_CONFIG:
				http.HideIndicator();
				if (Wipe.IsEnd() == true)
				{
					Loading.SetLevelName("Config", false);
					SceneManager.LoadScene("Loading");
				}
				break;

			case STEP.NEXT_TOP:
				http.HideIndicator();
				if (Wipe.IsEnd() == true)
				{
					Loading.SetLevelName("Top", false);
					SceneManager.LoadScene("Loading");
				}
				break;
		}
	}

	public void OnClick_START()
	{
		// Disables UI input so no other button can fire during the fade.
		EventSystem.current.enabled = false;
		sound.fContinue = false;
		sound.fNewEpisode = false;
		// Points the sound player at the prologue entry, list id 0, to be played from the start.
		sound.save_acbFileName = "prologue_cue.acb";
		sound.save_listId = 0;
		sound.save_type = (int)ComepConst.PLAYER_RECORD_TYPE.NORMAL;
		sound.save_title = "00話";
		se.PlaySeCommon((int)Common.SOUND.YESNO, (int)Common.SOUNDYN.YES);
		touchGuard.SetActive(true);
		Wipe.FadeOut();
		step = STEP.NEXT_PLAYER;
	}

	public void OnClick_SCENARIO()
	{
		EventSystem.current.enabled = false;
		se.PlaySeCommon((int)Common.SOUND.YESNO, (int)Common.SOUNDYN.YES);
		Wipe.FadeOut();
		step = STEP.NEXT_SCENARIO;
	}

	public void OnClick_CONTINUE()
	{
		se.PlaySeCommon((int)Common.SOUND.YESNO, (int)Common.SOUNDYN.YES);
		// Loads the continue save into the sound player and reruns the status check with
		// branchProc set. Here input is blocked by touchGuard rather than the EventSystem.
		ComepUserData d = dbTable.SelectFromPrimaryKey(Common.DB_CONTINUE);
		sound.fContinue = true;
		sound.SetDBSaveData(d);
		touchGuard.SetActive(true);
		branchProc = true;
		step = STEP.API_USERIAPINFO;
	}

	public void OnClick_BOOKMARK()
	{
		EventSystem.current.enabled = false;
		se.PlaySeCommon((int)Common.SOUND.YESNO, (int)Common.SOUNDYN.YES);
		Wipe.FadeOut();
		step = STEP.NEXT_BOOKMARK;
	}

	public void OnClick_OPTION()
	{
		EventSystem.current.enabled = false;
		se.PlaySeCommon((int)Common.SOUND.YESNO, (int)Common.SOUNDYN.YES);
		Wipe.FadeOut();
		step = STEP.NEXT_OPTION;
	}

	public void OnClick_CONFIG()
	{
		EventSystem.current.enabled = false;
		se.PlaySeCommon((int)Common.SOUND.YESNO, (int)Common.SOUNDYN.YES);
		Wipe.FadeOut();
		step = STEP.NEXT_CONFIG;
	}

	public void OnClick_PREFSDELETE()
	{
		// Clears all stored user data.
		UserData.DeleteAll();
	}
}
