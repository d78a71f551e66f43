/*
 * Parses a hand-edited dictionary file into terms, which go to the recognizer as hints, and
 * replacements, which are applied to the finished text. It loads and saves that file as UTF-8 in
 * the app data folder. When reading fails, Load falls back to an empty vocabulary and Text falls
 * back to the template. Terms are written to a per-user file in the engine folder.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace JalvoRo;

/// <summary>
/// Словарь — простой текстовый файл. Строка со стрелкой это замена, без неё слово.
/// Термины отдаются распознавателю как подсказки, замены применяются к готовому тексту.
/// </summary>
public sealed class Vocabulary
{
    public const string Template = """
        # Словарь JalvoRo. Одна строка: одно слово или замена. Строки с # не читаются.
        #
        # Термин: как слово должно писаться. Модель будет его ждать, но только там, где он звучит.
        #   Prisalio
        #   Орбита Групп
        #
        # Замена: что распознается → как написать. Срабатывает всегда и точно.
        #   в гид → в Git
        #   эс эр о → СРО

        """;

    public const float TermScore = 2.0f;

    public List<string> Terms { get; } = new();
    public List<Replacement> Replacements { get; } = new();

    public Vocabulary() { }

    public Vocabulary(string text)
    {
        // Splitting on both characters leaves an empty piece after each CRLF, and the empty-line
        // check drops it.
        foreach (var raw in text.Split('\r', '\n'))
        {
            var line = raw.Trim();
            if (line.Length == 0 || line.StartsWith('#')) continue;

            // Вместо стрелки годится и «->».
            int arrow = line.IndexOf('→');
            // width is the separator's length in characters, used to skip past it.
            int width = 1;
            if (arrow < 0)
            {
                arrow = line.IndexOf("->", StringComparison.Ordinal);
                width = 2;
            }

            if (arrow >= 0)
            {
                var heard = line[..arrow].Trim();
                var written = line[(arrow + width)..].Trim();
                // An empty written part is kept, so "эм →" deletes the phrase. A line with nothing
                // before the arrow is dropped.
                if (heard.Length > 0) Replacements.Add(new(heard, written));
            }
            else if (!Terms.Contains(line))
            {
                Terms.Add(line);
            }
        }
    }

    public static string FilePath => Path.Combine(Paths.AppData, "Словарь.txt");

    public static Vocabulary Load()
    {
        try { return new Vocabulary(File.ReadAllText(FilePath, Encoding.UTF8)); }
        catch { return new Vocabulary(); }
    }

    public static string Text()
    {
        try { return File.ReadAllText(FilePath, Encoding.UTF8); }
        catch { return Template; }
    }

    /// <summary>Запись через временный файл: после сбоя остается прежний словарь.</summary>
    public static void Save(string text)
    {
        Directory.CreateDirectory(Paths.AppData);
        Paths.WriteAtomically(FilePath, text);
    }

    /// <summary>
    /// Replacements run in file order, each on the previous result, ignoring case. The lookarounds
    /// forbid a letter or digit on either side, so "гид" does not match inside "гидра". Doubling
    /// "$" makes the written text literal rather than a group reference.
    /// </summary>
    public string Apply(string text) =>
        Replacements.Aggregate(text, (current, pair) => Regex.Replace(current,
            @"(?<![\p{L}\p{N}])" + Regex.Escape(pair.Heard) + @"(?![\p{L}\p{N}])",
            pair.Written.Replace("$", "$$"), RegexOptions.CultureInvariant | RegexOptions.IgnoreCase));

    /// <summary>
    /// Compares only terms, in order; replacements are ignored.
    /// </summary>
    public bool SameTerms(Vocabulary other) => Terms.SequenceEqual(other.Terms);

    /// <summary>
    /// Каталог движка может быть общим для всех пользователей, поэтому в имени файла хеш имени пользователя.
    /// </summary>
    public string? WriteTermsFile()
    {
        // Returns null when there are no terms or the write fails.
        if (Terms.Count == 0) return null;
        // The suffix is the first 8 hex digits of SHA-256 of the user name, lowercased.
        var user = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(Environment.UserName)))[..8].ToLowerInvariant();
        var path = Path.Combine(Paths.EngineDirectory, "terms-" + user + ".txt");
        try
        {
            Directory.CreateDirectory(Paths.EngineDirectory);
            // One term per line, LF endings, a trailing newline and no BOM.
            File.WriteAllText(path, string.Join("\n", Terms) + "\n", new UTF8Encoding(false));
            return path;
        }
        catch { return null; }
    }

    public sealed record Replacement(string Heard, string Written);
}
