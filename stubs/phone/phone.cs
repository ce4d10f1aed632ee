// Stand-in for the phone: creates the app's Application and main Activity as Android does, shows
// alerts and dialogs as they come, and carries out typed commands on the app's main thread.
using System.Reflection;
using System.Text;
using Android.App;
using Android.Nfc;
using Android.Runtime;

namespace phone;

public sealed class phone_device
{
    readonly TextWriter output;
    readonly Queue<TaskCompletionSource<bool>> alerts = new Queue<TaskCompletionSource<bool>>();

    public bool quit { get; private set; }

    public phone_device(TextWriter output)
    {
        this.output = output;
        android_host.dialog = (title, message) => output.WriteLine($"DIALOG {title}: {message}");
        android_host.alert = (title, message, accept, cancel) =>
        {
            TaskCompletionSource<bool> answer = new TaskCompletionSource<bool>();
            lock (alerts) alerts.Enqueue(answer);
            output.WriteLine($"ALERT {title}: {message} [{(accept == null ? "" : accept + "/")}{cancel}]");
            return answer.Task;
        };
        android_host.quit = () =>
        {
            quit = true;
            output.WriteLine("APP CLOSED");
        };
    }

    /// <summary>
    /// Creates the Application class and the main launcher Activity of the app, and starts them.
    /// </summary>
    public void start(Assembly app)
    {
        Type application = app.GetTypes().First(t => t.IsDefined(typeof(ApplicationAttribute)));
        Type activity = app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
        android_host.main.run(() =>
        {
            ((Android.App.Application)Activator.CreateInstance(application, IntPtr.Zero, JniHandleOwnership.DoNotTransfer)!).OnCreate();
            object main = Activator.CreateInstance(activity)!;
            // OnStart is never called here. Android calls onStart between onCreate and onResume.
            call(main, "OnCreate", new object?[] { null });
            call(main, "OnResume", Array.Empty<object?>());
        });
    }

    static void call(object target, string method, object?[] args) =>
        target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(target, args);

    static Page top
    {
        get
        {
            Window window = Microsoft.Maui.Controls.Application.Current!.Windows[0];
            return window.Navigation.ModalStack.LastOrDefault() ?? window.Page!;
        }
    }

    static IEnumerable<Element> visible(Element element)
    {
        if (element is VisualElement view && !view.IsVisible) yield break;
        yield return element;
        foreach (Element child in ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>())
            foreach (Element shown in visible(child))
                yield return shown;
    }

    /// <summary>
    /// The shown element that the words name (by x:Name or its text) and the words after its name.
    /// </summary>
    static T find<T>(string words, Func<T, string?> text, out string rest) where T : Element
    {
        foreach (T e in visible(top).OfType<T>())
            foreach (string? name in new[] { e.StyleId, text(e) })
                if (!string.IsNullOrEmpty(name) && (words == name || words.StartsWith(name + " ")))
                {
                    rest = words[name.Length..].Trim();
                    return e;
                }
        throw new ArgumentException("nothing shown is named " + words);
    }

    static string describe(Element e)
    {
        string name = e.StyleId == null ? "" : e.StyleId + " ";
        return e switch
        {
            Label { Text.Length: > 0 } label when label.TextColor?.Alpha != 0 => $"label {name}\"{label.Text}\"",
            Entry entry => $"entry {name}({entry.Placeholder}) \"{(entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text)}\"",
            Picker picker => $"picker {name}({picker.Title}) \"{picker.SelectedItem}\"",
            Button button => $"button {name}\"{button.Text}\"{(button.IsEnabled ? "" : " disabled")}",
            ActivityIndicator { IsRunning: true } => "busy " + name,
            Border { Stroke: SolidColorBrush stroke } => $"border {name}{stroke.Color.ToArgbHex(true)}",
            ProgressBar bar => $"progress {name}{bar.Progress:P0}",
            Image { Source: FileImageSource image } => "image " + image.File,
            _ => "",
        };
    }

    /// <summary>
    /// Carries out one typed command; false once the phone is to stop.
    /// </summary>
    public bool command(string line)
    {
        string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return !quit;
        string after = line.Trim()[words[0].Length..].Trim();
        string rest;
        try
        {
            switch (words[0])
            {
                case "show":
                    android_host.main.run(() =>
                    {
                        foreach (string shown in visible(top).Select(describe).Where(s => s != ""))
                            output.WriteLine(shown);
                    });
                    break;
                case "tap":
                    android_host.main.run(() => find<Button>(after, b => b.Text, out rest).SendClicked());
                    break;
                case "type":
                    android_host.main.run(() => find<Entry>(after, e => e.Placeholder, out rest).Text = rest);
                    break;
                case "pick":
                    android_host.main.run(() =>
                    {
                        Picker picker = find<Picker>(after, p => p.Title, out rest);
                        picker.SelectedIndex = picker.Items.IndexOf(rest);
                    });
                    break;
                case "scan":
                    NfcAdapter.Scan(Convert.FromHexString(words[1]), words.Length > 2 ? Encoding.UTF8.GetBytes(words[2]) : null);
                    break;
                case "ok":
                case "cancel":
                    TaskCompletionSource<bool>? answer;
                    lock (alerts) alerts.TryDequeue(out answer);
                    if (answer == null) output.WriteLine("no alert is open");
                    answer?.SetResult(words[0] == "ok");
                    break;
                case "wait":
                    Thread.Sleep(TimeSpan.FromSeconds(double.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture)));
                    break;
                case "quit":
                    return false;
                default:
                    output.WriteLine("commands: show, tap X, type X TEXT, pick X ITEM, scan HEX [TEXT], ok, cancel, wait N, quit");
                    break;
            }
        }
        catch (Exception exc) when (exc is ArgumentException or FormatException or IndexOutOfRangeException)
        {
            output.WriteLine(exc.Message);
        }
        return !quit;
    }
}

public static class phone_program
{
    /// <summary>
    /// Settings: PHONE_DATA (the phone's data folder), PHONE_ANDROID_ID, PHONE_NO_NFC=1.
    /// </summary>
    public static void Main()
    {
        string data = Path.GetFullPath(Environment.GetEnvironmentVariable("PHONE_DATA") ?? "phone_data");
        Directory.CreateDirectory(data);
        // On Linux, .NET resolves LocalApplicationData from XDG_DATA_HOME, so the app's settings,
        // offline log and Android ID are kept in this folder.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
        string? android_id = Environment.GetEnvironmentVariable("PHONE_ANDROID_ID");
        if (android_id != null) File.WriteAllText(Path.Combine(data, "android_id"), android_id);
        android_host.has_nfc = Environment.GetEnvironmentVariable("PHONE_NO_NFC") != "1";
        TextWriter output = TextWriter.Synchronized(Console.Out);
        phone_device device = new phone_device(output);
        Action closed = android_host.quit;
        android_host.quit = () =>
        {
            closed();
            Environment.Exit(0);
        };
        device.start(typeof(MauiTest.MainApplication).Assembly);
        string? line;
        while ((line = Console.ReadLine()) != null && device.command(line))
        {
        }
    }
}
