using System.Text.RegularExpressions;

namespace JalvoRo;

/// <summary>
/// Распознанный текст без ИИ: паразиты в начале фраз и поиск оговорки.
/// </summary>
public static class Transcript
{
    private const string Fillers = @"(?:ну|ээ|эм|э|короче|в общем)";

    // A filler counts only at the start of the text or of a sentence, and only when a comma, the end
    // of the sentence or the end of the text follows it: «Ну и ладно» keeps its «Ну».
    private static readonly Regex Opening = new(
        @"(?<=^|[.!?…] )(?:" + Fillers + @"(?: ?, ?|[.!?…]+ ?|$))+(\p{L})?",
        RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

    // A correction word between commas, with words of the same sentence before it.
    private static readonly Regex Slip = new(
        @"[\p{L}\p{N}][^.!?…]*, ?(?:нет|вернее|точнее|то есть|в смысле) ?,",
        RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

    public static string CleanLocally(string raw)
    {
        var text = Regex.Replace(raw.Trim(), @"\s{2,}", " ");
        return Opening.Replace(text, match => match.Groups[1].Value.ToUpperInvariant()).Trim();
    }

    public static bool NeedsAI(string text) => Slip.IsMatch(text);
}
