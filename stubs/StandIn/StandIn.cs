// Stand-in for DeepSeek's chat API and for Hugging Face's file hosting, for runs on this machine:
// neither server can be reached from here. It listens on 127.0.0.1 only.
// POST /chat/completions: there is no language model behind it; the answer holds the content of the
// request's last message, unchanged, in the form the chat API answers in.
// GET /NAME: the file NAME from the folder it was given, 404 when there is none.
using System.Collections.Concurrent;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace JalvoRo;

public sealed class StandIn : IDisposable
{
    readonly HttpListener listener = new();
    readonly string folder;
    readonly Action<Request>? served;

    /// <summary>Every request served so far, in order.</summary>
    public ConcurrentQueue<Request> Requests { get; } = new();

    public string Address { get; }

    public StandIn(int port, string folder, Action<Request>? served = null)
    {
        this.folder = folder;
        this.served = served;
        Address = $"http://127.0.0.1:{port}";
        listener.Prefixes.Add(Address + "/");
        listener.Start();
        _ = Task.Run(Serve);
    }

    public static void Main(string[] args)
    {
        using var standIn = new StandIn(int.Parse(args[0]), args[1], request => Console.WriteLine($"{request.Method} {request.Path} {request.Body}"));
        Console.WriteLine("listening on " + standIn.Address);
        Thread.Sleep(Timeout.Infinite);
    }

    async Task Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await listener.GetContextAsync();
            }
            catch (Exception) when (!listener.IsListening)
            {
                return;
            }
            var body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
            var request = new Request(context.Request.HttpMethod, context.Request.Url.AbsolutePath, body);
            Requests.Enqueue(request);
            served?.Invoke(request);
            var (status, answer) = Answer(request);
            context.Response.StatusCode = status;
            context.Response.OutputStream.Write(answer, 0, answer.Length);
            context.Response.Close();
        }
    }

    (int Status, byte[] Answer) Answer(Request request)
    {
        if (request.Method == "POST" && request.Path == "/chat/completions")
        {
            try
            {
                var messages = JsonNode.Parse(request.Body)!["messages"]!.AsArray();
                var content = messages[messages.Count - 1]!["content"]!.GetValue<string>();
                var reply = new { choices = new[] { new { message = new { role = "assistant", content } } } };
                return (200, JsonSerializer.SerializeToUtf8Bytes(reply));
            }
            catch (Exception error)
            {
                return (400, Encoding.UTF8.GetBytes(error.Message));
            }
        }
        var file = Path.Combine(folder, Path.GetFileName(Uri.UnescapeDataString(request.Path)));
        return request.Method == "GET" && File.Exists(file) ? (200, File.ReadAllBytes(file)) : (404, []);
    }

    public void Dispose() => listener.Close();

    public sealed record Request(string Method, string Path, string Body);
}
