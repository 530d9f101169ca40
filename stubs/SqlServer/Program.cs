// Stand-in for SQL Server: listens on 127.0.0.1 and speaks enough of the TDS protocol for
// System.Data.SqlClient: PRELOGIN without encryption, LOGIN7 (any login is accepted), SQL batches
// and sp_executesql RPCs. The T-SQL runs on SQLite through TSql.
// Start: SqlServer [--port N] script.sql... runs each script, then serves.
using System.Net;
using System.Net.Sockets;
using System.Text;
using SqlServer;

int port = 1433;
var scripts = new List<string>();
for (int i = 0; i < args.Length; i++)
{
    if (args[i] == "--port")
        port = int.Parse(args[++i]);
    else
        scripts.Add(args[i]);
}

var database = new TSql();
foreach (string script in scripts)
    database.Execute(File.ReadAllText(script), Session.NewVariables());
var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port);
while (true)
{
    var client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(() => new Session(client.GetStream(), database).Serve());
}

class Session(NetworkStream stream, TSql database)
{
    const int PacketSize = 4096;
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    public static Dictionary<string, object> NewVariables() => new(StringComparer.OrdinalIgnoreCase);

    public void Serve()
    {
        using (stream)
        {
            try
            {
                while (Receive(out byte type) is byte[] message)
                {
                    if (type == 0x12)
                        Send(PreLogin());
                    else if (type == 0x10)
                        Send(Login(message));
                    else if (type == 0x01)
                        Send(Run(Encoding.Unicode.GetString(message, BitConverter.ToInt32(message, 0), message.Length - BitConverter.ToInt32(message, 0)), NewVariables()));
                    else if (type == 0x03)
                        Send(Rpc(message));
                }
            }
            catch (IOException)
            {
            }
        }
    }

    /// <summary>Reads one message, which may span several packets; null when the client has gone.</summary>
    byte[] Receive(out byte type)
    {
        var message = new MemoryStream();
        var header = new byte[8];
        type = 0;
        do
        {
            if (stream.ReadAtLeast(header, 8, false) < 8)
                return null;
            var body = new byte[(header[2] << 8 | header[3]) - 8];
            if (stream.ReadAtLeast(body, body.Length, false) < body.Length)
                return null;
            message.Write(body);
        } while ((header[1] & 1) == 0);
        type = header[0];
        return message.ToArray();
    }

