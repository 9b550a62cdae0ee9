// Stand-in for SQL Server, for this repository's tests and example only: it is not SQL Server and
// not a general TDS server. It listens on 127.0.0.1, speaks TDS 7.4 without encryption to
// Microsoft.Data.SqlClient and accepts any SQL login. Every statement is handed to a SQLite file
// through Microsoft.Data.Sqlite, which does the real work, after the few T-SQL forms that this
// project sends are rewritten (TSql.Rewrite). Dates, times and Guids are kept as text, each in one
// form, so that comparisons answer as SQL Server's would.
using System.Buffers.Binary;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

public sealed class TdsServer : IDisposable
{
    private readonly TcpListener listener;
    private readonly string connectionString;

    public TdsServer(int port, string databaseFile)
    {
        listener = new TcpListener(IPAddress.Loopback, port);
        connectionString = new SqliteConnectionStringBuilder { DataSource = databaseFile, Pooling = false }.ToString();
    }

    public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

    public void Start()
    {
        listener.Start();
        Task.Run(async () =>
        {
            while (true)
            {
                TcpClient client;
                try { client = await listener.AcceptTcpClientAsync(); }
                catch (Exception) { return; } // stopped
                _ = Task.Run(() => Serve(client));
            }
        });
    }

    public void Dispose() => listener.Stop();

    private void Serve(TcpClient client)
    {
        using (client)
        using (var db = new SqliteConnection(connectionString))
        {
            db.Open();
            try { new Session(client.GetStream(), db).Run(); }
            catch (IOException) { } // the client went away
        }
    }
}

/// <summary>One client connection: reads its messages and answers each.</summary>
internal sealed class Session(Stream stream, SqliteConnection db)
{
    private const byte Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
    private const ushort More = 0x01, Error = 0x02, Count = 0x10;
    private int packetSize = 4096;

    public void Run()
    {
        while (ReadMessage() is (byte type, byte[] body))
        {
            switch (type)
            {
                case 0x12: Send(Prelogin()); break;
                case 0x10:
                    packetSize = Math.Max(512, BinaryPrimitives.ReadInt32LittleEndian(body.AsSpan(8)));
                    Send(Login());
                    break;
                case 0x01:
                    int headers = BinaryPrimitives.ReadInt32LittleEndian(body);
                    Send(Execute(() => (Encoding.Unicode.GetString(body, headers, body.Length - headers), new()), Done));
                    break;
                case 0x03: Send(Execute(() => ReadRpc(body), DoneInProc)); break;
                // Here an attention (cancel) message or any other unlisted type ends the session
                // with an IOException, which Serve swallows; SQL Server answers an attention with
                // a DONE that carries the attention flag.
                default: throw new IOException($"TDS message type {type} is not served");
            }
        }
    }

