/*
 * Screen with a back button and three buttons that each open WebviewPage with a different id. INIT
 * fades in and MAIN listens for the Android back key. Each button disables UI input, plays a
 * sound, starts a fade out and sets a step. Update then waits for Wipe to finish, sets
 * Common.webviewId when a page was chosen, and loads the Loading scene after naming the next
 * level.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Regulation : MonoBehaviour {

    private SeManager se;

    private enum STEP
    {
        INIT = 0,
        MAIN,
        BACK,
        NEXT_CPREG,
        NEXT_DXREG,
        NEXT_TALAW,
    }
    private STEP step = STEP.INIT;

    // Use this for initialization
    void Start () {
        // Only the sound manager is fetched here; the fade-in starts from Update in INIT.
        se = SingletonMonoBehaviour<SeManager>.Instance;
    }
	
	// Update is called once per frame
	void Update () {

        switch (step)
        {
            case STEP.INIT:
                Wipe.FadeIn();
                step = STEP.MAIN;
                break;
            case STEP.MAIN:
                // Androidの戻るボタン
                if (Application.platform == RuntimePlatform.Android && Input.GetKeyDown(KeyCode.Escape))
                {
                    OnClick_BACK();
                }
                break;
            case STEP.BACK:
                if (Wipe.IsEnd())
                {
                    // Returns to whatever Loading reports as the previous level; this screen does
                    // not change that record.
                    Loading.SetLevelName(Loading.GetBeforeLevelName());
                    SceneManager.LoadScene("Loading");
                }
                break;
            case STEP.NEXT_CPREG:
                if (Wipe.IsEnd())
                {
                    // Set before the scene load; the three NEXT steps differ only in this id.
                    Common.webviewId = Common.WEBVIEW_CPREGID;
                    Loading.SetLevelName("WebviewPage");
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
            case STEP.NEXT_TALAW:
                if (Wipe.IsEnd())
                {
                    Common.webviewId = Common.WEBVIEW_TALAWID;
                    Loading.SetLevelName("WebviewPage");
                    SceneManager.LoadScene("Loading");
                }
                break;
        }
    }

    public void OnClick_BACK()
    {
        // Input goes off first, so a second tap during the fade cannot start another transition.
        EventSystem.current.enabled = false;

        se.PlaySeCommon((int)Common.SOUND.YESNO, (int)Common.SOUNDYN.NO);

        Wipe.FadeOut();
        step = STEP.BACK;
    }

    public void OnClick_CPREG()
    {
        EventSystem.current.enabled = false;

        se.PlaySeCommon((int)Common.SOUND.YESNO, (int)Common.SOUNDYN.YES);

        Wipe.FadeOut();
        step = STEP.NEXT_CPREG;
    }

    public void OnClick_DXREG()
    {
        EventSystem.current.enabled = false;

        se.PlaySeCommon((int)Common.SOUND.YESNO, (int)Common.SOUNDYN.YES);

        Wipe.FadeOut();
        step = STEP.NEXT_DXREG;
    }

    public void OnClick_TALAW()
    {
        EventSystem.current.enabled = false;

        se.PlaySeCommon((int)Common.SOUND.YESNO, (int)Common.SOUNDYN.YES);

        Wipe.FadeOut();
        step = STEP.NEXT_TALAW;
    }
}
