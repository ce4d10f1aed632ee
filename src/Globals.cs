/*
 * Declares a two-byte-array callback and an enum whose values run -1 through 2.
 */
#pragma warning disable 618

namespace MauiTest;

public delegate void NFCDataReceived(byte[] rfid, byte[] snc_rfid);

public enum HRDirection
{
    SLUZBENI_IZLAZ = -1,
    PAUZA,
    ODJAVA_POSAO,
    PRIJAVA_POSAO
}
