/*
 * Popup for writing SoundPlayer.GetDBSaveData into numbered bookmark slots. On the first frame it
 * fills each slot from the database, then scales the window up over popTime and waits. Tapping an
 * empty slot saves at once, while a filled slot raises an overwrite dialog whose callback saves or
 * cancels. Closing shrinks the window and unloads the WinBookmark scene, and resumes sound if the
 * player state is PLAYERST_BM_PAUSE.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Purchasing;

public class WinBookmark : MonoBehaviour
{
	/// <summary>
	/// Seconds for the open and close animation; cnt counts elapsed time and is reset after each.
	/// </summary>
	private float popTime = 0.3f;

    private float cnt;

	public GameObject win;
	public GameObject[] bookmark;

	private RectTransform winRect;

	private SeManager se;
    private SoundPlayer sound;
	private ComepUserTable dbTable;

	private int dialogMesId;
	private int bmarkNo;

	/// <summary>
	/// Shown from a slot tap until the save ends or the dialog closes.
	/// </summary>
	public GameObject touchGuard;

	private enum STEP
	{
		INIT = 0,
		OPEN,
		MAIN,
		DIALOG,
		DIALOG_,
		BACK,
	}
	private STEP step = STEP.INIT;

    // Use this for initialization
    void Awake() {
    }
    void Start()
	{
		winRect = win.GetComponent<RectTransform>();
		// Starts at zero scale so the OPEN step can grow it.
		winRect.localScale = new Vector2(0, 0);
		se = SeManager.Instance;
        sound = SoundPlayer.Instance;
		dbTable = MyDatabase.Instance.GetComepUserTable();
    }

	// Update is called once per frame
	void Update()
	{
		switch (step)
		{
		case STEP.INIT:
			// 栞を表示する
			for (int i = 0; i < bookmark.Length; i++)
			{
				// Slot i maps to database key i + 1; records still marked initial leave the slot
				// blank.
				ComepUserData data = dbTable.SelectFromPrimaryKey(i + 1);
				if (data.initial == false)
				{
					bookmark[i].GetComponent<BookmarkData>().setBookmark(data);
				}
			}

			step = STEP.OPEN;
			break;
		case STEP.OPEN:
			cnt += Time.deltaTime;
			// Linear growth: with popTime 0.3, scale is 0.5 after 0.15 seconds. It is clamped to
			// 1, at which point MAIN begins.
			float scale = (1.0f / popTime) * cnt;
			if (scale >= 1.0f)
			{
				scale = 1.0f;
			}
			winRect.localScale = new Vector2(scale, scale);

			if (scale >= 1.0f)
			{
				cnt = 0.0f;
				step = STEP.MAIN;
			}
			break;
		case STEP.MAIN:
			if (Application.platform == RuntimePlatform.Android && Input.GetKeyDown(KeyCode.Escape))
			{
				Deselect_PANEL();
			}
			break;
		case STEP.DIALOG:
			Debug.Log(Common.dialogMes[dialogMesId]);
			switch (dialogMesId)
			{
				case Common.OVERWRITECHECK:
					DialogManager.Instance.SetLabel("OK", "キャンセル", string.Empty);
					break;
			}
			// The dialog is requested once, then step moves to DIALOG_, which has no case, so
			// Update idles until the callback sets MAIN.
			DialogManager.Instance.ShowSelectDialog(Common.dialogMes[dialogMesId], delegate (bool result)
                    {
                        Debug.Log(result);
                        if (result)
                        {
                            se.PlaySeCommon((int)Common.SOUND.YESNO, (int)Common.SOUNDYN.YES);

                            ComepUserData dbData = sound.GetDBSaveData();

                            var c = new System.Globalization.CultureInfo("ja-JP");
                            // Stored as the string of DateTime.ToBinary so BookmarkData can parse
                            // it back with FromBinary.
                            dbData.save_date = System.DateTime.Now.ToBinary().ToString(c);
                            dbData.id = bmarkNo;
                            dbData.initial = false;
                            dbData.save_blockStart = false;

                            dbData.DebugPrint();

                            dbTable.Update(dbData);

                            bookmark[bmarkNo - 1].GetComponent<BookmarkData>().setBookmark(dbData);
                        }
                        else
                        {
                            se.PlaySeCommon((int)Common.SOUND.YESNO, (int)Common.SOUNDYN.NO);
                        }
                        step = STEP.MAIN;

                        touchGuard.SetActive(false);
                        return;
                    });
			step = STEP.DIALOG_;
			break;
		case STEP.BACK:
			cnt += Time.deltaTime;
			scale = 1.0f - ((1.0f / popTime) * cnt);
			if (scale <= 0.0f)
			{
				scale = 0.0f;
			}
			winRect.localScale = new Vector2(scale, scale);

			if (scale <= 0.0f)
			{
				cnt = 0.0f;

				// Unloads this popup's own scene once the shrink completes.
				SceneManager.UnloadScene("WinBookmark");
			}
			break;
		}
	}
	// 戻るボタンのonClickで呼ばれる
	public void Deselect_PANEL()
	{
		// Acts only in MAIN, so back taps during opening, closing or the dialog are ignored.
		if (step == STEP.MAIN)
		{
			se.PlaySeCommon((int)Common.SOUND.YESNO, (int)Common.SOUNDYN.NO);

			step = STEP.BACK;
            Player.player_bmType = Player.BOOKMARK_END;
            // Sound resumes only when SoundPlayer reports status 2 and the player state is
            // PLAYERST_BM_PAUSE; the screen is then kept awake.
            if (sound.GetPlayStatus() == 2 && Common.player_st == Common.PLAYERST_BM_PAUSE)
            {
                Screen.sleepTimeout = SleepTimeout.NeverSleep;
                Common.player_st = Common.PLAYERST_PLAYING;
                sound.Resume();
            }
		}
	}

	// 栞を押した時
	public void OnClick_BOOKMARK(int no)
	{
		// no is 1-based: slot no sits at bookmark[no - 1].
		bmarkNo = no;

		touchGuard.SetActive(true);

		se.PlaySeCommon((int)Common.SOUND.YESNO, (int)Common.SOUNDYN.YES);

		Debug.Log("栞番号：" + bmarkNo);

		BookmarkData data = bookmark[bmarkNo - 1].GetComponent<BookmarkData>();
		if (data.isConfigured())
		{
			// 閉じる途中は上書きの確認を出さない
			if (step == STEP.BACK)
			{
				touchGuard.SetActive(false);
				return;
			}
			dialogMesId = Common.OVERWRITECHECK;
			step = STEP.DIALOG;
		}
		else
		{
			// An empty slot is written immediately without confirmation, with the same fields the
			// overwrite dialog sets.
			ComepUserData dbData = sound.GetDBSaveData();

			var c = new System.Globalization.CultureInfo("ja-JP");
			dbData.save_date = System.DateTime.Now.ToBinary().ToString(c);
			dbData.id = bmarkNo;
			dbData.initial = false;
			dbData.save_blockStart = false;

			dbData.DebugPrint();

			dbTable.Update(dbData);

			data.setBookmark(dbData);

			touchGuard.SetActive(false);
		}
	}
}
