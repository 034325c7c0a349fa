/*
 * Maps ComepUserData records to the ComepUser SQLite table by building SQL text by hand. Update is
 * an upsert: it reads the row by primary key, then builds either a full INSERT or an UPDATE of
 * every non-key column. String values go through Escape before being quoted, and booleans become
 * DbDefine's true/false values. PutData turns a query result row back into a record, and MargeData
 * copies every row of another database's ComepUser table into this one through Update.
 */
using System;
using System.Text;

public class ComepUserTable : AbstractDbTable<ComepUserData> {

	/// <summary>
	/// The database is handed to the base class, which keeps it as mDb for ExecuteNonQuery and the
	/// select helpers.
	/// </summary>
	public ComepUserTable(ref SqliteDatabase db) : base(ref db) { }

	/// <summary>
	/// These names appear only in the UPDATE statement. PutData repeats them as literals, so
	/// renaming a column means changing both places.
	/// </summary>
	private static readonly string COL_ID = "id";

	private static readonly string COL_INITIAL = "initial";

	private static readonly string COL_SAVE_TIME = "save_time";

	private static readonly string COL_SAVE_HISCNT = "save_hisCnt";

	private static readonly string COL_SAVE_HISNO = "save_hisNo";

	private static readonly string COL_SAVE_SELECTNOW = "save_selectNow";

	private static readonly string COL_SAVE_SELECTBTNMODE = "save_selectBtnMode";

	private static readonly string COL_SAVE_SELECTMODE = "save_selectMode";

	private static readonly string COL_SAVE_SELECTANS = "save_selectAns";

	private static readonly string COL_SAVE_SELECTANSEND = "save_selectAnsEnd";

	private static readonly string COL_SAVE_PLAYENDF = "save_playendf";

	private static readonly string COL_SAVE_DATE = "save_date";

	private static readonly string COL_SAVE_LISTID = "save_listId";

	private static readonly string COL_SAVE_ACBFILENAME = "save_acbFileName";

	private static readonly string COL_SAVE_TITLE = "save_title";

	private static readonly string COL_SAVE_BLOCKSTART = "save_blockStart";

	private static readonly string COL_SAVE_TYPE = "save_type";

	private static readonly string COL_SAVE_SILENTMODE = "save_silentMode";

	protected override string TableName { get { return "ComepUser"; } }

	/// <summary>
	/// Doubles each single quote so the value can sit inside a '...' SQL literal, e.g. it's becomes
	/// it''s. A null stays null, and concatenating it between the quotes yields '' (an empty
	/// string).
	/// </summary>
	private static string Escape(string value) {
		return value == null ? null : value.Replace("'", "''");
	}

	/// <summary>
	/// Rows from the old database win: a row whose id already exists here is overwritten, a new id
	/// is inserted, and rows that exist only here are left alone.
	/// </summary>
	public override void MargeData(ref SqliteDatabase oldDb) {
		ComepUserTable oldDbTable = new ComepUserTable(ref oldDb);
		foreach (ComepUserData data in oldDbTable.SelectAll()) {
			Update(data);
		}
	}

