// Stand-in for Microsoft SQL Server: one client connection (pre-login, login, SQL batches, sp_executesql, attention).
using System.Buffers.Binary;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

sealed partial class Session(Server server, TcpClient client)
{
    readonly Packets _packets = new(client.GetStream());
    string _loginDb;

    public void Run()
    {
        try
        {
            while (_packets.Read() is var (type, status, data))
            {
                // Status 0x08/0x10: a pooled connection is being reused; SqlClient expects the login's database again.
                if ((status & 0x18) != 0 && _loginDb != null && !Db.Equals(_loginDb, StringComparison.OrdinalIgnoreCase))
                    Open(_loginDb);
                var t = new Tokens();
                switch (type)
                {
                    case 0x12: PreLoginReply(t); break;
                    case 0x10:
                        if (!Login(data, t)) { _packets.Write(t.Out.ToArray()); return; }
                        break;
                    case 0x01: Execute(Encoding.Unicode.GetString(data, SkipHeaders(data), data.Length - SkipHeaders(data)), [], false, t); break;
                    case 0x03: Rpc(data, t); break;
                    case 0x06: t.DoneToken(Tokens.Done, Tokens.DoneAttention, 0, 0); break;
                    default:
                        // SQL Server also serves other requests, such as bulk loads and
                        // transaction manager requests; here each of them gets error 50000.
                        t.Error(50000, $"The stand-in does not serve TDS messages of type {type}.", 16);
                        t.DoneToken(Tokens.Done, Tokens.DoneError, 0, 0);
                        break;
                }
                _packets.Write(t.Out.ToArray());
            }
        }
        catch (Exception e)
        {
            if (e is not IOException) Console.Error.WriteLine("connection closed: " + e.Message);
        }
        finally
        {
            Conn?.Dispose();
            client.Close();
        }
    }

    /// <summary>ALL_HEADERS (TDS 7.2+) precede a batch's text and an RPC; its first 4 bytes are its total length.</summary>
    static int SkipHeaders(byte[] data) => BinaryPrimitives.ReadInt32LittleEndian(data);

    /// <summary>Version, no encryption (ENCRYPT_NOT_SUP), no instance check, MARS off.</summary>
    static void PreLoginReply(Tokens t)
    {
        byte[][] options = [[16, 0, 0x10, 0x00, 0, 0], [2], [0], [0]];
        byte[] ids = [0, 1, 2, 4];
        int offset = options.Length * 5 + 1;
        for (int i = 0; i < options.Length; i++)
        {
            t.Bytes([ids[i], (byte)(offset >> 8), (byte)offset, 0, (byte)options[i].Length]);
            offset += options[i].Length;
        }
        t.Byte(0xFF);
        foreach (var o in options) t.Bytes(o);
    }

    /// <summary>LOGIN7: checks the user name and the (obfuscated) password, opens the requested or the master database.</summary>
    bool Login(byte[] d, Tokens t)
    {
        string Field(int at, bool password = false)
        {
            int offset = BinaryPrimitives.ReadUInt16LittleEndian(d.AsSpan(at)), chars = BinaryPrimitives.ReadUInt16LittleEndian(d.AsSpan(at + 2));
            var bytes = d.AsSpan(offset, chars * 2).ToArray();
            if (password)
                for (int i = 0; i < bytes.Length; i++)
                {
                    byte b = (byte)(bytes[i] ^ 0xA5);
                    bytes[i] = (byte)((b << 4) | (b >> 4));
                }
            return Encoding.Unicode.GetString(bytes);
        }
        string user = Field(40), password = Field(44, true), database = Field(68);
        // Both names compare case-sensitively here, while SQL Server compares login names under
        // its collation, which is case-insensitive by default.
        if (user != server.User || password != server.Password)
        {
            t.Error(18456, $"Login failed for user '{user}'.", 14);
            t.DoneToken(Tokens.Done, Tokens.DoneError, 0, 0);
            return false;
        }
        var name = server.Find(database.Length == 0 ? "master" : database);
        if (name == null)
        {
            t.Error(4060, $"Cannot open database \"{database}\" requested by the login. The login failed.", 11);
            t.Error(18456, $"Login failed for user '{user}'.", 14);
            t.DoneToken(Tokens.Done, Tokens.DoneError, 0, 0);
            return false;
        }
        Open(name);
        _loginDb = name;
        int size = Math.Clamp(BinaryPrimitives.ReadInt32LittleEndian(d.AsSpan(8)), 512, 32767);
        t.EnvChange(1, name, "master");
        t.EnvCollation();
        t.LoginAck();
        t.EnvChange(4, size.ToString(), "4096");
        t.DoneToken(Tokens.Done, 0, 0, 0);
        _packets.Size = size;
        return true;
    }

