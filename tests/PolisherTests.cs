/*
 * Runs Polisher.PolishAsync against the local server, which answers with the last message it was
 * sent, so DeepSeek's reply is exactly the text the client sent. Sent reads the single request
 * made and returns its temperature and its system and user messages.
 */
using System.Text.Json.Nodes;
using Xunit;

namespace JalvoRo;

public class PolisherTests
{
    static (double Temperature, string System, string User) Sent(StandIn standIn)
    {
        var body = JsonNode.Parse(Assert.Single(standIn.Requests).Body)!;
        var messages = body["messages"]!.AsArray();
        return (body["temperature"]!.GetValue<double>(), messages[0]!["content"]!.GetValue<string>(), messages[1]!["content"]!.GetValue<string>());
    }

    [Fact]
    public async Task SlipIsSettledByDeepSeekAndItsAnswerGetsTheDictionary()
    {
        using var standIn = Sandbox.Serve();
        AiKey.Read = () => "sk-test";
        // Applied once to the cleaned text and once more to the answer.
        var vocabulary = new Vocabulary("четверга → четверга!");

        var result = await Polisher.PolishAsync("ну, до пятницы, нет, до четверга.", new Preset(Style.AsSpoken, false), true, vocabulary);

        // Cleaning gives «До пятницы, нет, до четверга.», and the dictionary turns it into
        // «…четверга!.». That goes out as the user message and comes back unchanged, and the
        // dictionary then runs again, giving «…четверга!!.».
        Assert.Equal(("До пятницы, нет, до четверга!!.", false), result);
        var (temperature, system, user) = Sent(standIn);
        Assert.Equal(0, temperature);
        Assert.StartsWith("Ты правишь надиктованный текст.", system);
        Assert.Equal("До пятницы, нет, до четверга!.", user);
    }

    [Theory]
    [InlineData("ну, до пятницы, нет, до четверга.", false)]
    [InlineData("ну, до четверга.", true)]
    public async Task WithoutSlipOrAIDeepSeekIsNotAsked(string raw, bool useAI)
    {
        using var standIn = Sandbox.Serve();
        AiKey.Read = () => "sk-test";

        // With the spoken-as-is style, DeepSeek is asked only when the AI flag is on and a slip is
        // found.
        var result = await Polisher.PolishAsync(raw, new Preset(Style.AsSpoken, false), useAI, new Vocabulary());

        Assert.Equal((Transcript.CleanLocally(raw), false), result);
        Assert.Empty(standIn.Requests);
    }

    [Fact]
    public async Task RewriteSendsThePresetPromptAndUnwrapsTheAnswer()
    {
        using var standIn = Sandbox.Serve();
        AiKey.Read = () => "sk-test";
        var vocabulary = new Vocabulary("Prisalio");
        var preset = new Preset(Style.Business, true);

        // The AI flag is off, yet the business rewrite still goes out, at temperature 1, wrapped
        // in dictation tags. The echoed tags are stripped from the result.
        var result = await Polisher.PolishAsync("ну, запускаем Prisalio завтра", preset, false, vocabulary);

        Assert.Equal(("Запускаем Prisalio завтра", true), result);
        Assert.Equal((1, Polisher.Prompt(preset, vocabulary.Terms), "<dictation>\nЗапускаем Prisalio завтра\n</dictation>"), Sent(standIn));
    }

    [Fact]
    public async Task RewriteWithoutKeyOrServerGivesTheCleanedText()
    {
        var preset = new Preset(Style.Natural, false);
        using (var standIn = Sandbox.Serve())
        {
            AiKey.Read = () => null;
            Assert.Equal(("Завтра в пять", false), await Polisher.PolishAsync("Э, завтра в пять", preset, true, new Vocabulary()));
            Assert.Empty(standIn.Requests);
        }

        AiKey.Read = () => "sk-test";
        // The server above is closed and FreePort released its port at once, so the request finds
        // no listener and the cleaned text comes back.
        Environment.SetEnvironmentVariable("JALVORO_AI_URL", $"http://127.0.0.1:{Sandbox.FreePort()}/chat/completions");
        Assert.Equal(("Завтра в пять", false), await Polisher.PolishAsync("Э, завтра в пять", preset, true, new Vocabulary()));
    }
}