    private (byte, byte[])? ReadMessage()
    {
        var body = new MemoryStream();
        var header = new byte[8];
        do
        {
            if (stream.ReadAtLeast(header, 8, throwOnEndOfStream: false) < 8) return null;
            var payload = new byte[BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2)) - 8];
            stream.ReadExactly(payload);
            body.Write(payload);
        } while ((header[1] & 1) == 0); // end of message
        return (header[0], body.ToArray());
    }

    /// <summary>Sends a reply as tabular-result packets of the negotiated size.</summary>
    private void Send(byte[] data)
    {
        int offset = 0;
        byte id = 1;
        do
        {
            int length = Math.Min(packetSize - 8, data.Length - offset);
            var packet = new byte[length + 8];
            packet[0] = 0x04;
            packet[1] = (byte)(offset + length == data.Length ? 1 : 0);
            BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(2), (ushort)packet.Length);
            packet[6] = id++;
            data.AsSpan(offset, length).CopyTo(packet.AsSpan(8));
            stream.Write(packet);
            offset += length;
        } while (offset < data.Length);
    }

    private static byte[] Prelogin()
    {
        // VERSION 16.0.1000, ENCRYPTION not supported, INSTOPT, MARS off.
        byte[] options = [0, 1, 2, 4];
        byte[][] values = [[16, 0, 0x03, 0xE8, 0, 0], [2], [0], [0]];
        var reply = new MemoryStream();
        int offset = options.Length * 5 + 1;
        for (int i = 0; i < options.Length; i++)
        {
            reply.Write([options[i], (byte)(offset >> 8), (byte)offset, 0, (byte)values[i].Length]);
            offset += values[i].Length;
        }
        reply.WriteByte(0xFF);
        foreach (var value in values) reply.Write(value);
        return reply.ToArray();
    }

    private byte[] Login()
    {
        var t = new Tokens();
        // The reply always names master and never reads the database that the login asks for, and
        // every statement goes to the one SQLite file; SQL Server switches to the requested
        // database.
        t.EnvChange(1, "master", "master");
        t.EnvChangeCollation();
        t.LoginAck();
        t.EnvChange(4, packetSize.ToString(CultureInfo.InvariantCulture), "4096");
        t.Done(Done, 0, 0, 0);
        return t.ToArray();
    }

    /// <summary>An sp_executesql call: the statement, its declarations, then the parameters.</summary>
    private static (string, Dictionary<string, object?>) ReadRpc(byte[] body)
    {
        var r = new Reader(body, BinaryPrimitives.ReadInt32LittleEndian(body));
        ushort nameLength = r.U16();
        // The procedure's name or id is read and dropped, so every RPC runs as sp_executesql, and
        // its second parameter, the declarations, is skipped; SQL Server runs the procedure that
        // the request names and checks the declared types.
        if (nameLength == 0xFFFF) r.U16(); else r.Utf16(nameLength);
        r.U16(); // option flags
        var parameters = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
        string sql = "";
        for (int index = 0; r.More; index++)
        {
            string name = r.Utf16(r.U8());
            r.U8(); // status
            object? value = r.Value();
            if (index == 0) sql = (string)value!;
            else if (index > 1) parameters[name] = value;
        }
        return (sql, parameters);
    }

    private byte[] Execute(Func<(string Sql, Dictionary<string, object?> Parameters)> request, byte done)
    {
        var t = new Tokens();
        ushort status = 0;
        try
        {
            var (sql, parameters) = request();
            using var command = db.CreateCommand();
            command.CommandText = TSql.Rewrite(sql);
            // Names bind without regard to case, as on SQL Server.
            foreach (Match name in Regex.Matches(command.CommandText, @"@\w+"))
                if (!command.Parameters.Contains(name.Value) && parameters.TryGetValue(name.Value, out var value))
                    command.Parameters.AddWithValue(name.Value, value ?? DBNull.Value);
            using var reader = command.ExecuteReader();
            do
            {
                if (reader.FieldCount > 0) t.ResultSet(reader, done);
            } while (reader.NextResult());
            int affected = reader.RecordsAffected;
            t.Done(done, (ushort)((done == DoneInProc ? More : 0) | (affected >= 0 ? Count : 0)), 0xC3, Math.Max(affected, 0));
            if (done == DoneInProc) t.ReturnStatus(0);
        }
        catch (Exception ex)
        {
            t = new Tokens();
            t.Error(ex);
            status = Error;
            if (done == Done) t.Done(Done, Error, 0, 0);
        }
        if (done == DoneInProc) t.Done(DoneProc, status, 0, 0);
        return t.ToArray();
    }
}

/// <summary>Rewrites the T-SQL forms that this project's SQL and sql/sqlserver/update.sql use.</summary>
internal static class TSql
{
    private const RegexOptions Options = RegexOptions.IgnoreCase;
    private const string Now = "(strftime('%Y-%m-%d %H:%M:%f', 'now', 'localtime'))";

