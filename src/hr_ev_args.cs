namespace MauiTest;

/// <summary>
/// Result of a page that reports back to its caller (ConfigExit, PasswordChanged).
/// </summary>
public class hr_ev_args : EventArgs
{
    public string message { get; }
    public bool ok { get; }

    public hr_ev_args(string message, bool ok)
    {
        this.message = message;
        this.ok = ok;
    }
}

/// <summary>
/// Progress of the offline upload: sent is the number of records read, remained counts down as
/// they are accepted, error holds the server's answer that stopped it.
/// </summary>
public class records_result
{
    public int sent;
    public int remained;
    public string error = "";

    public records_result(int n)
    {
        sent = n;
        remained = n;
    }
}
