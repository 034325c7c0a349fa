/*
 * Runs an options screen as a per-frame state machine. The first Update fades the screen in, then
 * the screen waits in MAIN for a button handler or, on Android, the Escape key. Each handler
 * disables UI input, plays a confirm sound, starts a fade-out and records where to go. Update then
 * polls the wipe every frame and, once it ends, names the target scene for the loader and loads
 * the Loading scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

public class Option : MonoBehaviour
{
    private enum STEP
    {
        INIT = 0,
        MAIN,
        BACK,
        NEXT_CONFIG,
        NEXT_REGULATION,
        NEXT_PROFILE,
        NEXT_HELP,
        NEXT_CONTACT
    }

    private SeManager se;
    /// <summary>
    /// Starting at INIT makes the first Update run the fade-in once and then move to MAIN.
    /// </summary>
    private STEP step = STEP.INIT;

    void Start()
    {
        // Cached here because every click handler plays its sound through it.
        se = SingletonMonoBehaviour<SeManager>.Instance;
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
                // Escape is handled only in MAIN, so pressing it again during a fade cannot
                // restart the exit.
                if (Application.platform == RuntimePlatform.Android)
                {
                    if (Input.GetKeyDown(KeyCode.Escape))
                    {
                        OnClick_BACK();
                    }
                }

                break;

            case STEP.BACK:
                // The scene loads only after the fade-out has finished; until then this check
                // repeats each frame.
                if (Wipe.IsEnd())
                {
                    Loading.SetLevelName("Menu", false);
                    SceneManager.LoadScene("Loading");
                }

                break;

            case STEP.NEXT_CONFIG:
                if (Wipe.IsEnd())
                {
                    Loading.SetLevelName("Config", false);
                    SceneManager.LoadScene("Loading");
                }

                break;

            case STEP.NEXT_REGULATION:
                if (Wipe.IsEnd())
                {
                    Loading.SetLevelName("Regulation", false);
                    SceneManager.LoadScene("Loading");
                }

                break;

            case STEP.NEXT_PROFILE:
                if (Wipe.IsEnd())
                {
                    Loading.SetLevelName("Profile", false);
                    SceneManager.LoadScene("Loading");
                }

                break;

            case STEP.NEXT_HELP:
                if (Wipe.IsEnd())
                {
                    // Help and contact both load WebviewPage and differ only in this id, so it is
                    // set before the load starts.
                    Common.webviewId = Common.WEBVIEW_HELPID;
                    Loading.SetLevelName("WebviewPage", false);
                    SceneManager.LoadScene("Loading");
                }

                break;

            case STEP.NEXT_CONTACT:
                if (Wipe.IsEnd())
                {
                    Common.webviewId = Common.WEBVIEW_CONTACTID;
                    Loading.SetLevelName("WebviewPage", false);
                    SceneManager.LoadScene("Loading");
                }

                break;
        }
    }

    /// <summary>
    /// Each OnClick handler follows the same four steps and differs only in the step it sets.
    /// </summary>
    public void OnClick_BACK()
    {
        // Turning off the EventSystem stops a second click from overwriting step while the
        // fade-out runs.
        EventSystem.current.enabled = false;
        se.PlaySeCommon((int)Common.SOUND.YESNO, (int)Common.SOUNDYN.YES);
        Wipe.FadeOut();
        step = STEP.BACK;
    }

    public void OnClick_CONFIG()
    {
        EventSystem.current.enabled = false;
        se.PlaySeCommon((int)Common.SOUND.YESNO, (int)Common.SOUNDYN.YES);
        Wipe.FadeOut();
        step = STEP.NEXT_CONFIG;
    }

    public void OnClick_REGULATION()
    {
        EventSystem.current.enabled = false;
        se.PlaySeCommon((int)Common.SOUND.YESNO, (int)Common.SOUNDYN.YES);
        Wipe.FadeOut();
        step = STEP.NEXT_REGULATION;
    }

    public void OnClick_PROFILE()
    {
        EventSystem.current.enabled = false;
        se.PlaySeCommon((int)Common.SOUND.YESNO, (int)Common.SOUNDYN.YES);
        Wipe.FadeOut();
        step = STEP.NEXT_PROFILE;
    }

    public void OnClick_HELP()
    {
        EventSystem.current.enabled = false;
        se.PlaySeCommon((int)Common.SOUND.YESNO, (int)Common.SOUNDYN.YES);
        Wipe.FadeOut();
        step = STEP.NEXT_HELP;
    }


    public void OnClick_CONTACT()
    {
        EventSystem.current.enabled = false;
        se.PlaySeCommon((int)Common.SOUND.YESNO, (int)Common.SOUNDYN.YES);
        Wipe.FadeOut();
        step = STEP.NEXT_CONTACT;
    }
}
