// Stand-in for Android: the members of Android.Content, Android.Content.PM, Android.OS,
// Android.Provider and Android.Runtime that the app calls.
using Android.Content;

namespace Android.Content
{
    public class Context
    {
        public ContentResolver ContentResolver { get; } = new ContentResolver();
    }

    public class ContentResolver
    {
    }

    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000,
        SingleTop = 0x20000000,
    }

    public class Intent
    {
        readonly Dictionary<string, object?> extras = new Dictionary<string, object?>();

        public Intent(string? action = null) => Action = action;

        public Intent(Context context, Type type) => Component = type;

        public Intent(Intent original)
        {
            Action = original.Action;
            Component = original.Component;
            Flags = original.Flags;
            extras = new Dictionary<string, object?>(original.extras);
        }

        public string? Action { get; set; }
        public Type? Component { get; }
        public ActivityFlags Flags { get; set; }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent PutExtra(string name, object? value)
        {
            extras[name] = value;
            return this;
        }

        public object? GetParcelableExtra(string name) => extras.GetValueOrDefault(name);

        public object[]? GetParcelableArrayExtra(string name) => extras.GetValueOrDefault(name) as object[];
    }

    public class IntentFilter
    {
        public IntentFilter(string action) => Action = action;

        public string Action { get; }
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode
    {
        Multiple,
        SingleTop,
        SingleTask,
        SingleInstance,
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenLayout = 0x100,
        UiMode = 0x200,
        ScreenSize = 0x400,
        SmallestScreenSize = 0x800,
        Density = 0x1000,
    }
}

namespace Android.OS
{
    public class Bundle
    {
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer,
        TransferLocalRef,
        TransferGlobalRef,
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            /// <summary>
            /// The phone's Android ID: 16 hex digits made once and kept in the phone's data folder.
            /// </summary>
            public static string? GetString(ContentResolver? resolver, string? name)
            {
                // Any other setting name gives null in this stub, whereas Android returns that
                // setting's stored value.
                if (name != AndroidId) return null;
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "android_id");
                // The ID is a random 64-bit value written as 16 lowercase hex digits and kept in a
                // file, so it lasts until that file is removed. On Android the system makes it,
                // and from Android 8 it differs for each app signing key and user.
                if (!File.Exists(path)) File.WriteAllText(path, Convert.ToHexString(BitConverter.GetBytes(Random.Shared.NextInt64())).ToLowerInvariant());
                return File.ReadAllText(path).Trim();
            }
        }
    }
}

namespace _Microsoft.Android.Resource.Designer
{
    public class ResourceConstant
    {
    }
}
