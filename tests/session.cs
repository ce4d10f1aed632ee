using Android.App;
using phone;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace tests;

/// <summary>
/// The app started on the phone stand-in, in a data folder of its own, driven by typed commands.
/// </summary>
sealed class phone_session
{
    readonly StringWriter screen = new StringWriter();
    readonly TextWriter output;
    int seen;
    public readonly phone_device device;

    public phone_session(string? folder = null, bool nfc = true)
    {
        use_folder(folder ?? Directory.CreateTempSubdirectory().FullName);
        android_host.has_nfc = nfc;
        output = TextWriter.Synchronized(screen);
        device = new phone_device(output);
        device.start(typeof(MauiTest.MainApplication).Assembly);
    }

    /// <summary>
    /// Points the app's data folder (LocalApplicationData) at this folder.
    /// </summary>
    public static string use_folder(string folder)
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
        return folder;
    }

    string text
    {
        get { lock (output) return screen.ToString(); }
    }

    public void run(params string[] commands)
    {
        foreach (string command in commands) device.command(command);
    }

    /// <summary>
    /// What the top page shows now.
    /// </summary>
    public string show()
    {
        int start = text.Length;
        run("show");
        return text[start..];
    }

    /// <summary>
    /// Waits for the phone to print this text after what was expected before.
    /// </summary>
    public void expect(string wanted, double seconds = 10)
    {
        int found = -1;
        until(() => (found = text.IndexOf(wanted, seen)) >= 0, seconds);
        seen = found + wanted.Length;
    }

    public void open_config()
    {
        run("tap Konfiguracija", "type Enter your password! administrator", "tap Dalje");
        until(() => show().Contains("btSetPassword"));
    }

    public void until(Func<bool> condition, double seconds = 10)
    {
        DateTime end = DateTime.Now.AddSeconds(seconds);
        while (!condition())
        {
            if (DateTime.Now > end) Assert.Fail("timed out; the page shows:\n" + show());
            Thread.Sleep(50);
        }
    }
}
