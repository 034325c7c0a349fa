/*
 * Drives one episode entry. The owning Scenario fills in its day, number, title and icon, and
 * pointer handlers stretch the child graphic horizontally while it is pressed. A click sends
 * EpisodeId and ArrayId to Scenario.OnClick_PLAYER. Each pointer handler does nothing while the
 * Button is not interactable.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class EpisodeButton : MonoBehaviour {

	private bool focus = false;

	public GameObject textDay;
	public GameObject textStoryNum;
	public GameObject textStoryTitle;
	public GameObject imageIcon;

	private Button button;

	private Scenario mainScript;

	public Scenario MainScript
	{
		set { mainScript = value; }
	}

	public GameObject child;
	private RectTransform childRectTransform;
	/// <summary>
	/// Looked up on first access and cached.
	/// </summary>
	public RectTransform ChildRectTransform
	{
		get
		{
			if (childRectTransform == null)
			{
				childRectTransform = child.GetComponent<RectTransform>();
			}
			return childRectTransform;
		}
	}
	private Vector2 childScale;
	public Vector2 ChildScale
	{
		get { return childScale; }
		set { childScale = value; }
	}

	private int arrayId;
	private int episodeId;
	public int ArrayId
	{
		get { return arrayId; }
		set { arrayId = value; }
	}
	public int EpisodeId
	{
		get { return episodeId; }
		set { episodeId = value; }
	}

	// Use this for initialization
	void Awake() {

	}

	void Start()
	{
		focus = false;

		// The scale at Start is the rest scale that every handler restores. A press stretches x to
		// 1.015 times it, for example 1.0 becomes 1.015, and y stays the same.
		childScale = ChildRectTransform.localScale;

		button = GetComponent<Button>();
	}

	// Update is called once per frame
	void Update () {
		
	}

	public void Update_textDay(string day)
	{
		Text text = textDay.GetComponent<Text>();
		text.text = day;
	}

    public void Update_textStroyNum(string storyNum)
    {
        Text text = textStoryNum.GetComponent<Text>();
        text.text = storyNum;
    }

    public void Update_storyIcon(string fileName)
    {
		// Reads the whole file under persistentDataPath into memory; a missing file throws from
		// the FileStream constructor.
		System.IO.FileStream fileStream = new System.IO.FileStream(
			System.IO.Path.Combine(Application.persistentDataPath, fileName),
			System.IO.FileMode.Open,
			System.IO.FileAccess.Read);
		
		System.IO.BinaryReader binaryReader = new System.IO.BinaryReader(fileStream);
		byte[] bin = binaryReader.ReadBytes((int)binaryReader.BaseStream.Length);
		binaryReader.Close();
		
		Texture2D texture2D = new Texture2D(77, 72, TextureFormat.ARGB4444, false);
		// LoadImage resizes the texture to the decoded image, but the sprite rect is fixed at 77
		// by 72, with its pivot at the bottom-left corner.
		texture2D.LoadImage(bin);
		Sprite sprite = Sprite.Create(texture2D, new Rect(0, 0, 77, 72), Vector2.zero);

		Image image = imageIcon.GetComponent<Image>();
		image.sprite = sprite;
	}

	public void Update_textStoryTitle(string storyTitle)
	{
		Text text = textStoryTitle.GetComponent<Text>();
		text.text = storyTitle;
	}

	// Button onMouseDown
	public void OnDown_BUTTON()
	{
		if (!button.interactable)
		{
			return;
		}

		focus = true;

		ChildRectTransform.localScale = new Vector2(childScale.x * 1.015f, childScale.y);
	}

	// Button onMouseUp
	public void OnUp_BUTTON()
	{
		if (!button.interactable)
		{
			return;
		}

		focus = false;
		
		ChildRectTransform.localScale = new Vector2(childScale.x, childScale.y);
	}

	// Button onMouseEnter	
	public void OnEnter_BUTTON()
	{
		if (!button.interactable)
		{
			return;
		}

		// フォーカス中のx軸拡大の上限値
		if (focus)
		{
			// focus is cleared only on pointer up, and exit restores the scale without clearing
			// it. Leaving while still pressed and coming back therefore re-applies the stretch.
			ChildRectTransform.localScale = new Vector2(childScale.x * 1.015f, childScale.y);
		}
	}

	// Button onMouseExit
	public void OnExit_BUTTON()
	{
		if (!button.interactable)
		{
			return;
		}
		
		ChildRectTransform.localScale = new Vector2(childScale.x, childScale.y);
	}

	// Button onClick
	public void OnClick_BUTTON()
	{
		if (!button.interactable)
		{
			return;
		}

		// Sends the ids the Scenario assigned through EpisodeId and ArrayId.
		mainScript.OnClick_PLAYER(episodeId, arrayId);
	}
}
