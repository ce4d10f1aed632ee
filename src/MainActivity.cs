/*
 * Hosts the Android activity and passes its lifecycle calls to an NFC helper that holds the
 * device's adapter. OnCreate must build the helper before OnResume uses it. OnResume turns on
 * foreground dispatch, which sends tag intents back to this same activity through OnNewIntent. The
 * helper then reads the tag id and the first non-empty NDEF payload and hands both to a subscribed
 * callback.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Nfc;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Microsoft.Maui.Controls.PlatformConfiguration;
using System.Text;
using Application = Android.App.Application;
using Os = Android.OS;

namespace MauiTest;


/// <summary>
/// SingleTop makes a tag intent reach the running instance through OnNewIntent instead of starting
/// a new activity.
/// </summary>
[Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = true, LaunchMode = LaunchMode.SingleTop, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density)]
public class MainActivity : MauiAppCompatActivity
{
    public required rfid_tools tools;
    protected override void OnCreate(Bundle savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        tools = new rfid_tools(this);
    }

    protected override void OnResume()
    {
        base.OnResume();
        tools.OnResume();
    }

    protected override void OnNewIntent(Intent? intent)
    {
        base.OnNewIntent(intent);
        tools.OnNewIntent(intent);
    }

    /// <summary>
    /// Reads the first eight UTF-8 bytes of the Android ID as a long, in the platform's byte order,
    /// and returns -1 when the setting is null; an ID shorter than eight bytes makes ToInt64 throw.
    /// </summary>
    public static long get_device_id() {
        string? device_id = Android.Provider.Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
        if(device_id == null) return -1;
        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(device_id);

        return BitConverter.ToInt64(bytes, 0);
    }
};

public class rfid_tools
{
    /// <summary>
    /// Null when the device has no NFC adapter; OnResume checks this before any dispatch setup.
    /// </summary>
    private NfcAdapter? nfca;
    private Activity act;
    private string? record_string;
    public NFCDataReceived? OnNfcDataReceived;

    public rfid_tools(Activity activity) {
        act = activity;
        nfca = NfcAdapter.GetDefaultAdapter(act);
    }

    public void OnResume () {
        // Without an adapter the user gets a dialog on every resume and dispatch is never enabled.
        if (nfca == null)
        {
            AlertDialog? alert = new AlertDialog.Builder(act).Create();
            if (alert == null) return;
            alert.SetMessage("NFC is not supported on this device.");
            alert.SetTitle("NFC Unavailable");
            alert.Show();
            return;
        }

        var filter1 = new IntentFilter(NfcAdapter.ActionTagDiscovered);
        var filter2 = new IntentFilter(NfcAdapter.ActionNdefDiscovered);
        var filter3 = new IntentFilter(NfcAdapter.ActionTechDiscovered);
        var intentFilters = new IntentFilter[] { filter2, filter1, filter3 };
        var intent = new Intent(act, act.GetType()).AddFlags(ActivityFlags.SingleTop);
        // Mutable lets the system add the tag extras to this intent before it is delivered.
        PendingIntent? pendingIntent = PendingIntent.GetActivity(act, 0, intent, PendingIntentFlags.Mutable);
        nfca.EnableForegroundDispatch(act, pendingIntent, intentFilters, null);
    }

    public void OnNewIntent (Intent? intent) {

        // Intents are dropped when no callback is set, when the intent is null, or when the action
        // is anything but tag discovery.
        if(OnNfcDataReceived == null) return;
        if(intent == null) return;
        if (intent.Action != NfcAdapter.ActionTagDiscovered) return;

        byte[] b_data = nfc_droid.GetSNCRecord(intent);
        byte[] b_rfid = nfc_droid.GetRfidRecord(intent);
        // The tag id comes first, then the payload; either can be null.
        OnNfcDataReceived?.Invoke(b_rfid, b_data);
    }

};
