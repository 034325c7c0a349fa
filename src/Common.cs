/*
 * Shared constants and public static state for the whole app: screen size, web view ids with their
 * URL table, purchase type and status codes with their current values, dialog ids that index
 * dialogMes, API endpoint strings built from one base, save slot ids and player states. Static
 * helpers return the current Unix time, RSA-encrypt a string with an XML public key, and compare
 * two episode lists field by field. Because the static fields are public and writable, any code
 * can change them, and their values depend on the order in which other code sets them. The
 * serializable classes below are field-only shapes for API tokens, responses, receipts and errors.
 */
using System;
using UnityEngine;

public class Common
{
    /// <summary>
    /// Fixed layout size of 640 by 1136, taller than it is wide.
    /// </summary>
    public const int GAME_W = 640;
    public const int GAME_H = 1136;
	
	public static bool SUBSCRIBERDEBUGFLAG = false;
	
	/// <summary>
	/// Matches the number of webviewUrl entries, and ids 0 to 5 index that array directly.
	/// </summary>
	public const int WEBVIEW_MAX = 6;
	public const int WEBVIEW_CPREGID = 0;
	public const int WEBVIEW_DXREGID = 1;
	public const int WEBVIEW_TALAWID = 2;
	public const int WEBVIEW_HELPID = 3;
	public const int WEBVIEW_CONTACTID = 4;
	public const int WEBVIEW_HOWTORESTORE = 5;
	/// <summary>
	/// Starts at -1, which is outside the 0 to 5 range of webviewUrl, so nothing is selected until
	/// it is set.
	/// </summary>
	public static int webviewId = -1;
	/// <summary>
	/// Entry order must follow the WEBVIEW_ ids above. Inserting an entry shifts every later id.
	/// </summary>
	public static string[] webviewUrl = {"http://www.viewer.example/tos",
		"http://www.viewer.example/userpolicy",
		"http://www.viewer.example/sct",
		"http://www.viewer.example/help",
		"http://www.viewer.example/inquiry?playerid=",
        "http://www.viewer.example/reregistration-android"};
	
	public static string itemPrice = string.Empty;
	public const int PURCHASE_TYPE_NONE = 0;
	public const int PURCHASE_TYPE_BUY = 1;
	public const int PURCHASE_TYPE_RESTORE = 2;
	public const int PURCHASE_TYPE_CHKID = 3;
	/// <summary>
	/// Current purchase flow, holding one of the PURCHASE_TYPE_ codes 0 to 3.
	/// </summary>
	public static int purchaseType = PURCHASE_TYPE_NONE;
	
	public const int PURCHASE_STATUS_NONE = 0;
	public const int PURCHASE_STATUS_PURCHASING = 1;
	public const int PURCHASE_STATUS_RECEIPT = 2;
	public const int PURCHASE_STATUS_SUCCESS = 3;
	public const int PURCHASE_STATUS_FAILED = 4;
	public const int PURCHASE_STATUS_HTTPERR = 5;
	public const int PURCHASE_STATUS_HISTORY_NONE = 6;
	public const int PURCHASE_STATUS_CHKID = 7;
	public const int PURCHASE_STATUS_CHKID_SUCCESS = 8;
	public const int PURCHASE_STATUS_CHKID_FAILED = 9;
	/// <summary>
	/// Current purchase progress, holding one of the status codes 0 to 9 above. It starts at NONE.
	/// </summary>
	public static int purchaseStatus = PURCHASE_STATUS_NONE;
	// Top が比較に使う名前（値は上の定数）
	public static class PURCHASE_TYPE
	{
		public const int NONE = PURCHASE_TYPE_NONE;
	}
	public static class PURCHASE_STATUS
	{
		public const int NONE = PURCHASE_STATUS_NONE;
		public const int PURCHASING = PURCHASE_STATUS_PURCHASING;
		public const int RECEIPT = PURCHASE_STATUS_RECEIPT;
		public const int FAILED = PURCHASE_STATUS_FAILED;
		/// <summary>
		/// Has the value 5, the same as PURCHASE_STATUS_HTTPERR, so a status set with the HTTP
		/// error constant compares equal to NO_RECEIPT here.
		/// </summary>
		public const int NO_RECEIPT = PURCHASE_STATUS_HTTPERR;
		public const int ALREADY_MEMBER = PURCHASE_STATUS_HISTORY_NONE;		// ダイアログ17
		public const int ALREADY_REGISTERED = PURCHASE_STATUS_CHKID_SUCCESS;	// ダイアログ19
		public const int REQUEST_FAILED = PURCHASE_STATUS_CHKID_FAILED;		// ダイアログ18
	}