    /// <summary>An RPC request: only sp_executesql (procedure id 10), as SqlClient sends parameterised commands.</summary>
    void Rpc(byte[] d, Tokens t)
    {
        int p = SkipHeaders(d);
        int nameLength = BinaryPrimitives.ReadUInt16LittleEndian(d.AsSpan(p));
        p += 2;
        string proc = "sp_executesql";
        if (nameLength == 0xFFFF)
        {
            // Any other procedure id, such as sp_prepare or sp_execute, which SQL Server serves,
            // is refused here with error 2812.
            if (BinaryPrimitives.ReadUInt16LittleEndian(d.AsSpan(p)) != 10) proc = "#" + BinaryPrimitives.ReadUInt16LittleEndian(d.AsSpan(p));
            p += 2;
        }
        else
        {
            proc = Encoding.Unicode.GetString(d, p, nameLength * 2);
            p += nameLength * 2;
        }
        p += 2; // option flags
        if (!proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
        {
            t.Error(2812, $"Could not find stored procedure '{proc}'.", 16);
            t.DoneToken(Tokens.DoneProc, Tokens.DoneError, 0, 0);
            return;
        }
        var values = new List<KeyValuePair<string, object>>();
        try
        {
            while (p < d.Length && d[p] != 0xFF && d[p] != 0x80)
            {
                string name = Encoding.Unicode.GetString(d, p + 1, d[p] * 2);
                // The status flags are skipped, so output parameters get no RETURNVALUE token back
                // as they would from SQL Server.
                p += 1 + d[p] * 2 + 1; // name, status flags
                values.Add(new(name, ReadValue(d, ref p)));
            }
        }
        catch (Exception e)
        {
            t.Error((e as SqlError)?.Number ?? 8016, e is SqlError ? e.Message : "The RPC request could not be read: " + e.Message, 16);
            t.DoneToken(Tokens.DoneProc, Tokens.DoneError, 0, 0);
            return;
        }
        // Parameters: the statement, the declaration of the parameters, then the parameters themselves.
        Execute(values[0].Value as string ?? "", values.Skip(2).ToList(), true, t);
    }

    /// <summary>One RPC parameter's TYPE_INFO and value, as the SQLite value it is bound as.</summary>
    static object ReadValue(byte[] d, ref int p)
    {
        byte type = d[p++];
        switch (type)
        {
            case 0x26: case 0x68: case 0x6D: case 0x6F: // INTN, BITN, FLTN, DATETIMEN
            {
                p++; // maximum length
                int n = d[p++];
                var v = d.AsSpan(p, n);
                p += n;
                if (n == 0) return null;
                return type switch
                {
                    0x68 => v[0] != 0 ? 1L : 0L,
                    0x6D => n == 4 ? BinaryPrimitives.ReadSingleLittleEndian(v) : BinaryPrimitives.ReadDoubleLittleEndian(v),
                    0x6F => (n == 4
                        ? new DateTime(1900, 1, 1).AddDays(BinaryPrimitives.ReadUInt16LittleEndian(v)).AddMinutes(BinaryPrimitives.ReadUInt16LittleEndian(v[2..]))
                        : new DateTime(1900, 1, 1).AddDays(BinaryPrimitives.ReadInt32LittleEndian(v)).AddMilliseconds(BinaryPrimitives.ReadUInt32LittleEndian(v[4..]) * 10 / 3.0))
                        .ToString("yyyy-MM-dd HH:mm:ss.fff"),
                    _ => n switch { 1 => v[0], 2 => BinaryPrimitives.ReadInt16LittleEndian(v), 4 => BinaryPrimitives.ReadInt32LittleEndian(v), _ => BinaryPrimitives.ReadInt64LittleEndian(v) },
                };
            }
            case 0x6A: case 0x6C: // DECIMALN, NUMERICN
            {
                byte scale = d[p + 2];
                p += 3;
                int n = d[p++];
                if (n == 0) return null;
                var magnitude = new BigInteger(d.AsSpan(p + 1, n - 1), isUnsigned: true);
                // Decimals become doubles here, so values beyond about 15 significant digits lose
                // precision, unlike SQL Server's exact decimal.
                double value = (double)magnitude / Math.Pow(10, scale) * (d[p] == 1 ? 1 : -1);
                p += n;
                return value;
            }
            case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD: // (N)VARCHAR, (N)CHAR, VARBINARY, BINARY
            {
                int max = BinaryPrimitives.ReadUInt16LittleEndian(d.AsSpan(p));
                p += 2;
                if (type != 0xA5 && type != 0xAD) p += 5; // collation
                byte[] bytes;
                if (max == 0xFFFF)
                {
                    if (BinaryPrimitives.ReadUInt64LittleEndian(d.AsSpan(p)) == ulong.MaxValue) { p += 8; return null; }
                    p += 8;
                    var all = new MemoryStream();
                    for (int n; (n = BinaryPrimitives.ReadInt32LittleEndian(d.AsSpan(p))) != 0; p += n) all.Write(d, p += 4, n);
                    p += 4;
                    bytes = all.ToArray();
                }
                else
                {
                    int n = BinaryPrimitives.ReadUInt16LittleEndian(d.AsSpan(p));
                    p += 2;
                    if (n == 0xFFFF) return null;
                    bytes = d.AsSpan(p, n).ToArray();
                    p += n;
                }
                return Decode(type, bytes);
            }
            case 0x63: case 0x23: // NTEXT, TEXT
            {
                p += 4 + 5; // maximum length, collation
                int n = BinaryPrimitives.ReadInt32LittleEndian(d.AsSpan(p));
                p += 4;
                if (n == -1) return null;
                p += n;
                return Decode(type, d.AsSpan(p - n, n).ToArray());
            }
            default:
                // Parameters of types that SQL Server accepts, such as uniqueidentifier, date,
                // time, datetime2 and datetimeoffset, are refused here with error 8016.
                throw new SqlError(8016, $"The stand-in does not take parameters of TDS type 0x{type:X2}.");
        }
    }

    static object Decode(byte type, byte[] bytes) => type switch
    {
        0xE7 or 0xEF or 0x63 => Encoding.Unicode.GetString(bytes),
        0xA5 or 0xAD => bytes,
        _ => Encoding.Latin1.GetString(bytes),
    };

    // ---- running SQL ----

    public string Db;
    public SqliteConnection Conn;
    readonly HashSet<string> _attached = new(StringComparer.OrdinalIgnoreCase);

    void Open(string name)
    {
        var conn = new SqliteConnection(Server.ConnectionString(server.PathOf(name)));
        conn.Open();
        Conn?.Dispose();
        Conn = conn;
        Db = name;
        _attached.Clear();
    }

    [GeneratedRegex(@"^(?:\s|--[^\n]*)*(use|create\s+database)\s+(\[(?:[^\]]|\]\])+\]|""[^""]+""|[\w$#@]+)\s*;?", RegexOptions.IgnoreCase)]
    private static partial Regex DatabaseStatement();

    /// <summary>
    /// Runs a batch: leading USE / CREATE DATABASE statements (after blanks and -- comments) switch / add a database file (SQLite has neither);
    /// the rest, its names translated and EXEC ('...') replaced by the literal's SQL,
    /// runs in SQLite as written. Writes the result sets, then DONE (batch) or RETURNSTATUS + DONEPROC (RPC).
    /// </summary>
    void Execute(string sql, List<KeyValuePair<string, object>> parameters, bool rpc, Tokens t)
    {
        byte done = rpc ? Tokens.DoneProc : Tokens.Done;
        try
        {
            for (Match m; (m = DatabaseStatement().Match(sql)).Success; sql = sql[m.Length..])
            {
                string name = Names.Unquote(m.Groups[2].Value), found = server.Find(name);
                if (!m.Groups[1].Value.StartsWith("use", StringComparison.OrdinalIgnoreCase))
                {
                    // CREATE DATABASE: a new empty database file.
                    if (found != null) throw new SqlError(1801, $"Database '{name}' already exists. Choose a different database name.");
                    using (var create = new SqliteConnection(Server.ConnectionString(server.PathOf(name)))) create.Open();
                    continue;
                }
                if (found == null) throw new SqlError(911, $"Database '{name}' does not exist. Make sure that the name is entered correctly.");
                string old = Db;
                Open(found);
                t.EnvChange(1, found, old);
            }
            int affected = -1;
            if (!string.IsNullOrWhiteSpace(sql))
            {
                using var cmd = Conn.CreateCommand();
                cmd.CommandText = new Names(this).Rewrite(sql, parameters.Select(kv => kv.Key).ToList());
                foreach (var (name, value) in parameters) cmd.Parameters.AddWithValue(name, value ?? DBNull.Value);
                using var reader = cmd.ExecuteReader();
                do
                {
                    if (reader.FieldCount > 0) Results.Write(reader, t, rpc ? Tokens.DoneInProc : Tokens.Done);
                } while (reader.NextResult());
                affected = reader.RecordsAffected;
            }
            if (rpc) t.ReturnStatus(0);
            t.DoneToken(done, affected >= 0 ? Tokens.DoneCount : (ushort)0, 0, Math.Max(affected, 0));
        }
        catch (Exception e)
        {
            var error = e as SqlError;
            // SQLite failures reach the client as error 50000 with SQLite's message, not with the
            // number and text SQL Server would give.
            t.Error(error?.Number ?? 50000, e is SqliteException s ? s.Message.Replace($"SQLite Error {s.SqliteErrorCode}: ", "").Trim('\'', '.') : e.Message, error?.Severity ?? 16);
            if (rpc) t.ReturnStatus(-6);
            t.DoneToken(done, Tokens.DoneError, 0, 0);
        }
    }

    /// <summary>The schema name under which SQLite knows a server database on this connection (attached on demand).</summary>
    public string Schema(string database)
    {
        if (database.Equals(Db, StringComparison.OrdinalIgnoreCase)) return "main";
        string name = server.Find(database) ?? throw new SqlError(911, $"Database '{database}' does not exist. Make sure that the name is entered correctly.");
        if (_attached.Add(name))
        {
            using var cmd = Conn.CreateCommand();
            cmd.CommandText = $"ATTACH DATABASE @path AS {Names.Quote(name)}";
            cmd.Parameters.AddWithValue("@path", server.PathOf(name));
            cmd.ExecuteNonQuery();
        }
        return Names.Quote(name);
    }

    public List<string> Databases() => server.Databases();
}
