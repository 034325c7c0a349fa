using UnityEngine;

public class DatabaseManager : MonoBehaviour, MyDatabaseListener {

	// Use this for initialization
	void Start () {
		MyDatabase.Init(this, this);
	}

	public void OnDatabaseInit() {
	}
}