    public static string Rewrite(string sql)
    {
        // SQLite takes explicit Ids into an INTEGER PRIMARY KEY without a switch.
        sql = Regex.Replace(sql, @"\bSET\s+IDENTITY_INSERT\s+\w+\s+(ON|OFF)\b", "", Options);
        if (Regex.IsMatch(sql, @"\bOUTPUT\s+INSERTED\.\*", Options))
        {
            string table = Regex.Match(sql, @"\bINSERT\s+INTO\s+(\w+)", Options).Groups[1].Value;
            sql = Regex.Replace(sql, @"\bOUTPUT\s+INSERTED\.\*", "", Options).TrimEnd().TrimEnd(';')
                + $"; SELECT * FROM {table} WHERE rowid = last_insert_rowid()";
        }
        // Only DATEADD with MINUTE is rewritten here; other dateparts reach SQLite unchanged,
        // whereas SQL Server accepts them.
        sql = Regex.Replace(sql, @"\bDATEADD\(\s*MINUTE\s*,\s*([^,]+?)\s*,\s*(\w+\(\)|[@\w.]+)\s*\)", "strftime('%Y-%m-%d %H:%M:%f', $2, ($1) || ' minutes')", Options);
        sql = Regex.Replace(sql, @"\bGETDATE\(\)", Now, Options);
        sql = Regex.Replace(sql, @"\bCAST\(\s*([@\w.]+)\s+AS\s+TIME\s*\)", "time($1)", Options);
        sql = Regex.Replace(sql, @"\bINT\s+IDENTITY\s*\(\s*1\s*,\s*1\s*\)\s+PRIMARY\s+KEY\b", "INTEGER PRIMARY KEY AUTOINCREMENT", Options);
        sql = Regex.Replace(sql, @"\bNVARCHAR\s*\(\s*MAX\s*\)", "NVARCHAR", Options);
        // SQL Server compares identifiers without regard to case.
        return Regex.Replace(sql, @"\bUNIQUEIDENTIFIER\b", "UNIQUEIDENTIFIER COLLATE NOCASE", Options);
    }

    private static readonly DateTime Epoch = new(1900, 1, 1);

    public static string DateText(DateTime value) => value.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);

    public static DateTime FromDateTime(ReadOnlySpan<byte> b) =>
        Epoch.AddDays(BinaryPrimitives.ReadInt32LittleEndian(b)).AddTicks((long)Math.Round(BinaryPrimitives.ReadUInt32LittleEndian(b[4..]) * 1e7 / 300));

    public static (int Days, uint Time) ToDateTime(DateTime value) =>
        ((value.Date - Epoch).Days, (uint)Math.Min(25919999, Math.Round(value.TimeOfDay.Ticks * 300 / 1e7)));
}

/// <summary>Reads a request's parameters.</summary>
internal sealed class Reader(byte[] data, int position)
{
    public bool More => position < data.Length;
    public byte U8() => data[position++];
    public ushort U16() => BinaryPrimitives.ReadUInt16LittleEndian(Bytes(2));
    public ReadOnlySpan<byte> Bytes(int count) { position += count; return data.AsSpan(position - count, count); }
    public string Utf16(int chars) => Encoding.Unicode.GetString(Bytes(chars * 2));

