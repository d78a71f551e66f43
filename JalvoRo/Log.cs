namespace JalvoRo;

/// <summary>
/// Записи из разных потоков идут под замком; большой журнал уходит в файл .old.
/// </summary>
public static class Log
{
    static readonly object Gate = new();

    /// <summary>
    /// Any exception, including a failed rotation, is swallowed so logging never throws to the
    /// caller.
    /// </summary>
    public static void Write(string line)
    {
        lock (Gate)
        {
            try
            {
                Directory.CreateDirectory(Paths.AppData);
                var path = Path.Combine(Paths.AppData, "log.txt");
                // Past about 1 MB the current log replaces any previous .old, so at most two files
                // remain.
                if (File.Exists(path) && new FileInfo(path).Length > 1_000_000)
                    File.Move(path, path + ".old", true);
                File.AppendAllText(path, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {line}{Environment.NewLine}");
            }
            catch { }
        }
    }
}
