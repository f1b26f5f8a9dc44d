// Stand-in for Microsoft SQL Server: start-up (command line, databases built from scripts) and the TCP listener.
using System.Net;
using System.Net.Sockets;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

/// <summary>The server's settings and its databases: one SQLite file per database in the data folder.</summary>
sealed class Server
{
    public string User = "sa", Password = "", DataDir = ".";

    /// <summary>The databases, master first, then by name.</summary>
    public List<string> Databases() =>
        Directory.GetFiles(DataDir).Where(f => Path.GetExtension(f).Equals(".db", StringComparison.OrdinalIgnoreCase))
            .Select(Path.GetFileNameWithoutExtension)
            .OrderBy(n => n.Equals("master", StringComparison.OrdinalIgnoreCase) ? 0 : 1).ThenBy(n => n, StringComparer.OrdinalIgnoreCase)
            .ToList();

    /// <summary>The database's name as its file spells it, or null when there is no such database.</summary>
    public string Find(string name) => Databases().FirstOrDefault(n => n.Equals(name, StringComparison.OrdinalIgnoreCase));

    public string PathOf(string name) => Path.Combine(DataDir, name + ".db");

    public static string ConnectionString(string path) =>
        new SqliteConnectionStringBuilder { DataSource = path, Pooling = false }.ToString();

    static int Main(string[] args)
    {
        var server = new Server();
        int port = 0;
        string scripts = null;
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            switch (args[i])
            {
                case "--port": port = int.Parse(args[i + 1]); break;
                case "--user": server.User = args[i + 1]; break;
                case "--password": server.Password = args[i + 1]; break;
                case "--data": server.DataDir = Path.GetFullPath(args[i + 1]); break;
                case "--scripts": scripts = args[i + 1]; break;
                default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
            }
        }
        Directory.CreateDirectory(server.DataDir);
        try
        {
            if (scripts != null)
                foreach (var script in Directory.GetFiles(scripts, "*.sql").OrderBy(f => f, StringComparer.Ordinal))
                    Build(server.PathOf(Path.GetFileNameWithoutExtension(script)), File.ReadAllText(script));
            if (server.Find("master") == null)
                Build(server.PathOf("master"), "");
        }
        catch (Exception e)
        {
            Console.Error.WriteLine("building the databases failed: " + e.Message);
            return 1;
        }

        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine("listening on 127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
        Console.Out.Flush();
        while (true)
        {
            var client = listener.AcceptTcpClient();
            client.NoDelay = true;
            new Thread(() => new Session(server, client).Run()) { IsBackground = true }.Start();
        }
    }

    /// <summary>(Re)creates a database file by running a script on an empty one.</summary>
    static void Build(string path, string script)
    {
        foreach (var f in new[] { path, path + "-journal", path + "-wal", path + "-shm" })
            File.Delete(f);
        using var conn = new SqliteConnection(ConnectionString(path));
        conn.Open();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = string.IsNullOrWhiteSpace(script) ? "PRAGMA user_version = 0" : script;
        cmd.ExecuteNonQuery();
    }
}
