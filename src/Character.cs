using UnityEngine;

public class Character : MonoBehaviour {

	private Profile mainScript;

	public Profile MainScript
	{
		set { mainScript = value; }
	}

	// Use this for initialization
	void Start () {

	}

	// Update is called once per frame
	void Update () {

	}

	public void OnClick_CV(int no)
	{
		mainScript.OnClick_CV(no);
	}
}
