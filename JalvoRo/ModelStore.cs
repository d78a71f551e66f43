/*
 * Downloads the speech recognition model files into a per-model folder under the engine directory
 * and reports progress as a State. Each file is checked for byte length and SHA-256 before it gets
 * its final name. Download sets Downloading and starts DownloadAll on the thread pool; DownloadAll
 * skips files whose size on disk already matches, streams the rest through DownloadFile, and ends
 * in Ready or Failed. Every state change goes through Set, which stores the state and raises
 * Changed, via the SynchronizationContext captured at construction when there is one. Readiness is
 * judged by file sizes only, not by hashes.
 */
using System.Security.Cryptography;

namespace JalvoRo;

/// <summary>
/// Качает модель распознавания с Hugging Face и проверяет каждый файл.
/// </summary>
public sealed class ModelStore
{
    public const string Name = "gigaam-v3-e2e-rnnt-int8-2025-12-16";

    /// <summary>
    /// Default source for the files; the JALVORO_MODEL_URL environment variable replaces it, and
    /// the file name is appended after a slash.
    /// </summary>
    private const string Base =
        "https://huggingface.co/csukuangfj/" +
        "sherpa-onnx-nemo-transducer-punct-giga-am-v3-russian-2025-12-16/" +
        "resolve/a6039be7cee829a9044a69ac0ebaf1c191217c97";

    /// <summary>
    /// Recomputed from Files on every read and used as the progress denominator: 13354 + 2712896 +
    /// 4600132 + 224570820 = 231897202 bytes.
    /// </summary>
    private static long TotalSize => Files.Sum(file => file.Size);

    public string Directory { get; } = Path.Combine(Paths.EngineDirectory, "models", Name);

    public event Action<State>? Changed;

    /// <summary>
    /// Captured when the store is constructed, so Changed fires on the constructing thread's
    /// context (for example a UI thread) even though downloads run on the thread pool.
    /// </summary>
    private readonly SynchronizationContext? context = SynchronizationContext.Current;
    private State state;
    /// <summary>
    /// Starts at -1 so the first Progress call always publishes a state, even at 0%.
    /// </summary>
    private int lastPercent = -1;

    public ModelStore() => state = IsReady ? new State.Ready() : new State.Missing();

    public State Current => state;

    /// <summary>
    /// A missing or unreadable file has size -1 and never matches; a leftover ".part" file has
    /// another name and is not counted.
    /// </summary>
    public bool IsReady => Files.All(file => SizeOf(Path.Combine(Directory, file.Name)) == file.Size);

    public void Download()
    {
        // A second call while a download is running does nothing, so only one download loop is
        // started this way.
        if (state is State.Downloading)
        {
            return;
        }
        if (IsReady)
        {
            Set(new State.Ready());
            return;
        }
        Set(new State.Downloading(0));
        // Not awaited; DownloadAll catches its own exceptions and reports them as Failed, so
        // nothing is lost here.
        _ = Task.Run(DownloadAll);
    }

    private async Task DownloadAll()
    {
        try
        {
            System.IO.Directory.CreateDirectory(Directory);
            // Only files whose size differs are fetched again; a file of the right size but
            // different content is kept as it is.
            var missing = Files.Where(file => SizeOf(Path.Combine(Directory, file.Name)) != file.Size).ToList();
            // Progress resumes from bytes already on disk: if only the encoder is missing, done is
            // 7326382 of 231897202, so the bar starts at 3%.
            var done = TotalSize - missing.Sum(file => file.Size);
            Progress(done);
            foreach (var file in missing)
            {
                // Passing the running total lets DownloadFile report overall progress rather than
                // per-file progress.
                await DownloadFile(file, done);
                done += file.Size;
            }
            Set(new State.Ready());
        }
        catch (Exception error)
        {
            // The full exception goes to the log, while the state carries only the short
            // explanation from Explain.
            Log.Write("model download: " + error);
            Set(new State.Failed(Explain(error)));
        }
    }

