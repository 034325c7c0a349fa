// =========================================================================
//		
//		ユーザーデータ(保存用)
//	
// =========================================================================

using UnityEngine;

/// <summary>
/// Every property reads or writes PlayerPrefs on each access with no cached copy, so a value set
/// anywhere is seen at once by every other reader, such as VoiceManager and Webview.
/// </summary>
public static class UserData {

	/// <summary>
	/// Returned when the key has never been written, so a stored 0 and a missing key look the same
	/// to callers.
	/// </summary>
	static readonly int DEF_DATABASE_VERSION	= 0;

	static readonly int DEF_FIRST_STARTUP		= 0;

	// 主キー

	static readonly string KEY_DATABASE_VERSION = "DATABASE_VERSION";
	static readonly string KEY_SE_VOLUME = "SE_VOLUME";
	static readonly string KEY_VOICE_VOLUME = "VOICE_VOLUME";
	static readonly string KEY_BGM_VOLUME = "BGM_VOLUME";

	static readonly string KEY_FIRST_STARTUP	= "FIRST_STARTUP";
	static readonly string KEY_OPENID	= "OPENID";
	static readonly string KEY_SUBSCRIBER	= "SUBSCRIBER";
	static readonly string KEY_ACCESSTOKEN	= "ACCESSTOKEN";


	/// <summary>
	/// Volumes default to full level 1.0; VoiceManager halves the saved voice value, so a fresh
	/// install plays voices at 0.5.
	/// </summary>
	static readonly float DEF_SE_VOLUME = 1.0f;
	static readonly float DEF_VOICE_VOLUME = 1.0f;
	static readonly float DEF_BGM_VOLUME = 1.0f;

	static readonly string DEF_OPENID = string.Empty;
	/// <summary>
	/// Subscriber is kept as a string, and is "NO" until something writes another value.
	/// </summary>
	static readonly string DEF_SUBSCRIBER = "NO";
	static readonly string DEF_ACCESSTOKEN = string.Empty;



	// データをディスクに保存する
	public static void Save() {
		// None of the setters call this, so their changes reach disk only when Save runs or Unity
		// writes the prefs itself.
		PlayerPrefs.Save();
	}

	// データベースバージョン
	public static int DatabaseVersion {

		get { return PlayerPrefs.GetInt(KEY_DATABASE_VERSION, DEF_DATABASE_VERSION); }
		set { PlayerPrefs.SetInt(KEY_DATABASE_VERSION, value); }
	}

	// SE音量
	public static float SeVolume {
		get { return PlayerPrefs.GetFloat(KEY_SE_VOLUME, DEF_SE_VOLUME); }
		set { PlayerPrefs.SetFloat(KEY_SE_VOLUME, value); }
	}

	// VOICE音量
	public static float VoiceVolume {
		get { return PlayerPrefs.GetFloat(KEY_VOICE_VOLUME, DEF_VOICE_VOLUME); }
		set { PlayerPrefs.SetFloat(KEY_VOICE_VOLUME, value); }
	}

	// BGM音量
	public static float BgmVolume {
		get { return PlayerPrefs.GetFloat(KEY_BGM_VOLUME, DEF_BGM_VOLUME); }
		set { PlayerPrefs.SetFloat(KEY_BGM_VOLUME, value); }
	}

	// 初回起動か
	public static int FirstStartUp {
		
		// The default is 0; which value marks a launch as already done is left to the callers.
		get { return PlayerPrefs.GetInt(KEY_FIRST_STARTUP, DEF_FIRST_STARTUP); }
		set { PlayerPrefs.SetInt(KEY_FIRST_STARTUP, value); }
	}

	// OpenID
	public static string OpenID {
		// Defaults to empty; Webview strips commas from this value before appending it to a URL.
		get {return PlayerPrefs.GetString( KEY_OPENID, DEF_OPENID ); }
		set {PlayerPrefs.SetString( KEY_OPENID, value ); }
	}

	// Subscriber
	public static string Subscriber {
		get {return PlayerPrefs.GetString( KEY_SUBSCRIBER, DEF_SUBSCRIBER ); }
		set {PlayerPrefs.SetString( KEY_SUBSCRIBER, value ); }
	}

	// AccessToken
	public static string AccessToken {
		get {return PlayerPrefs.GetString( KEY_ACCESSTOKEN, DEF_ACCESSTOKEN ); }
		set {PlayerPrefs.SetString( KEY_ACCESSTOKEN, value ); }
	}



	/// <summary>
	/// This clears every PlayerPrefs key, including keys not defined here, so afterwards each
	/// getter above returns its DEF_ value.
	/// </summary>
	public static void DeleteAll() {
		PlayerPrefs.DeleteAll();
	}

}
