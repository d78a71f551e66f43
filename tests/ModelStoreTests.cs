/*
 * Checks ModelStore.Download against files served over local HTTP. The constructor writes one
 * small file per entry of ModelStore.Files into a temporary folder and swaps each entry for one
 * with that file's size and SHA-256, and Dispose puts the entries back. The Download helper
 * collects every Changed state until Ready or Failed, so each test can assert on the whole
 * sequence, the paths requested and what is left in the model folder.
 */
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace JalvoRo;

/// <summary>
/// Small files made here take the place of the model's in <see cref="ModelStore.Files"/> and are
/// served by the stand-in; the real entries come back after each test.
/// </summary>
public sealed class ModelStoreTests : IDisposable
{
    readonly ModelStore.File[] real = (ModelStore.File[])ModelStore.Files.Clone();
    readonly string served = Path.Combine(Path.GetTempPath(), "jalvoro-model-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Read before any entry is swapped; the constructor deletes this folder, so each test starts
    /// with nothing downloaded.
    /// </summary>
    readonly string target = new ModelStore().Directory;

    public ModelStoreTests()
    {
        Directory.CreateDirectory(served);
        if (Directory.Exists(target)) Directory.Delete(target, true);
        for (var i = 0; i < real.Length; i++)
        {
            // File i holds the character 'a'+i repeated 1000*(i+1) times, so the first is 1000
            // bytes of 'a' and the second 2000 of 'b'; being ASCII, the byte count equals the
            // character count.
            var bytes = Encoding.UTF8.GetBytes(new string((char)('a' + i), 1000 * (i + 1)));
            File.WriteAllBytes(Path.Combine(served, real[i].Name), bytes);
            var sha256 = string.Concat(SHA256.Create().ComputeHash(bytes).Select(b => b.ToString("x2")));
            ModelStore.Files[i] = new(real[i].Name, bytes.Length, sha256);
        }
    }

    public void Dispose()
    {
        real.CopyTo(ModelStore.Files, 0);
        Directory.Delete(served, true);
    }

    List<ModelStore.State> Download()
    {
        // Without a context Changed is raised on the download's own thread, in order.
        SynchronizationContext.SetSynchronizationContext(null);
        var store = new ModelStore();
        var states = new List<ModelStore.State>();
        using var ended = new ManualResetEventSlim();
        store.Changed += state =>
        {
            states.Add(state);
            if (state is ModelStore.State.Ready or ModelStore.State.Failed) ended.Set();
        };
        store.Download();
        // Thirty seconds bounds a hung download; the list is read only after Ready or Failed has
        // been raised.
        Assert.True(ended.Wait(TimeSpan.FromSeconds(30)));
        return states;
    }

    [Fact]
    public void DownloadFetchesMissingFilesAndChecksThem()
    {
        using var standIn = Sandbox.Serve(served);
        Directory.CreateDirectory(target);
        // tokens.txt is already in place, so only the other three files should be requested, in
        // the order asserted below.
        File.Copy(Path.Combine(served, "tokens.txt"), Path.Combine(target, "tokens.txt"));

        var states = Download();

        Assert.IsType<ModelStore.State.Downloading>(states[0]);
        Assert.All(states.Take(states.Count - 1), state => Assert.IsType<ModelStore.State.Downloading>(state));
        Assert.IsType<ModelStore.State.Ready>(states[^1]);
        Assert.Equal(["/joiner.onnx", "/decoder.onnx", "/encoder.int8.onnx"], standIn.Requests.Select(request => request.Path));
        Assert.All(ModelStore.Files, file => Assert.Equal(File.ReadAllBytes(Path.Combine(served, file.Name)), File.ReadAllBytes(Path.Combine(target, file.Name))));
        // Once every file is in place, no .part file may remain in the model folder.
        Assert.Empty(Directory.GetFiles(target, "*.part"));
        Assert.True(new ModelStore().IsReady);
    }

    [Theory]
    [InlineData(true, "файл joiner.onnx пришел поврежденным")]
    [InlineData(false, "файл joiner.onnx не скачался: ответ 404")]
    public void DownloadFailsOnABadOrMissingFile(bool corrupt, string reason)
    {
        // The corrupt joiner keeps its size: only its hash gives it away.
        var joiner = Path.Combine(served, "joiner.onnx");
        File.Delete(joiner);
        if (corrupt) File.WriteAllText(joiner, new string('z', 2000));
        using var standIn = Sandbox.Serve(served);

        Assert.Equal(new ModelStore.State.Failed(reason), Download()[^1]);
        Assert.False(File.Exists(Path.Combine(target, "joiner.onnx")));
    }
}
