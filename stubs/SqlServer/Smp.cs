// Stand-in for SQL Server (not a database engine): the request streams of a client connection,
// with the SMP framing (MARS: SYN/ACK/FIN/DATA, session ids, credit windows) when the client uses it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Stubs
{
    /// <summary>
    /// One stream of requests: the whole connection without MARS, or one SMP session with MARS.
    /// Its requests are answered in order on its own thread, so a session that waits for the
    /// client's credit window holds up no other session.
    /// </summary>
    sealed class Session
    {
        public const byte Syn = 1, Ack = 2, Fin = 4, Data = 8;
        readonly Connection conn;
        public readonly ushort Id;
        readonly bool mars;
        readonly BlockingCollection<byte[]> queue = new BlockingCollection<byte[]>();
        MemoryStream partial = new MemoryStream();
        byte firstStatus;
        uint sendSeq, window, received;     // window: the highest sequence number the client accepts
        int attention;
        bool closed;
        byte packetId;

        public Session(Connection conn, ushort id, bool mars, uint window)
        {
            this.conn = conn;
            Id = id;
            this.mars = mars;
            this.window = window;
            new Thread(Work) { IsBackground = true, Name = "sql stand-in session " + id }.Start();
        }

        /// <summary>Whole TDS packets from the client; a message is queued when its last packet arrives.</summary>
        public void OnTds(byte[] buf, int off, int len)
        {
            while (len >= 8)
            {
                byte type = buf[off], status = buf[off + 1];
                int n = buf[off + 2] << 8 | buf[off + 3];
                if (type == 6)
                {
                    conn.Log("-- attention (cancel) on session " + Id);
                    lock (this) { attention++; Monitor.PulseAll(this); }
                    queue.Add(new byte[] { 6, status });
                }
                else
                {
                    if (partial.Length == 0) firstStatus = status;
                    partial.Write(buf, off + 8, n - 8);
                    if ((status & 1) != 0)
                    {
                        // A message the client marked "ignore" (status 0x02) was abandoned by it.
                        if ((status & 2) == 0) queue.Add(MessageBytes(type));
                        partial = new MemoryStream();
                    }
                }
                off += n;
                len -= n;
            }
        }

        byte[] MessageBytes(byte type)
        {
            var m = new byte[partial.Length + 2];
            m[0] = type;
            m[1] = firstStatus;
            partial.Position = 0;
            partial.Read(m, 2, m.Length - 2);
            return m;
        }

        /// <summary>An SMP packet for this session from the client.</summary>
        public void OnSmp(byte flags, uint wndw, byte[] payload)
        {
            lock (this) if (wndw > window) { window = wndw; Monitor.PulseAll(this); }
            if (flags == Data)
            {
                lock (this) received++;
                Control(Ack);
                OnTds(payload, 0, payload.Length);
            }
            else if (flags == Fin)
            {
                Control(Fin);
                Close();
            }
        }

        void Control(byte flags)
        {
            uint seq, wndw;
            lock (this) { seq = sendSeq; wndw = received + 4; }
            conn.Write(Smp(flags, seq, wndw, new byte[0]));
        }

        byte[] Smp(byte flags, uint seq, uint wndw, byte[] payload)
        {
            var p = new byte[16 + payload.Length];
            p[0] = 0x53;
            p[1] = flags;
            BitConverter.GetBytes(Id).CopyTo(p, 2);
            BitConverter.GetBytes(p.Length).CopyTo(p, 4);
            BitConverter.GetBytes(seq).CopyTo(p, 8);
            BitConverter.GetBytes(wndw).CopyTo(p, 12);
            payload.CopyTo(p, 16);
            return p;
        }

        public void Close()
        {
            lock (this) { closed = true; Monitor.PulseAll(this); }
            queue.Add(null);
        }

        void Work()
        {
            try
            {
                for (var m = queue.Take(); m != null; m = queue.Take())
                {
                    if (m[0] == 6)
                    {
                        bool pending;
                        lock (this) { pending = attention > 0; if (pending) attention--; }
                        if (pending) Send(new List<byte[]>(), true);
                        continue;
                    }
                    var payload = new byte[m.Length - 2];
                    Buffer.BlockCopy(m, 2, payload, 0, payload.Length);
                    Send(conn.Handle(this, m[0], m[1], payload), false);
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException) { }
        }

        /// <summary>
        /// Sends tokens in packets of the negotiated size. An attention that arrives meanwhile ends
        /// the answer at the next token with a DONE carrying the attention flag.
        /// </summary>
        void Send(List<byte[]> tokens, bool attentionOnly)
        {
            int max = conn.PacketSize - 8;
            var buf = new MemoryStream();
            bool aborted = attentionOnly;
            foreach (var t in tokens)
            {
                lock (this) if (attention > 0) { attention--; aborted = true; }
                if (aborted) break;
                Append(buf, t, max);
            }
            if (aborted) Append(buf, Tokens.DoneToken(Tokens.Done, Tokens.Attn, 0, 0), max);
            Packet(buf, true);
        }

        void Append(MemoryStream buf, byte[] t, int max)
        {
            for (int o = 0; o < t.Length;)
            {
                if (buf.Length == max) { Packet(buf, false); buf.SetLength(0); }
                int n = Math.Min(t.Length - o, max - (int)buf.Length);
                buf.Write(t, o, n);
                o += n;
            }
        }

        void Packet(MemoryStream buf, bool eom)
        {
            var p = Connection.Packet(4, buf.ToArray(), eom, conn.Spid, ++packetId);
            if (!mars) { conn.Write(p); return; }
            uint seq, wndw;
            lock (this)
            {
                while (!closed && sendSeq + 1 > window) Monitor.Wait(this);
                if (closed) throw new IOException("session closed");
                seq = ++sendSeq;
                wndw = received + 4;
            }
            conn.Write(Smp(Data, seq, wndw, p));
        }
    }
}
