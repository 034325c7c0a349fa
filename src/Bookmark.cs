/*
 * Lists the saved bookmark slots. When the user taps one, it checks the subscription and the
 * slot's episode through a chain of server calls, then hands off to the player scene. Update
 * drives everything through the STEP field. Each API step shows the indicator, starts a coroutine
 * on the shared HttpRequestManager and moves to its underscore twin, which polls ProcEnd every
 * frame and picks the next step or a dialog. Dialog callbacks write step later, so Update and the
 * callbacks share that field. Scene changes wait for the wipe to end, set a level name on Loading
 * and then load the Loading scene.
 */
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

/// <summary>
/// 栞
/// </summary>
public class Bookmark : MonoBehaviour
{
    /// <summary>
    /// Steps come in pairs: a plain step starts its work once, and the trailing-underscore step
    /// waits for the result. INIT is the enum's default value, so a new component begins there on
    /// its first frame.
    /// </summary>
    private enum STEP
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
        MAIN,
        MENU,
        NEXT_PLAYER,
        NEXT_CONFIG,
        NEXT_TOP
    }

    // サウンド
    private SeManager se;
    private VoiceManager voice;
    private SoundPlayer sound;
    /// <summary>
    /// Playback handle of the bookmark voice started in OnClick_BMARK. NEXT_PLAYER waits until its
    /// status is Removed, so the line is not cut off by the scene change.
    /// </summary>
    private CriAtomExPlayback pb;

    /// <summary>
    /// Every API step polls this one manager's ProcEnd, State, ErrorCode and ResponseText, so each
    /// result is read in the underscore step before the next request starts.
    /// </summary>
    private HttpRequestManager http;

    // DBテーブル
    private ComepUserTable dbTable;

    /// <summary>
    /// Slot objects in order. Index i pairs with database key i + 1, and OnClick_BMARK receives the
    /// 1-based number.
    /// </summary>
    public GameObject[] bookmark;
    /// <summary>
    /// Overlay activated when a slot is chosen, to block further taps while requests run. The
    /// dialog paths that return to MAIN deactivate it.
    /// </summary>
    public GameObject touchGuard;

    /// <summary>
    /// 1-based number of the slot being opened. It is kept for the voice choice and for clearing
    /// the slot when its episode is no longer listed.
    /// </summary>
    private int bmarkNo;

    /// <summary>
    /// Index into Common.dialogMes, set by the API steps. The DIALOG step and its callbacks branch
    /// on it.
    /// </summary>
    private int dialogMesId;

    private STEP step;

    /// <summary>
    /// Unity runs Start before the first Update, so these references are ready when INIT reads the
    /// table.
    /// </summary>
    void Start()
    {
        // SEマネージャーのインスタンスを取得
        se = SingletonMonoBehaviour<SeManager>.Instance;
        voice = SingletonMonoBehaviour<VoiceManager>.Instance;
        sound = SingletonMonoBehaviour<SoundPlayer>.Instance;

        http = HttpRequestManager.Instance;

        // UserDataテーブルを取得
        dbTable = MyDatabase.Instance.GetComepUserTable();
    }
        
    void Update()
    {
        switch (step)
        {
            // Fills slot i from row i + 1 and leaves slots whose row is still marked initial
            // untouched. With four slots, for example, keys 1 to 4 are read.
            case STEP.INIT:
                for (int i = 0; i < bookmark.Length; i++)
                {
                    var saveData = dbTable.SelectFromPrimaryKey(i + 1);

                    if (saveData.initial != true)
                    {
                        bookmark[i].GetComponent<BookmarkData>().setBookmark(saveData);
                    }
                }

                Wipe.FadeIn();
                // INIT moves on in the same frame, so the slots are filled and the fade-in started
                // only once.
                step = STEP.MAIN;
                break;

            case STEP.MAIN:
                // The Android back key acts like the menu button, and only while idle in MAIN.
                if (Application.platform == RuntimePlatform.Android && Input.GetKeyDown(KeyCode.Escape))
                {
                    OnClick_MENU();
                }
                break;

            case STEP.MENU:
                // Each transition step checks the wipe every frame and loads the Loading scene
                // only once the fade-out has finished.
                if (Wipe.IsEnd())
                {
                    Loading.SetLevelName("Menu");
                    SceneManager.LoadScene("Loading");
                }
                break;

            case STEP.NEXT_PLAYER:
                // Called on every waiting frame, so any indicator left by the API steps is gone
                // before the scene changes.
                http.HideIndicator();
                // Both the wipe and the bookmark voice must be finished before the player loads.
                if (Wipe.IsEnd() && pb.GetStatus() == CriAtomExPlayback.Status.Removed)
                {
                    Loading.SetLevelName("Player");
                    SceneManager.LoadScene("Loading");
                }
                break;

            case STEP.NEXT_CONFIG:
                http.HideIndicator();
                if (Wipe.IsEnd())
                {
                    Loading.SetLevelName("Config");
                    SceneManager.LoadScene("Loading");
                }
                break;

            case STEP.NEXT_TOP:
                http.HideIndicator();
                if (Wipe.IsEnd())
                {
                    Loading.SetLevelName("Top");
                    SceneManager.LoadScene("Loading");
                }
                break;

            case STEP.API_USERIAPINFO:
                http.ShowIndicator();
                StartCoroutine(http.ProcessGetIAPInfo());
                step = STEP.API_USERIAPINFO_;
                break;
            case STEP.API_USERIAPINFO_:
                // Nothing changes until ProcEnd is set. A finished request whose state is neither
                // 2 nor -1 also leaves this step polling.
                if (http.ProcEnd)
                {
                    if (http.State == 2)
                    {
                        Debug.Log(http.ResponseText);
                        // JSON形式から変換
                        var response = JsonUtility.FromJson<ResponseSubscribe>(http.ResponseText);

                        // サブスク状態(登録、未登録)を保存
                        UserData.Subscriber = response.user_status.subscribe ? "YES" : "NO";

                        // データ保存
                        UserData.Save();

                        // With the debug flag on, the subscription result is saved but not
                        // checked, so the slot opens either way. Otherwise a "NO" subscriber gets
                        // message 8 and goes no further.
                        if (Common.SUBSCRIBERDEBUGFLAG == true)
                        {
                            // サブスクリプション配信デバック中

                            if (sound.save_listId == 0)
                            {
                                // 栞選択データがプロローグの時
                                Debug.Log("しおり：プロローグ");
                                // List id 0 needs no episode lookup or download, so the screen
                                // fades out and the player loads directly.
                                Wipe.FadeOut();
                                step = STEP.NEXT_PLAYER;
                            }
                            else
                            {
                                // 栞選択データがプロローグではない時
                                Debug.Log("しおり：プロローグ以外");
                                // Any other episode is first checked against the server's episode
                                // list.
                                step = STEP.API_GETEPISODELIST;
                            }
                        }
                        else
                        {
                            // サブスク
                            if (UserData.Subscriber == "NO")
                            {
                                //未登録
                                dialogMesId = 8;
                                step = STEP.DIALOG;
                            }
                            else
                            {
                                //登録済
                                if (sound.save_listId == 0)
                                {
                                    // 栞選択データがプロローグの時
                                    Debug.Log("しおり：プロローグ");
                                    Wipe.FadeOut();
                                    step = STEP.NEXT_PLAYER;
                                }
                                else
                                {
                                    // 栞選択データがプロローグではない時
                                    Debug.Log("しおり：プロローグ以外");
                                    step = STEP.API_GETEPISODELIST;
                                }
                            }


                        }
                    }
                    else if (http.State == -1)
                    {
                        // Error code 4 picks message 15; any other failure picks message 2. Both
                        // go through the DIALOG step.
                        if (http.ErrorCode == 4)
                        {
                            //ログインできない
                            dialogMesId = 15;
                        }
                        else
                        {
                            //API1失敗
                            dialogMesId = 2;
                        }
                        step = STEP.DIALOG;
                    }
                }
                break;

            case STEP.API_GETEPISODELIST:
                http.ShowIndicator();
                StartCoroutine(http.ProcessGetEpisodeList());
                step = STEP.API_GETEPISODELIST_;
                break;
            case STEP.API_GETEPISODELIST_:
                if (http.ProcEnd)
                {
                    if (http.State == HttpRequestManager.FINISH)
                    {
                        Debug.Log(http.ResponseText);
                        // The parsed list is kept in Common.episodeList. It is then searched
                        // linearly for the bookmark's list id, stopping at the first match. An
                        // empty list counts as not found.
                        Common.episodeList = JsonUtility.FromJson<ResponseEpisodeList>(http.ResponseText);

                        bool found = false;
                        for (int i = 0; i < Common.episodeList.episode_list.Length; i++)
                        {
                            if (Common.episodeList.episode_list[i].id == sound.save_listId)
                            {
                                found = true;
                                break;
                            }
                        }

                        if (found == true)
                        {
                            // Looks for the bookmark's audio file under the persistent data path.
                            // If it is missing, the whole episode is fetched; if it is present,
                            // only an update check is made.
                            if (File.Exists(Path.Combine(Application.persistentDataPath, sound.save_acbFileName)) == false)
                            {
                                //音声未ダウンロードの場合、次へ
                                step = STEP.API_GETEPISODE;
                            }
                            else
                            {
                                //音声ダウンロード済の場合、次へ
                                step = STEP.API_EPIUPDATECHECK;
                            }
                        }
                        else
                        {
                            // The episode is no longer listed, and the resulting dialog's button
                            // clears this slot.
                            dialogMesId = Common.PUBLISHENDERROR;
                            step = STEP.DIALOG;
                        }
                    }
                    else if (http.State == HttpRequestManager.ERROR)
                    {
                        // A maintenance error leads to a dialog whose only button goes to the top
                        // screen. Any other failure offers a retry.
                        if (http.ErrorCode == HttpRequestManager.MAINTENANCE)
                        {
                            //ログインできない
                            dialogMesId = Common.SERVERMAINTENANCE;
                        }
                        else
                        {
                            //API2失敗
                            dialogMesId = Common.EPILISTERROR;
                        }

                        step = STEP.DIALOG;
                    }
                }

                break;
            case STEP.API_GETEPISODE:
                http.ShowIndicator();
                StartCoroutine(http.ProcessGetEpisode(sound.save_listId));
                step = STEP.API_GETEPISODE_;
                break;
            case STEP.API_GETEPISODE_:
                if (http.ProcEnd)
                {
                    if (http.State == HttpRequestManager.FINISH)
                    {
                        Debug.Log(http.ResponseText);
                        // JSON形式から変換
                        var response = JsonUtility.FromJson<ResponseEpisode>(http.ResponseText);

                        Debug.Log(response.episode_file);

                        // Each returned file URL is queued on Loading for download before the
                        // player runs. An empty array queues nothing, but the flow continues the
                        // same way.
                        for (int i = 0; i < response.episode_file.Length; i++)
                        {
                            Loading.AddDownloadUrl(response.episode_file[i]);
                            Debug.Log("ダウンロード追加：" + response.episode_file[i]);
                        }


                        //ストーリー選択時のデータを変更
                        sound.fContinue = false;
                        // New files mean playback cannot resume, so resume is switched off and the
                        // start time set to 0.
                        sound.save_time = 0;


                        //サブデータベースのストーリーデータを0にする
                        //ストーリメニュー選択で始めるメニューを変更する為
                        for (int i = 0; i < Common.DB_SAVEDATAMAX; i++)
                        {
                            // Checks every saved row with keys 1 to DB_SAVEDATAMAX. Each row
                            // pointing at the same list id gets save_time set to
                            // THISEPISODE_UPDATED, and a later update check that finds this marker
                            // in sound.save_time restarts the episode.
                            var saveData = dbTable.SelectFromPrimaryKey(i + 1);
                            if (saveData.initial != true)
                            {
                                if (saveData.save_listId == sound.save_listId)
                                {
                                    saveData.save_time = Common.THISEPISODE_UPDATED;
                                    dbTable.Update(saveData);
                                }
                            }
                        }

                        // 正常にレスポンスがあったら次を実行
                        dialogMesId = Common.DIALOG_UPDATECONFIRMBEFORE;
                        // After queuing downloads, a one-button notice appears, and its button
                        // leads to the player.
                        step = STEP.DIALOG;

                    }
                    else if (http.State == HttpRequestManager.ERROR)
                    {
                        if (http.ErrorCode == HttpRequestManager.MAINTENANCE)
                        {
                            //ログインできない
                            dialogMesId = Common.SERVERMAINTENANCE;
                        }
                        else
                        {
                            //API3失敗
                            dialogMesId = Common.EPIERROR;
                        }

                        step = STEP.DIALOG;
                    }
                }
                break;
            case STEP.API_EPIUPDATECHECK:
                http.ShowIndicator();
                // Asks the server which files of the already downloaded episode have changed.
                StartCoroutine(http.ProcessCheckUpdateEpisode(sound.save_listId));
                step = STEP.API_EPIUPDATECHECK_;
                break;
            case STEP.API_EPIUPDATECHECK_:
                if (http.ProcEnd)
                {
                    if (http.State == HttpRequestManager.FINISH)
                    {
                        Debug.Log(http.ResponseText);
                        // JSON形式から変換
                        var response = JsonUtility.FromJson<ResponseUpdateFile>(http.ResponseText);

                        Debug.Log(response.update_file);

                        // There are three outcomes. Changed files are queued and handled like a
                        // fresh download. With no changes but the marker time, the episode
                        // restarts from the beginning. Otherwise it resumes where the bookmark
                        // left off.
                        if (response.update_file.Length > 0)
                        {
                            for (int i = 0; i < response.update_file.Length; i++)
                            {
                                Loading.AddDownloadUrl(response.update_file[i]);
                            }

                            //ストーリー選択時のデータを変更
                            sound.fContinue = false;
                            sound.save_time = 0;

                            //サブデータベースのストーリーデータを0にする
                            //ストーリメニュー選択で始めるメニューを変更する為
                            for (int i = 0; i < Common.DB_SAVEDATAMAX; i++)
                            {
                                var saveData = dbTable.SelectFromPrimaryKey(i + 1);
                                if (saveData.initial != true)
                                {
                                    if (saveData.save_listId == sound.save_listId)
                                    {
                                        saveData.save_time = Common.THISEPISODE_UPDATED;
                                        dbTable.Update(saveData);
                                    }
                                }
                            }

                            // エピソードに変更がある場合、次を実行
                            dialogMesId = Common.DIALOG_UPDATECONFIRMBEFORE;
                        }
                        else if (sound.save_time == Common.THISEPISODE_UPDATED)
                        {
                            //どこかで更新されたエピソード
                            Debug.Log("どこかで更新されたエピソード(先頭から始める)");
                            sound.fContinue = false;

                            // This case uses its own message id, and its button also leads to the
                            // player.
                            dialogMesId = Common.DIALOG_UPDATECONFIRMAFTER;
                        }
                        else
                        {
                            //更新も取得もどこかで更新もないエピソード
                            Debug.Log("更新も取得もどこかで更新もないエピソード(続きから始める)");
                            Wipe.FadeOut();
                            step = STEP.NEXT_PLAYER;
                            // This break leaves the switch before the shared DIALOG assignment
                            // below, so the player transition is not overwritten.
                            break;
                        }

                        // 正常にレスポンスがあったら次を実行
                        step = STEP.DIALOG;
                    }
                    else if (http.State == HttpRequestManager.ERROR)
                    {
                        if (http.ErrorCode == HttpRequestManager.MAINTENANCE)
                        {
                            //ログインできない
                            dialogMesId = Common.SERVERMAINTENANCE;
                        }
                        else
                        {
                            //API4失敗
                            dialogMesId = Common.EPIUPDATECHECKERROR;
                        }

                        step = STEP.DIALOG;
                    }
                }

                break;

            // Runs once per dialog: it sets the button labels, shows the dialog with a callback,
            // then parks in DIALOG_ until the callback writes a new step. A callback invoked
            // inside the Show call itself would have its step overwritten by the DIALOG_
            // assignment at the end.
            case STEP.DIALOG:

                // dialogMesId must be a valid index into Common.dialogMes, otherwise this lookup
                // throws before any dialog appears.
                Debug.Log(Common.dialogMes[dialogMesId]);
                // Label sets by case: yes/no for retryable request errors, and a single close
                // button when the episode is gone. The expiration case gets to-settings/to-top,
                // maintenance a single to-top button, and the two update notices a single yes.
                switch (dialogMesId)
                {
                    case Common.IAPINFOERROR:
                    case Common.EPILISTERROR:
                    case Common.EPIERROR:
                    case Common.EPIUPDATECHECKERROR:
                        DialogManager.Instance.SetLabel("はい", "いいえ");
                        break;
                    case Common.PUBLISHENDERROR:
                        DialogManager.Instance.SetLabel("", "", "閉じる");
                        break;
                    case Common.EXPIRATIONERROR:
                        DialogManager.Instance.SetLabel("設定へ", "トップへ");
                        break;
                    case Common.SERVERMAINTENANCE:
                        DialogManager.Instance.SetLabel("", "", "トップへ");
                        break;
                    case Common.DIALOG_UPDATECONFIRMBEFORE:
                    case Common.DIALOG_UPDATECONFIRMAFTER:
                        DialogManager.Instance.SetLabel("", "", "はい");
                        break;
                }

                // An id named in neither switch shows no dialog. The step still moves to DIALOG_,
                // and nothing advances it from there.
                switch (dialogMesId)
                {
                    case Common.IAPINFOERROR:
                    case Common.EPILISTERROR:
                    case Common.EPIERROR:
                    case Common.EPIUPDATECHECKERROR:
                    case Common.EXPIRATIONERROR:
                        DialogManager.Instance.ShowSelectDialog(Common.dialogMes[dialogMesId], (result) =>
                        {
                            Debug.Log(result);

                            // Yes on a request error returns to that request's starting step,
                            // which shows the indicator again and restarts the coroutine.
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
                                        Wipe.FadeOut();
                                        step = STEP.NEXT_CONFIG;
                                        break;
                                }
                            }
                            else
                            {
                                // No on a request error drops the touch guard and indicator and
                                // returns to MAIN, so another slot can be chosen. On the
                                // expiration case it fades out to the top screen.
                                se.PlaySeCommon((int)Common.SOUND.YESNO, (int)Common.SOUNDYN.NO);
                                switch (dialogMesId)
                                {
                                    case Common.IAPINFOERROR:
                                    case Common.EPILISTERROR:
                                    case Common.EPIERROR:
                                    case Common.EPIUPDATECHECKERROR:
                                        touchGuard.SetActive(false);
                                        http.HideIndicator();
                                        step = STEP.MAIN;
                                        break;
                                    case Common.EXPIRATIONERROR:
                                        Wipe.FadeOut();
                                        step = STEP.NEXT_TOP;
                                        break;
                                }
                            }

                        });
                        break;

                    case Common.PUBLISHENDERROR:
                    case Common.SERVERMAINTENANCE:
                    case Common.DIALOG_UPDATECONFIRMBEFORE:
                    case Common.DIALOG_UPDATECONFIRMAFTER:
                        DialogManager.Instance.ShowSubmitDialog(Common.dialogMes[dialogMesId], (result) =>
                        {
                            se.PlaySeCommon((int)Common.SOUND.YESNO, (int)Common.SOUNDYN.YES);

                            switch (dialogMesId)
                            {
                                case Common.PUBLISHENDERROR:
                                    touchGuard.SetActive(false);
                                    // The slot's display is cleared. Its database row is then
                                    // overwritten with the contents of the row stored under
                                    // DB_INITIALIZE, re-keyed to this slot's id.
                                    bookmark[bmarkNo - 1].GetComponent<BookmarkData>().Clear();
                                    var saveData = dbTable.SelectFromPrimaryKey(Common.DB_INITIALIZE);
                                    saveData.id = bmarkNo;
                                    dbTable.Update(saveData);
                                    http.HideIndicator();
                                    step = STEP.MAIN;
                                    break;
                                case Common.SERVERMAINTENANCE:
                                    Wipe.FadeOut();
                                    step = STEP.NEXT_TOP;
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

                step = STEP.DIALOG_;
                break;
            // Idle until a dialog callback sets another step.
            case STEP.DIALOG_:
                break;
        }
    }

    /// <summary>
    /// Disabling the EventSystem stops all further UI input in this scene. MENU then waits for the
    /// fade-out before loading the menu.
    /// </summary>
    public void OnClick_MENU()
    {
        EventSystem.current.enabled = false;
        se.PlaySeCommon((int)Common.SOUND.YESNO, (int)Common.SOUNDYN.YES);
        Wipe.FadeOut();
        step = STEP.MENU;
    }

    /// <summary>
    /// no is the 1-based slot number, and unconfigured slots ignore the tap. Resume is assumed here
    /// and is turned off later only if the episode files change or carry the update marker.
    /// </summary>
    public void OnClick_BMARK(int no)
    {
        if (bookmark[no - 1].GetComponent<BookmarkData>().isConfigured())
        {
            bmarkNo = no;

            Debug.Log("栞番号：" + bmarkNo);
            ComepUserData saveData = dbTable.SelectFromPrimaryKey(bmarkNo);

            // player用のサウンドをセット
            sound.fContinue = true;
            // The API steps that follow read the episode id, audio file name and time from the
            // sound player.
            sound.SetDBSaveData(saveData);

            // 入力遮断パネル表示
            touchGuard.SetActive(true);

            //ダウンロード状態をチェック
            step = STEP.API_USERIAPINFO;

            // 音声再生
            switch (bmarkNo)
            {
                // Each of the eight DB_BOOKMARK numbers plays its own character line. Any other
                // number starts no voice and leaves pb as it was.
                case Common.DB_BOOKMARK1:
                    pb = voice.PlayVoiceCommon(VoiceManager.ACB_CHARACTERVOICE, VoiceManager.CHAR_BOOKMARK1);
                    break;
                case Common.DB_BOOKMARK2:
                    pb = voice.PlayVoiceCommon(VoiceManager.ACB_CHARACTERVOICE, VoiceManager.CHAR_BOOKMARK2);
                    break;
                case Common.DB_BOOKMARK3:
                    pb = voice.PlayVoiceCommon(VoiceManager.ACB_CHARACTERVOICE, VoiceManager.CHAR_BOOKMARK3);
                    break;
                case Common.DB_BOOKMARK4:
                    pb = voice.PlayVoiceCommon(VoiceManager.ACB_CHARACTERVOICE, VoiceManager.CHAR_BOOKMARK4);
                    break;
                case Common.DB_BOOKMARK5:
                    pb = voice.PlayVoiceCommon(VoiceManager.ACB_CHARACTERVOICE, VoiceManager.CHAR_BOOKMARK5);
                    break;
                case Common.DB_BOOKMARK6:
                    pb = voice.PlayVoiceCommon(VoiceManager.ACB_CHARACTERVOICE, VoiceManager.CHAR_BOOKMARK6);
                    break;
                case Common.DB_BOOKMARK7:
                    pb = voice.PlayVoiceCommon(VoiceManager.ACB_CHARACTERVOICE, VoiceManager.CHAR_BOOKMARK7);
                    break;
                case Common.DB_BOOKMARK8:
                    pb = voice.PlayVoiceCommon(VoiceManager.ACB_CHARACTERVOICE, VoiceManager.CHAR_BOOKMARK8);
                    break;
            }
        }
    }
}
