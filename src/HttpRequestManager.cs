/*
 * Sends the app's HTTP API requests and file downloads through one shared set of fields, exposing
 * their results to callers that poll properties. Each request method calls Clear, fills the header
 * and form dictionaries, sets url and method, then runs Connect, which ends by setting State to
 * FINISH or ERROR and ErrorCode. Each Process method starts one request, polls State every frame,
 * acts on the response, and finally sets ProcEnd. For an expired access token it logs in once and
 * retries once. Because state, responseText and procEnd are shared, one flow must reach ProcEnd
 * before another starts.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class HttpRequestManager : SingletonMonoBehaviour<HttpRequestManager>{
	/// <summary>
	/// ERROR (-1) is also the value State takes when a request fails, so callers compare State
	/// against FINISH and ERROR.
	/// </summary>
	public const int GET = 0, POST = 1, ERROR = -1;
	public const int STANDBY = 0, CONNECT = 1, FINISH = 2;
	/// <summary>
	/// Every failure code is above NOERROR, which is the test Connect uses to choose between the
	/// ERROR and FINISH states.
	/// </summary>
	public const int NOERROR = 0, TIMEOUT = 1, SOMETHING = 2, INVALIDTOKEN = 3, MAINTENANCE = 4;

	/// <summary>
	/// Set by DataDownload to the number of URLs; together with DownloadCnt it gives overall
	/// download progress.
	/// </summary>
	public int DownloadNum{
		get { return downloadNum; }
		set { downloadNum = value; }
	}
	public int DownloadCnt{
		get { return downloadCnt; }
	}
	/// <summary>
	/// Starts at -1 and is not reset by Clear; this class only stores the value for callers.
	/// </summary>
	public int InterruptionCnt{
		get { return interruptionCnt; }
		set { interruptionCnt = value; }
	}
	/// <summary>
	/// Progress of the file currently downloading in DataDownload, from 0 to 1; it restarts for
	/// each file.
	/// </summary>
	public float Progress{
		get { return progress; }
	}
	/// <summary>
	/// Set false when a Process method starts and true when it has finished acting on the response.
	/// </summary>
	public bool ProcEnd{
		get { return procEnd; }
	}
	public int State{
		get { return state; }
	}
	public string ResponseText{
		get { return responseText; }
		set { responseText = value; }
	}
	public int ErrorCode{
		get { return errorCode; }
	}

	/// <summary>
	/// Write-only, so a caller can prepare a custom request before running Connect.
	/// </summary>
	public string Url{
		set { url = value; }
	}
	public int Method{
		set { method = value; }
	}
	/// <summary>
	/// Adds each key with the value at the same index; value must be at least as long as key, and
	/// Dictionary.Add throws on a key already present, so call Clear before reusing it.
	/// </summary>
	public void setHeader(string[] key, string[] value)
	{
		for(int i=0;i<key.Length;i++)
		{
			header.Add(key[i], value[i]);
		}
	}
	/// <summary>
	/// Same pairing rule as setHeader, for the fields Connect puts into the POST form.
	/// </summary>
	public void setPost(string[] key, string[] value)
	{
		for(int i=0;i<key.Length;i++)
		{
			post.Add(key[i], value[i]);
		}
	}
	/// <summary>
	/// Request methods call this first, so every request starts with empty dictionaries, STANDBY
	/// state and NOERROR, and a stale FINISH from an earlier request cannot end the next poll loop.
	/// </summary>
	public void Clear(){
		header.Clear();
		post.Clear();
		url = string.Empty;
		method = GET;
		state = STANDBY;
		errorCode = NOERROR;
		responseText = string.Empty;
		downloadUrl.Clear();
		downloadNum = 0;
		downloadCnt = 0;
		progress = 0.0f;
	}

	/// <summary>
	/// If another Connect is still running, this ends at once without sending anything, and State
	/// keeps whatever value Clear gave it until the running request sets FINISH or ERROR.
	/// </summary>
	public IEnumerator Connect(){
		if(isRunning)yield break;

		isRunning = true;
		state = CONNECT;
		Debug.Log("URL：" + url);
		Debug.Log("接続方式：" + ((method == GET) ? "GET" : "POST"));
		Debug.Log("------------------------------ヘッダー");
		foreach(KeyValuePair<string, string> pair in header)
		{
			// Header values are masked in the log because they carry tokens.
			Debug.Log(pair.Key + "：***");
		}
		Debug.Log("------------------------------POSTデータ");
		foreach(KeyValuePair<string, string> pair in post)
		{
			Debug.Log(pair.Key + "：" + pair.Value);
		}

		if(method == POST){
			// Supplying form data makes WWW send a POST, while the header dictionary adds the
			// request headers.
			WWWForm formData = new WWWForm();
			foreach (KeyValuePair<string,string> post_arg in post)
			{
				formData.AddField( post_arg.Key, post_arg.Value );
			}
			if(post.Count <= 0)
			{
				//headerにPOST情報がない場合ダミーを追加してContent-typeを変更する
				formData.AddField("dummy", string.Empty);
			}
			WWW www = new WWW(url, formData.data, header);
			// Waits until the request completes or timeoutsec passes; on timeout CheckTimeOut sets
			// errorCode to TIMEOUT.
			yield return StartCoroutine(CheckTimeOut(www, timeoutsec));
			if(!string.IsNullOrEmpty(www.error)){
				Debug.Log("HTTP POST NG: " + www.error);

				// An error with no body cannot be classified, so it becomes SOMETHING.
				if(www.text == string.Empty){
					Debug.Log("エラー：何かしら");
					errorCode = SOMETHING;
				}
				else{
					Debug.Log("HTTP POST NG RESPONSE:" + www.text);
					APIError error;
					try{
						error = JsonUtility.FromJson<APIError>(www.text);
					}catch(System.Exception){
						//	JSONでない応答（プロキシのエラーページなど）は「何かしら」のエラーとする
						error = new APIError();
						error.errors = new Error();
					}
					Debug.Log("error message:" + error.errors.message);
					Debug.Log("error code:" + error.errors.code);
					// Only the server's error message decides between expired token, maintenance
					// and a general error; the code field is logged but not compared.
					if(error.errors.message == "TOKEN INVALID"){
						Debug.Log("エラー：トークン切れ");
						errorCode = INVALIDTOKEN;
					}
					else if(error.errors.message == "UNDER MAINTENANCE"){
						Debug.Log("エラー：サーバーメンテナンス中");
						errorCode = MAINTENANCE;
					}
					else{
						Debug.Log("エラー：何かしら");
						errorCode = SOMETHING;
					}
				}
			}
			else if(errorCode == TIMEOUT){
				Debug.Log("TIME OUT");
			}else{
				// responseText is filled only on success; after a failure it keeps the empty
				// string that Clear gave it.
				if(www.isDone){
					Debug.Log("HTTP POST OK: " + www.text);
					this.responseText = www.text;
				}
			}
			www.Dispose();
		}else{
			WWW www;
			// With no headers the plain URL constructor is used; both forms send a GET because no
			// body is given.
			if(header.Count > 0){
				www = new WWW(url, null, header);
			}else{
				www = new WWW(url);
			}
			yield return StartCoroutine(CheckTimeOut(www, timeoutsec));
			if(!string.IsNullOrEmpty(www.error)){
				Debug.Log("HTTP GET NG: " + www.error);

				if(www.text == string.Empty){
					Debug.Log("エラー：何かしら");
					errorCode = SOMETHING;
				}
				else{
					Debug.Log("HTTP POST NG RESPONSE:" + www.text);
					APIError error;
					try{
						error = JsonUtility.FromJson<APIError>(www.text);
					}catch(System.Exception){
						//	JSONでない応答（プロキシのエラーページなど）は「何かしら」のエラーとする
						error = new APIError();
						error.errors = new Error();
					}
					Debug.Log("error message:" + error.errors.message);
					Debug.Log("error code:" + error.errors.code);
					if(error.errors.message == "TOKEN INVALID"){
						Debug.Log("エラー：トークン切れ");
						errorCode = INVALIDTOKEN;
					}
					else if(error.errors.message == "UNDER MAINTENANCE"){
						Debug.Log("エラー：サーバーメンテナンス中");
						errorCode = MAINTENANCE;
					}
					else{
						Debug.Log("エラー：何かしら");
						errorCode = SOMETHING;
					}
				}
			}
			else if(errorCode == TIMEOUT){
				Debug.Log("TIME OUT");
			}else{
				if(www.isDone){
					Debug.Log("HTTP GET OK: " + www.text);
					this.responseText = www.text;
				}
			}
			www.Dispose();
		}

		isRunning = false;
		// TIMEOUT, SOMETHING, INVALIDTOKEN and MAINTENANCE are all positive, so any of them gives
		// State ERROR.
		if(errorCode > NOERROR){
			state = ERROR;
		}else{
			state = FINISH;
		}
	}

	/// <summary>
	/// Measures elapsed Time.time once per frame; with timeout 10 and a start at 3.0, the check at
	/// 13.0 gives 10, which is not below 10, so errorCode becomes TIMEOUT and waiting stops while
	/// the request is unfinished.
	/// </summary>
	private IEnumerator CheckTimeOut(WWW www, float timeout) {
		float requestTime = Time.time;
		while( false == www.isDone ){
			if( Time.time - requestTime < timeout ){
				yield return null;
			}else{
				errorCode = TIMEOUT;
				break;
			}
		}
		// One more frame passes after completion or timeout before Connect reads the result.
		yield return null;
	}
	
	// Use this for initialization
	void Start () {
		Debug.Log("HttpRequestManager Start!!");
	}
	
	/// <summary>
	/// Registration has no access token yet, so it authenticates with a header built from the
	/// client id and a Unix timestamp, serialized to JSON and passed with the XML public key to
	/// Common.Encrypt.
	/// </summary>
	public IEnumerator RegisterUser()
	{
		Clear();
		TokenRegisterUser token = new TokenRegisterUser();
		token.client_id = "YOUR_CLIENT_ID";
		token.timestamp = Common.GetUnixTime();
		string xmlPublicKey = "<RSAKeyValue><Modulus>vjSGIGKTMuRT/S8ijY9Qr8q8LsrRUrm+uz13ymYU5D2EYUxK646xhdcdNJ4hG5cIUOjCVkx+A6pyrhAstsxVdUOd6fKYU+Be3V7+ww0dlVLspLdpA4K+536uTpr0s70SMgNaJTJMcqApfnFN/DucsC34fd1Yw8nee9AtbLPahyc=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
		string json = JsonUtility.ToJson(token);
		string data = Common.Encrypt(json, xmlPublicKey);
		setHeader(new string[] { "X-Teltavan-Token" }, new string[] { data });
		url = "https://api.app-server.example/v1/users";
		method = POST;
		Debug.Log("API：ユーザー登録");
		yield return StartCoroutine(Connect());
	}

	/// <summary>
	/// Same encrypted header scheme as RegisterUser, but carrying the stored OpenID instead of the
	/// client id.
	/// </summary>
	public IEnumerator LoginUser()
	{
		Clear();
		TokenLoginUser token = new TokenLoginUser();
		token.open_id = UserData.OpenID;
		token.timestamp = Common.GetUnixTime();
		string xmlPublicKey = "<RSAKeyValue><Modulus>vjSGIGKTMuRT/S8ijY9Qr8q8LsrRUrm+uz13ymYU5D2EYUxK646xhdcdNJ4hG5cIUOjCVkx+A6pyrhAstsxVdUOd6fKYU+Be3V7+ww0dlVLspLdpA4K+536uTpr0s70SMgNaJTJMcqApfnFN/DucsC34fd1Yw8nee9AtbLPahyc=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
		string json = JsonUtility.ToJson(token);
		string data = Common.Encrypt(json, xmlPublicKey);
		setHeader(new string[]{"X-Teltavan-Token"}, new string[]{data});
		url = "https://api.app-server.example/v1/login";
		method = POST;
		Debug.Log("API：ユーザーログイン");
		yield return StartCoroutine(Connect());
	}
	/// <summary>
	/// StartCoroutine runs LoginUser up to its first yield, so Clear has already reset State before
	/// the loop first checks it.
	/// </summary>
	public IEnumerator ProcessLoginUser()
	{
		procEnd = false;
		StartCoroutine(LoginUser());
		while(true){
			if(state == FINISH){
				Debug.Log("ユーザーログイン成功");
				// On success the new access token from the response is stored and saved; on
				// failure the stored token is left unchanged.
				ResponseToken response = JsonUtility.FromJson<ResponseToken>(responseText);
				UserData.AccessToken = response.token;
				UserData.Save();
				break;
			}else if(state == ERROR){
				Debug.Log("ユーザーログイン失敗");
				break;
			}
			yield return null;
		}
		procEnd = true;
	}

	/// <summary>
	/// Reads UserData.AccessToken at call time, so a retry after a fresh login sends the new token.
	/// </summary>
	public IEnumerator GetIAPInfo()
	{
		Clear();
		setHeader(new string[]{"Authorization"}, new string[]{"Bearer " + UserData.AccessToken});
		url = "https://api.app-server.example/v1/users";
		method = GET;
		Debug.Log("API：ユーザー課金情報取得");
		yield return StartCoroutine(Connect());
	}
	/// <summary>
	/// On INVALIDTOKEN this logs in once and retries once; any other error, or a failed login, ends
	/// the flow with ProcEnd set and State at ERROR.
	/// </summary>
	public IEnumerator ProcessGetIAPInfo()
	{
		procEnd = false;
		StartCoroutine(GetIAPInfo());
		while(true){
			if(state == FINISH){
				Debug.Log("課金情報取得成功");
				procEnd = true;
				yield break;
			}else if(state == ERROR){
				if(errorCode == INVALIDTOKEN){
					Debug.Log("アクセストークン切れ");
					break;
				}else{
					procEnd = true;
					yield break;
				}
			}
			yield return null;
		}
		//GetIAPInfoが401でエラーになった場合にログインし直す
		StartCoroutine(LoginUser());
		while(true){
			if(state == FINISH){
				Debug.Log("アクセストークン取得成功");
				ResponseToken response = JsonUtility.FromJson<ResponseToken>(responseText);
				UserData.AccessToken = response.token;
				UserData.Save();
				break;
			}else if(state == ERROR){
				Debug.Log("アクセストークンの取得失敗");
				procEnd = true;
				yield break;
			}
			yield return null;
		}
		//GetIAPInfoをトークンを初期化したあとにリトライ
		StartCoroutine(GetIAPInfo());
		while(true){
			if(state == FINISH){
				Debug.Log("課金情報取得成功(再チャレンジ)");
				break;
			}else if(state == ERROR){
				Debug.Log("課金情報取得失敗(再チャレンジ)");
				break;
			}
			yield return null;
		}
		procEnd = true;
	}

	/// <summary>
	/// Same Bearer-token GET pattern as GetIAPInfo.
	/// </summary>
	public IEnumerator GetEpisodeList()
	{
		Clear();
		setHeader(new string[]{"Authorization"}, new string[]{"Bearer " + UserData.AccessToken});
		url = "https://api.app-server.example/v1/episodes";
		method = GET;
		Debug.Log("API：エピソード一覧取得");
		yield return StartCoroutine(Connect());
	}
	/// <summary>
	/// Same retry flow as ProcessGetIAPInfo; the episode list is left in ResponseText for the
	/// caller to parse.
	/// </summary>
	public IEnumerator ProcessGetEpisodeList()
	{
		procEnd = false;
		StartCoroutine(GetEpisodeList());
		while(true){
			if(state == FINISH){
				Debug.Log("エピソード一覧取得成功");
				procEnd = true;
				yield break;
			}else if(state == ERROR){
				if(errorCode == INVALIDTOKEN){
					Debug.Log("アクセストークン切れ");
					break;
				}else{
					procEnd = true;
					yield break;
				}
			}
			yield return null;
		}
		//GetEpisodeListが401でエラーになった場合にログインし直す
		StartCoroutine(LoginUser());
		while(true){
			if(state == FINISH){
				Debug.Log("アクセストークン取得成功");
				ResponseToken response = JsonUtility.FromJson<ResponseToken>(responseText);
				UserData.AccessToken = response.token;
				UserData.Save();
				break;
			}else if(state == ERROR){
				Debug.Log("アクセストークンの取得失敗");
				procEnd = true;
				yield break;
			}
			yield return null;
		}
		//GetEpisodeListをトークンを初期化したあとにリトライ
		StartCoroutine(GetEpisodeList());
		while(true){
			if(state == FINISH){
				Debug.Log("エピソード一覧取得成功(再チャレンジ)");
				break;
			}else if(state == ERROR){
				Debug.Log("エピソード一覧取得失敗(再チャレンジ)");
				break;
			}
			yield return null;
		}
		procEnd = true;
	}

	/// <summary>
	/// The id is appended to the path, so id 12 requests the episodes resource followed by /12.
	/// </summary>
	public IEnumerator GetEpisode(int id)
	{
		Clear();
		setHeader(new string[]{"Authorization"}, new string[]{"Bearer " + UserData.AccessToken});
		url = "https://api.app-server.example/v1/episodes/" + id;
		method = GET;
		Debug.Log("API：エピソード取得");
		yield return StartCoroutine(Connect());
	}
	/// <summary>
	/// Same retry flow as the other Process methods, passing the same id to the retried request.
	/// </summary>
	public IEnumerator ProcessGetEpisode(int id)
	{
		procEnd = false;
		StartCoroutine(GetEpisode(id));
		while(true){
			if(state == FINISH){
				Debug.Log("エピソード取得成功");
				procEnd = true;
				yield break;
			}else if(state == ERROR){
				if(errorCode == INVALIDTOKEN){
					Debug.Log("アクセストークン切れ");
					break;
				}else{
					procEnd = true;
					yield break;
				}
			}
			yield return null;
		}
		//GetEpisodeが401でエラーになった場合にログインし直す
		StartCoroutine(LoginUser());
		while(true){
			if(state == FINISH){
				Debug.Log("アクセストークン取得成功");
				ResponseToken response = JsonUtility.FromJson<ResponseToken>(responseText);
				UserData.AccessToken = response.token;
				UserData.Save();
				break;
			}else if(state == ERROR){
				Debug.Log("アクセストークンの取得失敗");
				procEnd = true;
				yield break;
			}
			yield return null;
		}
		//GetEpisodeをトークンを初期化したあとにリトライ
		StartCoroutine(GetEpisode(id));
		while(true){
			if(state == FINISH){
				Debug.Log("エピソード取得成功(再チャレンジ)");
				break;
			}else if(state == ERROR){
				Debug.Log("エピソード取得失敗(再チャレンジ)");
				break;
			}
			yield return null;
		}
		procEnd = true;
	}

	/// <summary>
	/// Same URL as GetEpisode but sent as POST; with no form fields Connect adds its dummy field.
	/// </summary>
	public IEnumerator CheckUpdateEpisode(int id)
	{
		Clear();
		setHeader(new string[]{"Authorization"}, new string[]{"Bearer " + UserData.AccessToken});
		url = "https://api.app-server.example/v1/episodes/" + id;
		method = POST;
		Debug.Log("API：エピソード更新チェック");
		yield return StartCoroutine(Connect());
	}
	/// <summary>
	/// Same retry flow as ProcessGetEpisode; only State and ResponseText report the outcome.
	/// </summary>
	public IEnumerator ProcessCheckUpdateEpisode(int id)
	{
		procEnd = false;
		StartCoroutine(CheckUpdateEpisode(id));
		while(true){
			if(state == FINISH){
				Debug.Log("エピソード更新チェック成功");
				procEnd = true;
				yield break;
			}else if(state == ERROR){
				if(errorCode == INVALIDTOKEN){
					Debug.Log("アクセストークン切れ");
					break;
				}else{
					procEnd = true;
					yield break;
				}
			}
			yield return null;
		}
		//CheckUpdateEpisodeが401でエラーになった場合にログインし直す
		StartCoroutine(LoginUser());
		while(true){
			if(state == FINISH){
				Debug.Log("アクセストークン取得成功");
				ResponseToken response = JsonUtility.FromJson<ResponseToken>(responseText);
				UserData.AccessToken = response.token;
				UserData.Save();
				break;
			}else if(state == ERROR){
				Debug.Log("アクセストークンの取得失敗");
				procEnd = true;
				yield break;
			}
			yield return null;
		}
		//CheckUpdateEpisodeをトークンを初期化したあとにリトライ
		StartCoroutine(CheckUpdateEpisode(id));
		while(true){
			if(state == FINISH){
				Debug.Log("エピソード更新チェック成功(再チャレンジ)");
				break;
			}else if(state == ERROR){
				Debug.Log("エピソード更新チェック失敗(再チャレンジ)");
				break;
			}
			yield return null;
		}
		procEnd = true;
	}

	/// <summary>
	/// Runs the Android receipt flow nested inside this coroutine, so the caller resumes only after
	/// it has finished.
	/// </summary>
	public IEnumerator ProcessPostReciept(string receipt)
	{
		yield return ProcessPostRecieptAndroid(receipt);
	}

	/// <summary>
	/// The receipt string must be JSON that maps onto PostRecieptData; its Store, TransactionID and
	/// Payload become the form fields.
	/// </summary>
	public IEnumerator PostReceiptIOS(string reciept)
	{
		Clear();
		setHeader(new string[]{"Authorization"}, new string[]{"Bearer " + UserData.AccessToken});
		PostRecieptData recieptData2 = JsonUtility.FromJson<PostRecieptData>(reciept);
		setPost(new string[]{"Store","TransactionID","Payload"}, new string[]{recieptData2.Store,recieptData2.TransactionID,recieptData2.Payload});
		url = "https://api.app-server.example/v1/subscriptions/android";
		method = POST;
		Debug.Log("API：レシート送信(iOS版)");
		yield return StartCoroutine(Connect());
	}

	/// <summary>
	/// Sets Common.purchaseStatus from the outcome: 3 and ConfirmPendingPurchase when the response
	/// reports a subscription, otherwise BuySubscription when purchaseType is 2, else 4; request
	/// errors also give 4.
	/// </summary>
	public IEnumerator ProcessPostRecieptIOS(string receipt)
	{
		procEnd = false;
		StartCoroutine(PostReceiptIOS(receipt));
		while(true){
			if(state == FINISH){
				Debug.Log("レシート送信(iOS版)成功");
				procEnd = true;
				// ProcEnd is already true here, before the response is parsed and the purchase
				// calls are made.
				var response = JsonUtility.FromJson<ResponseSubscribe>(responseText);
				if(response.user_status.subscribe){
					Debug.Log("レシートからリストアに成功しました");
					Common.purchaseStatus = 3;
					//購入処理
					var iapm = SingletonMonoBehaviour<IAPManager>.Instance;
					iapm.ConfirmPendingPurchase();
				}else{
					if(Common.purchaseType == 2){
						//リストア処理
						Debug.Log("リストア：レシート送信->レスポンス false");
						IAPManager iapm = SingletonMonoBehaviour<IAPManager>.Instance;
						iapm.BuySubscription();
					}else{
						Debug.Log("購入処理：レシート送信->レスポンス false");
						Common.purchaseStatus = 4;
					}
				}
				yield break;
			}else if(state == ERROR){
				if(errorCode == INVALIDTOKEN){
					Debug.Log("アクセストークン切れ");
					break;
				}else{
					procEnd = true;
					Common.purchaseStatus = 4;
					yield break;
				}
			}
			yield return null;
		}
		//PostReceiptが401でエラーになった場合にログインし直す
		StartCoroutine(LoginUser());
		while(true){
			if(state == FINISH){
				Debug.Log("アクセストークン取得成功");
				ResponseToken response = JsonUtility.FromJson<ResponseToken>(responseText);
				UserData.AccessToken = response.token;
				UserData.Save();
				break;
			}else if(state == ERROR){
				Debug.Log("アクセストークンの取得失敗");
				procEnd = true;
				Common.purchaseStatus = 4;
				yield break;
			}
			yield return null;
		}
		//PostReceiptをトークンを初期化したあとにリトライ
		StartCoroutine(PostReceiptIOS(receipt));
		while(true){
			if(state == FINISH){
				Debug.Log("レシート送信(iOS版)成功(トークン切れ再チャレンジ)");
				var response = JsonUtility.FromJson<ResponseSubscribe>(responseText);
				if(response.user_status.subscribe){
					Debug.Log("レシートからリストアに成功しました(トークン切れ再チャレンジ)");
					Common.purchaseStatus = 3;
					//購入処理
					var iapm = SingletonMonoBehaviour<IAPManager>.Instance;
					iapm.ConfirmPendingPurchase();
				}else{
					if(Common.purchaseType == 2){
						//リストア処理
						Debug.Log("リストア：レシート送信->レスポンス false");
						IAPManager iapm = SingletonMonoBehaviour<IAPManager>.Instance;
						iapm.BuySubscription();
					}else{
						Debug.Log("購入処理：レシート送信->レスポンス false");
						Common.purchaseStatus = 4;
					}
				}
				break;
			}else if(state == ERROR){
				Debug.Log("レシート送信(iOS版)失敗(トークン切れ再チャレンジ)");
				Common.purchaseStatus = 4;
				break;
			}
			yield return null;
		}
		procEnd = true;
	}

	/// <summary>
	/// Uses the same encrypted client-token header as RegisterUser and sends no form fields, so
	/// there is no Bearer token to expire and no retry.
	/// </summary>
	public IEnumerator PostReceiptFirstStart(string reciept)
	{
		Clear();
		TokenRegisterUser token = new TokenRegisterUser();
		token.client_id = "YOUR_CLIENT_ID";
		token.timestamp = Common.GetUnixTime();
		string xmlPublicKey = "<RSAKeyValue><Modulus>vjSGIGKTMuRT/S8ijY9Qr8q8LsrRUrm+uz13ymYU5D2EYUxK646xhdcdNJ4hG5cIUOjCVkx+A6pyrhAstsxVdUOd6fKYU+Be3V7+ww0dlVLspLdpA4K+536uTpr0s70SMgNaJTJMcqApfnFN/DucsC34fd1Yw8nee9AtbLPahyc=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
		string json = JsonUtility.ToJson(token);
		string data = Common.Encrypt(json, xmlPublicKey);
		setHeader(new string[]{"X-Teltavan-Token"}, new string[]{data});
		url = "https://api.app-server.example/v1/receipts/users/android";
		method = POST;
		Debug.Log("API：初回起動時レシート送信");
		yield return StartCoroutine(Connect());
	}

	/// <summary>
	/// Sets purchaseStatus to 8 when the response reports a subscription, 6 when it does not, and 9
	/// on error.
	/// </summary>
	public IEnumerator ProcessPostRecieptFirstStart(string receipt)
	{
		procEnd = false;
		StartCoroutine(PostReceiptFirstStart(receipt));
		while(true){
			if(state == FINISH){
				Debug.Log("初回起動時レシート送信(レシートチェック)成功");
				var response = JsonUtility.FromJson<ResponseFirstStartReciept>(responseText);
				if(response.user_status.subscribe){
					Debug.Log("初回起動時レシートからリストアに成功しました");
					Common.purchaseStatus = 8;
				}else{
					Debug.Log("初回起動時レシートからリストアに失敗しました(購入履歴なし/購入期限切れなど)");
					Common.purchaseStatus = 6;
				}
				// The uuid returned by the server is saved as the OpenID that LoginUser later
				// sends.
				UserData.OpenID = response.uuid;
				UserData.Save();
				break;
			}else if(state == ERROR){
				Debug.Log("初回起動時レシート送信(レシートチェック)失敗");
				Common.purchaseStatus = 9;
				break;
			}
			yield return null;
		}
		procEnd = true;
	}

	/// <summary>
	/// Same request as PostReceiptIOS, with the receipt JSON mapped onto the three form fields.
	/// </summary>
	public IEnumerator PostReceiptAndroid(string reciept)
	{
		Clear();
		setHeader(new string[]{"Authorization"}, new string[]{"Bearer " + UserData.AccessToken});
		PostRecieptData recieptData2 = JsonUtility.FromJson<PostRecieptData>(reciept);
		setPost(new string[]{"Store","TransactionID","Payload"}, new string[]{recieptData2.Store,recieptData2.TransactionID,recieptData2.Payload});
		url = "https://api.app-server.example/v1/subscriptions/android";
		method = POST;
		Debug.Log("API：レシート送信(Android版)");
		yield return StartCoroutine(Connect());
	}

	/// <summary>
	/// Like the iOS flow, except that a response without a subscription always gives purchaseStatus
	/// 4, whatever purchaseType is.
	/// </summary>
	public IEnumerator ProcessPostRecieptAndroid(string receipt)
	{
		procEnd = false;
		StartCoroutine(PostReceiptAndroid(receipt));
		while(true){
			if(state == FINISH){
				Debug.Log("レシート送信(Android版)成功");
				procEnd = true;
				var response = JsonUtility.FromJson<ResponseSubscribe>(responseText);
				if(response.user_status.subscribe){
					Debug.Log("購入処理：レシート送信(Android版)->レスポンス true");
					Common.purchaseStatus = 3;
					//購入処理
					var iapm = SingletonMonoBehaviour<IAPManager>.Instance;
					iapm.ConfirmPendingPurchase();
				}else{
					Debug.Log("購入処理：レシート送信(Android版)->レスポンス false");
					Common.purchaseStatus = 4;
				}
				yield break;
			}else if(state == ERROR){
				if(errorCode == INVALIDTOKEN){
					Debug.Log("アクセストークン切れ");
					break;
				}else{
					procEnd = true;
					Common.purchaseStatus = 4;
					yield break;
				}
			}
			yield return null;
		}
		//PostReceiptが401でエラーになった場合にログインし直す
		StartCoroutine(LoginUser());
		while(true){
			if(state == FINISH){
				Debug.Log("アクセストークン取得成功");
				ResponseToken response = JsonUtility.FromJson<ResponseToken>(responseText);
				UserData.AccessToken = response.token;
				UserData.Save();
				break;
			}else if(state == ERROR){
				Debug.Log("アクセストークンの取得失敗");
				procEnd = true;
				Common.purchaseStatus = 4;
				yield break;
			}
			yield return null;
		}
		//PostReceiptをトークンを初期化したあとにリトライ
		StartCoroutine(PostReceiptAndroid(receipt));
		while(true){
			if(state == FINISH){
				Debug.Log("レシート送信(Android版)成功(トークン切れ再チャレンジ)");
				var response = JsonUtility.FromJson<ResponseSubscribe>(responseText);
				if(response.user_status.subscribe){
					Debug.Log("購入処理：レシート送信(Android版)->レスポンス true(トークン切れ再チャレンジ)");
					Common.purchaseStatus = 3;
					//購入処理
					var iapm = SingletonMonoBehaviour<IAPManager>.Instance;
					iapm.ConfirmPendingPurchase();
				}else{
					Debug.Log("購入処理：レシート送信(Android版)->レスポンス false(トークン切れ再チャレンジ)");
					Common.purchaseStatus = 4;
				}
				break;
			}else if(state == ERROR){
				Debug.Log("レシート送信(Android版)失敗(トークン切れ再チャレンジ)");
				Common.purchaseStatus = 4;
				break;
			}
			yield return null;
		}
		procEnd = true;
	}

	/// <summary>
	/// Sends the same receipt request as PostReceiptAndroid.
	/// </summary>
	public IEnumerator PostReceiptBuyJustBefore(string reciept)
	{
		Clear();
		setHeader(new string[]{"Authorization"}, new string[]{"Bearer " + UserData.AccessToken});
		PostRecieptData recieptData2 = JsonUtility.FromJson<PostRecieptData>(reciept);
		setPost(new string[]{"Store","TransactionID","Payload"}, new string[]{recieptData2.Store,recieptData2.TransactionID,recieptData2.Payload});
		url = "https://api.app-server.example/v1/subscriptions/android";
		method = POST;
		Debug.Log("API：購入直前レシート送信(Android版)");
		yield return StartCoroutine(Connect());
	}

	/// <summary>
	/// Reports only through State and ProcEnd; it neither parses the response nor changes
	/// purchaseStatus.
	/// </summary>
	public IEnumerator ProcessPostRecieptBuyJustBefore(string receipt)
	{
		procEnd = false;
		StartCoroutine(PostReceiptBuyJustBefore(receipt));
		while(true){
			if(state == FINISH){
				Debug.Log("購入直前レシート送信(Android版)成功");
				procEnd = true;
				yield break;
			}else if(state == ERROR){
				if(errorCode == INVALIDTOKEN){
					Debug.Log("アクセストークン切れ");
					break;
				}else{
					procEnd = true;
					yield break;
				}
			}
			yield return null;
		}
		//PostReceiptが401でエラーになった場合にログインし直す
		StartCoroutine(LoginUser());
		while(true){
			if(state == FINISH){
				Debug.Log("アクセストークン取得成功");
				ResponseToken response = JsonUtility.FromJson<ResponseToken>(responseText);
				UserData.AccessToken = response.token;
				UserData.Save();
				break;
			}else if(state == ERROR){
				Debug.Log("アクセストークンの取得失敗");
				procEnd = true;
				yield break;
			}
			yield return null;
		}
		//PostReceiptをトークンを初期化したあとにリトライ
		StartCoroutine(PostReceiptBuyJustBefore(receipt));
		while(true){
			if(state == FINISH){
				Debug.Log("購入直前レシート送信(Android版)成功(トークン切れ再チャレンジ)");
				break;
			}else if(state == ERROR){
				Debug.Log("購入直前レシート送信(Android版)失敗(トークン切れ再チャレンジ)");
				break;
			}
			yield return null;
		}
		procEnd = true;
	}
	
	/// <summary>
	/// Downloads the URLs one at a time, in order, with no timeout and no isRunning guard.
	/// </summary>
	public IEnumerator DataDownload(List<string> _url)
	{
		Clear();
		// Copying the list means later changes to the caller's list do not affect this run.
		downloadUrl = new List<string>(_url);
		downloadNum = downloadUrl.Count;
		
		state = CONNECT;
		
		// An empty list skips the loop and reaches FINISH after one frame.
		while(downloadCnt < downloadNum){
			WWW www = new WWW(downloadUrl[downloadCnt]);
			Debug.Log("HTTPダウンロードURL:" + downloadUrl[downloadCnt]);
			
			//50%までのプログレスバーの動きを押して見えるように見せる処理
			bool fLock = true;
			// While locked, Progress shows 0 until WWW first reports a value below 0.5; reports of
			// 0.2 then 0.4 show 0.2 and 0.4, but 0.6 then 0.8 both show 0 until the final value is
			// copied after the loop.
			while(!www.isDone) {
				progress = www.progress;
				if(fLock){
					progress = 0.0f;
					if(www.progress < 0.5f){
						fLock = false;
						progress = www.progress;
					}
				}
				else{
					progress = www.progress;
				}
				yield return null;
			}
			progress = www.progress;
			yield return null;
			
			// On failure the earlier files are already written and DownloadCnt counts them; State
			// becomes ERROR while ErrorCode stays NOERROR.
			if(!string.IsNullOrEmpty(www.error)){
				Debug.Log(www.error);
				www.Dispose();
				state = ERROR;
				yield break;
			}
			System.Uri uri = new System.Uri(www.url);
			Debug.Log(uri.GetLeftPart(System.UriPartial.Path));
			// GetLeftPart drops the query, so a URL ending in /data/a.bin?v=2 is saved as a.bin in
			// persistentDataPath, and URLs ending in the same file name overwrite one another.
			System.IO.File.WriteAllBytes(System.IO.Path.Combine(Application.persistentDataPath, System.IO.Path.GetFileName(uri.GetLeftPart(System.UriPartial.Path))), www.bytes);
			www.Dispose();
			downloadCnt++;
			//１フレーム待たないとタイトルの遷移が失敗する
			yield return null;
		}
		
		yield return null;
		state = FINISH;
	}

	/// <summary>
	/// Does not call Clear, so only State changes, from CONNECT to FINISH.
	/// </summary>
	public IEnumerator CopyStreaminAssetsFile(string filename)
	{
		state = CONNECT;

		var fromPath = System.IO.Path.Combine(Application.streamingAssetsPath, filename);
		
		byte[] data;
		// A path containing a scheme such as jar: cannot be read with File APIs and is loaded
		// through WWW instead.
		if (fromPath.Contains("://"))
		{
			var www = new WWW(fromPath);
			yield return www;
			
			data = www.bytes;
			www.Dispose();
		}
		else
		{
			data = System.IO.File.ReadAllBytes(fromPath);
		}
		
		System.IO.File.WriteAllBytes(System.IO.Path.Combine(Application.persistentDataPath, filename), data);
		
		state = FINISH;
	}
	
	/// <summary>
	/// The flag keeps repeated calls from starting the indicator again until HideIndicator runs.
	/// </summary>
	public void ShowIndicator(){
		if(fIndicatorActive)return;
		fIndicatorActive = true;
		Handheld.SetActivityIndicatorStyle(AndroidActivityIndicatorStyle.Small);
		StartCoroutine(StartActivityIndicator());
	}
	
	private IEnumerator StartActivityIndicator(){
		Handheld.StartActivityIndicator();
		yield return new WaitForSeconds(0.0f);
	}
	
	public void HideIndicator(){
		if(!fIndicatorActive)return;
		fIndicatorActive = false;
		Handheld.StopActivityIndicator();
	}

	private int downloadNum = 0;
	private int downloadCnt = 0;
	/// <summary>
	/// -1 is the starting value and Clear leaves it as it is.
	/// </summary>
	private int interruptionCnt = -1;
	private float progress = 0.0f;
	private bool procEnd = false;
	
	private bool isRunning = false;
	/// <summary>
	/// Holds STANDBY, CONNECT, FINISH or ERROR; every Process method polls this one field.
	/// </summary>
	private int state = STANDBY;
	private int errorCode = NOERROR;
	/// <summary>
	/// Seconds Connect gives a request before CheckTimeOut sets TIMEOUT.
	/// </summary>
	private float timeoutsec = 10.0f;

	/// <summary>
	/// Both dictionaries are emptied by Clear before each request, so Add does not meet an existing
	/// key.
	/// </summary>
	private Dictionary<string, string> header = new Dictionary<string, string>();
	private Dictionary<string, string> post = new Dictionary<string, string>();

	private string responseText = string.Empty;
	private string url = string.Empty;
	private List<string> downloadUrl = new List<string> ();
	private int method = GET;
	
	private bool fIndicatorActive = false;
}
