/*
 * Fades the attached Image between opaque and transparent forever, with each fade lasting interval
 * seconds. It starts in HIDE, so the image first fades out.
 */
using UnityEngine;
using UnityEngine.UI;

public class Blinker : MonoBehaviour {

	public float interval = 1.0f;

	private float cnt = 0.0f;
	private float alpha = 1.0f;

	private Image image;

	private enum STATE
	{
		SHOW,
		HIDE
	}

	private STATE state = STATE.HIDE;

	// Use this for initialization
	void Start () {
		image = GetComponent<Image>();

	}
	
	// Update is called once per frame
	void Update () {
		switch(state)
		{
			case STATE.SHOW:
				cnt += Time.deltaTime;
				// Example with interval 1 and 0.5 s frames: alpha goes 0.5, then 1.0, then passes
				// 1 and clamps. At that point cnt restarts at 0, the direction flips, and the time
				// past the limit is dropped.
				alpha = (1.0f/interval) * cnt;
				if( alpha > 1.0f )
				{
					alpha = 1.0f;
					cnt = 0.0f;
					state = STATE.HIDE;
				}
				image.color = new Color(1.0F, 1.0F, 1.0F, alpha);
				break;
			case STATE.HIDE:
				cnt += Time.deltaTime;
				alpha = (1.0f/interval) * cnt;
				if( alpha > 1.0f )
				{
					alpha = 1.0f;
					cnt = 0.0f;
					state = STATE.SHOW;
				}
				image.color = new Color(1.0F, 1.0F, 1.0F, 1.0f-alpha);
				break;
		}
	}
}
