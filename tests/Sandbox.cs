using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JalvoRo;

/// <summary>
/// Before any test touches <see cref="Paths"/>, settings and data go to a new folder of this run:
/// Mono takes ApplicationData from XDG_CONFIG_HOME and LocalApplicationData from XDG_DATA_HOME.
/// </summary>
static class Sandbox
{
    [ModuleInitializer]
    internal static void Start()
    {
        var root = Path.Combine(Path.GetTempPath(), "jalvoro-tests-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(root, "config"));
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(root, "data"));
    }

    public static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    /// <summary>The stand-in on a free port, with DeepSeek and the model files pointed at it.</summary>
    public static StandIn Serve(string folder = "")
    {
        var standIn = new StandIn(FreePort(), folder);
        Environment.SetEnvironmentVariable("JALVORO_AI_URL", standIn.Address + "/chat/completions");
        Environment.SetEnvironmentVariable("JALVORO_MODEL_URL", standIn.Address);
        return standIn;
    }
}
