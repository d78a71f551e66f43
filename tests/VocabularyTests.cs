/*
 * Checks how Vocabulary parses, applies, saves and reloads its text and writes terms for the
 * engine.
 */
using Xunit;

namespace JalvoRo;

public class VocabularyTests
{
    [Fact]
    public void ReadsTermsAndReplacements()
    {
        // The parse drops comment lines, the repeated term and the line with no source, and trims
        // every line. Both arrows split a replacement, and «эээ →» replaces with nothing.
        var vocabulary = new Vocabulary("# комментарий\r\nPrisalio\n  Орбита Групп  \nPrisalio\nв гид → в Git\nэс эр о -> СРО\nэээ →\n→ пусто\n");

        Assert.Equal(["Prisalio", "Орбита Групп"], vocabulary.Terms);
        Assert.Equal([new("в гид", "в Git"), new("эс эр о", "СРО"), new Vocabulary.Replacement("эээ", "")], vocabulary.Replacements);
    }

    [Fact]
    public void ApplyReplacesWholeWordsInAnyCase()
    {
        var vocabulary = new Vocabulary("гид → Git\nдоллар → $1");

        // «гиды» stays because only whole words match, and «$1» comes out literally.
        Assert.Equal("Git, Git и гиды за $1", vocabulary.Apply("Гид, ГИД и гиды за доллар"));
    }

    [Fact]
    public void SavedTextLoadsBackAndTemplateStandsInForNoFile()
    {
        File.Delete(Vocabulary.FilePath);
        Assert.Equal(Vocabulary.Template, Vocabulary.Text());

        Vocabulary.Save("Prisalio\nв гид → в Git\n");

        Assert.Equal("Prisalio\nв гид → в Git\n", Vocabulary.Text());
        Assert.Equal([new("в гид", "в Git")], Vocabulary.Load().Replacements);
    }

    [Fact]
    public void TermsFileGoesToTheEngineFolder()
    {
        var path = new Vocabulary("Prisalio\nОрбита Групп\nв гид → в Git").WriteTermsFile();

        Assert.Equal(Paths.EngineDirectory, Path.GetDirectoryName(path));
        Assert.Equal("Prisalio\nОрбита Групп\n", File.ReadAllText(path));
        // With no terms there is nothing to write, and null comes back.
        Assert.Null(new Vocabulary("в гид → в Git").WriteTermsFile());
    }
}