    /// <summary>A parameter's type and value, as the text, integer or real that SQLite keeps.</summary>
    public object? Value()
    {
        byte type = U8();
        switch (type)
        {
            case 0x26 or 0x68 or 0x6D or 0x24 or 0x6F: // INTN, BITN, FLTN, GUIDN, DATETIMN
            {
                U8();
                int length = U8();
                if (length == 0) return null;
                var b = Bytes(length);
                return type switch
                {
                    0x26 => (object)(length switch { 1 => b[0], 2 => BinaryPrimitives.ReadInt16LittleEndian(b), 4 => BinaryPrimitives.ReadInt32LittleEndian(b), _ => BinaryPrimitives.ReadInt64LittleEndian(b) }),
                    0x68 => b[0] != 0 ? 1L : 0L,
                    0x6D => length == 4 ? BinaryPrimitives.ReadSingleLittleEndian(b) : BinaryPrimitives.ReadDoubleLittleEndian(b),
                    0x24 => new Guid(b).ToString(),
                    _ => TSql.DateText(TSql.FromDateTime(b)),
                };
            }
            case 0x29: // TIMEN
            {
                int scale = U8(), length = U8();
                if (length == 0) return null;
                long units = 0;
                foreach (byte b in Bytes(length).ToArray().Reverse()) units = units << 8 | b;
                return TimeSpan.FromTicks(units * (long)Math.Pow(10, 7 - scale)).ToString();
            }
            case 0xE7 or 0xEF: // NVARCHAR, NCHAR
            {
                ushort max = U16();
                Bytes(5); // collation
                if (max != 0xFFFF)
                {
                    ushort length = U16();
                    return length == 0xFFFF ? null : Encoding.Unicode.GetString(Bytes(length));
                }
                // NVARCHAR(MAX): a total length, then chunks up to an empty one.
                if (BinaryPrimitives.ReadUInt64LittleEndian(Bytes(8)) == ulong.MaxValue) return null;
                var text = new MemoryStream();
                for (int chunk; (chunk = BinaryPrimitives.ReadInt32LittleEndian(Bytes(4))) > 0;) text.Write(Bytes(chunk));
                return Encoding.Unicode.GetString(text.ToArray());
            }
            default: throw new NotSupportedException($"Parameter type 0x{type:X2} is not served.");
        }
    }
}

/// <summary>Writes the tokens of a reply.</summary>
internal sealed class Tokens
{
    private enum Kind { Int, BigInt, Bit, Float, Guid, DateTime, Time, NVarChar }