    /// <summary>
    /// Dialog ids 0 to 26 are also indexes into dialogMes, one message per id, so a new dialog
    /// needs a constant and a message appended in the same position.
    /// </summary>
    public const int REGISTERERROR = 0;					// ユーザー登録エラー
    public const int LOGINERROR = 1;					// ログインエラー
	public const int IAPINFOERROR = 2;					// 定期購読者チェック（失敗、結果：非定期購読者）
	public const int EPILISTERROR = 3;					// エピソードリストの取得エラー
	public const int EPIERROR = 4;						// エピソードの取得エラー
	public const int EPIUPDATECHECKERROR = 5;			// エピソードの更新チェックエラー
	public const int PUBLISHENDERROR = 6;				// 公開終了エラー
	public const int DOWNLOADERROR = 7;					// データダウンロードエラー
	public const int EXPIRATIONERROR = 8;				// 有効期限切れエラー
	public const int OVERWRITECHECK = 9;				// 上書き確認
	public const int EPILISTUPDATE = 10;				// エピソードリスト更新（そのタイミングでの更新）
	public const int PROMPTSUBSCRIBER = 11;				// ※ユーザー機能上利用価値がある機能を無料で利用した場合に定期購読者情報設定画面に誘導するダイアログ
	public const int SELFEPISODEISNEW = 12;				// 現在再生中のエピソードが最新話となった場合に表示するダイアログ
	public const int SELFEPISODEISPUBLISHEND = 13;		// 現在再生中のエピソードが過去話となったことを標準する場合のダイアログ
	public const int PROMPTPROCEDURE = 14;				// 定期購読情報設定画面へ誘導する為の確認ダイアログ
	public const int SERVERMAINTENANCE = 15;			// サーバメンテナンス中エラー
	public const int DIALOG_HISTORYCHECK = 16;			// 購入履歴確認ダイアログ
	public const int DIALOG_NOHISTROY = 17;				// 購入履歴ないダイアログ
	public const int DIALOG_HISTORYCHECKERROR = 18;		// 購入履歴確認失敗ダイアログ
	public const int DIALOG_RESTORESUCCESS = 19;		// リストア成功ダイアログ
	public const int DIALOG_ANDROIDRESTOREERROR = 20;	// Android Jar リストア失敗ダイアログ
	public const int DIALOG_UPDATECONFIRMBEFORE = 21;	// 上書き確認（上書きは行われない）ダイアログ
	public const int DIALOG_UPDATECONFIRMAFTER = 22;	// 上書き確認（上書きが行われる）ダイアログ
	public const int DIALOG_UNEXPECTEDERROR = 23;		// システムエラー
	public const int DIALOG_ALREADYMEMBER = 24;			// 会員状態確認ダイアログ
	public const int DIALOG_BUYPROCEDUREERROR = 25;		// 購入手続き失敗ダイアログ
	public const int DIALOG_APPQUIT = 26;				// アプリ終了確認ダイアログ

	/// <summary>
	/// 27 messages in the same order as the dialog ids above. The \n escapes break the text into
	/// lines.
	/// </summary>
	public static string[] dialogMes = {
		"ユーザー登録に失敗しました。\n再試行しますか?",
		"ログインに失敗しました。\n再試行しますか?",
		"定期購読者チェックに失敗しました。\n再試行しますか?",
		"エピソードリストの取得に失敗しました。\n再試行しますか?",
		"エピソードの取得に失敗しました。\n再試行しますか?",
		"エピソードの更新チェックに失敗しました。\n再試行しますか?",
		"このエピソードの公開は終了しております。",
		"データのダウンロードに失敗しました。\n再試行しますか?",
		"コメプリデラックス会員の期限が切れています。\n設定画面を開きますか?",
		"現在の記録を上書きします。\nよろしいですか?",
		"エピソードのリストが更新されました。\nリストを再度読み込みます。",
		"コメプリデラックス会員になると続きを聞くことができます。\n設定画面を開きますか?",
		"現在再生中のエピソードが最新話となります。",
		"現在再生中のエピソードは既に公開終了となっております。",
		"コメプリデラックス会員ではありません。\n手続き設定しますか?",
		"現在サーバーメンテナンス中です。",
		"購入履歴の確認を行います。",
		"購入履歴はありません。",
		"購入履歴の確認に失敗しました。\n通信環境などご確認の上、再度お試しください。",
		"リストアに成功しました。",
		"リストアに失敗しました。\n再試行しますか?",
		"データの更新が行われます。\n保存されたエピソードは先頭から再生し直します。",
		"保存されたエピソードは更新されました。\n先頭から再生し直します。",
		"予期せぬエラーが発生しました。\n時間をおいて、再度お試しください。",
		"既にデラックス会員の為、\n購入手続きを行えません。",
		"購入手続きに失敗しました。\n時間をおいて、再度ご確認ください。",
		"アプリケーションを終了します。\nよろしいですか?"};


