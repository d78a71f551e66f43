/*
 * Pins CleanLocally and NeedsAI to examples of fillers and slips.
 */
using Xunit;

namespace JalvoRo;

public class TranscriptTests
{
    [Theory]
    [InlineData("ну, короче, завтра созвонимся. Э, в пять", "Завтра созвонимся. В пять")]
    [InlineData("  В ОБЩЕМ,   всё   готово. Эм. Ээ, да  ", "Всё готово. Да")]
    [InlineData("Ну и ладно. Нужно, ну, подумать.", "Ну и ладно. Нужно, ну, подумать.")]
    [InlineData("Ну, э, короче.", "")]
    public void CleanLocallyDropsFillersThatOpenAPhrase(string raw, string cleaned) =>
        Assert.Equal(cleaned, Transcript.CleanLocally(raw));

    [Theory]
    [InlineData("Давай до пятницы, нет, до четверга.", true)]
    [InlineData("Возьми три, вернее, четыре", true)]
    [InlineData("Встреча в среду, то есть, в четверг", true)]
    [InlineData("Нет, я не приду.", false)]
    [InlineData("Я приду. Нет, не приду.", false)]
    [InlineData("До четверга, а не до пятницы.", false)]
    public void NeedsAIFindsASlipAfterTheWordsItCorrects(string text, bool needs) =>
        Assert.Equal(needs, Transcript.NeedsAI(text));
}
