using System;
using System.IO;
using ValriRen.NVR;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}

namespace ValriRen.Tests
{
    /// <summary>
    /// Points every folder of Constants that the library's static caches read at one temp folder of
    /// this test run, before any test touches the library.
    /// </summary>
    static class TestFolders
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "nvrtests_" + Guid.NewGuid().ToString("N"));

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Initialize()
        {
            Constants c = new Constants();
            c.APPLICATION.FOLDERS.APPLICATION_LOGS_FOLDER = Path.Combine(Root, "applogs");
            c.APPLICATION.FOLDERS.SYSTEM_LOGS_FOLDER = Path.Combine(Root, "syslogs");
            c.APPLICATION.FOLDERS.SYSTEM_CONFIG_FOLDER = Path.Combine(Root, "config");
            c.DATABASE.FILENAMES.MASTERRECORD_FOLDER = Path.Combine(Root, "master");
            c.DATABASE.FILENAMES.VIDEO_DATABASE_FOLDER = Path.Combine(Root, "video");
            // Tests run side by side and hold pool threads; Mono adds more only slowly
            System.Threading.ThreadPool.SetMinThreads(64, 64);
        }

        public static string NewFolder()
        {
            string folder = Path.Combine(Root, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