	/// <summary>
	/// The guard runs first, so records with an invalid id never cost a select.
	/// </summary>
	public override void Update(ComepUserData data) {
		if (data.id <= DbDefine.DB_INVALID_PRIMARY_ID) return;

		StringBuilder stringBuilder = new StringBuilder();

		// Decides between INSERT and UPDATE; a null result means no row has this id yet.
		ComepUserData selectResult = this.SelectFromPrimaryKey(data.id);

		if (selectResult == null)
		{
			// No column list is given, so the 18 values must follow the table's own column order
			// exactly: id, initial, save_time, save_hisCnt, save_hisNo, save_selectNow,
			// save_selectBtnMode, save_selectMode, save_selectAns, save_selectAnsEnd,
			// save_playendf, save_date, save_listId, save_acbFileName, save_title,
			// save_blockStart, save_type, save_silentMode.
			stringBuilder.Append("INSERT INTO " + this.TableName + " VALUES("
				+ data.id + "," + (data.initial ? DbDefine.DB_VALUE_TRUE : DbDefine.DB_VALUE_FALSE) + "," + data.save_time + "," + data.save_hisCnt + "," + "'" + Escape(data.save_hisNo) + "'" + "," + data.save_selectNow + "," + (data.save_selectBtnMode ? DbDefine.DB_VALUE_TRUE : DbDefine.DB_VALUE_FALSE) + "," + (data.save_selectMode ? DbDefine.DB_VALUE_TRUE : DbDefine.DB_VALUE_FALSE) + "," + data.save_selectAns + "," + data.save_selectAnsEnd +
				"," + (data.save_playendf ? DbDefine.DB_VALUE_TRUE : DbDefine.DB_VALUE_FALSE) + "," + "'" + Escape(data.save_date) + "'" + "," + data.save_listId + "," + "'" + Escape(data.save_acbFileName) + "'" + "," + "'" + Escape(data.save_title) + "'" + "," + (data.save_blockStart ? DbDefine.DB_VALUE_TRUE : DbDefine.DB_VALUE_FALSE) + "," + data.save_type + "," + (data.save_silentMode ? DbDefine.DB_VALUE_TRUE : DbDefine.DB_VALUE_FALSE) + ");");
		}
		else
		{
			// Every column except id is rewritten from the record, so a partly filled record
			// overwrites stored values with its defaults.
			stringBuilder.Append("UPDATE " + this.TableName + " SET " + COL_INITIAL + "=" + (data.initial ? DbDefine.DB_VALUE_TRUE : DbDefine.DB_VALUE_FALSE) + "," + COL_SAVE_TIME + "=" + data.save_time + "," + COL_SAVE_HISCNT + "=" + data.save_hisCnt + "," + COL_SAVE_HISNO + "=" + "'" + Escape(data.save_hisNo) + "'" + "," + COL_SAVE_SELECTNOW + "=" + data.save_selectNow + "," + COL_SAVE_SELECTBTNMODE + "=" + (data.save_selectBtnMode ? DbDefine.DB_VALUE_TRUE : DbDefine.DB_VALUE_FALSE) + "," + COL_SAVE_SELECTMODE + "=" + (data.save_selectMode ? DbDefine.DB_VALUE_TRUE : DbDefine.DB_VALUE_FALSE) + "," + COL_SAVE_SELECTANS + "=" + data.save_selectAns + "," + COL_SAVE_SELECTANSEND + "=" + data.save_selectAnsEnd + "," + COL_SAVE_PLAYENDF + "=" + (data.save_playendf ? DbDefine.DB_VALUE_TRUE : DbDefine.DB_VALUE_FALSE) + "," + COL_SAVE_DATE + "=" + "'" + Escape(data.save_date) + "'" + "," + COL_SAVE_LISTID + "=" + data.save_listId + "," + COL_SAVE_ACBFILENAME + "=" + "'" + Escape(data.save_acbFileName) + "'" + "," + COL_SAVE_TITLE + "=" + "'" + Escape(data.save_title) + "'" + "," + COL_SAVE_BLOCKSTART + "=" + (data.save_blockStart ? DbDefine.DB_VALUE_TRUE : DbDefine.DB_VALUE_FALSE) + "," + COL_SAVE_TYPE + "=" + data.save_type + "," + COL_SAVE_SILENTMODE + "=" + (data.save_silentMode ? DbDefine.DB_VALUE_TRUE : DbDefine.DB_VALUE_FALSE) + " WHERE " + COL_ID + "=" + data.id + ";");
		}

		// The single built statement is run once. The select and the write are separate calls with
		// nothing holding them together.
		mDb.ExecuteNonQuery(stringBuilder.ToString());
	}

	/// <summary>
	/// Each column is read through the base class typed getters by its literal name. These names
	/// must match the table and the COL_ constants above.
	/// </summary>
	protected override ComepUserData PutData(DataRow row) {
		ComepUserData data = new ComepUserData();
		data.id = this.GetIntValue(row, "id");
		data.initial = this.GetBoolValue(row, "initial");
		data.save_time = this.GetIntValue(row, "save_time");
		data.save_hisCnt = this.GetIntValue(row, "save_hisCnt");
		data.save_hisNo = this.GetStringValue(row, "save_hisNo");
		data.save_selectNow = this.GetIntValue(row, "save_selectNow");
		data.save_selectBtnMode = this.GetBoolValue(row, "save_selectBtnMode");
		data.save_selectMode = this.GetBoolValue(row, "save_selectMode");
		data.save_selectAns = this.GetIntValue(row, "save_selectAns");
		data.save_selectAnsEnd = this.GetIntValue(row, "save_selectAnsEnd");
		data.save_playendf = this.GetBoolValue(row, "save_playendf");
		data.save_date = this.GetStringValue(row, "save_date");
		data.save_listId = this.GetIntValue(row, "save_listId");
		data.save_acbFileName = this.GetStringValue(row, "save_acbFileName");
		data.save_title = this.GetStringValue(row, "save_title");
		data.save_blockStart = this.GetBoolValue(row, "save_blockStart");
		data.save_type = this.GetIntValue(row, "save_type");
		data.save_silentMode = this.GetBoolValue(row, "save_silentMode");
		return data;
	}
}
