/// <summary>
/// 
/// 独自に定義するコールバックインタフェース
/// 
/// C#はマルチスレッド処理を行う場合、
/// 普通にUI処理をするとスレッドの関係でエラーが出てしまいます。
/// UIの更新には必ずメインスレッドを扱うようにしてください。
/// 
/// （調査では、Androidの場合にはメインスレッドはUIスレッド、
/// iOSの場合はnativeコード化したロジックスレッドであることが判明済み。）
/// </summary>

public interface MyDatabaseListener
{
	/// <summary>
	/// A single callback with no arguments or result; the implementer reads any outcome elsewhere.
	/// </summary>
	void OnDatabaseInit();
}
