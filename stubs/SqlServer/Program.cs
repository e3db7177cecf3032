// SQL Server stand-in. SQL Server can't be had here, so this small server speaks the part of TDS 7.4 that
// Mono's System.Data.SqlClient uses in src/Service1.asmx.cs, and does the work on PostgreSQL through Npgsql.
// A stored procedure called by RPC runs as the PostgreSQL function of the same name (group number ";1" and
// "dbo." dropped), its parameters passed by name; a parameter sent as null is left out, so that the
// function's default applies. The one rule that tells the two kinds of procedure apart, as in db/:
// a function that RETURNS TABLE (or SETOF) gives its rows as one result set; one that RETURNS integer gives
// its value as the return status; any other just runs. sp_executesql runs its SQL text on PostgreSQL, with the
// table hint WITH (NOLOCK) dropped. Column names go back in upper case, as the service reads them. A session
// keeps no state, so the reset flag of a pooled connection's packets needs nothing.
// Settings (environment): RENRORA_TDS_PORT (1433) and RENRORA_PG (the Npgsql connection string).
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;

// Listens on the loopback address only and serves each connection on its own task, answering one
// request message at a time with reply tokens gathered in memory. Unlike SQL Server, it checks no
// login, and each procedure call or sp_executesql opens its own PostgreSQL connection for that
// request alone.
Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
var db = NpgsqlDataSource.Create(Environment.GetEnvironmentVariable("RENRORA_PG")
    ?? "Host=127.0.0.1;Port=5433;Username=postgres;Database=renrora");
var listener = new TcpListener(IPAddress.Loopback, int.Parse(Environment.GetEnvironmentVariable("RENRORA_TDS_PORT") ?? "1433"));
listener.Start();
while (true)
{
    var client = listener.AcceptTcpClient();
    _ = Task.Run(() => { using (client) new Session(client.GetStream(), db).Run(); });
}

class Session(Stream stream, NpgsqlDataSource db)
{
    // Turkish_CI_AS: LCID 0x041F, so varchar comes and goes in code page 1254
    static readonly byte[] Collation = { 0x1F, 0x04, 0xD0, 0x00, 0x00 };
    static readonly Encoding Varchar = Encoding.GetEncoding(1254);
    readonly MemoryStream reply = new();
    byte[] request;
    int position;

    public void Run()
    {
        try
        {
            for (int type; (type = Read()) >= 0; Send())
            {
                try
                {
                    if (type == 0x12) PreLoginAck();
                    else if (type == 0x10) LoginAck();
                    else if (type == 0x03) Rpc();
                    else if (type == 0x06) Done(0xFD, 0x20, 0);
                    else throw new NotSupportedException("TDS packet type " + type);
                }
                catch (Exception ex) when (ex is not IOException)
                {
                    reply.SetLength(0);
                    // Whatever failed, the error token carries the same fixed number, state and
                    // class, while SQL Server's error numbers differ by the kind of failure.
                    Error(ex is PostgresException pg ? pg.MessageText : ex.Message);
                    Done(0xFE, 0x02, 0);
                }
            }
        }
        catch (IOException) { }
    }

    int Read()
    {
        var msg = new MemoryStream();
        var h = new byte[8];
        do
        {
            if (stream.ReadAtLeast(h, 8, false) < 8) return -1;
            var body = new byte[(h[2] << 8 | h[3]) - 8];
            stream.ReadExactly(body);
            msg.Write(body);
        } while ((h[1] & 1) == 0);
        request = msg.ToArray();
        return h[0];
    }

