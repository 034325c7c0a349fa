/// <summary>
/// Shared integer constants: an invalid primary id and stored true and false values.
/// </summary>
public static class DbDefine
{
    public static readonly int DB_INVALID_PRIMARY_ID  = 0;

    public static readonly int DB_VALUE_TRUE  =  1;
    public static readonly int DB_VALUE_FALSE =  0;
}
