/*
 * Pulls NFC data out of a dispatched intent: the first non-empty NDEF record payload, and the
 * tag's hardware id. Both methods return null when the needed extra is missing.
 */
using Android.Content;
using Android.Nfc;

namespace MauiTest;

public class nfc_droid
{
    public static byte[] GetSNCRecord(Intent intent)
    {
        try
        {
            var rawMessages = intent.GetParcelableArrayExtra(NfcAdapter.ExtraNdefMessages);
            if (rawMessages == null) 
                return null;
            foreach (var message in rawMessages)
            {
                var records = (message as NdefMessage)?.GetRecords();
                if (records != null && records.Length > 0)
                {
                    // Messages and records are scanned in order, and the first payload of at least
                    // one byte wins; any exception is swallowed and gives null.
                    foreach (var record in records) {
                        byte[] firstPayload = record?.GetPayload();
                        if (firstPayload != null && firstPayload.Length > 0) {
                            return firstPayload;
                        }
                    }
                }
            }
        }
        catch (Exception)
        {
        }

        return null;
    }

    public static byte[] GetRfidRecord(Intent intent)
    {
        var tag = intent.GetParcelableExtra(NfcAdapter.ExtraTag) as Tag;
        if (tag == null)
            return null;
        return tag.GetId();
    }
};