    void Send()
    {
        var data = reply.ToArray();
        reply.SetLength(0);
        byte id = 1;
        for (int off = 0, n; off < data.Length; off += n)
        {
            n = Math.Min(4088, data.Length - off);
            stream.Write([4, (byte)(off + n == data.Length ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 51, id++, 0]);
            stream.Write(data, off, n);
        }
    }

    void PreLoginAck()
    {
        // VERSION 16.0, ENCRYPTION not supported, INSTOPT 0, MARS off
        reply.Write([0, 0, 21, 0, 6, 1, 0, 27, 0, 1, 2, 0, 28, 0, 1, 4, 0, 29, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 2, 0, 0]);
    }

    /// <summary>
    /// Any login is accepted: the user name and password in the login packet are never read, where
    /// SQL Server refuses a wrong one.
    /// </summary>
    void LoginAck()
    {
        string database = Encoding.Unicode.GetString(request, U16(68), U16(70) * 2);
        EnvChange(1, BVarchar(database), BVarchar("master"));
        EnvChange(7, [5, .. Collation], [0]);
        var ack = new MemoryStream();
        ack.Write([1, 0x74, 0, 0, 4]);
        ack.Write(BVarchar("Microsoft SQL Server"));
        ack.Write([16, 0, 0, 0]);
        Token(0xAD, ack.ToArray());
        Done(0xFD, 0, 0);
    }

    void Rpc()
    {
        position = BitConverter.ToInt32(request, 0);
        int nameLength = U16(position); position += 2;
        string name;
        if (nameLength == 0xFFFF)
        {
            // Of the procedure ids SQL Server takes in place of a name, only sp_executesql's is
            // known here; any other fails.
            name = U16(position) == 10 ? "sp_executesql" : throw new NotSupportedException("procedure id " + U16(position));
            position += 2;
        }
        else
        {
            name = Encoding.Unicode.GetString(request, position, nameLength * 2);
            position += nameLength * 2;
        }
        position += 2;
        var args = new List<(string Name, object Value)>();
        while (position < request.Length)
        {
            string argName = Encoding.Unicode.GetString(request, position + 1, request[position] * 2).TrimStart('@');
            position += 1 + request[position] * 2 + 1;
            var value = Value();
            if (value != null) args.Add((argName, value));
        }

        using var cn = db.OpenConnection();
        using var cmd = cn.CreateCommand();
        int status = 0;
        if (name == "sp_executesql")
        {
            cmd.CommandText = Regex.Replace((string)args[0].Value, @"\s+WITH\s*\(\s*NOLOCK\s*\)", "", RegexOptions.IgnoreCase);
            // The parameter declaration text, the second argument, is not read, so declared types
            // are not checked as SQL Server checks them.
            foreach (var a in args.Skip(2)) cmd.Parameters.AddWithValue(a.Name, a.Value);
            Rows(cmd);
        }
        else
        {
            name = Regex.Replace(name, @"^(dbo\.)?(.*?)(;\d+)?$", "$2", RegexOptions.IgnoreCase).ToLowerInvariant();
            cmd.CommandText = "SELECT p.proretset, p.prorettype::regtype::text FROM pg_proc p WHERE p.proname = $1 AND p.pronamespace = 'public'::regnamespace";
            cmd.Parameters.AddWithValue(name);
            bool rows; string result;
            using (var r = cmd.ExecuteReader())
            {
                if (!r.Read()) throw new ArgumentException("Could not find stored procedure '" + name + "'.");
                rows = r.GetBoolean(0); result = r.GetString(1);
            }
            cmd.Parameters.Clear();
            var call = Quote(name) + "(" + string.Join(", ", args.Select((a, i) => Quote(a.Name.ToLowerInvariant()) + " => $" + (i + 1))) + ")";
            foreach (var a in args) cmd.Parameters.AddWithValue(a.Value);
            cmd.CommandText = (rows ? "SELECT * FROM " : "SELECT ") + call;
            if (rows) Rows(cmd);
            else if (result == "integer") status = cmd.ExecuteScalar() is int n ? n : 0;
            else cmd.ExecuteNonQuery();
        }
        Token(0x79, BitConverter.GetBytes(status), false);
        Done(0xFE, 0, 0);
    }

    static string Quote(string identifier) => "\"" + identifier.Replace("\"", "\"\"") + "\"";

    object Value()
    {
        byte type = request[position++];
        switch (type)
        {
            case 0x26: case 0x6D: case 0x68: case 0x6F:
                int length = request[position + 1];
                position += 2 + length;
                int at = position - length;
                return (type, length) switch
                {
                    (_, 0) => null,
                    (0x26, 1) => (int)request[at],
                    (0x26, 2) => (int)BitConverter.ToInt16(request, at),
                    (0x26, 4) => BitConverter.ToInt32(request, at),
                    (0x26, 8) => BitConverter.ToInt64(request, at),
                    (0x6D, 4) => (double)BitConverter.ToSingle(request, at),
                    (0x6D, 8) => BitConverter.ToDouble(request, at),
                    (0x68, _) => request[at] != 0,
                    (0x6F, 4) => new DateTime(1900, 1, 1).AddDays(U16(at)).AddMinutes(U16(at + 2)),
                    (0x6F, 8) => new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(request, at)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(request, at + 4) / 0.3)),
                    _ => throw new NotSupportedException("TDS type " + type + " of " + length + " bytes"),
                };
            case 0xA7: case 0xAF: case 0xE7: case 0xEF:
                var encoding = type < 0xE0 ? Varchar : Encoding.Unicode;
                bool plp = U16(position) == 0xFFFF;
                position += 7;
                if (!plp)
                {
                    int n = U16(position);
                    position += 2;
                    if (n == 0xFFFF) return null;
                    position += n;
                    return encoding.GetString(request, position - n, n);
                }
                if (BitConverter.ToInt64(request, position) == -1) { position += 8; return null; }
                var bytes = new MemoryStream();
                position += 8;
                for (int chunk; (chunk = BitConverter.ToInt32(request, position)) > 0; position += chunk)
                {
                    position += 4;
                    bytes.Write(request, position, chunk);
                }
                position += 4;
                return encoding.GetString(bytes.ToArray());
            default:
                throw new NotSupportedException("TDS type " + type);
        }
    }

    void Rows(NpgsqlCommand cmd)
    {
        using var r = cmd.ExecuteReader();
        var meta = new MemoryStream();
        meta.Write(BitConverter.GetBytes((ushort)r.FieldCount));
        var kinds = new byte[r.FieldCount];
        for (int i = 0; i < r.FieldCount; i++)
        {
            var t = r.GetFieldType(i);
            // A decimal column goes out as float and any type not listed as nvarchar(max), where
            // SQL Server sends a decimal or varchar column in its own type.
            kinds[i] = t == typeof(int) || t == typeof(short) || t == typeof(long) ? (byte)0x26
                : t == typeof(double) || t == typeof(float) || t == typeof(decimal) ? (byte)0x6D
                : t == typeof(bool) ? (byte)0x68 : t == typeof(DateTime) ? (byte)0x6F : (byte)0xE7;
            meta.Write([0, 0, 0, 0, 1, 0, kinds[i]]);
            if (kinds[i] == 0xE7) meta.Write([0xFF, 0xFF, .. Collation]);
            else meta.WriteByte(t == typeof(int) || t == typeof(short) ? (byte)4 : kinds[i] == 0x68 ? (byte)1 : (byte)8);
            meta.Write(BVarchar(r.GetName(i).ToUpperInvariant()));
        }
        Token(0x81, meta.ToArray(), false);
        long count = 0;
        for (; r.Read(); count++)
        {
            reply.WriteByte(0xD1);
            for (int i = 0; i < r.FieldCount; i++)
            {
                object v = r.GetValue(i);
                if (v is DBNull) reply.Write(kinds[i] == 0xE7 ? [0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF] : [0]);
                else if (kinds[i] == 0x26) reply.Write(v is long l ? [8, .. BitConverter.GetBytes(l)] : [4, .. BitConverter.GetBytes(Convert.ToInt32(v))]);
                else if (kinds[i] == 0x6D) reply.Write([8, .. BitConverter.GetBytes(Convert.ToDouble(v))]);
                else if (kinds[i] == 0x68) reply.Write([1, (byte)((bool)v ? 1 : 0)]);
                else if (kinds[i] == 0x6F)
                {
                    var d = (DateTime)v;
                    reply.Write([8, .. BitConverter.GetBytes((d.Date - new DateTime(1900, 1, 1)).Days),
                        .. BitConverter.GetBytes((uint)Math.Round(d.TimeOfDay.TotalMilliseconds * 0.3))]);
                }
                else
                {
                    var s = Encoding.Unicode.GetBytes(Convert.ToString(v));
                    reply.Write(BitConverter.GetBytes((long)s.Length));
                    if (s.Length > 0) reply.Write([.. BitConverter.GetBytes(s.Length), .. s]);
                    reply.Write(BitConverter.GetBytes(0));
                }
            }
        }
        Done(0xFF, 0x10, count);
    }

    void Error(string message)
    {
        var e = new MemoryStream();
        e.Write([0x50, 0xC3, 0, 0, 1, 16]);
        e.Write(BitConverter.GetBytes((ushort)message.Length));
        e.Write(Encoding.Unicode.GetBytes(message));
        e.Write([0, 0, 0, 0, 0, 0]);
        Token(0xAA, e.ToArray());
    }

    void EnvChange(byte type, byte[] newValue, byte[] oldValue) => Token(0xE3, [type, .. newValue, .. oldValue]);

    void Done(byte token, ushort status, long count)
    {
        reply.WriteByte(token);
        reply.Write(BitConverter.GetBytes(status));
        reply.Write([0, 0]);
        reply.Write(BitConverter.GetBytes(count));
    }

    void Token(byte token, byte[] data, bool withLength = true)
    {
        reply.WriteByte(token);
        if (withLength) reply.Write(BitConverter.GetBytes((ushort)data.Length));
        reply.Write(data);
    }

    static byte[] BVarchar(string s) => [(byte)s.Length, .. Encoding.Unicode.GetBytes(s)];

    int U16(int at) => BitConverter.ToUInt16(request, at);
}
