/*
 * Shows a static screen that fades in and waits in MAIN. On the back button or the Android back
 * key, it fades out and returns to the previously recorded level through the Loading scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

/// <summary>
/// WEBビュー
/// </summary> 
public class HowToRestore : MonoBehaviour
{
    private enum STEP
    {
        INIT,
        MAIN,
        BACK
    }

    // SEマネージャー
    private SeManager se;

    private STEP step;

    private void Start()
    {
        // SEマネージャーのインスタンスを取得
        se = SingletonMonoBehaviour<SeManager>.Instance;

        Debug.Log("WebviewID:" + Common.webviewId);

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
                if (Application.platform == RuntimePlatform.Android && Input.GetKeyDown(KeyCode.Escape))
                {
                    OnClick_BACK();
                }

                break;

            case STEP.BACK:
                if (Wipe.IsEnd())
                {
                    Loading.SetLevelName(Loading.GetBeforeLevelName());
                    SceneManager.LoadScene("Loading");
                }
                break;

        }
    }


    /// <summary>
    /// Disables the EventSystem so no further taps arrive, plays the back sound and lets the BACK
    /// step load once the wipe ends.
    /// </summary>
    public void OnClick_BACK()
    {
        EventSystem.current.enabled = false;
        se.PlaySeCommon((int)Common.SOUND.YESNO, (int)Common.SOUNDYN.NO);
        Wipe.FadeOut();
        step = STEP.BACK;
    } 
}
