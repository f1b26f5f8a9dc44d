// Stand-in for Microsoft SQL Server: a SQLite result set sent as COLMETADATA, ROW and DONE tokens, typed as SQL Server would.
using System.Globalization;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

static class Results
{
    enum Kind { Int, BigInt, Float, NVarChar, NVarCharMax, VarBinary, VarBinaryMax }

    /// <summary>Reads the whole result set, types each column from all its values, then writes it.</summary>
    public static void Write(SqliteDataReader reader, Tokens t, byte doneToken)
    {
        int n = reader.FieldCount;
        var rows = new List<object[]>();
        while (reader.Read())
        {
            var row = new object[n];
            reader.GetValues(row);
            rows.Add(row);
        }
        // Column types come from the values returned, and from the declaration only when every
        // value is NULL, so one column's type can vary between queries; SQL Server types columns
        // by the query.
        var kinds = Enumerable.Range(0, n).Select(i => KindOf(rows.Select(r => r[i]).Where(v => v is not DBNull).ToList(), Declared(reader, i))).ToArray();

        t.Byte(0x81);
        t.U16(n);
        for (int i = 0; i < n; i++)
        {
            t.I32(0); // user type
            // Every column is flagged nullable here; SQL Server reports each column's actual
            // nullability.
            t.U16(0x0001); // nullable
            switch (kinds[i])
            {
                case Kind.Int: t.Bytes([0x26, 4]); break;
                case Kind.BigInt: t.Bytes([0x26, 8]); break;
                case Kind.Float: t.Bytes([0x6D, 8]); break;
                // Text columns are always announced as nvarchar(4000) or nvarchar(max), never at
                // their declared length as SQL Server does.
                case Kind.NVarChar: t.Byte(0xE7); t.U16(8000); t.Bytes(Tokens.Collation); break;
                case Kind.NVarCharMax: t.Byte(0xE7); t.U16(0xFFFF); t.Bytes(Tokens.Collation); break;
                case Kind.VarBinary: t.Byte(0xA5); t.U16(8000); break;
                case Kind.VarBinaryMax: t.Byte(0xA5); t.U16(0xFFFF); break;
            }
            t.BVarChar(reader.GetName(i));
        }

        foreach (var row in rows)
        {
            t.Byte(0xD1);
            for (int i = 0; i < n; i++)
            {
                object v = row[i] is DBNull ? null : row[i];
                switch (kinds[i])
                {
                    case Kind.Int: if (v == null) t.Byte(0); else { t.Byte(4); t.I32((int)(long)v); } break;
                    case Kind.BigInt: if (v == null) t.Byte(0); else { t.Byte(8); t.I64((long)v); } break;
                    case Kind.Float: if (v == null) t.Byte(0); else { t.Byte(8); t.I64(BitConverter.DoubleToInt64Bits(Convert.ToDouble(v, CultureInfo.InvariantCulture))); } break;
                    case Kind.NVarChar: case Kind.VarBinary:
                        if (v == null) t.U16(0xFFFF);
                        else { var b = Bytes(v, kinds[i]); t.U16(b.Length); t.Bytes(b); }
                        break;
                    default: t.Plp(v == null ? null : Bytes(v, kinds[i])); break;
                }
            }
        }
        t.DoneToken(doneToken, Tokens.DoneMore | Tokens.DoneCount, 0xC1, rows.Count);
    }

    static Kind KindOf(List<object> values, Kind empty)
    {
        if (values.Count == 0) return empty;
        bool text = values.Any(v => v is string), blob = values.Any(v => v is byte[]), real = values.Any(v => v is double);
        if (text || (blob && values.Any(v => v is not byte[])))
            return values.Max(v => Text(v).Length) * 2 > 8000 ? Kind.NVarCharMax : Kind.NVarChar;
        if (blob) return values.Max(v => ((byte[])v).Length) > 8000 ? Kind.VarBinaryMax : Kind.VarBinary;
        if (real) return Kind.Float;
        return values.All(v => (long)v is >= int.MinValue and <= int.MaxValue) ? Kind.Int : Kind.BigInt;
    }

    /// <summary>A column without values takes the type its declaration implies (SQLite's affinity rules).</summary>
    static Kind Declared(SqliteDataReader reader, int i)
    {
        string type;
        try { type = reader.GetDataTypeName(i).ToUpperInvariant(); }
        catch (Exception) { return Kind.NVarChar; }
        if (type.Contains("INT")) return Kind.Int;
        if (type.Contains("CHAR") || type.Contains("CLOB") || type.Contains("TEXT")) return Kind.NVarChar;
        if (type.Contains("REAL") || type.Contains("FLOA") || type.Contains("DOUB")) return Kind.Float;
        return Kind.NVarChar;
    }

    static string Text(object v) => v switch
    {
        string s => s,
        byte[] b => Convert.ToHexString(b),
        double d => d.ToString("R", CultureInfo.InvariantCulture),
        _ => Convert.ToString(v, CultureInfo.InvariantCulture),
    };

    static byte[] Bytes(object v, Kind kind) =>
        kind is Kind.VarBinary or Kind.VarBinaryMax ? (byte[])v : Encoding.Unicode.GetBytes(Text(v));
}
