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
}
