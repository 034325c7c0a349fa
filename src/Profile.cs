/*
 * Shows six character profiles as a sliding carousel of three panes (left, center and right)
 * instantiated from prefabs under bg. Buttons or a horizontal swipe move nowChar, lock input
 * through touchable and switch step. Update then slides all panes each frame, destroys the one
 * that leaves, shifts the arrays, creates the new neighbour and reopens input. Menu, back and
 * config buttons start a fade, and Update loads the Loading scene once Wipe reports it finished.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class Profile : MonoBehaviour {

    /// <summary>
    /// Count of profiles; it must match the length of prefabName and the entries of leftTable.
    /// </summary>
    const int CHARACTER_MAX = 6;
    /// <summary>
    /// Slot indices into obj and objRectTransform, also used as the posId of the two-argument
    /// Create_Profile.
    /// </summary>
    const int LEFT = 0;
    const int CENTER = 1;
    const int RIGHT = 2;

    private SeManager se;
    private VoiceManager voice;

    /// <summary>
    /// Minimum horizontal drag in screen pixels for a swipe; Start replaces 0 with 150.
    /// </summary>
    public float minSwipeDistX;
    public float minSwipeDistY;
    float swipeDistX = 0.0f;
    float swipeDistY = 0.0f;
    float SignValueX;
    float SignValueY;
    Vector2 startPos = new Vector2();    //移動を開始したポイント
    Vector2 endPos = new Vector2();      //移動を終えたポイント
    
    public GameObject bg;
    /// <summary>
    /// Index into prefabName of the centered profile, kept in 0 to 5 by the wrap logic in the click
    /// and swipe handlers.
    /// </summary>
    private int nowChar = 0;
    /// <summary>
    /// False while a slide runs; clicks, swipes, the Android back key and voice buttons are ignored
    /// until the slide ends.
    /// </summary>
    private bool touchable = true;

    private string[] prefabName =
    {
        "Prefab/profileView_kaname",
        "Prefab/profileView_shiratori",
        "Prefab/profileView_nagumo",
        "Prefab/profileView_umehara",
        "Prefab/profileView_iwai",
        "Prefab/profileView_shiozawa"
    };
    /// <summary>
    /// Panes indexed by LEFT, CENTER and RIGHT, with their RectTransforms in matching slots; both
    /// arrays are shifted together.
    /// </summary>
    private GameObject[] obj = new GameObject[3];
    private RectTransform[] objRectTransform = new RectTransform[3];
    /// <summary>
    /// Maps a profile index to the one before it, with wraparound: index 0 gives 5 and index 3
    /// gives 2.
    /// </summary>
    private int[] leftTable =
    {
        CHARACTER_MAX - 1,
        (CHARACTER_MAX - 1) - (CHARACTER_MAX - 1),
        (CHARACTER_MAX - 1) - (CHARACTER_MAX - 2),
        (CHARACTER_MAX - 1) - (CHARACTER_MAX - 3),
        (CHARACTER_MAX - 1) - (CHARACTER_MAX - 4),
        (CHARACTER_MAX - 1) - (CHARACTER_MAX - 5),
    };

    /// <summary>
    /// INIT fades in once and MAIN waits for input. LEFT and RIGHT run a slide. MENU, BACK and
    /// NEXT_CONFIG wait for the fade out before loading a scene.
    /// </summary>
    private enum STEP
    {
        INIT = 0,
        MAIN,
        RIGHT,
        LEFT,
        MENU,
        BACK,
        NEXT_CONFIG
    }
    private STEP step = STEP.INIT;

    // Use this for initialization
    void Start () {
        se = SingletonMonoBehaviour<SeManager>.Instance;
        voice = SingletonMonoBehaviour<VoiceManager>.Instance;

        if (minSwipeDistX == 0)
        {
            minSwipeDistX = 150;
        }
        if (minSwipeDistY == 0)
        {
            minSwipeDistY = 150;
        }

        // Builds all three panes around nowChar, which starts at 0, so the first profile is
        // centered with the last one on its left.
        Create_Profile(nowChar);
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
                if (touchable)
                {
                    // モバイル(スワイプ関係)
                    if (Input.touchCount > 0)
                    {
                        // Only the first touch is read: the start point is stored on Began and the
                        // swipe is judged on Ended.
                        Touch t = Input.touches[0];
                        switch (t.phase)
                        {
                            // タップ
                            case TouchPhase.Began:
                                startPos = t.position;
                                break;

                            // スワイプ終了
                            case TouchPhase.Ended:
                                endPos = new Vector2(t.position.x, t.position.y);

                                // X方向のスワイプ幅
                                swipeDistX = (new Vector3(endPos.x, 0, 0) - new Vector3(startPos.x, 0, 0)).magnitude;
                                MonoBehaviour.print("X" + swipeDistX);
                                if (swipeDistX > minSwipeDistX)
                                {
                                    SignValueX = Mathf.Sign(endPos.x - startPos.x);

                                    // A rightward drag reveals the previous profile through
                                    // OnSwipe_LEFT, matching the panes sliding right.
                                    if (SignValueX > 0)
                                    {
                                        Debug.Log("RIGHTswipeX is" + SignValueX);
                                        //右
                                        OnSwipe_LEFT();
                                    }
                                    else if (SignValueX < 0)
                                    {
                                        Debug.Log("LEFTswipeX is" + SignValueX);
                                        OnSwipe_RIGHT();
                                    }
                                }
                                break;
                        }
                    }
                    // Androidの戻るボタン
                    if (Application.platform == RuntimePlatform.Android && Input.GetKeyDown(KeyCode.Escape))
                    {
                        OnClick_BACK();
                    }
                }
                break;
            case STEP.LEFT:

                // Every pane moves right at 1024 * 2.5 = 2560 units per second, scaled by
                // deltaTime so speed does not depend on frame rate.
                for(int i = 0; i < objRectTransform.Length; i++)
                {
                    objRectTransform[i].anchoredPosition = new Vector2(
                        objRectTransform[i].anchoredPosition.x + 1024 * 2.5f * Time.deltaTime,
                        objRectTransform[i].anchoredPosition.y);
                }
                // The slide ends once the left pane reaches the center. The last frame's overshoot
                // is removed by snapping the panes to 0, GAME_W and 2 * GAME_W, so the old left
                // pane sits at center.
                if (objRectTransform[0].anchoredPosition.x >= 0)
                {
                    for (int i = 0; i < objRectTransform.Length; i++)
                    {
                        objRectTransform[i].anchoredPosition = new Vector2(
                            Common.GAME_W * i,
                            objRectTransform[i].anchoredPosition.y);
                    }
                    // The pane pushed off to the right is destroyed, then the slots shift right by
                    // one so the arrays again match screen order.
                    Destroy(obj[RIGHT]);

                    // オブジェクト変更
                    obj[RIGHT] = obj[CENTER];
                    objRectTransform[RIGHT] = objRectTransform[CENTER];
                    obj[CENTER] = obj[LEFT];
                    objRectTransform[CENTER] = objRectTransform[LEFT];

                    // The handler already decremented nowChar, so the new left pane is the profile
                    // before the new center. For example, moving from 0 to 5 loads leftTable[5],
                    // which is 4.
                    Create_Profile(leftTable[nowChar], LEFT);

                    touchable = true;
                    step = STEP.MAIN;
                }
                break;
            case STEP.RIGHT:

                for (int i = 0; i < objRectTransform.Length; i++)
                {
                    objRectTransform[i].anchoredPosition = new Vector2(
                        objRectTransform[i].anchoredPosition.x - 1024 * 2.5f * Time.deltaTime,
                        objRectTransform[i].anchoredPosition.y);
                }
                // Mirror of LEFT: the panes move left, and the slide ends when the right pane
                // reaches the center. They then snap to -2 * GAME_W, -GAME_W and 0.
                if (objRectTransform[RIGHT].anchoredPosition.x <= 0)
                {
                    for (int i = 0; i < objRectTransform.Length; i++)
                    {
                        objRectTransform[i].anchoredPosition = new Vector2(
                            -(Common.GAME_W * ((objRectTransform.Length - 1) - i)),
                            objRectTransform[i].anchoredPosition.y);
                    }
                    Destroy(obj[LEFT]);

                    // オブジェクト変更
                    obj[LEFT] = obj[CENTER];
                    objRectTransform[LEFT] = objRectTransform[CENTER];
                    obj[CENTER] = obj[RIGHT];
                    objRectTransform[CENTER] = objRectTransform[RIGHT];

                    // The new right pane is the profile after the new center; for example, a
                    // center of 5 wraps and the right pane loads profile 0.
                    Create_Profile((nowChar + 1) % CHARACTER_MAX, RIGHT);

                    touchable = true;
                    step = STEP.MAIN;
                }
                break;
            case STEP.MENU:
                // The scene change waits for the fade out started by the click handler; step stays
                // MENU until then.
                if (Wipe.IsEnd())
                {
                    Loading.SetLevelName("Menu");
                    SceneManager.LoadScene("Loading");
                }
                break;
            case STEP.BACK:
                if (Wipe.IsEnd())
                {
                    // Rebuilds the previous-level record with Menu and Option before asking
                    // Loading for the previous level. The destination therefore depends on how
                    // Loading reads that record.
                    Loading.ClearBeforeLevelName();
                    Loading.StackBeforeLevelName("Menu", "Option");
                    Loading.SetLevelName(Loading.GetBeforeLevelName());
                    SceneManager.LoadScene("Loading");
                }
                break;
            case STEP.NEXT_CONFIG:
                if (Wipe.IsEnd())
                {
                    Loading.SetLevelName("Config");
                    SceneManager.LoadScene("Loading");
                }
                break;
        }
    }

    /// <summary>
    /// 各ボタンのイベント
    /// </summary>
    public void OnClick_MENU()
    {
        se.PlaySeCommon((int)Common.SOUND.YESNO, (int)Common.SOUNDYN.YES);

        // Disabling the EventSystem stops further UI clicks from arriving during the fade.
        EventSystem.current.enabled = false;

        voice.StopVoiceCommon();

        Wipe.FadeOut();
        step = STEP.MENU;
    }

    public void OnClick_BACK()
    {
        se.PlaySeCommon((int)Common.SOUND.YESNO, (int)Common.SOUNDYN.NO);

        EventSystem.current.enabled = false;

        voice.StopVoiceCommon();

        Wipe.FadeOut();
        step = STEP.BACK;
    }

    public void OnClick_CONFIG()
    {
        se.PlaySeCommon((int)Common.SOUND.YESNO, (int)Common.SOUNDYN.YES);

        EventSystem.current.enabled = false;

        voice.StopVoiceCommon();

        Wipe.FadeOut();
        step = STEP.NEXT_CONFIG;
    }

    /// <summary>
    /// Buttons and swipes follow the same flow: reject while sliding, lock input, play the confirm
    /// sound, step nowChar with wraparound, and let Update run the slide.
    /// </summary>
    public void OnClick_LEFT()
    {
        // スライド中は反応しない
        if (!touchable)
        {
            return;
        }
        touchable = false;

        se.PlaySeCommon((int)Common.SOUND.YESNO, (int)Common.SOUNDYN.YES);

        nowChar--;
        if (nowChar < 0)
        {
            // Wraps from the first profile to the last, the same index that CHARACTER_MAX - 1
            // gives in OnSwipe_LEFT.
            nowChar = 5;
        }

        step = STEP.LEFT;
    }

    public void OnClick_RIGHT()
    {
        // スライド中は反応しない
        if (!touchable)
        {
            return;
        }
        touchable = false;

        se.PlaySeCommon((int)Common.SOUND.YESNO, (int)Common.SOUNDYN.YES);

        nowChar = (nowChar + 1) % CHARACTER_MAX;

        step = STEP.RIGHT;
    }

    public void OnSwipe_LEFT()
    {
        // スライド中は反応しない
        if (!touchable)
        {
            return;
        }
        touchable = false;

        se.PlaySeCommon((int)Common.SOUND.YESNO, (int)Common.SOUNDYN.YES);

        nowChar--;
        if (nowChar < 0)
        {
            nowChar = (CHARACTER_MAX - 1);
        }

        step = STEP.LEFT;
    }

    public void OnSwipe_RIGHT()
    {
        // スライド中は反応しない
        if (!touchable)
        {
            return;
        }
        touchable = false;

        se.PlaySeCommon((int)Common.SOUND.YESNO, (int)Common.SOUNDYN.YES);

        nowChar = (nowChar + 1) % CHARACTER_MAX;

        step = STEP.RIGHT;
    }

    /// <summary>
    /// Numbers 1 to 6 pick a character voice after stopping the current one; any other number plays
    /// nothing. This is refused during a slide and does not lock input.
    /// </summary>
    public void OnClick_CV(int no)
    {
        // スライド中は反応しない
        if (!touchable)
        {
            return;
        }

        switch (no)
        {
            case 1:
                voice.StopVoiceCommon();
                voice.PlayVoiceCommon(VoiceManager.ACB_CHARACTERVOICE, VoiceManager.CHAR_KANAME);
                break;
            case 2:
                voice.StopVoiceCommon();
                voice.PlayVoiceCommon(VoiceManager.ACB_CHARACTERVOICE, VoiceManager.CHAR_SHIRATORI);
                break;
            case 3:
                voice.StopVoiceCommon();
                voice.PlayVoiceCommon(VoiceManager.ACB_CHARACTERVOICE, VoiceManager.CHAR_NAGUMO);
                break;
            case 4:
                voice.StopVoiceCommon();
                voice.PlayVoiceCommon(VoiceManager.ACB_CHARACTERVOICE, VoiceManager.CHAR_UMEHARA);
                break;
            case 5:
                voice.StopVoiceCommon();
                voice.PlayVoiceCommon(VoiceManager.ACB_CHARACTERVOICE, VoiceManager.CHAR_IWAI);
                break;
            case 6:
                voice.StopVoiceCommon();
                voice.PlayVoiceCommon(VoiceManager.ACB_CHARACTERVOICE, VoiceManager.CHAR_SHIOZAWA);
                break;
        }
    }




    // プロフィール生成
    public void Create_Profile(int no)
    {
        // 左
        GameObject prefab = Resources.Load(prefabName[leftTable[nowChar]]) as GameObject;
        // Builds all three panes from nowChar: left is leftTable[nowChar], center is nowChar and
        // right is (nowChar + 1) % 6. Each is placed at -GAME_W, 0 and GAME_W. Panes already in
        // obj are overwritten without being destroyed.
        obj[LEFT] = Instantiate(
            prefab,
            Vector3.zero,
            Quaternion.identity) as GameObject;
        // SetParent with false keeps the prefab's local RectTransform values rather than its world
        // position.
        obj[LEFT].transform.SetParent(bg.transform, false);
        objRectTransform[LEFT] = obj[LEFT].GetComponent<RectTransform>();
        // Gives the pane's Character the back-reference it uses to forward voice button clicks to
        // OnClick_CV.
        obj[LEFT].GetComponent<Character>().MainScript = GetComponent<Profile>();
        objRectTransform[LEFT].anchoredPosition = new Vector2(-Common.GAME_W, 0.0f);

        // 中央
        prefab = Resources.Load(prefabName[nowChar]) as GameObject;
        obj[CENTER] = Instantiate(
            prefab,
            Vector3.zero,
            Quaternion.identity) as GameObject;
        obj[CENTER].transform.SetParent(bg.transform, false);
        objRectTransform[CENTER] = obj[CENTER].GetComponent<RectTransform>();
        obj[CENTER].GetComponent<Character>().MainScript = GetComponent<Profile>();
        objRectTransform[CENTER].anchoredPosition = new Vector2(0.0f, 0.0f);

        // 右
        prefab = Resources.Load(prefabName[(nowChar + 1) % CHARACTER_MAX]) as GameObject;
        obj[RIGHT] = Instantiate(
            prefab,
            Vector3.zero,
            Quaternion.identity) as GameObject;
        obj[RIGHT].transform.SetParent(bg.transform, false);
        objRectTransform[RIGHT] = obj[RIGHT].GetComponent<RectTransform>();
        obj[RIGHT].GetComponent<Character>().MainScript = GetComponent<Profile>();
        objRectTransform[RIGHT].anchoredPosition = new Vector2(Common.GAME_W, 0.0f);
    }

    // プロフィール生成(特定位置に生成)
    public void Create_Profile(int no, int posId)
    {
        // Instantiates one profile into slot posId and places it at that slot's offset; after a
        // slide this refills the side that was emptied.
        GameObject prefab = Resources.Load(prefabName[no]) as GameObject;
        obj[posId] = Instantiate(
            prefab,
            Vector3.zero,
            Quaternion.identity) as GameObject;
        obj[posId].transform.SetParent(bg.transform, false);
        objRectTransform[posId] = obj[posId].GetComponent<RectTransform>();
        obj[posId].GetComponent<Character>().MainScript = GetComponent<Profile>();
        switch (posId)
        {
            case LEFT:
                objRectTransform[posId].anchoredPosition = new Vector2(-Common.GAME_W, 0.0f);
                break;
            case CENTER:
                objRectTransform[posId].anchoredPosition = new Vector2(0.0f, 0.0f);
                break;
            case RIGHT:
                objRectTransform[posId].anchoredPosition = new Vector2(Common.GAME_W, 0.0f);
                break;
        }
    }
}
