/*
 * Gives each typed table the shared selects: a subclass supplies the table name and how one row
 * becomes a T, and the lookups and column readers build on those two members.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// One table of a SqliteDatabase; a subclass maps its rows to T.
/// </summary>
public abstract class AbstractDbTable<T> where T : AbstractData {

	protected SqliteDatabase mDb;

	public AbstractDbTable(ref SqliteDatabase db) {
		mDb = db;
	}

	protected abstract string TableName { get; }

	public abstract void MargeData(ref SqliteDatabase oldDb);

	public abstract void Update(T data);

	protected abstract T PutData(DataRow row);

	// 主キーで1件取得（無ければnull）
	public T SelectFromPrimaryKey(int id) {
		// The id is passed as a bound parameter, and when no row matches the method returns null.
		DataTable table = mDb.ExecuteQuery("SELECT * FROM " + TableName + " WHERE id=?;", id);
		return table.Rows.Count > 0 ? PutData(table[0]) : null;
	}

	public List<T> SelectAll() {
		List<T> list = new List<T>();
		foreach (DataRow row in mDb.ExecuteQuery("SELECT * FROM " + TableName + ";").Rows) {
			list.Add(PutData(row));
		}
		return list;
	}

	// SQLiteの整数はlongで返る
	protected int GetIntValue(DataRow row, string name) {
		// Convert.ToInt32 throws OverflowException when the stored value is outside the int range.
		return Convert.ToInt32(row[name]);
	}

	protected bool GetBoolValue(DataRow row, string name) {
		// Only DB_VALUE_TRUE reads as true, and any other stored integer reads as false.
		return GetIntValue(row, name) == DbDefine.DB_VALUE_TRUE;
	}

	// NULLは空文字
	protected string GetStringValue(DataRow row, string name) {
		return Convert.ToString(row[name]);
	}
}
