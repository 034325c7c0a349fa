/*
 * Constants shared by the screens that record progress.
 */
public class ComepConst
{
	//	再生記録の種類
	public enum PLAYER_RECORD_TYPE
	{
		NORMAL = 1,		//	ストーリー
	}
}
