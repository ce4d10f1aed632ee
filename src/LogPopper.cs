namespace MauiTest;

/// <summary>
/// The offline log: one record a line, in a file of the app's data folder.
/// </summary>
public static class LogPopper
{
    static string path => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "hr_log.txt");

    public static async Task<string> ReadFile() => File.Exists(path) ? await File.ReadAllTextAsync(path) : "";

    public static Task WriteFile(string text) => File.AppendAllTextAsync(path, text.EndsWith('\n') ? text : text + "\n");

    public static bool PurgeFile()
    {
        File.Delete(path);
        return !File.Exists(path);
    }
}
