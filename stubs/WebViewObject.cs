/*
 * Stand-in for the web view plugin (a native view that no renderer here can show): it logs the URL
 * it would show and the calls made on it.
 */
using System;
using UnityEngine;

public class WebViewObject : MonoBehaviour
{
	public void Init(Action<string> cb = null)
	{
		Debug.Log("[webview] init");
	}

	public void LoadURL(string url)
	{
		Debug.Log("[webview] show " + url);
	}

	public void SetMargins(int left, int top, int right, int bottom)
	{
		Debug.Log("[webview] margins " + left + "," + top + "," + right + "," + bottom);
	}

	public void SetVisibility(bool visible)
	{
		Debug.Log("[webview] visible " + visible);
	}

	public void EvaluateJS(string js)
	{
		Debug.Log("[webview] script of " + js.Length + " characters");
	}
}