    private static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x00, 0x34]; // SQL_Latin1_General_CP1_CI_AS
    private readonly MemoryStream data = new();
    private readonly BinaryWriter w;

    public Tokens() => w = new BinaryWriter(data);

    public byte[] ToArray() => data.ToArray();

    private void BVarchar(string s) { w.Write((byte)s.Length); w.Write(Encoding.Unicode.GetBytes(s)); }

    public void EnvChange(byte type, string newValue, string oldValue)
    {
        w.Write((byte)0xE3);
        w.Write((ushort)(3 + 2 * (newValue.Length + oldValue.Length)));
        w.Write(type);
        BVarchar(newValue);
        BVarchar(oldValue);
    }

    public void EnvChangeCollation()
    {
        w.Write((byte)0xE3);
        w.Write((ushort)8);
        w.Write([7, 5, .. Collation, 0]);
    }

    public void LoginAck()
    {
        const string name = "SQL Server stand-in";
        w.Write((byte)0xAD);
        w.Write((ushort)(10 + 2 * name.Length));
        w.Write([1, 0x74, 0, 0, 4]); // T-SQL, TDS 7.4
        BVarchar(name);
        w.Write([16, 0, 0x03, 0xE8]);
    }

    public void Done(byte token, ushort status, ushort command, long count)
    {
        w.Write(token);
        w.Write(status);
        w.Write(command);
        w.Write(count);
    }

    public void ReturnStatus(int value) { w.Write((byte)0x79); w.Write(value); }

    public void Error(Exception ex)
    {
        // The one error the project reads by its words is SQL Server's for a missing column.
        var column = Regex.Match(ex.Message, @"no such column: (?:\w+\.)?(\w+)|has no column named (\w+)");
        string message = column.Success ? $"Invalid column name '{column.Groups[1].Value}{column.Groups[2].Value}'." : ex.Message;
        const string server = "standin";
        w.Write((byte)0xAA);
        w.Write((ushort)(4 + 1 + 1 + 2 + 2 * message.Length + 1 + 2 * server.Length + 1 + 4));
        w.Write(column.Success ? 207 : 50000);
        w.Write((byte)1);
        w.Write((byte)16);
        w.Write((ushort)message.Length);
        w.Write(Encoding.Unicode.GetBytes(message));
        BVarchar(server);
        BVarchar("");
        w.Write(1);
    }

    /// <summary>Column metadata from the declared column types, then the rows and their count.</summary>
    public void ResultSet(SqliteDataReader reader, byte done)
    {
        var kinds = new Kind[reader.FieldCount];
        for (int i = 0; i < kinds.Length; i++)
            kinds[i] = reader.GetDataTypeName(i).ToUpperInvariant() switch
            {
                "INT" or "INTEGER" => Kind.Int,
                "BIGINT" => Kind.BigInt,
                "BIT" => Kind.Bit,
                "REAL" or "FLOAT" => Kind.Float,
                "UNIQUEIDENTIFIER" => Kind.Guid,
                "DATETIME" => Kind.DateTime,
                "TIME" => Kind.Time,
                _ => Kind.NVarChar,
            };
        var rows = new List<object?[]>();
        while (reader.Read())
        {
            var row = new object?[kinds.Length];
            for (int i = 0; i < row.Length; i++) row[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
            rows.Add(row);
        }
        for (int i = 0; i < kinds.Length; i++)
            if (kinds[i] == Kind.Int && rows.Any(row => row[i] is long n && (n > int.MaxValue || n < int.MinValue))) kinds[i] = Kind.BigInt;

        w.Write((byte)0x81);
        w.Write((ushort)kinds.Length);
        for (int i = 0; i < kinds.Length; i++)
        {
            w.Write(0u); // user type
            // Every column is described as nullable whatever the table declares; SQL Server
            // reports each column's real nullability.
            w.Write((ushort)1); // nullable
            w.Write(kinds[i] switch
            {
                Kind.Int => [0x26, 4],
                Kind.BigInt => [0x26, 8],
                Kind.Bit => [0x68, 1],
                Kind.Float => [0x6D, 8],
                Kind.Guid => [0x24, 16],
                Kind.DateTime => [0x6F, 8],
                Kind.Time => [0x29, 7],
                _ => [0xE7, 0x40, 0x1F, .. Collation], // NVARCHAR(4000)
            });
            BVarchar(reader.GetName(i));
        }
        foreach (var row in rows)
        {
            w.Write((byte)0xD1);
            for (int i = 0; i < row.Length; i++) Value(kinds[i], row[i]);
        }
        Done(done, 0x01 | 0x10, 0xC1, rows.Count);
    }

    private void Value(Kind kind, object? value)
    {
        var c = CultureInfo.InvariantCulture;
        if (value == null)
        {
            if (kind == Kind.NVarChar) w.Write((ushort)0xFFFF); else w.Write((byte)0);
            return;
        }
        switch (kind)
        {
            case Kind.Int: w.Write((byte)4); w.Write(Convert.ToInt32(value, c)); break;
            case Kind.BigInt: w.Write((byte)8); w.Write(Convert.ToInt64(value, c)); break;
            case Kind.Bit: w.Write((byte)1); w.Write(Convert.ToInt64(value, c) != 0); break;
            case Kind.Float: w.Write((byte)8); w.Write(Convert.ToDouble(value, c)); break;
            case Kind.Guid: w.Write((byte)16); w.Write(Guid.Parse((string)value).ToByteArray()); break;
            case Kind.DateTime:
                var (days, time) = TSql.ToDateTime(DateTime.Parse((string)value, c));
                w.Write((byte)8); w.Write(days); w.Write(time);
                break;
            case Kind.Time:
                w.Write((byte)5);
                w.Write(BitConverter.GetBytes(TimeSpan.Parse((string)value, c).Ticks), 0, 5);
                break;
            default:
                var text = Encoding.Unicode.GetBytes(Convert.ToString(value, c)!);
                w.Write((ushort)text.Length);
                w.Write(text);
                break;
        }
    }
}
