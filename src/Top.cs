/*
 * Runs the title screen as a state machine. Update acts on step each frame, while button handlers
 * and dialog callbacks only set step for a later frame. A tap on the title reaches MAINPROCESS,
 * which uses the OpenID and access token in UserData to choose between a receipt dialog, login and
 * purchase status checks. Register, login and receipt posting run HttpRequestManager coroutines,
 * and Update polls them through http.State. Status checks read the shared Common.purchaseStatus.
 * Every notice or failure passes through DIALOG, whose callback picks the next step, and success
 * ends in NEXT, which loads Menu through the Loading scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class Top : MonoBehaviour
{
	SeManager se;
	VoiceManager voice;
	BgmManager bgm;
	HttpRequestManager http;
	IAPManager iapm;
	/// <summary>
	/// Holds the last value from iapm.getReceipt; a null value sends the flow to dialog 23.
	/// </summary>
	string receipt;
	/// <summary>
	/// Indexes Common.dialogMes. DIALOG also uses it to pick the button layout, and the callbacks
	/// read it when a button is pressed, so it must not change while a dialog is open.
	/// </summary>
	int dialogMesId;

	public GameObject userId;

	/// <summary>
	/// Holds the voice playback started by OnClick_VELRELOR; CORPORATECALL polls it until its status
	/// is Removed.
	/// </summary>
	CriAtomExPlayback pb;
	/// <summary>
	/// Blocks taps while a flow runs; every path back to MAIN hides it again.
	/// </summary>
	public GameObject touchGuard;

	/// <summary>
	/// Picks the STATUSMONITORING branch: true posts a pending receipt, while false takes the
	/// OpenID from the receipt and then logs in.
	/// </summary>
	bool branchProc;
	/// <summary>
	/// Set when MAINPROCESS finds no OpenID. After that, dialog 16 clears branchProc, and the login
	/// step does not show dialog 16 a second time.
	/// </summary>
	bool fPassing;

	/// <summary>
	/// Steps ending in an underscore wait on what the previous step started: a wipe, a request or a
	/// dialog.
	/// </summary>
	private enum STEP
	{
		INIT,
		INIT_,
		MAIN,
		MAINPROCESS,
		CORPORATECALL,
		RESTORECHECK,
		RESTORECHECK_,
		API_REGISTERUSER,
		API_REGISTERUSER_,
		API_LOGINUSER,
		API_LOGINUSER_,
		STATUSMONITORING,
		API_POSTRECEIPT,
		API_POSTRECEIPT_,
		DIALOG,
		DIALOG_,
		NEXT,
	}
	STEP step;

	void Awake()
	{

	}

	// Use this for initialization
	void Start()
	{
		Loading.ClearBeforeLevelName();
		se = SingletonMonoBehaviour<SeManager>.Instance;
		voice = SingletonMonoBehaviour<VoiceManager>.Instance;
		bgm = SingletonMonoBehaviour<BgmManager>.Instance;
		http = SingletonMonoBehaviour<HttpRequestManager>.Instance;
		http.Clear();
		iapm = SingletonMonoBehaviour<IAPManager>.Instance;
		touchGuard.SetActive(false);
		branchProc = false;
		fPassing = false;
		if( UserData.OpenID != string.Empty )
		{
			userId.GetComponent<Text>().text = UserData.OpenID.Replace(",", string.Empty);
		}
	}

	// Update is called once per frame
	void Update()
	{
		switch (step)
		{
			case STEP.INIT:
				Wipe.FadeIn();
				step = STEP.INIT_;
				break;

			case STEP.INIT_:
				// The title voice plays only after the fade-in ends, and any voice still playing
				// is stopped first.
				if (Wipe.IsEnd())
				{
					step = STEP.MAIN;
					voice.StopVoiceCommon();
					voice.PlayVoiceCommon(VoiceManager.ACB_CHARACTERVOICE, VoiceManager.CHAR_TITLECALL);
				}
				break;

			case STEP.CORPORATECALL:
				// Touches stay blocked for the whole voice, and MAIN resumes once its playback is
				// removed.
				if (pb.GetStatus() == CriAtomExPlayback.Status.Removed)
				{
					touchGuard.SetActive(false);
					step = STEP.MAIN;
				}
				break;

			case STEP.MAIN:
				break;

			case STEP.MAINPROCESS:
				// Example: with no OpenID, dialog 16 opens and fPassing is set; with an OpenID but
				// no token, login runs. With both, a pending receipt opens dialog 16 unless
				// fPassing is set, and otherwise the posting branch runs.
				if( UserData.OpenID == string.Empty ) 
				{
					Debug.Log("OpenIDがまだない場合の購入ステータス監視");
					fPassing = true;
					dialogMesId = 16;
					step = STEP.DIALOG;
				}
				else
				{
					if( UserData.AccessToken == string.Empty ) 
					{
						step = STEP.API_LOGINUSER;
					}
					else
					{
						Debug.Log("OpenIDとアクセストークンが既に存在する場合の購入ステータス監視");
						if( !fPassing && Common.purchaseStatus == Common.PURCHASE_STATUS.RECEIPT )
						{
							dialogMesId = 16;
							step = STEP.DIALOG;
						}
						else
						{
							branchProc = true;
							step = STEP.STATUSMONITORING;
						}
					}
				}
				break;

			case STEP.RESTORECHECK:
				dialogMesId = 16;
				step = STEP.DIALOG;
				break;

			case STEP.RESTORECHECK_:
				// Each handled status opens its dialog and resets Common's purchase status and
				// type to NONE, so it is not handled twice; any other status is checked again next
				// frame.
				if ( Common.purchaseStatus == Common.PURCHASE_STATUS.ALREADY_MEMBER )
				{
					dialogMesId = 17;
					step = STEP.DIALOG;
					Common.purchaseStatus = Common.PURCHASE_STATUS.NONE;
					Common.purchaseType = Common.PURCHASE_TYPE.NONE;
				}
				else if ( Common.purchaseStatus == Common.PURCHASE_STATUS.NO_RECEIPT )
				{
					dialogMesId = 18;
					step = STEP.DIALOG;
					Common.purchaseStatus = Common.PURCHASE_STATUS.NONE;
					Common.purchaseType = Common.PURCHASE_TYPE.NONE;
				}
				else if ( Common.purchaseStatus == Common.PURCHASE_STATUS.ALREADY_REGISTERED )
				{
					dialogMesId = 19;
					step = STEP.DIALOG;
					Common.purchaseStatus = Common.PURCHASE_STATUS.NONE;
					Common.purchaseType = Common.PURCHASE_TYPE.NONE;
				}
				else if ( Common.purchaseStatus == Common.PURCHASE_STATUS.REQUEST_FAILED )
				{
					// ErrorCode 4 gets dialog 15 after every failed request in this class; other
					// codes get the dialog for the request that failed.
					if (http.ErrorCode == 4)
					{
						dialogMesId = 15;
						step = STEP.DIALOG;
					}
					else
					{
						dialogMesId = 18;
						step = STEP.DIALOG;
					}
					Common.purchaseStatus = Common.PURCHASE_STATUS.NONE;
					Common.purchaseType = Common.PURCHASE_TYPE.NONE;
				}

				break;

			case STEP.API_REGISTERUSER:
				http.ShowIndicator();
				StartCoroutine(http.RegisterUser());
				step = STEP.API_REGISTERUSER_;
				break;

			case STEP.API_REGISTERUSER_:
				// FINISH is handled as a finished response and ERROR as a failure; any other value
				// keeps polling next frame.
				if( http.State == HttpRequestManager.FINISH )
				{
					ResponseUUID ru = JsonUtility.FromJson<ResponseUUID>(http.ResponseText);
					UserData.OpenID = ru.uuid;
					UserData.Save();
					userId.GetComponent<Text>().text = UserData.OpenID.Replace(",", string.Empty);
					Debug.Log(ru.uuid);

					step = STEP.API_LOGINUSER;
				}
				else if( http.State == HttpRequestManager.ERROR )
				{
					if (http.ErrorCode == HttpRequestManager.MAINTENANCE)
					{
						dialogMesId = Common.SERVERMAINTENANCE;
						step = STEP.DIALOG;
					}
					else
					{
						dialogMesId = Common.REGISTERERROR;
						step = STEP.DIALOG;
					}
				}
				break;

			case STEP.API_LOGINUSER:
				http.ShowIndicator();
				StartCoroutine(http.ProcessLoginUser());
				step = STEP.API_LOGINUSER_;
				break;

			case STEP.API_LOGINUSER_:
				if (http.State == HttpRequestManager.FINISH)
				{
					Debug.Log("アクセストークン発行後の購入ステータス監視");
					if( !fPassing && Common.purchaseStatus == Common.PURCHASE_STATUS.RECEIPT )
					{
						dialogMesId = 16;
						step = STEP.DIALOG;
					}
					else
					{
						branchProc = true;
						step = STEP.STATUSMONITORING;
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
						dialogMesId = Common.LOGINERROR;
						step = STEP.DIALOG;
					}
				}
				break;

			case STEP.STATUSMONITORING:
				// With branchProc true, RECEIPT is posted and PURCHASING or NONE go to the menu.
				// With it false, the receipt's developerPayload becomes the OpenID and login runs,
				// which returns here with branchProc true, while PURCHASING opens dialog 17.
				// FAILED and NO_RECEIPT open dialog 23 in both branches, and any unlisted status
				// is polled again next frame.
				if( branchProc )
				{
					if( Common.purchaseStatus == Common.PURCHASE_STATUS.RECEIPT )
					{
						Debug.Log("Status：RECEIPT");
						step = STEP.API_POSTRECEIPT;
					}
					else if( Common.purchaseStatus == Common.PURCHASE_STATUS.FAILED )
					{
						Debug.Log("Status：FAILED");
						dialogMesId = 23;
						step = STEP.DIALOG;
					}
					else if( Common.purchaseStatus == Common.PURCHASE_STATUS.NO_RECEIPT )
					{
						Debug.Log("Status：HTTPERR");
						dialogMesId = 23;
						step = STEP.DIALOG;
					}
					else if( Common.purchaseStatus == Common.PURCHASE_STATUS.PURCHASING )
					{
						Debug.Log("Status：PURCHASING");
						Wipe.FadeOut();
						step = STEP.NEXT;
					}
					else if( Common.purchaseStatus == Common.PURCHASE_STATUS.NONE )
					{
						Debug.Log("Status：NONE");
						Wipe.FadeOut();
						step = STEP.NEXT;
					}
				}
				else
				{
					if( Common.purchaseStatus == Common.PURCHASE_STATUS.RECEIPT )
					{
						Debug.Log("Status：RECEIPT");
						receipt = iapm.getReceipt();
						if( receipt == null )
						{
							Debug.Log("iapm.getReceipt() == null");
							dialogMesId = 23;
							step = STEP.DIALOG;
						}
						else
						{
							Debug.Log("receipt length:" + receipt.Length);
							// The receipt nests JSON inside strings: the outer object holds
							// Payload, Payload holds json, and json carries developerPayload. The
							// purchase token is kept out of the log.
							PostRecieptData postrecieptdata = JsonUtility.FromJson<PostRecieptData>(receipt);
							Payload payload = JsonUtility.FromJson<Payload>(postrecieptdata.Payload);
							Debug.Log("Payload.signature:" + payload.signature);
							Json json = JsonUtility.FromJson<Json>(payload.json);
							Debug.Log("Payload.json.packageName:" + json.packageName);
							Debug.Log("Payload.json.productId:" + json.productId);
							Debug.Log("Payload.json.purchaseTime:" + json.purchaseTime);
							Debug.Log("Payload.json.purchaseState:" + json.purchaseState);
							Debug.Log("Payload.json.developerPayload:" + json.developerPayload);
							Debug.Log("Payload.json.purchaseToken: (hidden)");
							Debug.Log("Payload.json.autoRenewing:" + json.autoRenewing);
							UserData.OpenID = json.developerPayload;
							UserData.Save();
							userId.GetComponent<Text>().text = UserData.OpenID.Replace(",", string.Empty);
							step = STEP.API_LOGINUSER;
						}
					}
					else if( Common.purchaseStatus == Common.PURCHASE_STATUS.FAILED )
					{
						Debug.Log("Status：FAILED");
						dialogMesId = 23;
						step = STEP.DIALOG;
					}
					else if( Common.purchaseStatus == Common.PURCHASE_STATUS.NO_RECEIPT )
					{
						Debug.Log("Status：HTTPERR");
						dialogMesId = 23;
						step = STEP.DIALOG;
					}
					else if( Common.purchaseStatus == Common.PURCHASE_STATUS.PURCHASING )
					{
						Debug.Log("Status：PURCHASING");
						dialogMesId = 17;
						step = STEP.DIALOG;
					}
				}
				break;

			case STEP.API_POSTRECEIPT:
				// Read again on every entry, including retries from dialog 20; a null receipt
				// opens dialog 23 without starting a request.
				receipt = iapm.getReceipt();
				if (receipt == null)
				{
					Debug.Log("iapm.getReceipt() == null");
					dialogMesId = 23;
					step = STEP.DIALOG;
					return;
				}
				http.ShowIndicator();
				StartCoroutine(http.ProcessPostReciept(receipt));
				step = STEP.API_POSTRECEIPT_;
				break;

			case STEP.API_POSTRECEIPT_:
				if (http.State == 2)
				{
					Debug.Log(http.ResponseText);
					ResponseSubscribe rs = JsonUtility.FromJson<ResponseSubscribe>(http.ResponseText);
					// Subscriber is stored as YES or NO, and the dialog follows it: 19 for a
					// subscriber, 17 otherwise.
					UserData.Subscriber = rs.user_status.subscribe ? "YES" : "NO";
					UserData.Save();
					if (rs.user_status.subscribe)
					{
						dialogMesId = 19;
						step = STEP.DIALOG;
					}
					else
					{
						dialogMesId = 17;
						step = STEP.DIALOG;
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
						dialogMesId = 20;
						step = STEP.DIALOG;
					}
					// The status goes back to RECEIPT, so a later tap on the title finds the
					// receipt pending and offers to post it again.
					Common.purchaseStatus = Common.PURCHASE_STATUS.RECEIPT;
				}
				break;

			case STEP.DIALOG:
				// Shows the dialog once and moves to DIALOG_, which only waits for a callback to
				// set the next step. Every id used here must appear in both switches, or no
				// callback is ever registered.
				Debug.Log(Common.dialogMes[dialogMesId]);
				switch(dialogMesId)
				{
					case 20:
					case 0:
					case 1:
						DialogManager.Instance.SetLabel("はい", "いいえ", string.Empty);
						break;
					case 15:
					case 17:
					case 18:
					case 19:
					case 23:
						DialogManager.Instance.SetLabel(string.Empty, string.Empty, "閉じる");
						break;
					case 16:
						DialogManager.Instance.SetLabel(string.Empty, string.Empty, "はい");
						break;
				}
				switch(dialogMesId)
				{
					case 20:
					case 0:
					case 1:
						DialogManager.Instance.ShowSelectDialog(Common.dialogMes[dialogMesId], result =>
						{
							Debug.Log(result);
							// Confirm retries the request that failed (0 registration, 1 login, 20
							// receipt post), and cancel returns to MAIN.
							if (result)
							{
								se.PlaySeCommon(0, 2);
								switch( dialogMesId )
								{
									case 0:
										step = STEP.API_REGISTERUSER;
										break;
									case 1:
										step = STEP.API_LOGINUSER;
										break;
									case 20:
										step = STEP.API_POSTRECEIPT;
										break;
								}
							}
							else
							{
								se.PlaySeCommon(0, 1);
								switch( dialogMesId )
								{
									case 0:
									case 1:
									case 20:
										http.HideIndicator();
										touchGuard.SetActive(false);
										step = STEP.MAIN;
										break;
								}
							}
						});
						break;

					case 15:
					case 16:
					case 17:
					case 18:
					case 19:
					case 23:
						DialogManager.Instance.ShowSubmitDialog(Common.dialogMes[dialogMesId], result =>
						{
							Debug.Log(result);
							se.PlaySeCommon(0, 2);
							// Ids 15, 18 and 23 return to MAIN. Id 16 resumes status checks with
							// branchProc set opposite to fPassing. Id 17 goes to the menu when
							// branchProc is true and to registration otherwise, and 19 always goes
							// to the menu.
							switch( dialogMesId )
							{
								case 15:
								case 18:
									http.HideIndicator();
									touchGuard.SetActive(false);
									step = STEP.MAIN;
									break;
								case 16:
									if( fPassing )
									{
										branchProc = false;
										step = STEP.STATUSMONITORING;
									}
									else
									{
										branchProc = true;
										step = STEP.STATUSMONITORING;
									}
									break;
								case 17:
									if (branchProc)
									{
										Wipe.FadeOut();
										step = STEP.NEXT;
									}
									else
									{
										step = STEP.API_REGISTERUSER;
									}
									break;
								case 19:
									Wipe.FadeOut();
									step = STEP.NEXT;
									break;
								case 23:
									http.HideIndicator();
									touchGuard.SetActive(false);
									step = STEP.MAIN;
									break;
							}
						});
						break;
				}

				step = STEP.DIALOG_;
				break;

			case STEP.DIALOG_:
				break;

			case STEP.NEXT:
				// Once the fade-out ends, Common's purchase status and type are reset to NONE
				// before Menu loads through the Loading scene.
				http.HideIndicator();
				if (Wipe.IsEnd())
				{
					Common.purchaseStatus = Common.PURCHASE_STATUS.NONE;
					Common.purchaseType = Common.PURCHASE_TYPE.NONE;
					Loading.SetLevelName("Menu");
					SceneManager.LoadScene("Loading");
				}
				break;
		}
	}

	public void OnClick_VELRELOR()
	{
		touchGuard.SetActive( true );
		pb = voice.PlayVoiceCommon(VoiceManager.ACB_CHARACTERVOICE, VoiceManager.CHAR_CORPORATECALL);
		step = STEP.CORPORATECALL;
	}

	public void OnClick_TOP()
	{
		touchGuard.SetActive( true );
		se.PlaySeCommon(0, 0);
		// Handled on the next Update; the touch guard stops repeated taps in the meantime.
		step = STEP.MAINPROCESS;
	}
}