    private async Task DownloadFile(File file, long before)
    {
        var target = Path.Combine(Directory, file.Name);
        // Data goes to a ".part" file first, so an interrupted download never appears under the
        // real name; FileMode.Create truncates any earlier leftover.
        var part = target + ".part";
        // ResponseHeadersRead lets the body be streamed in 1 MiB chunks instead of being buffered
        // whole; the client has no timeout, so a slow large file is not cut off.
        using (var response = await Http.GetAsync($"{Environment.GetEnvironmentVariable("JALVORO_MODEL_URL") ?? Base}/{file.Name}", HttpCompletionOption.ResponseHeadersRead))
        {
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                throw new IOException($"файл {file.Name} не скачался: ответ {(int)response.StatusCode}");
            }
            using var source = await response.Content.ReadAsStreamAsync();
            using var output = new FileStream(part, FileMode.Create, FileAccess.Write, FileShare.None, 1 << 20);
            using var hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
            var buffer = new byte[1 << 20];
            long written = 0;
            int read;
            while ((read = await source.ReadAsync(buffer)) > 0)
            {
                await output.WriteAsync(buffer.AsMemory(0, read));
                hash.AppendData(buffer, 0, read);
                written += read;
                Progress(before + written);
            }
            // Convert.ToHexString gives uppercase hex, so it is lowered to match the lowercase
            // hashes in Files.
            if (written != file.Size || Convert.ToHexString(hash.GetHashAndReset()).ToLowerInvariant() != file.Sha256)
            {
                // The message starts with "файл", which makes Explain pass it through unchanged.
                throw new IOException($"файл {file.Name} пришел поврежденным");
            }
        }
        // Runs after the using block has closed the stream, so the file is complete and unlocked;
        // overwrite replaces a same-named file whose size was wrong.
        System.IO.File.Move(part, target, overwrite: true);
    }

    /// <summary>
    /// Publishes only when the whole percent changes: at 115948601 of 231897202 bytes, part is 0.5
    /// and percent 50, and further chunks within 50% are skipped.
    /// </summary>
    private void Progress(long bytes)
    {
        var part = (double)bytes / TotalSize;
        var percent = (int)(part * 100);
        if (percent == lastPercent)
        {
            return;
        }
        lastPercent = percent;
        Set(new State.Downloading(part));
    }

    private void Set(State next)
    {
        // The field changes at once, but posted handlers run later, so they should use the passed
        // state rather than Current.
        state = next;
        if (context is null)
        {
            Changed?.Invoke(next);
        }
        else
        {
            context.Post(_ => Changed?.Invoke(next), null);
        }
    }

    /// <summary>
    /// Any failure, including a missing file or folder, yields -1, which no expected size equals.
    /// </summary>
    private static long SizeOf(string path)
    {
        try
        {
            return new FileInfo(path).Length;
        }
        catch
        {
            return -1;
        }
    }

    /// <summary>
    /// Order matters: the store's own "файл…" IOExceptions must match before the generic
    /// IOException arm, which would otherwise hide their message.
    /// </summary>
    private static string Explain(Exception error) => error switch
    {
        IOException { Message: var message } when message.StartsWith("файл") => message,
        IOException => "не хватает места на диске или нет доступа к папке",
        UnauthorizedAccessException => "нет доступа к папке " + Paths.EngineDirectory,
        HttpRequestException => "нет связи с сервером, проверьте интернет",
        TaskCanceledException => "сервер долго не отвечает",
        _ => error.Message
    };

    /// <summary>
    /// Четыре файла модели из sherpa-onnx от 2025-12-16.
    /// </summary>
    public static readonly File[] Files =
    [
        new("tokens.txt", 13354, "39abae20e692998290c574e606f11a9edef2902a1995463fcff63d1490cf22b7"),
        new("joiner.onnx", 2712896, "602ff7017a93311aad34df1437c8d7f49911353c13d6eae7a6ee7b041339465c"),
        new("decoder.onnx", 4600132, "38fc7475443ea2a26f63211ca350f73ac50fff824ab7a3876ee2bd610c53bbc4"),
        new("encoder.int8.onnx", 224570820, "369f35a71bf288d3b8e0391fabd8dba5f2314088d440bca474056b7b4b6e66bf")
    ];

    /// <summary>
    /// No client-level timeout, so the large encoder file can take as long as it needs.
    /// </summary>
    private static readonly HttpClient Http = new() { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

    /// <param name="Sha256">В нижнем регистре: с ним сверяется хэш скачанного файла.</param>
    public sealed record File(string Name, long Size, string Sha256);

    /// <summary>
    /// Closed set of four states; Downloading.Part is a fraction from 0 to 1, not a percent.
    /// </summary>
    public abstract record State
    {
        public sealed record Missing : State;
        public sealed record Downloading(double Part) : State;
        public sealed record Ready : State;
        public sealed record Failed(string Reason) : State;
    }
}