    public const string SERVER_URL = "https://api.viewer.example";
    public const string SERVER_VERSION = "v1";
    /// <summary>
    /// Built with const concatenation, so every endpoint below is a fixed string and changing
    /// SERVER_URL or SERVER_VERSION moves all of them.
    /// </summary>
    public const string API_BASEURL = SERVER_URL + "/" + SERVER_VERSION + "/";
    public const string API_POST_REGISTERUSER = API_BASEURL + "users";
    public const string API_POST_LOGINUSER = API_BASEURL + "login";
    /// <summary>
    /// Resolves to the same path as API_POST_REGISTERUSER, and the two are told apart only by their
    /// names.
    /// </summary>
    public const string API_GET_USERIAPINFO = API_BASEURL + "users";
    public const string API_GET_EPISODELIST = API_BASEURL + "episodes";
    public const string API_GET_EPISODE = API_BASEURL + "episodes/";
    /// <summary>
    /// Same string as API_GET_EPISODE, ending in a slash so further path text can follow.
    /// </summary>
    public const string API_POST_EPISODE_UPDATECHECK = API_BASEURL + "episodes/";
    public const string API_POST_RECEIPT = API_BASEURL + "subscriptions/android";
    public const string API_POST_RECEIPT_FIRSTSTART = API_BASEURL + "receipts/users/android";

    /// <summary>
    /// Starts with episode_list and image_list null, so ComparisonEpisodeList throws on it until a
    /// filled list is assigned.
    /// </summary>
    public static ResponseEpisodeList episodeList = new ResponseEpisodeList();

	public const string CLIENT_ID = "YOUR_CLIENT_ID";

	/// <summary>
	/// Counts the slots with ids 1 to 9, which are the eight bookmarks plus DB_CONTINUE.
	/// DB_INITIALIZE (10) falls outside this count.
	/// </summary>
	public const int DB_SAVEDATAMAX = 9;

    public const int DB_BOOKMARK1 = 1;
    public const int DB_BOOKMARK2 = 2;
    public const int DB_BOOKMARK3 = 3;
    public const int DB_BOOKMARK4 = 4;
    public const int DB_BOOKMARK5 = 5;
    public const int DB_BOOKMARK6 = 6;
    public const int DB_BOOKMARK7 = 7;
    public const int DB_BOOKMARK8 = 8;
    public const int DB_CONTINUE = 9;
    public const int DB_INITIALIZE = 10;

    public const int THISEPISODE_UPDATED = -5000;

    public const int PLAYERST_PLAYING = 0;
    public const int PLAYERST_STOP = 1;
    public const int PLAYERST_BTN_PAUSE = 2;
    public const int PLAYERST_BM_PAUSE = 3;

	public static int player_st = PLAYERST_PLAYING;

	//	サウンド番号（SeManagerのacb番号とキュー番号）
	public enum SOUND
	{
		YESNO = 0,
	}
	public enum SOUNDYN
	{
		NO = 1,
		YES = 2,
	}

	//	ボイス番号（VoiceManagerのacb番号とキュー番号）
	public enum VOICE
	{
		BANNERCLICK = 0,		//	VoiceManager.ACB_CHARACTERVOICE
	}
	public enum VOICECHAR
	{
		BANNER = 10,			//	VoiceManager.CHAR_URGEDMEMBER
	}

	/// <summary>
	/// Fixed in UTC so that subtracting a UTC time gives seconds since 1970 without a local offset.
	/// </summary>
	public static readonly DateTime dtUnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	/// <summary>
	/// Converts local now to UTC, then takes whole seconds since the epoch. The cast truncates, so
	/// 1.9 seconds past a second boundary counts as 1.
	/// </summary>
	public static long GetUnixTime() {

		DateTime dt = DateTime.Now;
		dt = dt.ToUniversalTime();

		return (long)dt.Subtract(dtUnixEpoch).TotalSeconds;
	}

