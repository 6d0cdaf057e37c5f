// Stand-in for SQL Server: a TDS 7.4 server on 127.0.0.1 that answers System.Data.SqlClient with just the two
// stored procedures that DataAccess calls, SP_MobileUserRegistration and SPComplainDocUPloadMobApp, its data in memory.
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;

namespace Stubs;

public static class SqlServerStub
{
    class User
    {
        public string UserId, Name, MobileNo, LoginId, Password, Otp;
        public bool Verified;
    }

    class SqlFault(int number, string message) : Exception(message)
    {
        public readonly int Number = number;
    }

    /// <summary>
    /// Users and documents live only in these lists, shared by every connection and lost when the
    /// process stops, unlike SQL Server, which keeps its tables.
    /// </summary>
    static readonly List<User> Users = new();
    static readonly List<string[]> Docs = new();
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    public static void Start(int port)
    {
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        new Thread(() =>
        {
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }) { IsBackground = true }.Start();
    }

    static void Serve(TcpClient client)
    {
        try
        {
            using var stream = client.GetStream();
            while (true)
            {
                var (type, message) = Receive(stream);
                var reply = new MemoryStream();
                var w = new BinaryWriter(reply);
                // Only PRELOGIN, LOGIN7 and RPC packets get an answer; a SQL batch or any other
                // packet type closes the connection, where SQL Server would run it.
                if (type == 0x12) // PRELOGIN: VERSION at 11 (6 bytes), ENCRYPTION at 17 (1 byte) = not supported
                    w.Write(new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 0x02 });
                else if (type == 0x10) // LOGIN7: ENVCHANGE collation, LOGINACK, DONE
                {
                    // Any LOGIN7 is accepted without reading its user name, password or database,
                    // unlike SQL Server, which checks the login and rejects a bad one.
                    w.Write(new byte[] { 0xE3, 8, 0, 7, 5 });
                    w.Write(Collation);
                    w.Write((byte)0);
                    w.Write((byte)0xAD);
                    w.Write((ushort)(10 + 2 * "Stub".Length));
                    w.Write(new byte[] { 0x01, 0x74, 0x00, 0x00, 0x04 });
                    WriteBVarChar(w, "Stub");
                    w.Write(new byte[] { 16, 0, 0, 0 });
                    WriteDone(w, 0xFD, 0, 0);
                }
                else if (type == 0x03)
                    Rpc(new BinaryReader(new MemoryStream(message)), w);
                else
                    return;
                Send(stream, reply.ToArray());
            }
        }
        catch (Exception)
        {
            // the client went away or sent what this stand-in does not read: end this connection only
        }
        finally
        {
            client.Dispose();
        }
    }

    static (byte, byte[]) Receive(Stream stream)
    {
        var message = new MemoryStream();
        var header = new byte[8];
        do
        {
            stream.ReadExactly(header);
            var body = new byte[(header[2] << 8 | header[3]) - 8];
            stream.ReadExactly(body);
            message.Write(body);
        } while ((header[1] & 0x01) == 0);
        return (header[0], message.ToArray());
    }

    static void Send(Stream stream, byte[] data)
    {
        for (int at = 0; ; at += 4088)
        {
            int n = Math.Min(4088, data.Length - at);
            bool last = at + n == data.Length;
            stream.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, 1, 0 });
            stream.Write(data, at, n);
            if (last) return;
        }
    }

    static void Rpc(BinaryReader r, BinaryWriter w)
    {
        r.BaseStream.Position = r.ReadInt32(); // skip ALL_HEADERS
        string proc = ReadUtf16(r, r.ReadUInt16());
        r.ReadUInt16();
        var args = new Dictionary<string, string>();
        while (r.BaseStream.Position < r.BaseStream.Length)
        {
            string name = ReadUtf16(r, r.ReadByte());
            byte status = r.ReadByte();
            string value = ReadValue(r);
            if ((status & 0x02) == 0) args[name] = value;
        }
        try
        {
            var (columns, rows) = Call(proc, args);
            w.Write((byte)0x81);
            w.Write((ushort)columns.Length);
            foreach (var column in columns)
            {
                w.Write(0);
                w.Write((ushort)0x0001);
                w.Write((byte)0xE7);
                w.Write((ushort)8000);
                w.Write(Collation);
                WriteBVarChar(w, column);
            }
            foreach (var row in rows)
            {
                w.Write((byte)0xD1);
                foreach (var cell in row)
                {
                    w.Write(cell == null ? (ushort)0xFFFF : (ushort)(2 * cell.Length));
                    if (cell != null) w.Write(Encoding.Unicode.GetBytes(cell));
                }
            }
            WriteDone(w, 0xFE, 0x10, rows.Count);
        }
        catch (SqlFault fault)
        {
            var token = new BinaryWriter(new MemoryStream());
            token.Write(fault.Number);
            token.Write((byte)1);
            token.Write((byte)16);
            token.Write((ushort)fault.Message.Length);
            token.Write(Encoding.Unicode.GetBytes(fault.Message));
            WriteBVarChar(token, "Stub");
            WriteBVarChar(token, proc);
            token.Write(1);
            var bytes = ((MemoryStream)token.BaseStream).ToArray();
            w.Write((byte)0xAA);
            w.Write((ushort)bytes.Length);
            w.Write(bytes);
            WriteDone(w, 0xFE, 0x02, 0);
        }
    }

    static string ReadValue(BinaryReader r)
    {
        byte type = r.ReadByte();
        if (type == 0x26) // INTN
        {
            r.ReadByte();
            int length = r.ReadByte();
            long number = 0;
            for (int i = 0; i < length; i++) number |= (long)r.ReadByte() << (8 * i);
            return length == 0 ? null : length == 4 ? ((int)number).ToString() : number.ToString();
        }
        // Only INTN and NVARCHAR parameters are read; any other type throws and drops the
        // connection, though SQL Server accepts every TDS type.
        if (type != 0xE7) throw new NotSupportedException($"TDS type 0x{type:X2}");
        ushort max = r.ReadUInt16();
        r.ReadBytes(5);
        if (max != 0xFFFF)
        {
            ushort length = r.ReadUInt16();
            return length == 0xFFFF ? null : Encoding.Unicode.GetString(r.ReadBytes(length));
        }
        if (r.ReadUInt64() == ulong.MaxValue) return null;
        var plp = new MemoryStream();
        for (uint chunk; (chunk = r.ReadUInt32()) != 0;) plp.Write(r.ReadBytes((int)chunk));
        return Encoding.Unicode.GetString(plp.ToArray());
    }

    static (string[], List<string[]>) Call(string proc, Dictionary<string, string> args)
    {
        string Arg(string name) => args.TryGetValue(name, out var value) ? value
            : throw new SqlFault(201, $"Procedure or function '{proc}' expects parameter '{name}', which was not supplied.");
        string NewOtp() => RandomNumberGenerator.GetInt32(100000, 1000000).ToString();
        lock (Users)
        {
            if (proc == "SP_MobileUserRegistration")
            {
                string ind = Arg("@Ind");
                if (ind == "1")
                {
                    var user = new User { Name = Arg("@Name"), MobileNo = Arg("@MobileNo"), LoginId = Arg("@LoginId"), Password = Arg("@Password") };
                    if (Users.Any(u => u.MobileNo == user.MobileNo)) return (new[] { "res" }, new() { new[] { "2" } });
                    user.UserId = (Users.Count + 1).ToString();
                    user.Otp = NewOtp();
                    Users.Add(user);
                    return (new[] { "res", "UserId", "Name", "MobileNo", "LoginId", "GeneratedOTP" },
                        new() { new[] { "1", user.UserId, user.Name, user.MobileNo, user.LoginId, user.Otp } });
                }
                if (ind == "2")
                {
                    string mobileNo = Arg("@MobileNo"), otp = Arg("@GeneratedOTP");
                    var user = Users.Find(u => u.MobileNo == mobileNo);
                    if (user == null) return (new[] { "res" }, new());
                    bool matched = user.Otp == otp;
                    if (matched) user.Verified = true;
                    return (new[] { "res" }, new() { new[] { matched ? "1" : "2" } });
                }
                if (ind == "3")
                {
                    string loginId = Arg("@LoginId"), password = Arg("@Password");
                    var user = Users.Find(u => u.Verified && u.LoginId == loginId && u.Password == password);
                    return (new[] { "UserId", "Name", "MobileNo", "LoginId" },
                        user == null ? new() : new() { new[] { user.UserId, user.Name, user.MobileNo, user.LoginId } });
                }
                if (ind == "4")
                {
                    string mobileNo = Arg("@MobileNo");
                    var user = Users.Find(u => u.MobileNo == mobileNo);
                    if (user != null) user.Otp = NewOtp();
                    return (new[] { "res", "MobileNo", "GeneratedOTP" },
                        user == null ? new() : new() { new[] { "1", user.MobileNo, user.Otp } });
                }
                return (new[] { "res" }, new());
            }
            else if (proc == "SPComplainDocUPloadMobApp" && Arg("@Ind") == "1")
            {
                var doc = new[] { (Docs.Count + 1).ToString(), Arg("@ComplainCode"), Arg("@ComplainCodeOdp"), Arg("@EntrUserCode"),
                    Arg("@DocTypeCode"), Arg("@DocTypeDesc"), Arg("@DocPath"), Arg("@DocFormat") };
                Docs.Add(doc);
                return (new[] { "DocId", "ComplainCode", "ComplainCodeOdp", "EntrUserCode", "DocTypeCode", "DocTypeDesc", "DocPath", "DocFormat" },
                    new() { doc });
            }
        }
        // Any other procedure name, and SPComplainDocUPloadMobApp with an @Ind other than 1, gets
        // error 2812, as if the procedure did not exist.
        throw new SqlFault(2812, $"Could not find stored procedure '{proc}'.");
    }

    static string ReadUtf16(BinaryReader r, int chars) => Encoding.Unicode.GetString(r.ReadBytes(2 * chars));

    static void WriteBVarChar(BinaryWriter w, string text)
    {
        w.Write((byte)text.Length);
        w.Write(Encoding.Unicode.GetBytes(text));
    }

    static void WriteDone(BinaryWriter w, byte token, ushort status, long rows)
    {
        w.Write(token);
        w.Write(status);
        w.Write((ushort)0);
        w.Write(rows);
    }
}
