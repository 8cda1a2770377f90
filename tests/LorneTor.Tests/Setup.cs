using System.Runtime.CompilerServices;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LorneTor.Tests;

static class Setup
{
    // LauncherConfig.GameDir (and GameStarter's cached RuntimeGameDir) read AppContext.BaseDirectory:
    // it points at one temporary folder, set once before any test runs.
    [ModuleInitializer]
    internal static void PointGameDirAtTemp() =>
        AppContext.SetData("APP_CONTEXT_BASE_DIRECTORY",
            Directory.CreateTempSubdirectory("lornetor-game-").FullName + Path.DirectorySeparatorChar);
}
