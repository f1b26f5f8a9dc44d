using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using VelroLor.Edm.Model.Config;

namespace VelroLor.Edm.Tests.Support
{
    /// <summary>
    /// Starts the SQL Server stand-in (stubs/SqlServerStandIn) on a free local port with its own data
    /// folder, built from the sample scripts or from scripts of the test's own, and stops it.
    /// </summary>
    public class SqlStandIn : IDisposable
    {
        public const string User = "sa";
        public const string Password = "StandIn-Passw0rd";
        public static readonly string SampleScripts = Path.Combine(TestApp.RepoRoot, "stubs", "SqlServerStandIn", "SampleData");

        private readonly Process _process;
        private readonly string _data = Path.Combine(Path.GetTempPath(), "VelroLorEdmTests", "sql-" + Guid.NewGuid().ToString("N"));

        public SqlStandIn(string scripts = null)
        {
            var dll = Directory.GetFiles(Path.Combine(TestApp.RepoRoot, "stubs", "SqlServerStandIn", "bin"), "SqlServerStandIn.dll", SearchOption.AllDirectories)
                .OrderByDescending(File.GetLastWriteTimeUtc).First();
            Directory.CreateDirectory(_data);
            _process = Process.Start(new ProcessStartInfo("dotnet",
                $"\"{dll}\" --port 0 --user {User} --password {Password} --data \"{_data}\" --scripts \"{scripts ?? SampleScripts}\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            var line = _process.StandardOutput.ReadLine() ?? "";
            var match = Regex.Match(line, @"listening on 127\.0\.0\.1:(\d+)");
            if (!match.Success) throw new InvalidOperationException("the SQL Server stand-in did not start: " + line);
            Port = int.Parse(match.Groups[1].Value);
        }

        public int Port { get; private set; }

        /// <summary>
        /// A login as the SQL Server logins page builds it, with the user name and password type.
        /// </summary>
        public SqlServerAuthModel Login(string password = Password)
        {
            return new SqlServerAuthModel
            {
                AuthType = SqlServerAuthModel.AUTH_WINDOWS,
                ServerName = "127.0.0.1," + Port,
                Username = User,
                Password = password
            };
        }

        public void Dispose()
        {
            try { _process.Kill(); _process.WaitForExit(5000); } catch (InvalidOperationException) { }
            try { Directory.Delete(_data, true); } catch (IOException) { }
        }
    }
}
