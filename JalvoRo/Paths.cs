using System.Text;

namespace JalvoRo;

public static class Paths
{
    public static string AppData { get; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "JalvoRo");

    /// <summary>
    /// Движок обязан лежать по пути без кириллицы: нативная часть читает пути
    /// ANSI-кодовой страницей, а в профиле путь содержит имя пользователя по-русски.
    /// </summary>
    public static string EngineDirectory { get; } = ChooseEngineDirectory();

    /// <summary>
    /// When the per-user local folder path holds any non-ASCII character, the engine goes to the
    /// machine-wide common data folder instead.
    /// </summary>
    static string ChooseEngineDirectory()
    {
        var profile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "JalvoRo");
        if (IsAscii(profile)) return profile;
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "JalvoRo");
    }

    /// <summary>
    /// Every UTF-16 code unit must be below 128; an empty string counts as ASCII.
    /// </summary>
    public static bool IsAscii(string text) => text.All(ch => ch < 128);

    /// <summary>Временный файл рядом и перемена имени: после сбоя остается прежний файл.</summary>
    public static void WriteAtomically(string path, string text)
    {
        var temporary = path + ".tmp";
        File.WriteAllText(temporary, text, new UTF8Encoding(false));
        // Overwrite is allowed, so an existing target is replaced in one rename rather than
        // deleted first.
        File.Move(temporary, path, true);
    }
}
