/*
 * Plays the start-up logo sequence once and then hands over to the Loading scene with Top as the
 * target. Update steps through a state machine timed by one shared counter. After the engine
 * splash ends it fades in the first logo with a voice call, holds each logo for showTime,
 * cross-fades to the next over fadeTime, and finally fades out. Finishing the sequence sets
 * UserData.FirstStartUp, so later launches skip straight to Loading.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Logo : MonoBehaviour
{
	public GameObject logoVelreLor;
	public GameObject logoCaltatec;
	public GameObject logoCri;
	private Image imgVelreLor;
	private Image imgCaltatec;
	private Image imgCri;

	private enum STEP
	{
		SPLASH = 0,
		INIT,
		VELRELOR,
		VELRELOR_,
		CALTATEC,
		CALTATEC_,
		CRI,
		CRI_,
		NEXT
	}

	private float fadeTime = 1.0f;
	private float showTime = 2.0f;
	private float cnt = 0.0f;
	private VoiceManager voice;

	private STEP step;

	void Awake()
	{
		// Caps the frame rate before any Update runs; the timings below add Time.deltaTime, so
		// they stay in seconds.
		Application.targetFrameRate = 30;
	}

	void Start()
	{
		imgVelreLor = logoVelreLor.GetComponent<Image>();
		imgCaltatec = logoCaltatec.GetComponent<Image>();
		imgCri = logoCri.GetComponent<Image>();

		voice = VoiceManager.Instance;
	}

	void Update()
	{
		switch (step)
		{
			case STEP.SPLASH:
				if (Application.isShowingSplashScreen == false)
				{
					// A stored FirstStartUp above zero means the sequence has already been shown,
					// so it is skipped.
					if (UserData.FirstStartUp > 0)
					{
						Loading.SetLevelName("Top", false);
						SceneManager.LoadScene("Loading");
					}
					else
					{
						step = STEP.INIT;
					}
				}
				break;

			case STEP.INIT:
				Wipe.FadeIn(fadeTime);
				step = STEP.VELRELOR;
				break;

			case STEP.VELRELOR:
				if (Wipe.IsEnd() == true)
				{
					voice.PlayVoiceCommon(VoiceManager.ACB_CHARACTERVOICE, VoiceManager.CHAR_CORPORATECALL);
					cnt = 0.0f;
					step = STEP.VELRELOR_;
				}
				break;

			case STEP.VELRELOR_:
				// cnt is reset to zero at every step change, so each hold or fade is timed from
				// its own start.
				cnt += Time.deltaTime;
				if (cnt >= showTime)
				{
					logoCaltatec.SetActive(true);
				cnt = 0.0f;
					step = STEP.CALTATEC;
				}
				break;

			case STEP.CALTATEC:
				cnt += Time.deltaTime;
				// The CRI case reuses this variable, because all case sections of one switch share
				// a single scope.
				Color color = imgCaltatec.color;
				// Cross-fade: the incoming logo's alpha rises as cnt / fadeTime and the outgoing
				// one falls as its complement, each clamped. With fadeTime 1 and cnt 0.25, the new
				// logo is at 0.25 and the old one at 0.75.
				color.a = 1.0f / fadeTime * cnt;
				if (color.a >= 1.0f)
				{
					color.a = 1.0f;
				}
				imgCaltatec.color = color;
				color = imgVelreLor.color;
				color.a = 1.0f - 1.0f / fadeTime * cnt;
				if (color.a <= 0.0f)
				{
					color.a = 0.0f;
				}
				imgVelreLor.color = color;
				if (cnt >= fadeTime)
				{
					logoVelreLor.SetActive(false);
				cnt = 0.0f;
					step = STEP.CALTATEC_;
				}
				break;

			case STEP.CALTATEC_:
				cnt += Time.deltaTime;
				if (cnt >= showTime)
				{
					logoCri.SetActive(true);
				cnt = 0.0f;
					step = STEP.CRI;
				}
				break;

			case STEP.CRI:
				cnt += Time.deltaTime;
				color = imgCri.color;
				color.a = 1.0f / fadeTime * cnt;
				if (color.a >= 1.0f)
				{
					color.a = 1.0f;
				}
				imgCri.color = color;
				color = imgCaltatec.color;
				color.a = 1.0f - 1.0f / fadeTime * cnt;
				if (color.a <= 0.0f)
				{
					color.a = 0.0f;
				}
				imgCaltatec.color = color;
				if (cnt >= fadeTime)
				{
					logoCaltatec.SetActive(false);
				cnt = 0.0f;
					step = STEP.CRI_;
				}
				break;

			case STEP.CRI_:
				cnt += Time.deltaTime;
				if (cnt >= showTime)
				{
					Wipe.FadeOut(fadeTime);
					cnt = 0.0f;
					step = STEP.NEXT;
				}
				break;

			case STEP.NEXT:
				if (Wipe.IsEnd() == true)
				{
					// Recorded only after the whole sequence and the fade-out have finished.
					UserData.FirstStartUp = 1;
					UserData.Save();
					Loading.SetLevelName("Top", false);
					SceneManager.LoadScene("Loading");
				}
				break;
		}
	}
}
