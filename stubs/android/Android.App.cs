// Stand-in for Android: the members of Android.App that the app calls, and the host's hooks
// (what the phone's screen shows, whether it has NFC, its main thread).
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.App;

/// <summary>
/// What the host phone does with the app's output: the phone stand-in sets these.
/// </summary>
public static class android_host
{
    public static readonly main_thread main = new main_thread();
    public static Action<string?, string?> dialog = (title, message) => Console.WriteLine($"DIALOG {title}: {message}");
    public static Func<string, string, string?, string, Task<bool>> alert = (title, message, accept, cancel) => Task.FromResult(false);
    public static Action quit = () => { };
    public static bool has_nfc = true;
}

public class Application : Context
{
    public static Context Context { get; private set; } = new Context();

    public virtual void OnCreate()
    {
        Context = this;
    }
}

public class Activity : Context
{
    protected virtual void OnCreate(Bundle? savedInstanceState) { }

    protected virtual void OnResume() { }

    protected virtual void OnNewIntent(Intent? intent) { }

    internal void new_intent(Intent intent) => OnNewIntent(intent);
}

public class AlertDialog
{
    string? title, message;

    public void SetTitle(string? title) => this.title = title;

    public void SetMessage(string? message) => this.message = message;

    public void Show() => android_host.dialog(title, message);

    public class Builder
    {
        public Builder(Context context) { }

        public AlertDialog? Create() => new AlertDialog();
    }
}

[Flags]
public enum PendingIntentFlags
{
    UpdateCurrent = 0x8000000,
    Immutable = 0x4000000,
    Mutable = 0x2000000,
}

public sealed class PendingIntent
{
    internal readonly Intent intent;

    PendingIntent(Intent intent) => this.intent = intent;

    /// <summary>
    /// The request code and flags are ignored in this stub. On Android, an app targeting Android 12
    /// or later gets an exception when neither Mutable nor Immutable is given.
    /// </summary>
    public static PendingIntent? GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(intent);
}

[AttributeUsage(AttributeTargets.Class)]
public sealed class ActivityAttribute : Attribute
{
    public string? Theme { get; set; }
    public bool MainLauncher { get; set; }
    public LaunchMode LaunchMode { get; set; }
    public ConfigChanges ConfigurationChanges { get; set; }
}

[AttributeUsage(AttributeTargets.Class)]
public sealed class ApplicationAttribute : Attribute
{
}
