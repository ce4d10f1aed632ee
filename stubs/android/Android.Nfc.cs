// Stand-in for Android: the NFC adapter and tag classes that the app calls. A tag held to the phone
// (Scan) reaches the activity that enabled foreground dispatch through OnNewIntent.
using Android.App;
using Android.Content;

namespace Android.Nfc;

public sealed class NfcAdapter
{
    public const string ActionTagDiscovered = "android.nfc.action.TAG_DISCOVERED";
    public const string ActionNdefDiscovered = "android.nfc.action.NDEF_DISCOVERED";
    public const string ActionTechDiscovered = "android.nfc.action.TECH_DISCOVERED";
    public const string ExtraTag = "android.nfc.extra.TAG";
    public const string ExtraNdefMessages = "android.nfc.extra.NDEF_MESSAGES";

    static readonly NfcAdapter adapter = new NfcAdapter();
    Activity? activity;
    PendingIntent? pending;

    public static NfcAdapter? GetDefaultAdapter(Context? context) => android_host.has_nfc ? adapter : null;

    public void EnableForegroundDispatch(Activity activity, PendingIntent? intent, IntentFilter[]? filters, string[][]? techLists)
    {
        this.activity = activity;
        pending = intent;
    }

    /// <summary>
    /// A tag with this id, and the payload as its NDEF message when there is one, is held to the phone.
    /// </summary>
    public static void Scan(byte[] id, byte[]? payload)
    {
        Activity? target = adapter.activity;
        if (!android_host.has_nfc || target == null) return;
        Intent intent = new Intent(adapter.pending?.intent ?? new Intent()) { Action = ActionTagDiscovered };
        intent.PutExtra(ExtraTag, new Tag(id));
        if (payload != null) intent.PutExtra(ExtraNdefMessages, new object[] { new NdefMessage(new NdefRecord(payload)) });
        android_host.main.Dispatch(() => target.new_intent(intent));
    }
}

public sealed class Tag
{
    readonly byte[] id;

    public Tag(byte[] id) => this.id = id;

    public byte[]? GetId() => id;
}

public sealed class NdefMessage
{
    readonly NdefRecord[] records;

    public NdefMessage(params NdefRecord[] records) => this.records = records;

    public NdefRecord[]? GetRecords() => records;
}

public sealed class NdefRecord
{
    readonly byte[] payload;

    public NdefRecord(byte[] payload) => this.payload = payload;

    public byte[]? GetPayload() => payload;
}
