/*
 * Keeps settings in settings.json in the app data folder as one JSON object, read on first use and
 * cached for the rest of the process. Every read and write goes through one lock on that cached
 * object. Each change rewrites the whole file via Paths.WriteAtomically. A failed write is only
 * logged, so the change stays in memory. A missing or unreadable file, or one whose root is not an
 * object, gives empty settings.
 */
using System.Text.Json.Nodes;

namespace JalvoRo;

public static class Settings
{
    static readonly object Gate = new();
    static JsonObject? values;

    static string FilePath => Path.Combine(Paths.AppData, "settings.json");

    public static string? GetString(string key)
    {
        // A key that holds any other JSON type also returns null.
        lock (Gate) return Values()[key] is JsonValue value && value.TryGetValue<string>(out var text) ? text : null;
    }

    public static void SetString(string key, string? text) => Set(key, text is null ? null : JsonValue.Create(text));

    public static bool GetBool(string key, bool fallback = false)
    {
        // A missing key or a non-boolean value gives fallback.
        lock (Gate) return Values()[key] is JsonValue value && value.TryGetValue<bool>(out var flag) ? flag : fallback;
    }

    public static void SetBool(string key, bool flag) => Set(key, JsonValue.Create(flag));

    // Замок держится и на время записи файла, чтобы чтение не застало настройки посреди изменения.
    static void Set(string key, JsonNode? node)
    {
        lock (Gate)
        {
            var store = Values();
            // A null node deletes the key, so SetString(key, null) removes the entry rather than
            // storing JSON null.
            if (node is null) store.Remove(key);
            else store[key] = node;
            try
            {
                Directory.CreateDirectory(Paths.AppData);
                Paths.WriteAtomically(FilePath, store.ToJsonString());
            }
            catch (Exception caught)
            {
                Log.Write("settings: " + caught.Message);
            }
        }
    }

    /// <summary>
    /// Call only under Gate. Once loaded, the cache is never reloaded, so later edits to the file
    /// itself are not seen.
    /// </summary>
    static JsonObject Values()
    {
        if (values == null)
        {
            try { values = JsonNode.Parse(File.ReadAllText(FilePath)) as JsonObject; }
            catch { values = null; }
            values ??= new JsonObject();
        }
        return values;
    }
}
