/*
 * Checks that the style and the English flag persist in settings.json under the sandboxed AppData
 * folder, that an unknown style reads back as spoken-as-is, and that the log rolls over.
 */
using Xunit;

namespace JalvoRo;

public class SettingsTests
{
    static string Saved => File.ReadAllText(Path.Combine(Paths.AppData, "settings.json"));

    [Fact]
    public void StyleAndLanguageAreKeptInSettings()
    {
        Styles.Saved = Style.Business;
        Preset.SaveEnglish(true);

        Assert.Equal(new Preset(Style.Business, true), Preset.Saved);
        Assert.Equal("EN · Деловой", Preset.Saved.Tag);
        Assert.Contains("\"style\":\"business\"", Saved);
        Assert.Contains("\"english\":true", Saved);

        Preset.SaveEnglish(false);
        Assert.Equal("Деловой", Preset.Saved.Tag);
    }

    [Fact]
    public void UnknownSavedStyleReadsAsSpoken()
    {
        Settings.SetString("style", "poetic");

        Assert.Equal(Style.AsSpoken, Styles.Saved);
        Assert.Null(new Preset(Styles.Saved, false).Tag);
    }

    [Fact]
    public void LogMovesToOldPastOneMegabyte()
    {
        var path = Path.Combine(Paths.AppData, "log.txt");
        Directory.CreateDirectory(Paths.AppData);
        // One byte past 1,000,000 ASCII characters, so Log.Write must first move the whole file to
        // log.txt.old.
        File.WriteAllText(path, new string('x', 1_000_001));

        Log.Write("после");

        Assert.Equal(1_000_001, new FileInfo(path + ".old").Length);
        Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d после\r?\n$", File.ReadAllText(path));
    }
}
