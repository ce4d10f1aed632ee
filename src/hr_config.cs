using System.Text.Json;

namespace MauiTest;

/// <summary>
/// The app's settings, kept in a file of the app's data folder, so a new instance sees what
/// another one saved.
/// </summary>
public class hr_config
{
    static string path => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "hr_config.json");

    static Dictionary<string, string> load()
    {
        if (!File.Exists(path)) return new Dictionary<string, string>();
        return JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>();
    }

    static bool save(string key, string value)
    {
        try
        {
            Dictionary<string, string> values = load();
            values[key] = value;
            File.WriteAllText(path, JsonSerializer.Serialize(values));
            return true;
        }
        catch (IOException)
        {
            return false;
        }
    }

    static string get(string key) => load().GetValueOrDefault(key, "");

    /// <summary>
    /// The stored hash of the password, -1 when none is set.
    /// </summary>
    public int get_password() => int.TryParse(get("password"), out int hash) ? hash : -1;

    /// <summary>
    /// Refuses a password under 7 characters (the form's "min 7 karaktera").
    /// </summary>
    public bool set_password(string password) => password.Length >= 7 && save("password", HLP.GetDeterministicHashCode(password).ToString());

    public string get_url() => get("url");

    /// <summary>
    /// Only an absolute http or https address is kept.
    /// </summary>
    public bool set_url(string url) => Uri.TryCreate(url, UriKind.Absolute, out Uri? uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps) && save("url", url);

    public string get_emp_id() => get("emp_id");

    public void set_empID(int id) => save("emp_id", id.ToString());

    public long get_device_id() => MainActivity.get_device_id();
}
