/*
 * Wraps one SQLite connection to a file under persistentDataPath, which stays open from
 * construction until Close. ExecuteNonQuery runs statements that return nothing. ExecuteQuery
 * copies every result row into a DataTable before the reader is closed.
 */
using System.IO;
using Mono.Data.Sqlite;
using UnityEngine;

/// <summary>
/// A database file under Application.persistentDataPath; queries return the DataTable of SqliteClassLibrary.
/// </summary>
public class SqliteDatabase {

	private SqliteConnection mConnection;

	public SqliteDatabase(string dbName) {
		string path = Path.Combine(Application.persistentDataPath, dbName);
		// Opening creates the file if it is absent, which is why MyDatabase checks File.Exists
		// before constructing this.
		mConnection = new SqliteConnection("URI=file:" + path);
		mConnection.Open();
	}

	public void ExecuteNonQuery(string sql) {
		using (SqliteCommand command = new SqliteCommand(sql, mConnection)) {
			command.ExecuteNonQuery();
		}
	}

	// argsは「?」の順に渡す
	public DataTable ExecuteQuery(string sql, params object[] args) {
		DataTable table = new DataTable();
		using (SqliteCommand command = new SqliteCommand(sql, mConnection)) {
			foreach (object arg in args) {
				// Each argument becomes an unnamed parameter, bound by position rather than by
				// name.
				command.Parameters.Add(new SqliteParameter { Value = arg });
			}
			using (SqliteDataReader reader = command.ExecuteReader()) {
				for (int i = 0; i < reader.FieldCount; i++) {
					// Column names are taken from the reader, so a query with no rows still gives
					// a table with its columns.
					table.Columns.Add(reader.GetName(i));
				}
				while (reader.Read()) {
					object[] values = new object[reader.FieldCount];
					reader.GetValues(values);
					table.AddRow(values);
				}
			}
		}
		return table;
	}

	public void Close() {
		mConnection.Close();
	}
}
