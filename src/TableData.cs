/// <summary>
/// Plain settable holder that pairs an integer ID with table info text and a hand count.
/// </summary>
public class TableData
{
    public int ID
    {
        get;
        set;
    }

    public string TableInfo
    {
        get;
        set;
    }

    public int Hands
    {
        get;
        set;
    }
}
