/*
 * Creates a native web view when the scene starts, loads a URL chosen by Common.webviewId, and
 * places the view a scaled 150 pixels below the top of the screen. For id 4 the user's OpenID,
 * with commas removed, is appended to the URL, and an id of -1 falls back to entry 0. A script
 * injected into the page sends "clicked" back through the Init callback whenever the page is
 * clicked.
 */
using UnityEngine;

public class Webview : MonoBehaviour {

	WebViewObject webViewObject;

	int cnt = 0;



	void Start () {

		Debug.Log ("Webview!!");


		webViewObject =
			(new GameObject ("WebViewObject")).AddComponent<WebViewObject> ();
		webViewObject.Init (
			cb: (msg) => {
			if(msg == "clicked"){
				Debug.Log("Click!!");
			}
			return ;}) ;



		//端末のアスペクト比を取得
		float deviceAspect = (float) Screen.width / (float) Screen.height;
		//設計のアスペクト比を取得
		float baseAspect = (float) Common.GAME_W / (float) Common.GAME_H;
		//両者を割って比率を算出
		float expansionAspect = deviceAspect/ baseAspect;

		float padding = 0;


		Debug.Log("アスペクト比(端末):" + deviceAspect);
		Debug.Log("アスペクト比(設計)" + baseAspect);
		Debug.Log("両者の比率:" + expansionAspect);

		if (expansionAspect > 1.0f) {
			// For example, a device aspect 1.2 times the base gives 640 × 0.2 = 128, logged as 64
			// per side; the padding is only logged, never applied.
			padding = Common.GAME_W * (expansionAspect-1);
			//左右に黒帯
		}
		Debug.Log ("黒帯の幅:" + padding / 2f );



		switch (Common.webviewId) {

		case Common.WEBVIEW_CONTACTID:

			Debug.Log ("webviewURL:" + Common.webviewUrl[Common.webviewId] + UserData.OpenID.Replace(",", string.Empty) );
			webViewObject.LoadURL(Common.webviewUrl[Common.webviewId] + UserData.OpenID.Replace(",", string.Empty) );
			break;

		default:
			Debug.Log ("webviewURL:" + Common.webviewUrl[Common.webviewId != -1 ? Common.webviewId : 0] );
			webViewObject.LoadURL( Common.webviewUrl[Common.webviewId != -1 ? Common.webviewId : 0] );
			break;
		}



		// Heights are scaled against 1136, so a screen 2272 pixels high gives magni 2 and a top
		// margin of 300 pixels.
		float magni = Screen.height / (float)Common.GAME_H;

		webViewObject.SetMargins(0, (int)(150 * magni), 0, 0);

		Debug.Log ("anchoredPosition.y:" + (int) (-gameObject.GetComponent<RectTransform>().anchoredPosition.y));

		Debug.Log ("localPosition.y:" + (int) (-gameObject.GetComponent<RectTransform>().localPosition.y));



		Debug.Log ("Screen.width:" + Screen.width);
		Debug.Log ("Screen.height:" + Screen.height);
		Debug.Log ("Screen.currentResolution:" + Screen.currentResolution);
		Debug.Log ("dpi:" + Screen.dpi);




		webViewObject.SetVisibility(true);

		webViewObject.EvaluateJS(
			"window.addEventListener('load', function() {"
			+ "   window.addEventListener('click', function() {"
			+ "       Unity.call('clicked');"
			+ "   }, false);"
			+ "}, false);");
	}

	void Update () {
		cnt++;
	}



}
