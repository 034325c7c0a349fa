/*
 * Settings screen for sound volumes and for subscription purchase or restore, driven by Update
 * through the STEP field. Sliders preview volume on the Config channels at half the slider value.
 * Decide and Default store the raw values in UserData and apply half to the common volumes.
 * Purchase results arrive in Common.purchaseStatus and purchaseType; MAIN polls them each frame,
 * shows one notice and resets both to 0. On Android a saved receipt is first posted to the server,
 * and only a non-subscribed answer leads to a purchase.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;



/// <summary>
/// 設定画面
/// </summary> 
public class Config : MonoBehaviour
{
    /// <summary>
    /// INIT is the enum's default value, so the first Update starts there.
    /// </summary>
    private enum STEP
    {
        INIT,
        MAIN,
        BACK,
        API_POSTRECEIPT,
        API_POSTRECEIPT_,
        NEXT_HOWTORESTORE,
        NEXT_DXREG,
        NEXT_TOP,
        DIALOG,
        DIALOG_
    }

    // 音量の初期値
    private const float BGM_DEFAULTVOL = 1.0f;
    private const float VOICE_DEFAULTVOL = 1.0f;
    private const float SE_DEFAULTVOL = 1.0f;

    /// <summary>
    /// Overlay shown while a store purchase or restore is under way. It is hidden when a result or
    /// error dialog is handled.
    /// </summary>
    public GameObject iapBg;

    public Slider sliderBgm;
    public Slider sliderVoice;
    public Slider sliderSe;

    // サウンド
    private SeManager se;
    private VoiceManager voice;
    private BgmManager bgm;

    private IAPManager iapm;
    private HttpRequestManager http;

    public GameObject price;
    public GameObject decide;
    /// <summary>
    /// Decide button, enabled by any slider change and disabled on entry and after saving.
    /// </summary>
    private Button decideButton;

    private int dialogMesId;

    private STEP step;

    void Start()
    {
        decideButton = decide.GetComponent<Button>();

        // サウンドマネージャーのインスタンスを取得
        se = SingletonMonoBehaviour<SeManager>.Instance;
        voice = SingletonMonoBehaviour<VoiceManager>.Instance;
        bgm = SingletonMonoBehaviour<BgmManager>.Instance;

        http = SingletonMonoBehaviour<HttpRequestManager>.Instance;
        iapm = SingletonMonoBehaviour<IAPManager>.Instance;

        // Sliders start from stored UserData values. If their change events call the Slider_change
        // methods, these assignments enable Decide, and INIT turns it off again on the first
        // frame.
        sliderBgm.value = UserData.BgmVolume;
        sliderVoice.value = UserData.VoiceVolume;
        sliderSe.value = UserData.SeVolume;

        // Substring(1) drops the first character of the stored price, so "¥480" becomes "480". The
        // string needs at least one character or Substring throws.
        price.GetComponent<Text>().text = "月額 " + Common.itemPrice.Substring(1) + "円";
    }
		
    void Update()
    {
        switch (step)
        {
            case STEP.INIT:
                // Decide stays disabled until the user moves a slider.
                decideButton.interactable = false;
                Wipe.FadeIn();
                step = STEP.MAIN;
                break;

            case STEP.MAIN:

                // Statuses 4, 3 and 5 each show one notice, and resetting both Common fields to 0
                // afterwards keeps it from repeating. For status 4 both purchase types get the
                // same failure text. For status 3, type 1 thanks the user for the purchase and
                // type 2 confirms the restore.
                if (Common.purchaseStatus == 4)
                {

                    DialogManager.Instance.SetLabel("はい", "いいえ", "OK");

                    if (Common.purchaseType == 1)
                    {
                        DialogManager.Instance.ShowSubmitDialog("購入手続きに失敗しました。\n時間をおいて、再度ご確認ください。", (result) =>
                        {
                            se.PlaySeCommon(0, 2);
                            Debug.Log(result);
                        });
                    }
                    else if (Common.purchaseType == 2)
                    {
                        DialogManager.Instance.ShowSubmitDialog("購入手続きに失敗しました。\n時間をおいて、再度ご確認ください。", (result) =>
                        {
                            se.PlaySeCommon(0, 2);
                            Debug.Log(result);
                        });
                    }

                    Common.purchaseType = 0;
                    Common.purchaseStatus = 0;
                    iapBg.SetActive(false);
                    http.HideIndicator();

                }
                else if (Common.purchaseStatus == 3)
                {
                    DialogManager.Instance.SetLabel("はい", "いいえ", "OK");

                    if (Common.purchaseType == 1)
                    {
                        DialogManager.Instance.ShowSubmitDialog("ご購入ありがとうございました。\n購入手続きが完了しました。", (result) =>
                        {
                            se.PlaySeCommon(0, 2);
                            Debug.Log(result);
                        });
                    }
                    else if (Common.purchaseType == 2)
                    {
                        DialogManager.Instance.ShowSubmitDialog("リストアに成功致しました。\n引き続き、コメプリをお楽しみください。", (result) =>
                        {
                            se.PlaySeCommon(0, 2);
                            Debug.Log(result);
                        });
                    }

                    Common.purchaseType = 0;
                    Common.purchaseStatus = 0;
                    iapBg.SetActive(false);
                    http.HideIndicator();

                }
                else if (Common.purchaseStatus == 5)
                {

                    DialogManager.Instance.SetLabel("はい", "いいえ", "OK");

                    DialogManager.Instance.ShowSubmitDialog("ネットワークに接続できませんでした。", (result) =>
                    {
                        se.PlaySeCommon(0, 2);
                        Debug.Log(result);
                    });

                    Common.purchaseType = 0;
                    Common.purchaseStatus = 0;

                }else if (Common.purchaseStatus == 0 && Application.platform == RuntimePlatform.Android && Input.GetKeyDown(KeyCode.Escape))
                {
                    // The Android back key only works when no purchase result is pending.
                    OnClick_BACK();
                }
                break;

            case STEP.BACK:
                if (Wipe.IsEnd())
                {
                    // Returns to whichever level was recorded before this one.
                    Loading.SetLevelName(Loading.GetBeforeLevelName());
                    SceneManager.LoadScene("Loading");
                }
                break;

            case STEP.NEXT_HOWTORESTORE:
                if (Wipe.IsEnd())
                {
                    // Common.webviewId is set right before loading, and the restore guide logs it
                    // in its Start.
                    Common.webviewId = Common.WEBVIEW_HOWTORESTORE;
                    Loading.SetLevelName("HowToRestore");
                    SceneManager.LoadScene("Loading");
                }
                break;

            case STEP.NEXT_DXREG:
                if (Wipe.IsEnd())
                {
                    Common.webviewId = Common.WEBVIEW_DXREGID;
                    Loading.SetLevelName("WebviewPage");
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

            case STEP.API_POSTRECEIPT:

                // The Android path from OnClick_REGISTRATION. A null receipt skips the request and
                // shows message 23.
                string receipt = iapm.getReceipt();

                if (receipt == null)
                {
                    Debug.Log("iapm.getReceipt() == null");

                    dialogMesId = 23;
                    step = STEP.DIALOG;
                    break;
                }

                http.ShowIndicator();
                // Posts the receipt so the server can report the subscription state before any new
                // purchase.
                StartCoroutine(http.ProcessPostRecieptBuyJustBefore(receipt));
                step = STEP.API_POSTRECEIPT_;
                break;
            case STEP.API_POSTRECEIPT_:
                if (http.ProcEnd)
                {
                    if (http.State == 2)
                    {
                        Debug.Log(http.ResponseText);
                        // JSON形式から変換
                        var response = JsonUtility.FromJson<ResponseSubscribe>(http.ResponseText);

                        // An already subscribed user gets message 24 instead of a purchase.
                        // Otherwise the store purchase starts and the step returns to MAIN, which
                        // then waits on purchaseStatus.
                        if (response.user_status.subscribe == true)
                        {
                            // 登録済
                            Debug.Log("購入直前レシート送信(Android)->true");

                            dialogMesId = 24;
                            step = STEP.DIALOG;
                        }
                        else
                        {
                            // 未登録
                            Debug.Log("購入直前レシート送信(Android)->false");

                            iapm.BuySubscription();

                            // A nonzero status right after the call means a purchase is under way,
                            // so the overlay is shown.
                            if (Common.purchaseStatus != 0)
                            {
                                iapBg.SetActive(true);
                            }

                            // 正常にレスポンスがあったら次を実行
                            step = STEP.MAIN;
                        }
                    }
                    else if (http.State == -1)
                    {
                        // State -1 with error code 4 picks message 15; other failures pick 25. Any
                        // state other than 2 or -1 keeps polling.
                        if (http.ErrorCode == 4)
                        {
                            //ログインできない
                            dialogMesId = 15;
                        }
                        else
                        {
                            //API1失敗
                            dialogMesId = 25;
                        }
                        step = STEP.DIALOG;
                    }
                }
                break;

            case STEP.DIALOG:

                // Shows the message once, then parks in DIALOG_ until the callback sets the next
                // step.
                Debug.Log(Common.dialogMes[dialogMesId]);
                switch (dialogMesId)
                {
                    case 23:
                    case 24:
                    case 25:
                        DialogManager.Instance.SetLabel("", "", "閉じる");
                        break;
                    case 15:
                        DialogManager.Instance.SetLabel("", "", "トップへ");
                        break;
                        
                }

                switch (dialogMesId)
                {
                    case 23:
                    case 24:
                    case 25:
                    case 15:
                        DialogManager.Instance.ShowSubmitDialog(Common.dialogMes[dialogMesId], (result) =>
                        {

                            Debug.Log(result);

                            se.PlaySeCommon(0, 2);

                            // Messages 23 to 25 clear the purchase state and overlay and return to
                            // MAIN. Message 15 does the same, then blocks input, stops the
                            // previews and fades out to the top screen.
                            switch (dialogMesId)
                            {
                                case 23:
                                case 24:
                                case 25:
                                    http.HideIndicator();
                                    Common.purchaseType = 0;
                                    Common.purchaseStatus = 0;
                                    iapBg.SetActive(false);
                                    step = STEP.MAIN;
                                    break;
                                case 15:
                                    http.HideIndicator();
                                    Common.purchaseType = 0;
                                    Common.purchaseStatus = 0;
                                    iapBg.SetActive(false);
                                    EventSystem.current.enabled = false;
                                    se.StopSeConfig();
                                    voice.StopVoiceConfig();
                                    bgm.StopBgmConfig();
                                    Wipe.FadeOut();
                                    step = STEP.NEXT_TOP;
                                    break;
                            }
                        });
                        break;
                }

                step = STEP.DIALOG_;
                break;
            case STEP.DIALOG_:
                break;

        }
    }

    /// <summary>
    /// Stops every preview sound before playing the back sound, blocks input, and leaves once the
    /// wipe ends.
    /// </summary>
    public void OnClick_BACK()
    {
        EventSystem.current.enabled = false;
        se.StopSeConfig();
        voice.StopVoiceConfig();
        bgm.StopBgmConfig();
        se.PlaySeCommon((int)Common.SOUND.YESNO, (int)Common.SOUNDYN.NO);
        Wipe.FadeOut();
        step = STEP.BACK;
    }

    /// <summary>
    /// Stores the raw slider values (0.8 stays 0.8) but applies half to the common volumes (0.8
    /// becomes 0.4).
    /// </summary>
    public void OnClick_DECIDE()
    {
        UserData.BgmVolume = sliderBgm.value;
        UserData.VoiceVolume = sliderVoice.value;
        UserData.SeVolume = sliderSe.value;
        UserData.Save();

        bgm.SetBgmVolCommon(sliderBgm.value * 0.5f);
        voice.SetVoiceVolCommon(sliderVoice.value * 0.5f);
        se.SetSeVolCommon(sliderSe.value * 0.5f);

        decideButton.interactable = false;

        se.PlaySeCommon((int)Common.SOUND.YESNO, (int)Common.SOUNDYN.YES);
    }


    /// <summary>
    /// Resets all three sliders to 1.0, then saves and applies them like Decide, so each common
    /// volume becomes 0.5. Disabling Decide after setting the sliders also undoes any enabling by
    /// their change events.
    /// </summary>
    public void OnClick_DEFAULT()
    {
        sliderBgm.value = BGM_DEFAULTVOL;
        sliderVoice.value = VOICE_DEFAULTVOL;
        sliderSe.value = SE_DEFAULTVOL;

        UserData.BgmVolume = sliderBgm.value;
        UserData.VoiceVolume = sliderVoice.value;
        UserData.SeVolume = sliderSe.value;
        UserData.Save();

        bgm.SetBgmVolCommon(sliderBgm.value * 0.5f);
        voice.SetVoiceVolCommon(sliderVoice.value * 0.5f);
        se.SetSeVolCommon(sliderSe.value * 0.5f);

        decideButton.interactable = false;

        //SE
        se.PlaySeCommon((int)Common.SOUND.YESNO, (int)Common.SOUNDYN.YES);
    }

    /// <summary>
    /// The indicator is shown first and stays until a purchase result or a dialog hides it. Android
    /// either posts an existing receipt or buys directly, and iPhone restores purchases. On any
    /// other platform only the indicator appears.
    /// </summary>
    public void OnClick_REGISTRATION()
    {
        // SE
        se.PlaySeCommon(0, 2);

        Debug.Log("OnClick_REGISTRATION: 会員登録処理開始");

        http.ShowIndicator();


        if (Application.platform == RuntimePlatform.Android)
        {
            if (iapm.checkReceipt() == true)
            {
                iapBg.SetActive(true);
                step = STEP.API_POSTRECEIPT;
            }
            else
            {
                iapm.BuySubscription();

                if (Common.purchaseStatus != 0)
                {
                    iapBg.SetActive(true);
                }
            }
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            // 購入処理
            iapm.RestorePurchases();

            if (Common.purchaseStatus != 0)
            {
                iapBg.SetActive(true);
            }
        }
    }


    /// <summary>
    /// Stops the previews and blocks input. NEXT_HOWTORESTORE then loads the restore guide after
    /// the fade.
    /// </summary>
    public void OnClick_HOWTORESTORE()
    {
        EventSystem.current.enabled = false;
        se.StopSeConfig();
        voice.StopVoiceConfig();
        bgm.StopBgmConfig();
        se.PlaySeCommon((int)Common.SOUND.YESNO, (int)Common.SOUNDYN.YES);
        Wipe.FadeOut();
        step = STEP.NEXT_HOWTORESTORE;
    }

    /// <summary>
    /// Same as the restore guide button, but NEXT_DXREG loads the webview page.
    /// </summary>
    public void OnClick_DXREG()
    {
        EventSystem.current.enabled = false;
        se.StopSeConfig();
        voice.StopVoiceConfig();
        bgm.StopBgmConfig();
        se.PlaySeCommon((int)Common.SOUND.YESNO, (int)Common.SOUNDYN.YES);
        Wipe.FadeOut();
        step = STEP.NEXT_DXREG;
    }

    /// <summary>
    /// The preview buttons play or stop sample sound on the Config channels only.
    /// </summary>
    public void OnClick_BGMPLAY()
    {
        bgm.PlayBgmConfig();
    }

    public void OnClick_BGMSTOP()
    {
        bgm.StopBgmConfig();
    }

    public void OnClick_VOICEPLAY()
    {
        voice.PlayVoiceConfig();
    }

    public void OnClick_VOICESTOP()
    {
        voice.StopVoiceConfig();
    }

    public void OnClick_SEPLAY()
    {
        se.PlaySeConfig();
    }

    public void OnClick_SESTOP()
    {
        se.StopSeConfig();
    }

    /// <summary>
    /// Each slider change previews half its value on the Config channel without storing it, so 0.6
    /// plays at 0.3. Decide saves it.
    /// </summary>
    public void Slider_changeBgmVol()
    {
		Debug.Log(sliderBgm.value * 0.5f);
        //ボタン活性化
        decideButton.interactable = true;

        bgm.SetBgmVolConfing(sliderBgm.value * 0.5f);

    }
	
    public void Slider_changeVoiceVol()
    {
	    Debug.Log(sliderVoice.value * 0.5f);
        //ボタン活性化
        decideButton.interactable = true;

        voice.SetVoiceVolConfing(sliderVoice.value * 0.5f);
    }

    public void Slider_changeSeVol()
    {
	   	Debug.Log(sliderSe.value * 0.5f);
        //ボタン活性化
        decideButton.interactable = true;

        se.SetSeVolConfing(sliderSe.value * 0.5f);
    }

}
