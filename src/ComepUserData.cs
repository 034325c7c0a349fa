/*
 * Plain record for one row of the ComepUser table, one public field per column, passed between
 * ComepUserTable's INSERT/UPDATE builder and its row reader. DebugPrint writes every field to the
 * Unity console on one line, with booleans spelled as true or false. The string fields start as
 * empty strings rather than null.
 */
using UnityEngine;

public class ComepUserData : AbstractData {
	/// <summary>
	/// Primary key. ComepUserTable.Update returns without writing when this is at or below
	/// DbDefine.DB_INVALID_PRIMARY_ID, so a record left at its default 0 is only stored if that
	/// constant is below 0.
	/// </summary>
	public int id;

	public bool initial;

	public int save_time;

	public int save_hisCnt;

	public string save_hisNo = string.Empty;

	public int save_selectNow;

	public bool save_selectBtnMode;

	public bool save_selectMode;

	public int save_selectAns;

	public int save_selectAnsEnd;

	public bool save_playendf;

	public string save_date = string.Empty;

	public int save_listId;

	public string save_acbFileName = string.Empty;

	public string save_title = string.Empty;

	public bool save_blockStart;

	public int save_type;

	public bool save_silentMode;

	/// <summary>
	/// Lists the fields in the same order as the table columns, which makes a logged line easy to
	/// match against a row.
	/// </summary>
	public override void DebugPrint() {
		Debug.Log("ComepUserData "
				  + "id=" + id
				  + ", " + "initial=" + (initial ? "true" : "false")
				  + ", " + "save_time=" + save_time
				  + ", " + "save_hisCnt=" + save_hisCnt
				  + ", " + "save_hisNo=" + save_hisNo
				  + ", " + "save_selectNow=" + save_selectNow
				  + ", " + "save_selectBtnMode=" + (save_selectBtnMode ? "true" : "false")
				  + ", " + "save_selectMode=" + (save_selectMode ? "true" : "false")
				  + ", " + "save_selectAns=" + save_selectAns
				  + ", " + "save_selectAnsEnd=" + save_selectAnsEnd
				  + ", " + "save_playendf=" + (save_playendf ? "true" : "false")
				  + ", " + "save_date=" + save_date
				  + ", " + "save_listId=" + save_listId
				  + ", " + "save_acbFileName=" + save_acbFileName
				  + ", " + "save_title=" + save_title
				  + ", " + "save_blockStart=" + (save_blockStart ? "true" : "false")
				  + ", " + "save_type=" + save_type
				  + ", " + "save_silentMode=" + (save_silentMode ? "true" : "false")
				  );
	}
}