    /// <summary>Sends a tabular result (type 0x04) in packets of at most PacketSize bytes.</summary>
    void Send(byte[] payload)
    {
        byte id = 1;
        for (int offset = 0; offset == 0 || offset < payload.Length; offset += PacketSize - 8)
        {
            int length = Math.Min(PacketSize - 8, payload.Length - offset);
            bool last = offset + length >= payload.Length;
            stream.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, id++, 0 });
            stream.Write(payload, offset, length);
        }
    }

    // Options VERSION, ENCRYPTION (2: not supported), INSTOPT and MARS, then their data.
    static byte[] PreLogin() => new byte[]
    {
        0x00, 0, 21, 0, 6, 0x01, 0, 27, 0, 1, 0x02, 0, 28, 0, 1, 0x04, 0, 29, 0, 1, 0xFF,
        16, 0, 0, 0, 0, 0, 0x02, 0, 0,
    };

    /// <summary>
    /// Whatever database name the login asks for is reported back as current without being checked,
    /// and every session runs on the one shared SQLite database. SQL Server instead rejects a login
    /// to a database that does not exist.
    /// </summary>
    static byte[] Login(byte[] message)
    {
        string name = Encoding.Unicode.GetString(message, BitConverter.ToUInt16(message, 68), BitConverter.ToUInt16(message, 70) * 2);
        var w = new BinaryWriter(new MemoryStream());
        Token(w, 0xE3, [7, 5, .. Collation, 0]);
        Token(w, 0xE3, [1, .. BVarChar(name.Length > 0 ? name : "master"), .. BVarChar("master")]);
        Token(w, 0xAD, [1, 0x74, 0, 0, 4, .. BVarChar("SQL Server stand-in"), 16, 0, 0, 0]);
        Done(w, 0, 0);
        return ((MemoryStream)w.BaseStream).ToArray();
    }

    /// <summary>
    /// An sp_executesql call: after ALL_HEADERS, ProcID and flags come the statement, the
    /// declarations and then each @name with its value.
    /// </summary>
    byte[] Rpc(byte[] m)
    {
        int p = BitConverter.ToInt32(m, 0) + 6;
        var variables = NewVariables();
        string sql = null;
        // The declarations parameter at index 1 is skipped, and each value's type comes from its
        // own type byte. Value accepts only int, nvarchar and ntext parameters and throws on any
        // other type, whereas SQL Server takes them all.
        for (int index = 0; p < m.Length; index++)
        {
            string name = Encoding.Unicode.GetString(m, p + 1, m[p] * 2);
            p += 2 + m[p] * 2;
            object value = Value(m, ref p);
            if (index == 0)
                sql = (string)value;
            else if (index > 1)
                variables[name] = value;
        }
        return Run(sql, variables);
    }

    static object Value(byte[] m, ref int p)
    {
        byte type = m[p++];
        int length;
        switch (type)
        {
            case 0x26: // INTN
                length = m[p + 1];
                p += 2 + length;
                return length == 0 ? null : BitConverter.ToInt32(m, p - 4);
            case 0xE7: // NVARCHAR
                length = BitConverter.ToUInt16(m, p + 7);
                p += 9;
                break;
            case 0x63: // NTEXT
                length = BitConverter.ToInt32(m, p + 9);
                p += 13;
                break;
            default:
                throw new NotSupportedException($"parameter type 0x{type:X2}");
        }
        if (length == 0xFFFF || length < 0)
            return null;
        p += length;
        return Encoding.Unicode.GetString(m, p - length, length);
    }

    byte[] Run(string sql, Dictionary<string, object> variables)
    {
        var w = new BinaryWriter(new MemoryStream());
        try
        {
            foreach (Result result in database.Execute(sql, variables))
                Write(w, result);
            Done(w, 0, 0);
        }
        catch (Exception e)
        {
            // Every failure goes out as error 50000, state 1, severity 16, whatever went wrong.
            // SQL Server sends each error's own number instead.
            var error = new BinaryWriter(new MemoryStream());
            error.Write(50000);
            error.Write((byte)1);
            error.Write((byte)16);
            error.Write((ushort)e.Message.Length);
            error.Write(Encoding.Unicode.GetBytes(e.Message));
            error.Write(BVarChar("SQL Server stand-in"));
            error.Write((byte)0);
            error.Write(1);
            Token(w, 0xAA, ((MemoryStream)error.BaseStream).ToArray());
            Done(w, 2, 0);
        }
        return ((MemoryStream)w.BaseStream).ToArray();
    }

    /// <summary>
    /// COLMETADATA, then a ROW a row. A column whose values are all integers goes as INTN, all
    /// numbers as FLTN, anything else as NVARCHAR.
    /// </summary>
    static void Write(BinaryWriter w, Result result)
    {
        // Column types are inferred from the values rather than from declared types. A column with
        // no rows or only nulls goes out as NVARCHAR, and integers go out as 8-byte INTN, so
        // readers get long where SQL Server would give int.
        int[] kinds = new int[result.Columns.Length];
        foreach (object[] row in result.Rows)
            for (int i = 0; i < kinds.Length; i++)
                kinds[i] = Math.Max(kinds[i], row[i] switch { null => 0, long => 1, double => 2, _ => 3 });
        w.Write((byte)0x81);
        w.Write((ushort)kinds.Length);
        for (int i = 0; i < kinds.Length; i++)
        {
            w.Write(0);
            w.Write((ushort)1);
            if (kinds[i] == 1 || kinds[i] == 2)
                w.Write(new byte[] { (byte)(kinds[i] == 1 ? 0x26 : 0x6D), 8 });
            else
            {
                w.Write((byte)0xE7);
                w.Write((ushort)8000);
                w.Write(Collation);
            }
            w.Write(BVarChar(result.Columns[i]));
        }
        foreach (object[] row in result.Rows)
        {
            w.Write((byte)0xD1);
            for (int i = 0; i < kinds.Length; i++)
            {
                if (row[i] == null)
                    w.Write(kinds[i] == 1 || kinds[i] == 2 ? new byte[] { 0 } : new byte[] { 0xFF, 0xFF });
                else if (kinds[i] == 1)
                {
                    w.Write((byte)8);
                    w.Write(Convert.ToInt64(row[i]));
                }
                else if (kinds[i] == 2)
                {
                    w.Write((byte)8);
                    w.Write(Convert.ToDouble(row[i]));
                }
                else
                {
                    byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(row[i], System.Globalization.CultureInfo.InvariantCulture));
                    w.Write((ushort)text.Length);
                    w.Write(text);
                }
            }
        }
        Done(w, 0x11, result.Rows.Count);
    }

    static void Token(BinaryWriter w, byte token, byte[] body)
    {
        w.Write(token);
        w.Write((ushort)body.Length);
        w.Write(body);
    }

    static byte[] BVarChar(string text) => [(byte)text.Length, .. Encoding.Unicode.GetBytes(text)];

    // DONE: status (1 more, 2 error, 0x10 count valid), current command, row count.
    static void Done(BinaryWriter w, ushort status, long count)
    {
        w.Write((byte)0xFD);
        w.Write(status);
        w.Write((ushort)0xC1);
        w.Write(count);
    }
}
