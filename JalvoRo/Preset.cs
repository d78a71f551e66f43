namespace JalvoRo;

public readonly record struct Preset(Style Style, bool English)
{
    /// <summary>Стиль и язык, сохранённые в настройках.</summary>
    public static Preset Saved => new(Styles.Saved, Settings.GetBool("english"));

    public static void SaveEnglish(bool on) => Settings.SetBool("english", on);

    /// <summary>Нужно ли переписывать текст: выбран стиль или перевод на английский.</summary>
    public bool Rewrites => Style != Style.AsSpoken || English;

    /// <summary>Подпись вида «EN · стиль». Без переписывания пуста.</summary>
    public string? Tag => !Rewrites ? null : English
        ? (Style == Style.AsSpoken ? "EN" : "EN · " + Styles.Title(Style))
        : Styles.Title(Style);
}
