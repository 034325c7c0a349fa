/*
 * Shows one bookmark slot. setBookmark stores a ComepUserData record, marks the slot configured,
 * and fills the title and timestamp texts; Clear hides them again. Start caches the Text
 * components, so setBookmark needs Start to have run first.
 */
using UnityEngine;
using UnityEngine.UI;

public class BookmarkData : MonoBehaviour
{
	private bool configured = false;
	public GameObject title;
	public GameObject wa;
	public GameObject record;
	private Text titleText;
	private Text waText;
	private Text recordText;
	public int enSize;
	public int emSize;
    private ComepUserData data;

    public ComepUserData Data
    {
        get { return data; }
    }

    // Use this for initialization
    void Start()
	{
		titleText = title.GetComponent<Text>();
		waText = wa.GetComponent<Text>();
		recordText = record.GetComponent<Text>();
    }

	// Update is called once per frame
	void Update () {
	}

    public void setBookmark(ComepUserData _data)
    {
        setBookmark(_data, false);
    }

    public void setBookmark(ComepUserData _data, bool type)
	{
        data = _data;

		// Configured
		configured = true;

		title.SetActive(true);
		record.SetActive(true);

		// 物語
		if (data.save_type == (int)ComepConst.PLAYER_RECORD_TYPE.NORMAL)
		{
			titleText.fontSize = enSize;
			// Normal-type titles have every "話" removed and the wa object is shown. Other types
			// leave wa as it was, and only Clear hides it.
			titleText.text = data.save_title.Replace("話", string.Empty);
			wa.SetActive(true);
		}
		// エピソード
		else
		{
			titleText.fontSize = emSize;
			titleText.text = data.save_title;
		}

		// saveDataを秒に変換し、DateTimeクラスを利用して表示用フォーマットに変更する。
		System.DateTime showDateTime = System.DateTime.FromBinary(System.Convert.ToInt64(data.save_date));
		// C#プログラム用に、カルチャをmer-US(英語)からja-JP(日本)に指定する。
		var c1 = new System.Globalization.CultureInfo("ja-JP");
		// save_date holds the string form of DateTime.ToBinary, as WinBookmark writes it. It is
		// shown as the ja-JP short date on one line and the short time on the next.
		recordText.text = showDateTime.ToString("d", c1) + "\n" + showDateTime.ToString("t", c1);

		// 栞情報がある場合
		if (type)
		{
			recordText.text += "の記録";
		}
	}

	public bool isConfigured()
	{
		return configured;
	}

	// 栞データをクリアする
	public void Clear()
	{
		// Configured
		configured = false;

		title.SetActive(false);
		wa.SetActive(false);
		record.SetActive(false);
	}
}
