/*
 * Runs a web page screen as a small state machine. Update fades in and then waits, and each of the
 * three button handlers starts a fade-out and picks the scene that Update loads through the
 * Loading scene once the wipe ends. Start only fetches the sound manager and logs the canvas size
 * and scale.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public class WebviewPage : MonoBehaviour
{
	SeManager se;

	private enum STEP
	{
		INIT,
		MAIN,
		MENU,
		BACK,
		NEXT_CONFIG,
	}
	STEP step;

	private void Start()
	{
		Debug.Log("WebviewID:" + Common.webviewId);
		se = SingletonMonoBehaviour<SeManager>.Instance;
		Canvas canvas = GetComponent<Canvas>();
		Debug.Log(canvas.pixelRect.width);
		CanvasScaler scaler = GetComponent<CanvasScaler>();
		Debug.Log(scaler.referenceResolution.x);
		Debug.Log(scaler.referenceResolution.y);
		Debug.Log(scaler.scaleFactor);
	}

	void Update()
	{
		switch (step)
		{
			case STEP.INIT:
				Wipe.FadeIn();
				step = STEP.MAIN;
				break;

			case STEP.MAIN:
				// On Android, the Escape key (the hardware back button) acts like the back button.
				if(Application.platform == RuntimePlatform.Android)
				{
					if(Input.GetKeyDown(KeyCode.Escape))
					{
						OnClick_back();
					}
				}
				break;

			case STEP.MENU:
				if (Wipe.IsEnd())
				{
					Loading.SetLevelName("Menu");
					SceneManager.LoadScene("Loading");
				}
				break;

			case STEP.BACK:
				if (Wipe.IsEnd())
				{
					Loading.SetLevelName(Loading.GetBeforeLevelName());
					SceneManager.LoadScene("Loading");
				}
				break;

			case STEP.NEXT_CONFIG:
				if (Wipe.IsEnd())
				{
					// Any id other than 1 goes to Config. Id 1 returns to the stored earlier level
					// when the previous level was Config, and opens Config otherwise.
					switch( Common.webviewId )
					{
						default:
							Loading.SetLevelName("Config");
							SceneManager.LoadScene("Loading");
							break;

						case Common.WEBVIEW_DXREGID:
							Debug.Log("PrevScene：" + Loading.GetPrevLevelName());
							if( Loading.GetPrevLevelName() == "Config" )
							{
								Loading.SetLevelName(Loading.GetBeforeLevelName());
								SceneManager.LoadScene("Loading");
							}
							else
							{
								Loading.SetLevelName("Config");
								SceneManager.LoadScene("Loading");
							}
							break;
					}

				}
				break;
		}
	}

	public void OnClick_menu()
	{
		// Turning off the EventSystem stops all UI input, so a second button press cannot change
		// step during the fade.
		EventSystem.current.enabled = false;
		se.PlaySeCommon((int)Common.SOUND.YESNO, (int)Common.SOUNDYN.YES);
		Wipe.FadeOut();
		step = STEP.MENU;
	}

	public void OnClick_back()
	{
		EventSystem.current.enabled = false;
		se.PlaySeCommon((int)Common.SOUND.YESNO, (int)Common.SOUNDYN.NO);
		Wipe.FadeOut();
		step = STEP.BACK;
	}
	
	public void OnClick_config()
	{
		EventSystem.current.enabled = false;
		se.PlaySeCommon((int)Common.SOUND.YESNO, (int)Common.SOUNDYN.YES);
		Wipe.FadeOut();
		step = STEP.NEXT_CONFIG;
	}
}
