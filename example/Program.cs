// The library used the way the dictation app uses it: the DeepSeek key dialog, then the dictated
// text from the command line polished in the saved style, then the speech model's download.
namespace JalvoRo;

static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        using (var dialog = new KeyForm(AiKey.Value))
        {
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                var key = dialog.Key;
                AiKey.Read = () => key.Length == 0 ? null : key;
            }
        }

        // Off this thread: its message loop, which the awaits inside would wait for, is not running yet.
        var preset = Preset.Saved;
        var (text, _) = Task.Run(() => Polisher.PolishAsync(string.Join(" ", args), preset, true, Vocabulary.Load())).Result;
        Console.WriteLine(text);
        if (preset.Tag is { } tag) Console.WriteLine(tag);

        // Made on this thread, so Changed arrives through its message loop, which runs until the download ends.
        var store = new ModelStore();
        store.Changed += state =>
        {
            Console.WriteLine(state switch
            {
                ModelStore.State.Downloading downloading => $"Загрузка модели: {downloading.Part:P0}",
                ModelStore.State.Ready => "Модель готова",
                ModelStore.State.Failed failed => "Модель не скачалась: " + failed.Reason,
                _ => "Модели нет"
            });
            if (state is ModelStore.State.Ready or ModelStore.State.Failed) Application.ExitThread();
        };
        store.Download();
        Application.Run();
    }
}
