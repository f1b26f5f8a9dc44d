// Stand-in for Microsoft SQL Server: TDS packets and the response tokens (MS-TDS 7.4) it sends.
using System.Buffers.Binary;
using System.Text;

namespace SqlServerStandIn;

/// <summary>A server error that reaches the client as an ERROR token (SqlException).</summary>
sealed class SqlError(int number, string message, byte severity = 16) : Exception(message)
{
    public int Number = number;
    public byte Severity = severity;
}

/// <summary>Reads client messages (one or more packets) and writes a response split into packets.</summary>
sealed class Packets(Stream stream)
{
    public int Size = 4096;
    byte _id;

    /// <summary>The message's type, the first packet's status and the whole payload; null at end of stream.</summary>
    public (byte Type, byte Status, byte[] Data)? Read()
    {
        var data = new MemoryStream();
        byte type = 0, status = 0;
        var header = new byte[8];
        for (bool first = true; ; first = false)
        {
            if (!Fill(header)) return null;
            var body = new byte[BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2)) - 8];
            if (!Fill(body)) return null;
            data.Write(body);
            if (first) { type = header[0]; status = header[1]; }
            if ((header[1] & 1) != 0) return (type, status, data.ToArray());
        }
    }

    bool Fill(byte[] buffer)
    {
        for (int n = 0; n < buffer.Length;)
        {
            int r = stream.Read(buffer, n, buffer.Length - n);
            if (r == 0) return false;
            n += r;
        }
        return true;
    }

    /// <summary>Sends a tabular response (type 4), in packets of the agreed size.</summary>
    public void Write(byte[] payload)
    {
        int chunk = Size - 8, offset = 0;
        var output = new MemoryStream();
        do
        {
            int n = Math.Min(chunk, payload.Length - offset);
            bool last = offset + n == payload.Length;
            output.Write([4, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 51, ++_id, 0]);
            output.Write(payload, offset, n);
            offset += n;
        } while (offset < payload.Length);
        stream.Write(output.ToArray());
        stream.Flush();
    }
}

/// <summary>Builds the token stream of one response.</summary>
sealed class Tokens
{
    public const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;
    public const byte Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
    /// <summary>SQL_Latin1_General_CP1_CI_AS.</summary>
    public static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x00, 0x34];

    public readonly MemoryStream Out = new();

    public void Byte(byte b) => Out.WriteByte(b);
    public void U16(int v) { Span<byte> b = stackalloc byte[2]; BinaryPrimitives.WriteUInt16LittleEndian(b, (ushort)v); Out.Write(b); }
    public void I32(int v) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteInt32LittleEndian(b, v); Out.Write(b); }
    public void I64(long v) { Span<byte> b = stackalloc byte[8]; BinaryPrimitives.WriteInt64LittleEndian(b, v); Out.Write(b); }
    public void Bytes(byte[] b) => Out.Write(b);
    public void BVarChar(string s) { Byte((byte)s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
    public void UsVarChar(string s) { U16(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

    /// <summary>A token whose body starts with its 2-byte length.</summary>
    public void WithLength(byte token, Action<Tokens> body)
    {
        var inner = new Tokens();
        body(inner);
        Byte(token);
        U16((int)inner.Out.Length);
        inner.Out.WriteTo(Out);
    }

    public void EnvChange(byte type, string newValue, string oldValue) =>
        WithLength(0xE3, t => { t.Byte(type); t.BVarChar(newValue); t.BVarChar(oldValue); });

    public void EnvCollation() =>
        WithLength(0xE3, t => { t.Byte(7); t.Byte((byte)Collation.Length); t.Bytes(Collation); t.Byte(0); });

    public void LoginAck() => WithLength(0xAD, t =>
    {
        t.Byte(1);
        t.Bytes([0x74, 0x00, 0x00, 0x04]); // TDS 7.4
        t.BVarChar("Microsoft SQL Server");
        t.Bytes([16, 0, 0x10, 0x00]);
    });

    public void Error(int number, string message, byte severity) => WithLength(0xAA, t =>
    {
        t.I32(number);
        t.Byte(1);
        t.Byte(severity);
        t.UsVarChar(message.Length > 4000 ? message[..4000] : message);
        t.BVarChar("SqlServerStandIn");
        t.BVarChar("");
        t.I32(1);
    });

    public void DoneToken(byte token, ushort status, ushort curCmd, long rowCount)
    {
        Byte(token);
        U16(status);
        U16(curCmd);
        I64(rowCount);
    }

    public void ReturnStatus(int value) { Byte(0x79); I32(value); }

    /// <summary>A varchar(max)/varbinary(max) value: total length, one chunk, terminator.</summary>
    public void Plp(byte[] value)
    {
        if (value == null) { I64(-1); return; }
        I64(value.Length);
        if (value.Length > 0) { I32(value.Length); Bytes(value); }
        I32(0);
    }
}
