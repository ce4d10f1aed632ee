using System.Numerics;

namespace MauiTest;

/// <summary>
/// Scrambles the values of an offline record with a key made from a secret; the same call with
/// encode false gives the value back.
/// </summary>
public class Encoder
{
    readonly int key;

    public Encoder(string secret)
    {
        key = HLP.GetDeterministicHashCode(secret);
    }

    public int encode32(int value, int offset_bits, bool encode)
    {
        if (encode) return (int)BitOperations.RotateLeft((uint)(value ^ key), offset_bits);
        return (int)BitOperations.RotateRight((uint)value, offset_bits) ^ key;
    }

    public long encode64(long value, int offset_bits, bool encode)
    {
        long key64 = ((long)key << 32) | (uint)key;
        if (encode) return (long)BitOperations.RotateLeft((ulong)(value ^ key64), offset_bits);
        return (long)BitOperations.RotateRight((ulong)value, offset_bits) ^ key64;
    }

    /// <summary>
    /// The phone's current UTC offset in minutes.
    /// </summary>
    public int encode_offset(int offset_bits, bool encode)
    {
        int offset = (int)TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalMinutes;
        return encode ? encode32(offset, offset_bits, true) : offset;
    }

    /// <summary>
    /// The clock time as whole seconds since 2000-01-01 00:00.
    /// </summary>
    public static int TimeToInt(DateTime time) => (int)(time - new DateTime(2000, 1, 1)).TotalSeconds;
}
