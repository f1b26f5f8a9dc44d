// Stand-in for Microsoft SQL Server: translates SQL Server names into SQLite ones (outside literals and comments).
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn;

/// <summary>
/// [Db].[dbo].[T](.[C]) and Db..T become the attached database Db (main for the current one), dbo.T becomes T,
/// sys.databases and INFORMATION_SCHEMA.TABLES become subqueries over the data folder and sqlite_master,
/// @parameters take the spelling of the bound parameter, EXEC ('...') becomes the literal's SQL, translated the same way.
/// Everything else is copied as written.
/// </summary>
sealed partial class Names(Session session)
{
    public static string Quote(string name) => "[" + name.Replace("]", "]]") + "]";

    public static string Unquote(string part) =>
        part.StartsWith('[') ? part[1..^1].Replace("]]", "]") : part.StartsWith('"') ? part[1..^1].Replace("\"\"", "\"") : part;

    static string Literal(string s) => "'" + s.Replace("'", "''") + "'";
    static bool Eq(string a, string b) => a.Equals(b, StringComparison.OrdinalIgnoreCase);
    static bool IsWordStart(char c) => char.IsLetter(c) || c == '_' || c == '#';
    static bool IsWord(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '#' || c == '$' || c == '@';

    [GeneratedRegex(@"\Gexec(?:ute)?\s*\(\s*'((?:[^']|'')*)'\s*\)", RegexOptions.IgnoreCase)]
    private static partial Regex ExecLiteral();

    public string Rewrite(string sql, List<string> parameters)
    {
        var sb = new StringBuilder();
        int i = 0, n = sql.Length;
        while (i < n)
        {
            char c = sql[i];
            char next = i + 1 < n ? sql[i + 1] : '\0';
            int j;
            if (c == '\'')
                j = Closing(sql, i, '\'');
            else if (c == '-' && next == '-')
                j = sql.IndexOf('\n', i) is var e && e >= 0 ? e : n;
            else if (c == '/' && next == '*')
                j = sql.IndexOf("*/", i + 2) is var e && e >= 0 ? e + 2 : n;
            else if (char.IsDigit(c))
            {
                j = i;
                while (j < n && (char.IsLetterOrDigit(sql[j]) || sql[j] == '.')) j++;
            }
            else if (c == '@')
            {
                j = i + 1;
                while (j < n && IsWord(sql[j])) j++;
                string name = sql[i..j];
                sb.Append(parameters.FirstOrDefault(p => Eq(p, name)) ?? name);
                i = j;
                continue;
            }
            else if (ExecLiteral().Match(sql, i) is { Success: true } exec)
            {
                // The literal's SQL is put inline in the current statement, so the outer batch's
                // @parameters reach it, unlike SQL Server, where EXEC of a string runs in a scope
                // of its own.
                sb.Append(Rewrite(exec.Groups[1].Value.Replace("''", "'"), parameters));
                i += exec.Length;
                continue;
            }
            else if (c == '[' || c == '"' || IsWordStart(c))
            {
                i = Name(sql, i, sb);
                continue;
            }
            else
                j = i + 1;
            sb.Append(sql, i, j - i);
            i = j;
        }
        return sb.ToString();
    }

    /// <summary>The index after a quoted literal or identifier starting at i (a doubled closing character escapes it).</summary>
    static int Closing(string sql, int i, char close)
    {
        for (int j = i + 1; j < sql.Length; j++)
            if (sql[j] == close)
            {
                if (j + 1 < sql.Length && sql[j + 1] == close) j++;
                else return j + 1;
            }
        return sql.Length;
    }

    static int Part(string sql, int i)
    {
        if (sql[i] == '[') return Closing(sql, i, ']');
        if (sql[i] == '"') return Closing(sql, i, '"');
        int j = i;
        while (j < sql.Length && IsWord(sql[j])) j++;
        return j;
    }

    static bool IsPartStart(string sql, int i) => i < sql.Length && (sql[i] == '[' || sql[i] == '"' || IsWordStart(sql[i]));

    /// <summary>Reads a dotted name starting at i, appends its translation, returns the index after it.</summary>
    int Name(string sql, int i, StringBuilder sb)
    {
        var raw = new List<string>();
        int j = Part(sql, i);
        raw.Add(sql[i..j]);
        while (j < sql.Length && sql[j] == '.')
        {
            if (IsPartStart(sql, j + 1)) { int k = Part(sql, j + 1); raw.Add(sql[(j + 1)..k]); j = k; }
            else if (j + 1 < sql.Length && sql[j + 1] == '.' && IsPartStart(sql, j + 2)) { raw.Add(""); j++; }
            else break;
        }
        // N'text': SQL Server's Unicode literal prefix; SQLite strings are Unicode already.
        if (raw.Count == 1 && Eq(raw[0], "N") && j < sql.Length && sql[j] == '\'')
            return j;
        var v = raw.Select(Unquote).ToList();
        int count = v.Count;
        string Rest(int from) => string.Join(".", raw.Skip(from));
        if (count is 2 or 3 && Eq(v[count - 2], "sys") && Eq(v[count - 1], "databases"))
            sb.Append(SysDatabases());
        else if (count is 2 or 3 && Eq(v[count - 2], "INFORMATION_SCHEMA") && Eq(v[count - 1], "TABLES"))
            sb.Append(InformationSchemaTables(count == 3 ? v[0] : session.Db));
        else if (count >= 3 && (Eq(v[1], "dbo") || v[1] == ""))
            sb.Append(session.Schema(v[0])).Append('.').Append(Rest(2));
        else if (count >= 2 && Eq(v[0], "dbo"))
            sb.Append(Rest(1));
        else
            sb.Append(Rest(0));
        return j;
    }

    /// <summary>
    /// Only name and database_id come back, with ids counted from 1 in list order; SQL Server's
    /// sys.databases has many more columns, and the ids it assigns do not follow this order.
    /// </summary>
    string SysDatabases() =>
        "(" + string.Join(" UNION ALL ", session.Databases().Select((name, k) => $"SELECT {Literal(name)} COLLATE NOCASE AS name, {k + 1} AS database_id")) + ")";

    string InformationSchemaTables(string database)
    {
        string schema = session.Schema(database);
        string catalog = database.Equals(session.Db, StringComparison.OrdinalIgnoreCase) ? session.Db : Unquote(schema);
        // TABLE_SCHEMA is always 'dbo' here, unlike SQL Server, which gives each table's own
        // schema.
        return $"(SELECT {Literal(catalog)} COLLATE NOCASE AS TABLE_CATALOG, 'dbo' COLLATE NOCASE AS TABLE_SCHEMA, name COLLATE NOCASE AS TABLE_NAME, " +
               $"CASE type WHEN 'view' THEN 'VIEW' ELSE 'BASE TABLE' END AS TABLE_TYPE FROM {schema}.sqlite_master " +
               "WHERE type IN ('table', 'view') AND name NOT LIKE 'sqlite!_%' ESCAPE '!')";
    }
}
