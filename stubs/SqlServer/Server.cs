// Stand-in for SQL Server (not a database engine): listens on 127.0.0.1, speaks the part of TDS
// 7.4 that System.Data.SqlClient uses (no TLS), answers batches and RPCs from a data file and logs
// every batch and call it receives.
//   mono SqlServerStandIn.exe --port 14330 --data stubs/SqlServer/server.xml --log /tmp/sql.log
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Stubs
{
    /// <summary>
    /// The stand-in for SQL Server: <c>new SqlServerStandIn(dataFile, logFile)</c>, <c>Start(0)</c>,
    /// then connect to "127.0.0.1,<see cref="Port"/>" with any SQL login.
    /// </summary>
    public sealed class SqlServerStandIn : IDisposable
    {
        internal readonly DataFile Data;
        readonly TextWriter log;
        readonly bool ownLog;
        bool disposed;
        TcpListener listener;
        readonly List<Connection> connections = new List<Connection>();
        int nextId;

        public int Port { get; private set; }

        /// <param name="dataFilePath">the data file (format at the top of server.xml)</param>
        /// <param name="logPath">the log file (appended to); null or "-" for stdout</param>
        public SqlServerStandIn(string dataFilePath, string logPath)
        {
            Data = new DataFile(dataFilePath);
            if (string.IsNullOrEmpty(logPath) || logPath == "-") log = Console.Out;
            else
            {
                log = new StreamWriter(new FileStream(logPath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite), new UTF8Encoding(false));
                ownLog = true;
            }
        }

        /// <summary>Listens on 127.0.0.1 at the port, or at a free one when it is 0.</summary>
        public void Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Log("-- SQL Server stand-in listening on 127.0.0.1," + Port);
            new Thread(Accept) { IsBackground = true, Name = "sql stand-in listener" }.Start();
        }

        void Accept()
        {
            try
            {
                while (true)
                {
                    var client = listener.AcceptTcpClient();
                    client.NoDelay = true;
                    var c = new Connection(this, client, Interlocked.Increment(ref nextId));
                    lock (connections) connections.Add(c);
                    new Thread(c.Run) { IsBackground = true, Name = "sql stand-in connection " + c.Id }.Start();
                }
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException) { }
        }

        internal void Forget(Connection c) { lock (connections) connections.Remove(c); }

        internal void Log(string text)
        {
            lock (log)
            {
                if (disposed) return;
                log.WriteLine(text);
                log.Flush();
            }
        }

        public void Dispose()
        {
            listener?.Stop();
            Connection[] all;
            lock (connections) all = connections.ToArray();
            foreach (var c in all) c.Close();
            lock (log)
            {
                disposed = true;
                if (ownLog) log.Dispose();
            }
        }

        public static int Main(string[] args)
        {
            int port = 0;
            string data = null, logPath = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                else if (args[i] == "--data") data = args[i + 1];
                else if (args[i] == "--log") logPath = args[i + 1];
            }
            if (data == null)
            {
                Console.Error.WriteLine("usage: mono SqlServerStandIn.exe [--port N (0: a free one)] --data server.xml [--log file (default stdout)]");
                return 2;
            }
            var server = new SqlServerStandIn(data, logPath);
            server.Start(port);
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1," + server.Port);
            Console.Out.Flush();
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }

    /// <summary>One client connection: pre-login, login, then requests with or without MARS.</summary>
    sealed class Connection
    {
        readonly SqlServerStandIn server;
        readonly TcpClient client;
        readonly Stream stream;
        readonly object writeLock = new object();
        public readonly int Id;
        public int Spid => 50 + Id;
        public int PacketSize = 4096;
        string login = "", app = "", database = "master";
        readonly Dictionary<ushort, Session> sessions = new Dictionary<ushort, Session>();
        long transaction;

        static readonly string[] ProcIds = { "", "sp_cursor", "sp_cursoropen", "sp_cursorprepare", "sp_cursorexecute", "sp_cursorprepexec",
            "sp_cursorunprepare", "sp_cursorfetch", "sp_cursoroption", "sp_cursorclose", "sp_executesql", "sp_prepare", "sp_execute",
            "sp_prepexec", "sp_prepexecrpc", "sp_unprepare" };

        public Connection(SqlServerStandIn server, TcpClient client, int id)
        {
            this.server = server;
            this.client = client;
            stream = client.GetStream();
            Id = id;
        }

        public void Log(string text) => server.Log(text);

        public void Run()
        {
            try
            {
                var msg = ReadMessage();
                if (msg[0] == 0x12)
                {
                    Write(Packet(4, PreLogin(msg), true, Spid, 1));
                    msg = ReadMessage();
                }
                if (msg[0] != 0x10) throw new IOException("expected a LOGIN7 packet, got type " + msg[0]);
                Login(msg);
                var h = new byte[16];
                Read(h, 0, 1);
                // An SMP header (0x53) follows the login when the client turned MARS on.
                if (h[0] == 0x53) Mars(h); else Plain(h);
            }
            catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException) { }
            catch (Exception e) { Log("-- conn " + Id + " stand-in failure: " + e); }
            finally
            {
                lock (sessions) foreach (var s in sessions.Values) s.Close();
                client.Close();
                server.Forget(this);
                Log("-- conn " + Id + " closed");
            }
        }

        public void Close() => client.Close();

        void Read(byte[] buf, int off, int n)
        {
            while (n > 0)
            {
                int r = stream.Read(buf, off, n);
                if (r <= 0) throw new IOException("connection closed by the client");
                off += r;
                n -= r;
            }
        }

        /// <summary>A whole message before MARS starts: its type byte, then its data.</summary>
        byte[] ReadMessage()
        {
            var ms = new MemoryStream();
            var h = new byte[8];
            do
            {
                Read(h, 0, 8);
                var data = new byte[(h[2] << 8 | h[3]) - 8];
                Read(data, 0, data.Length);
                if (ms.Length == 0) ms.WriteByte(h[0]);
                ms.Write(data, 0, data.Length);
            } while ((h[1] & 1) == 0);
            return ms.ToArray();
        }

        void Plain(byte[] h)
        {
            var s = new Session(this, 0, false, 0);
            lock (sessions) sessions[0] = s;
            while (true)
            {
                Read(h, 1, 7);
                var p = new byte[h[2] << 8 | h[3]];
                Buffer.BlockCopy(h, 0, p, 0, 8);
                Read(p, 8, p.Length - 8);
                s.OnTds(p, 0, p.Length);
                Read(h, 0, 1);
            }
        }

        void Mars(byte[] h)
        {
            Log("-- conn " + Id + " MARS (SMP) on");
            while (true)
            {
                Read(h, 1, 15);
                byte flags = h[1];
                ushort sid = BitConverter.ToUInt16(h, 2);
                var payload = new byte[BitConverter.ToInt32(h, 4) - 16];
                Read(payload, 0, payload.Length);
                uint wndw = BitConverter.ToUInt32(h, 12);
                Session s;
                lock (sessions)
                {
                    if (flags == Session.Syn) sessions[sid] = new Session(this, sid, true, wndw);
                    else if (sessions.TryGetValue(sid, out s))
                    {
                        if (flags == Session.Fin) sessions.Remove(sid);
                        s.OnSmp(flags, wndw, payload);
                    }
                }
                Read(h, 0, 1);
            }
        }

        public void Write(byte[] p)
        {
            lock (writeLock) stream.Write(p, 0, p.Length);
        }

        public static byte[] Packet(byte type, byte[] data, bool eom, int spid, byte id)
        {
            var p = new byte[data.Length + 8];
            p[0] = type;
            p[1] = (byte)(eom ? 1 : 0);
            p[2] = (byte)(p.Length >> 8);
            p[3] = (byte)p.Length;
            p[4] = (byte)(spid >> 8);
            p[5] = (byte)spid;
            p[6] = id;
            data.CopyTo(p, 8);
            return p;
        }

        /// <summary>Pre-login answer: the version, encryption not supported, MARS as the client asked.</summary>
        byte[] PreLogin(byte[] msg)
        {
            byte mars = 0;
            for (int i = 1; msg[i] != 0xFF; i += 5)
                if (msg[i] == 4) mars = msg[1 + (msg[i + 1] << 8 | msg[i + 2])];
            var v = server.Data.Version;
            // The encryption option is sent as 2, encryption not supported, so the client never
            // starts TLS; SQL Server supports TLS and encrypts at least the login packet when the
            // client asks for no more.
            var options = new[]
            {
                new byte[] { (byte)v[0], (byte)v[1], (byte)(v[2] >> 8), (byte)v[2], 0, 0 },
                new byte[] { 2 }, new byte[] { 0 }, new byte[] { mars }
            };
            byte[] ids = { 0, 1, 2, 4 };
            var w = new TdsWriter();
            int off = ids.Length * 5 + 1;
            for (int i = 0; i < ids.Length; i++)
            {
                w.B(ids[i]).B(off >> 8).B(off).B(0).B(options[i].Length);
                off += options[i].Length;
            }
            w.B(0xFF);
            foreach (var o in options) w.Raw(o);
            return w.ToArray();
        }

        void Login(byte[] msg)
        {
            // No password is read or checked, and the database name is accepted as sent, so every
            // login succeeds; SQL Server checks the credentials and the database and refuses the
            // login with an error when either fails.
            string S(int at) => Encoding.Unicode.GetString(msg, 1 + BitConverter.ToUInt16(msg, 1 + at), 2 * BitConverter.ToUInt16(msg, 3 + at));
            int size = BitConverter.ToInt32(msg, 9);
            if (size >= 512 && size <= 32767) PacketSize = size;
            login = S(40);
            app = S(48);
            if (S(68) != "") database = S(68);
            Log("-- conn " + Id + " login '" + login + "' application '" + app + "' host '" + S(36) + "' database '" + database + "'");
            var tokens = new List<byte[]>
            {
                Tokens.EnvChange(1, database, "master"),
                Tokens.EnvChangeBytes(7, SqlType.Collation, new byte[0]),
                Tokens.EnvChange(2, "us_english", ""),
                Tokens.LoginAck(server.Data.Version),
                Tokens.EnvChange(4, PacketSize.ToString(), "4096"),
                Tokens.DoneToken(Tokens.Done, 0, 0, 0)
            };
            Write(Packet(4, tokens.SelectMany(t => t).ToArray(), true, Spid, 1));
        }

        /// <summary>Answers one request (batch, RPC or transaction-manager request) and logs it.</summary>
        public List<byte[]> Handle(Session session, byte type, byte status, byte[] payload)
        {
            string head = "-- " + DateTime.Now.ToString("HH:mm:ss.fff") + " conn " + Id + " session " + session.Id + ": ";
            var tokens = new List<byte[]>();
            // A request from a connection taken back from the pool carries the reset flag.
            if ((status & 0x18) != 0) tokens.Add(Tokens.EnvChangeBytes(18, new byte[0], new byte[0]));
            try
            {
                var r = new TdsReader(payload);
                r.SkipAllHeaders();
                var req = new Request { Login = login, Database = database, App = app };
                if (type == 1)
                {
                    req.Text = r.Ucs((payload.Length - r.Pos) / 2);
                    Log(head + "batch\n" + req.Text);
                }
                else if (type == 3)
                {
                    int nameLen = r.UShort();
                    req.Proc = nameLen == 0xFFFF ? ProcIds[r.UShort()] : r.Ucs(nameLen);
                    r.UShort();
                    req.Params = new List<Param>();
                    while (!r.End && r.Peek != 0x80 && r.Peek != 0xFF)
                    {
                        var p = new Param { Name = r.BVarChar(), Output = (r.Byte() & 1) != 0, Type = SqlType.Read(r) };
                        int at = r.Pos;
                        p.Value = p.Type.ReadValue(r);
                        p.Raw = r.Slice(at);
                        req.Params.Add(p);
                    }
                    req.Text = "exec " + req.Proc + (req.Params.Count > 0 ? " " : "") + string.Join(",", req.Params.Select(p =>
                        (p.Name != "" ? p.Name + "=" : "") + p.Type.Literal(p.Value) + (p.Output ? " output" : "")));
                    Log(head + "rpc\n" + req.Text);
                }
                else if (type == 14)
                {
                    tokens.AddRange(Transaction(r.UShort(), head));
                    return tokens;
                }
                else
                {
                    // Any other request type, a bulk load among them, is only logged and answered
                    // with a bare DONE, and its data is dropped, whereas SQL Server acts on it.
                    Log(head + "packet type " + type + " is not answered by the stand-in");
                    tokens.Add(Tokens.DoneToken(Tokens.Done, 0, 0, 0));
                    return tokens;
                }
                // The batch or call is not run: the answer comes from the data file for this
                // request, so none of SQL Server's parsing, permission checks or side effects take
                // place.
                var answer = server.Data.Answer(req, Log);
                var encoded = Tokens.Encode(answer, req, server.Data.Name);
                Log("-- answer: " + answer.Source);
                tokens.AddRange(encoded);
            }
            catch (Exception e) when (!(e is IOException))
            {
                Log("-- stand-in error: " + e.Message);
                tokens.Add(Tokens.Message(new Msg { Error = true, Number = 50000, State = 1, Class = 16, Text = "SQL Server stand-in: " + e.Message }, server.Data.Name, null));
                tokens.Add(Tokens.DoneToken(Tokens.Done, Tokens.Error, 0, 0));
            }
            return tokens;
        }

        /// <summary>Transaction-manager requests: begin, commit and rollback give the ENVCHANGE the client waits for.</summary>
        List<byte[]> Transaction(int request, string head)
        {
            var tokens = new List<byte[]>();
            byte[] none = new byte[0], current = BitConverter.GetBytes(transaction);
            switch (request)
            {
                case 5:
                    Log(head + "begin transaction");
                    // The transaction descriptor is a counter kept per connection, starting at 1,
                    // and commit or rollback report it without checking that a transaction was
                    // begun.
                    tokens.Add(Tokens.EnvChangeBytes(8, BitConverter.GetBytes(++transaction), none));
                    break;
                case 7:
                    Log(head + "commit transaction");
                    tokens.Add(Tokens.EnvChangeBytes(9, none, current));
                    break;
                case 8:
                    Log(head + "rollback transaction");
                    tokens.Add(Tokens.EnvChangeBytes(10, none, current));
                    break;
                // Other transaction-manager requests, such as save points, distributed
                // transactions or promotion, are only logged and answered with DONE, without the
                // ENVCHANGE or work that SQL Server gives them.
                default:
                    Log(head + "transaction-manager request " + request);
                    break;
            }
            tokens.Add(Tokens.DoneToken(Tokens.Done, 0, 0, 0));
            return tokens;
        }
    }
}
