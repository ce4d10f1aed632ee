// Stand-in for MAUI's Android layer: MauiApplication and MauiAppCompatActivity, with a headless
// backend (one main thread, handlers that hold no views, alerts shown by the host phone).
using System.Collections.Concurrent;
using Android.App;
using Android.OS;
using Android.Runtime;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Handlers;

namespace Microsoft.Maui;

public abstract class MauiApplication : Android.App.Application
{
    protected MauiApplication(IntPtr handle, JniHandleOwnership ownership)
    {
    }

    public static MauiApplication Current { get; private set; } = null!;
    public IServiceProvider Services { get; private set; } = null!;
    public IApplication Application { get; private set; } = null!;

    protected abstract MauiApp CreateMauiApp();

    public override void OnCreate()
    {
        Current = this;
        Dispatching.DispatcherProvider.SetCurrent(android_host.main);
        Controls.DependencyService.Register<IFontNamedSizeService, host_font_sizes>();
        Services = CreateMauiApp().Services;
        foreach (IMauiInitializeService service in Services.GetServices<IMauiInitializeService>())
            service.Initialize(Services);
        Application = Services.GetRequiredService<IApplication>();
        host_handler.attach(new host_application_handler(), Application, new MauiContext(Services));
        base.OnCreate();
    }
}

public class MauiAppCompatActivity : Activity
{
    protected override void OnCreate(Bundle? savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        MauiContext context = new MauiContext(new host_services(MauiApplication.Current.Services));
        Controls.Application app = (Controls.Application)MauiApplication.Current.Application;
        Controls.Window window = (Controls.Window)((IApplication)app).CreateWindow(new ActivationState(context));
        host_handler.attach(new host_window_handler(this), window, context);
        // Only the window's first page, and pages later pushed as modals, get a handler here. MAUI
        // gives every page that is shown a handler of its own.
        host_handler.attach(new host_page_handler(), window.Page!, context);
        app.ModalPushed += (sender, e) => host_handler.attach(new host_page_handler(), e.Modal, context);
    }
}

static class host_handler
{
    public static void attach(IElementHandler handler, IElement element, IMauiContext context)
    {
        handler.SetMauiContext(context);
        handler.SetVirtualView(element);
    }
}

sealed class host_application_handler() : ApplicationHandler(Mapper, new CommandMapper<IApplication, ApplicationHandler>(CommandMapper) { ["Terminate"] = (handler, app, args) => android_host.quit() })
{
    protected override object CreatePlatformElement() => MauiApplication.Current;
}

sealed class host_window_handler(Activity activity) : WindowHandler
{
    protected override object CreatePlatformElement() => activity;
}

sealed class host_page_handler : PageHandler
{
    /// <summary>
    /// The page's view here is a bare object, and its child controls get no handlers, so nothing is
    /// laid out or drawn. MAUI's Android handler builds a native view group with a handler for each
    /// child.
    /// </summary>
    protected override object CreatePlatformView() => new object();
}

/// <summary>
/// Font sizes for the named sizes (FontSize="Small"), as Android gives them.
/// </summary>
sealed class host_font_sizes : IFontNamedSizeService
{
    public double GetNamedSize(Controls.NamedSize size, Type targetElementType, bool useOldSizes) => size switch
    {
        Controls.NamedSize.Micro => 10,
        Controls.NamedSize.Caption => 12,
        Controls.NamedSize.Medium => 17,
        Controls.NamedSize.Large => 22,
        Controls.NamedSize.Title => 24,
        Controls.NamedSize.Header => 96,
        Controls.NamedSize.Subtitle or Controls.NamedSize.Body => 16,
        _ => 14,
    };
}

/// <summary>
/// The app's services, and the alert that the host phone shows and answers.
/// </summary>
sealed class host_services(IServiceProvider services) : IKeyedServiceProvider
{
    static readonly Func<Controls.Page, AlertArguments, Task<bool>> alert = (page, args) => android_host.alert(args.Title, args.Message, args.Accept, args.Cancel);

    public object? GetService(Type serviceType) => services.GetService(serviceType);

    public object? GetKeyedService(Type serviceType, object? serviceKey)
    {
        if (Equals(serviceKey, "Microsoft.Maui.Controls.DisplayAlert") && serviceType == alert.GetType()) return alert;
        return (services as IKeyedServiceProvider)?.GetKeyedService(serviceType, serviceKey);
    }

    public object GetRequiredKeyedService(Type serviceType, object? serviceKey) => GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException($"No service {serviceType} for {serviceKey}.");
}

/// <summary>
/// The phone's main thread: runs dispatched actions in order, and awaits come back to it.
/// </summary>
public sealed class main_thread : SynchronizationContext, Dispatching.IDispatcher, Dispatching.IDispatcherProvider
{
    readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
    readonly Thread thread;

    public main_thread()
    {
        thread = new Thread(loop) { IsBackground = true, Name = "main" };
        thread.Start();
    }

    void loop()
    {
        SetSynchronizationContext(this);
        foreach (Action action in queue.GetConsumingEnumerable())
        {
            try
            {
                // An exception is printed here and the loop goes on. On Android, an unhandled
                // exception on the main thread ends the app.
                action();
            }
            catch (Exception exc)
            {
                Console.Error.WriteLine("FATAL " + exc);
            }
        }
    }

    public bool IsDispatchRequired => Thread.CurrentThread != thread;

    public bool Dispatch(Action action)
    {
        queue.Add(action);
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        Task.Delay(delay).ContinueWith(_ => Dispatch(action));
        return true;
    }

    public Dispatching.IDispatcherTimer CreateTimer() => new main_timer(this);

    /// <summary>
    /// This stub gives its single dispatcher on every thread. MAUI gives null on a thread that has
    /// no dispatcher.
    /// </summary>
    public Dispatching.IDispatcher? GetForCurrentThread() => this;

    public override void Post(SendOrPostCallback d, object? state) => Dispatch(() => d(state));

    public override void Send(SendOrPostCallback d, object? state) => run(() => d(state));

    /// <summary>
    /// Runs the action on the main thread and waits for it; its exception comes to the caller.
    /// </summary>
    public void run(Action action)
    {
        if (!IsDispatchRequired)
        {
            action();
            return;
        }
        TaskCompletionSource done = new TaskCompletionSource();
        Dispatch(() =>
        {
            try
            {
                action();
                done.SetResult();
            }
            catch (Exception exc)
            {
                done.SetException(exc);
            }
        });
        done.Task.GetAwaiter().GetResult();
    }
}

sealed class main_timer(main_thread main) : Dispatching.IDispatcherTimer
{
    Timer? timer;

    public TimeSpan Interval { get; set; }
    public bool IsRepeating { get; set; } = true;
    public bool IsRunning => timer != null;
    public event EventHandler? Tick;

    public void Start() => timer ??= new Timer(_ => main.Dispatch(tick), null, Interval, Interval);

    public void Stop()
    {
        timer?.Dispose();
        timer = null;
    }

    void tick()
    {
        if (timer == null) return;
        if (!IsRepeating) Stop();
        Tick?.Invoke(this, EventArgs.Empty);
    }
}
