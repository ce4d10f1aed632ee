namespace MauiTest;

/// <summary>
/// Gives scanned tags to a page: sets or clears the NFC listener of the running MainActivity,
/// which is the platform view of the app's window.
/// </summary>
public static class rfid_getter
{
    static rfid_tools tools => ((MainActivity)Application.Current!.Windows[0].Handler!.PlatformView!).tools;

    public static void set_on_rfid_receive(NFCDataReceived handler)
    {
        tools.OnNfcDataReceived = handler;
    }

    public static void clear_on_rfid_receive()
    {
        tools.OnNfcDataReceived = null;
    }
}
