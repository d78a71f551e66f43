/*
 * Lists the four writing styles in display order, gives each a Russian title and hint, and stores
 * the chosen one under the "style" setting.
 */
namespace JalvoRo;

/// <summary>
/// Способы записи по порядку, их подписи и выбранный способ в настройках.
/// </summary>
public static class Styles
{
    /// <summary>
    /// The order here is the display order, and Saved also searches this array.
    /// </summary>
    public static readonly Style[] All = [Style.AsSpoken, Style.Natural, Style.Business, Style.Friendly];

    /// <summary>
    /// Friendly falls into the default arm, as it does in Hint and Raw.
    /// </summary>
    public static string Title(this Style style) => style switch
    {
        Style.AsSpoken => "Как сказал",
        Style.Natural => "Естественный",
        Style.Business => "Деловой",
        _ => "Дружеский"
    };

    /// <summary>Подпись карточки способа записи.</summary>
    public static string Hint(this Style style) => style switch
    {
        Style.AsSpoken => "Без ИИ: только паразиты в начале фраз. ИИ зовется лишь при оговорке, если включено.",
        Style.Natural => "Убрать паразиты, повторы и оговорки, разбить на абзацы. Слова остаются ваши.",
        Style.Business => "Ясно, коротко, уверенно, без воды и канцелярита.",
        _ => "Просто и тепло, как пишут знакомым."
    };

    // Значения хранятся в настройках, не переименовывать.
    private static string Raw(this Style style) => style switch
    {
        Style.AsSpoken => "asSpoken",
        Style.Natural => "natural",
        Style.Business => "business",
        _ => "friendly"
    };

    public static Style Saved
    {
        // Reads the stored string on every access; a missing or unknown value gives AsSpoken.
        get => All.FirstOrDefault(style => style.Raw() == Settings.GetString("style"), Style.AsSpoken);
        set => Settings.SetString("style", value.Raw());
    }
}
