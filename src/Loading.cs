/*
 * Runs the Loading scene that sits between scene changes: another scene records its target with
 * SetLevelName and loads this one, and Update then downloads any queued URLs before loading the
 * target asynchronously. The static fields outlive scene loads, so they carry the queued
 * downloads, the current, previous and target scene names and a back stack of earlier scenes from
 * one visit to the next. During a download it fades in, shows a counter and progress bar and fades
 * out at the end. If the download fails, a dialog offers a retry or a jump to Top.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class Loading : MonoBehaviour
{
	public GameObject load;
	public GameObject download;
	public GameObject downloadCnt;
	public GameObject downloadProgress;
	public GameObject downloadProgressBar;

	private Text downloadText;
	private Text cntText;
	private Text progressText;
	private Image progressBar;
	private HttpRequestManager http;
	private SeManager se;
	private int dialogMesId;
	private BgmManager bgm;

	private enum STEP
	{
		INIT = 0,
		MAIN,
		DOWNLOAD,
		DOWNLOAD_,
		DOWNLOAD_FADE,
		DIALOG,
		DIALOG_,
		LOAD
	}

	/// <summary>
	/// Other scenes fill this list before loading this one, and MAIN clears it once the downloads
	/// have finished or been abandoned.
	/// </summary>
	private static List<string> downloadUrl = new List<string>();

	public static bool fSameScene = false;
	/// <summary>
	/// Back stack of scene names: MAIN pushes the scene being left on forward moves, and
	/// GetBeforeLevelName pops it.
	/// </summary>
	private static Stack<string> before = new Stack<string>();
	private static bool fBack = false;
	private static string prev = "Logo";
	private static string now = "Logo";
	private static string next = now;
	/// <summary>
	/// When false, the caller wants the load object hidden; INIT applies it on the first frame.
	/// </summary>
	private static bool loadDisp = false;

	public static void AddDownloadUrl(string url)
	{
		downloadUrl.Add(url);
	}

	public static int GetDownloadUrlCnt()
	{
		return downloadUrl.Count;
	}

	public static void SetLevelName(string name)
	{
		SetLevelName(name, true);
	}

	public static void SetLevelName(string name, bool flag)
	{
		next = name;
		loadDisp = flag;
	}

	/// <summary>
	/// Pops the last scene left behind, or gives Top when the stack is empty. It also sets fBack so
	/// the next MAIN step does not push the scene being left, which would put it straight back on
	/// the stack.
	/// </summary>
	public static string GetBeforeLevelName()
	{
		fBack = true;
		return before.Count > 0 ? before.Pop() : "Top";
	}

	public static string GetNowLevelName()
	{
		return now;
	}

	public static string GetPrevLevelName()
	{
		return prev;
	}

	public static void ClearBeforeLevelName()
	{
		before.Clear();
	}

	/// <summary>
	/// Names are pushed in order, so the last argument is the first one GetBeforeLevelName pops.
	/// </summary>
	public static void StackBeforeLevelName(params string[] name)
	{
		for (int i = 0; i < name.Length; i++)
		{
			before.Push(name[i]);
		}
	}

	private STEP step;

	void Start()
	{
		downloadText = download.GetComponent<Text>();
		cntText = downloadCnt.GetComponent<Text>();
		progressText = downloadProgress.GetComponent<Text>();
		progressBar = downloadProgressBar.GetComponent<Image>();

		se = SeManager.Instance;
		http = HttpRequestManager.Instance;
	}

	void Update()
	{
		switch (step)
		{
			case STEP.INIT:
				// With no queued URLs INIT goes straight to MAIN. With three URLs, for example,
				// the counter starts at 0/3 and the bar is empty while the screen fades in.
				load.SetActive(loadDisp);
				fSameScene = false;
				if (downloadUrl.Count > 0)
				{
					cntText.text = "" + 0 + "/" + downloadUrl.Count;
					progressBar.fillAmount = 0;
					Wipe.FadeIn();
					step = STEP.DOWNLOAD;
				}
				else
				{
					step = STEP.MAIN;
				}
				break;

			case STEP.MAIN:
				downloadUrl.Clear();
				download.SetActive(false);
				downloadCnt.SetActive(false);
				downloadProgress.SetActive(false);
				http.InterruptionCnt = -1;

				// A forward move pushes the scene being left. Asking for the scene already shown
				// pushes nothing and raises fSameScene instead.
				if (fBack == false)
				{
					if (now != next)
					{
						before.Push(now);
					}
					else
					{
						fSameScene = true;
					}
				}
				// BGM rules: Logo to Top starts the system track, entering Player or Config stops
				// it, and leaving Player or Config for any other scene restarts it. For example,
				// Player to Top takes the third branch and Player to Config takes the second.
				if (now != next)
				{
					if ((now.Equals("Logo") == true) && (next.Equals("Top") == true))
					{
						bgm = BgmManager.Instance;
						bgm.PlayBgmCommon(BgmManager.ACB_SYSTEM, BgmManager.M01);
					}
					else if ((next.Equals("Player") == true) || (next.Equals("Config") == true))
					{
						bgm = BgmManager.Instance;
						bgm.StopBgmCommon();
					}
					else if ((now.Equals("Player") == true) || (now.Equals("Config") == true))
					{
						if ((next.Equals("Player") == false) && (next.Equals("Config") == false))
						{
							bgm = BgmManager.Instance;
							bgm.PlayBgmCommon(BgmManager.ACB_SYSTEM, BgmManager.M01);
						}
					}
				}
				fBack = false;
				prev = now;
				now = next;

				// LoadSceneAsync in its default single mode unloads this scene once the target is
				// ready, so LOAD only idles until then.
				SceneManager.LoadSceneAsync(now);
				step = STEP.LOAD;
				break;
			
			case STEP.LOAD:
				break;

			case STEP.DOWNLOAD:
				// Waits for the fade-in to end before starting the download coroutine on the
				// shared URL list.
				if (Wipe.IsEnd() == true)
				{
					StartCoroutine(http.DataDownload(downloadUrl));
					cntText.text = "" + http.DownloadCnt + "/" + http.DownloadNum;
					progressBar.fillAmount = 0.0f;
					step = STEP.DOWNLOAD_;
				}
				break;

			case STEP.DOWNLOAD_:
				// Polls the request state every frame and refreshes the counter and bar, even on
				// the frame it leaves this step.
				if (http.State == HttpRequestManager.FINISH)
				{
					Wipe.FadeOut();
					step = STEP.DOWNLOAD_FADE;
				}
				else if (http.State == HttpRequestManager.ERROR)
				{
					dialogMesId = Common.DOWNLOADERROR;
					step = STEP.DIALOG;
				}
				cntText.text = "" + http.DownloadCnt + "/" + http.DownloadNum;
				progressBar.fillAmount = http.Progress;
				break;

			case STEP.DOWNLOAD_FADE:
				if (Wipe.IsEnd() == true)
				{
					step = STEP.MAIN;
				}
				break;

			case STEP.DIALOG:
				// The dialog is shown once. The step then waits in DIALOG_ until the callback sets
				// the next step.
				Debug.Log(Common.dialogMes[dialogMesId]);
				DialogManager.Instance.SetLabel("はい", "トップへ", "");
				DialogManager.Instance.ShowSelectDialog(Common.dialogMes[dialogMesId], (bool result) => {
					Debug.Log(result);
					if (result == true)
					{
						se.PlaySeCommon((int)Common.SOUND.YESNO, (int)Common.SOUNDYN.YES);
						switch (dialogMesId)
						{
							case Common.DOWNLOADERROR:
								step = STEP.DOWNLOAD;
								break;
						}
					}
					else
					{
						se.PlaySeCommon((int)Common.SOUND.YESNO, (int)Common.SOUNDYN.NO);
						switch (dialogMesId)
						{
							case Common.DOWNLOADERROR:
								// Declining sends the flow to Top: MAIN then clears the unfinished
								// URLs and loads Top instead of the requested scene.
								next = "Top";
								Wipe.FadeOut();
								step = STEP.DOWNLOAD_FADE;
								break;
						}
					}
				});
				step = STEP.DIALOG_;
				break;
			
			case STEP.DIALOG_:
				break;
		}
	}
}
