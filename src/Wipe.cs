/*
 * Fades a full-screen CanvasGroup between transparent and opaque over a set time, driven by the
 * Update of a Wipe instance. All state is static, so the static methods act on the CanvasGroup of
 * whichever instance ran Awake last. Each fade also sets the first camera's background to black or
 * white, and callers poll IsEnd to learn when the fade has finished.
 */
using UnityEngine;



//フェード非表示のところです

public class Wipe : MonoBehaviour {


	//フェードにかかる時間
	const float FADE_TIME = 0.3f;

	//黒か白か
	static int mode;

	//残り秒数
	static float time;

	//経過秒数
	static float cnt;

	//アルファとる用
	static CanvasGroup cgp;


	//ステータクリア
	public static void Clear(){
		cnt = 0;
		time = 0;
		// This zeroes both timers so Update stops animating, and leaves the screen fully covered.
		cgp.alpha = 1;
	}


	//黒 0.3秒
	public static void FadeIn(){
		FadeIn (FADE_TIME);
	}

	//指定時間
	public static void FadeIn( float _time ){
		// Mode 0 raises alpha from 0 to 1, covering the screen; mode 1 lowers it from 1 to 0.
		mode = 0;
		FadeSub (_time,Color.black );
	}

	//黒 0.3秒
	public static void FadeOut(){
		FadeOut (FADE_TIME);
	}

	//指定時間
	public static void FadeOut( float _time ){
		mode = 1;
		FadeSub ( _time,Color.black );
	}


	//白 0.3秒
	public static void WhiteIn(){
		WhiteIn (FADE_TIME);
	}

	//指定時間
	public static void WhiteIn( float _time ){
		mode = 0;
		FadeSub (_time,Color.white );
	}

	//白 0.3秒
	public static void WhiteOut(){
		WhiteOut (FADE_TIME);
	}

	//指定時間
	public static void WhiteOut( float _time ){
		mode = 1;
		FadeSub ( _time,Color.white );
	}






	//経過確認用
	private static void FadeSub( float _time , Color col ){
		cnt = 0;
		time = _time;


		Camera[] cam = Camera.allCameras;

		//こいつの色を変える
		cam [0].backgroundColor = col;

	}


	//終了したかどうか

	public static bool IsEnd(){
		// With a time of 0 this is true at once, and Update never changes alpha.
		return cnt >= time;
	}





	void Awake () {
		cgp = GetComponent<CanvasGroup> ();
		cgp.alpha = 0;
	}
	
	// Use this for initialization
	void Start () {

	}
	
	// Update is called once per frame
	void Update () {
		if (cnt < time) {
			cnt += Time.deltaTime;
			if (cnt >= time) {	//オーバーしたら、変なことにならんように
				// Clamping lets the last frame land exactly on 0 or 1, for example time 0.3 and
				// cnt 0.32 gives a ratio of 1.
				cnt = time;
			}

			//まず0,1で表す
			float fa = cnt / time;

			//mode変えた
			float ba = (( mode % 2 == 0 ) ? fa : 1 - fa );

			cgp.alpha = ba;
		}
	}
}
