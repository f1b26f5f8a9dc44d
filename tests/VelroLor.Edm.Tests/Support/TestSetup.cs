using System;
using System.IO;
using System.Runtime.CompilerServices;
using VelroLor.Edm.Constants;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}

namespace VelroLor.Edm.Tests.Support
{
    internal static class TestSetup
    {
        /// <summary>
        /// Before any test: the user's files go to a folder of the tests' own, and the outside
        /// addresses to this machine.
        /// </summary>
        [ModuleInitializer]
        internal static void Init()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "VelroLorEdmTests", "config"));
            AppConstants.UpdateUrl = "http://127.0.0.1:9/manifest.txt";
            AppConstants.ReportUrl = "http://127.0.0.1:9/report";
        }
    }
}
