/*
 * Opens the app's SQLite database and rebuilds it when the stored schema version is older. On an
 * upgrade, the old file is moved aside and a fresh file is built from the bundled SQL. The old
 * file's data is then merged into the new table, and the old file is deleted. Init swaps in the
 * single instance and notifies the listener.
 */
using System.IO;
using UnityEngine;

/// <summary>
/// Opens the app's database (made from StreamingAssets/ComepUser.sql on a new install) and hands out its tables.
/// </summary>
public class MyDatabase {

	// アプリのデータベースバージョン
	public static readonly int DATABASE_VERSION = 1;

	static readonly string DB_FILE_NAME = "ComepUser.db";
	static readonly string OLD_DB_FILE_NAME = "ComepUser_old.db";
	static readonly string SCHEMA_FILE_NAME = "ComepUser.sql";

	private static MyDatabase instance;
	public static MyDatabase Instance {
		get { return instance; }
	}

	private SqliteDatabase mDb;

	private ComepUserTable mComepUserTable;

	public static void Init(MonoBehaviour behaviour, MyDatabaseListener listener) {
		// A repeated Init closes the earlier connection before the new instance opens the same
		// file.
		if (instance != null) instance.mDb.Close();
		instance = new MyDatabase();
		listener.OnDatabaseInit();
	}

	private MyDatabase() {
		string path = Path.Combine(Application.persistentDataPath, DB_FILE_NAME);
		string oldPath = Path.Combine(Application.persistentDataPath, OLD_DB_FILE_NAME);

		// 古いバージョンは退避して作り直す
		bool upgrade = File.Exists(path) && UserData.DatabaseVersion < DATABASE_VERSION;
		if (upgrade) {
			Debug.Log("DB更新：" + UserData.DatabaseVersion + " → " + DATABASE_VERSION);
			File.Move(path, oldPath);
		}

		bool create = !File.Exists(path);
		mDb = new SqliteDatabase(DB_FILE_NAME);
		if (create) {
			Debug.Log("DB作成：" + path);
			mDb.ExecuteNonQuery(File.ReadAllText(Path.Combine(Application.streamingAssetsPath, SCHEMA_FILE_NAME)));
		}
		mComepUserTable = new ComepUserTable(ref mDb);

		// 旧DBの栞を引き継ぐ
		if (upgrade) {
			// The old file is opened only after the new table exists, so MargeData has both
			// databases to work with.
			SqliteDatabase oldDb = new SqliteDatabase(OLD_DB_FILE_NAME);
			mComepUserTable.MargeData(ref oldDb);
			oldDb.Close();
			File.Delete(oldPath);
		}

		// Create is true on a new install and after every upgrade, so both store the current
		// version.
		if (create) {
			UserData.DatabaseVersion = DATABASE_VERSION;
			UserData.Save();
		}
	}

	public ComepUserTable GetComepUserTable() {
		return mComepUserTable;
	}
}
