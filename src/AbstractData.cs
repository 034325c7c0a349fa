/// <summary>
/// Base class whose subclasses must implement DebugPrint.
/// </summary>
public abstract class AbstractData
{
	protected AbstractData()
	{
	}

    public abstract void DebugPrint();
}