	/// <summary>
	/// The public key is an RSA key in .NET XML form. Passing false selects PKCS#1 v1.5 padding
	/// rather than OAEP, which limits input to the key size in bytes minus 11 after UTF-8 encoding;
	/// longer text throws. The cipher bytes are returned as Base64.
	/// </summary>
	public static string Encrypt(string str, string publicKey) {

		System.Security.Cryptography.RSACryptoServiceProvider rsaCSP = new System.Security.Cryptography.RSACryptoServiceProvider();
		rsaCSP.FromXmlString(publicKey);
		byte[] bef = System.Text.Encoding.UTF8.GetBytes(str);
		byte[] aft = rsaCSP.Encrypt(bef, false);
		return System.Convert.ToBase64String(aft);
	}

	/// <summary>
	/// Order-sensitive: entries are paired by index, and the first differing field in any pair
	/// returns false. Two empty lists are equal, and image_list is never compared. A null list or
	/// array throws.
	/// </summary>
	public static bool ComparisonEpisodeList(ResponseEpisodeList list1, ResponseEpisodeList list2) {

		bool ret = true;

		// String fields are compared with !=, which for C# strings compares contents rather than
		// references.
		if (list1.episode_list.Length == list2.episode_list.Length) {
			for (int i = 0; i < list1.episode_list.Length; i++) {
				if (list1.episode_list [i].id != list2.episode_list [i].id) {
					return false;
				}
				if (list1.episode_list [i].type != list2.episode_list [i].type) {
					return false;
				}
				if (list1.episode_list [i].title != list2.episode_list [i].title) {
					return false;
				}
				if (list1.episode_list [i].sub_title != list2.episode_list [i].sub_title) {
					return false;
				}
				if (list1.episode_list [i].image_file != list2.episode_list [i].image_file) {
					return false;
				}
				if (list1.episode_list [i].voice_file != list2.episode_list [i].voice_file) {
					return false;
				}
				if (list1.episode_list [i].publish_start != list2.episode_list [i].publish_start) {
					return false;
				}
				if (list1.episode_list [i].publish_end != list2.episode_list [i].publish_end) {
					return false;
				}
			}
		} else {
			// Lists of different lengths are unequal without comparing any entry.
			ret = false;
		}

		return ret;
	}
}

#region for API

/// <summary>
/// timestamp is a long, the same type that GetUnixTime returns.
/// </summary>
[Serializable]
public class TokenRegisterUser
{
	public string client_id;
	public long timestamp;
}

[Serializable]
public class TokenLoginUser
{
	public string open_id;
	public long timestamp;
}

[Serializable]
public class ResponseUUID
{
	public string uuid;
}

[Serializable]
public class ResponseToken
{
	public string token;
}

[Serializable]
public class UserStatus
{
	public bool subscribe;
	public string expired_at;
}
	
[Serializable]
public class ResponseSubscribe
{
	public UserStatus user_status;
}

[Serializable]
public class EpisodeList
{
	public int id;
	public int type;
	public string title;
	public string sub_title;
	public string image_file;
	public string voice_file;
	public string publish_start;
	public string publish_end;
}

[Serializable]
public class ResponseEpisodeList
{
	public EpisodeList[] episode_list;
	public string[] image_list;
}

[Serializable]
public class ResponseEpisode
{
	public string[] episode_file;
}

[Serializable]
public class ResponseUpdateFile
{
	public string[] update_file;
}

/// <summary>
/// Here Payload is plain text, while PostRecieptDataAndroid below carries it as a structured
/// Payload object.
/// </summary>
[Serializable]
public class PostRecieptData
{
	public string Store;
	public string TransactionID;
	public string Payload;
}

[Serializable]
public class Json
{
	public string packageName;
	public string productId;
	public long purchaseTime;
	public int purchaseState;
	public string developerPayload;
	public string purchaseToken;
	public bool autoRenewing;
}

[Serializable]
public class Payload
{
	/// <summary>
	/// json holds the purchase data as a string rather than a Json object, so it has to be parsed
	/// separately.
	/// </summary>
	public string json;
	public string signature;
}

[Serializable]
public class PostRecieptDataAndroid
{
	public string Store;
	public string TransactionID;
	public Payload Payload;
}

[Serializable]
public class ResponseFirstStartReciept
{
	public UserStatus user_status;
	public string uuid;
}

[Serializable]
public class Error
{
	public string message;
	public int code;
}

/// <summary>
/// Wraps a single Error under the field errors.
/// </summary>
[Serializable]
public class APIError
{
	public Error errors;
}

#endregion
