// Stand-in for the host's SQL Server, for runs and tests off a real host machine.
// A small TDS server on 127.0.0.1 (port 1433 unless a second argument gives one) that logs a
// client in with Integrated Security (NTLM in SPNEGO; the client's answer is not checked:
// Windows sign-in is not rebuilt) and answers "exec sp_readerrorlog" with the rows of the
// SQL Server ERRORLOG file given as the first argument, read at each call.
// Usage: mono SqlServerStub.exe <ERRORLOG> [port]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStub
{
    static class Program
    {
        static string errorLogPath;

        static void Main(string[] args)
        {
            errorLogPath = args[0];
            int port = args.Length > 1 ? Convert.ToInt32(args[1]) : 1433;
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        // one connection, message after message, until the client closes it
        static void Serve(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                try
                {
                    byte type;
                    byte[] message;
                    while (ReadMessage(stream, out type, out message))
                    {
                        // Only PRELOGIN, LOGIN7, SSPI and SQL batch messages get an answer. An RPC
                        // request, which SQL Server runs and answers, is read and dropped here, so
                        // a client that calls sp_readerrorlog as a stored procedure waits for a
                        // reply that never comes.
                        switch (type)
                        {
                            case 0x12:
                                Send(stream, PreloginResponse());
                                break;
                            case 0x10:
                                Send(stream, Token(0xED, NegTokenResp(Challenge(Login7Sspi(message)))));
                                break;
                            case 0x11:
                                // After a login SQL Server also sends ENVCHANGE tokens (database,
                                // language, packet size) alongside LOGINACK. This stub sends only
                                // LOGINACK and DONE, with fixed values whatever the client asked
                                // for.
                                Send(stream, Concat(LoginAck(), Done(0, 0)));
                                break;
                            case 0x01:
                                Send(stream, Batch(message));
                                break;
                        }
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        static bool ReadMessage(Stream stream, out byte type, out byte[] message)
        {
            MemoryStream body = new MemoryStream();
            type = 0;
            byte[] header = new byte[8];
            do
            {
                if (!ReadFully(stream, header, 8))
                {
                    message = null;
                    return false;
                }
                type = header[0];
                byte[] payload = new byte[(header[2] << 8 | header[3]) - 8];
                if (!ReadFully(stream, payload, payload.Length))
                {
                    message = null;
                    return false;
                }
                body.Write(payload, 0, payload.Length);
            } while ((header[1] & 0x01) == 0);
            message = body.ToArray();
            return true;
        }

        static bool ReadFully(Stream stream, byte[] buffer, int count)
        {
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n == 0)
                {
                    return false;
                }
                read += n;
            }
            return true;
        }

        // a tabular response, in packets of at most 4096 bytes
        static void Send(Stream stream, byte[] data)
        {
            const int maxPayload = 4096 - 8;
            int offset = 0;
            byte packetId = 1;
            do
            {
                int count = Math.Min(maxPayload, data.Length - offset);
                bool last = offset + count == data.Length;
                byte[] packet = new byte[count + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)(packet.Length >> 8);
                packet[3] = (byte)packet.Length;
                packet[6] = packetId++;
                Buffer.BlockCopy(data, offset, packet, 8, count);
                stream.Write(packet, 0, packet.Length);
                offset += count;
            } while (offset < data.Length);
        }

        static byte[] PreloginResponse()
        {
            // VERSION at 11 (6 bytes), ENCRYPTION at 17 (1 byte: not supported), terminator
            return new byte[] { 0x00, 0x00, 0x0B, 0x00, 0x06, 0x01, 0x00, 0x11, 0x00, 0x01, 0xFF,
                0x10, 0x00, 0x00, 0x00, 0x00, 0x00, 0x02 };
        }

        // the SSPI data of a LOGIN7 message: ibSSPI and cbSSPI at offset 78
        static byte[] Login7Sspi(byte[] login)
        {
            // A LOGIN7 for SQL Server authentication carries no SSPI data, so this gives an empty
            // token and Challenge throws on it. SQL Server would answer such a login itself.
            int offset = BitConverter.ToUInt16(login, 78);
            int length = BitConverter.ToUInt16(login, 80);
            byte[] sspi = new byte[length];
            Buffer.BlockCopy(login, offset, sspi, 0, length);
            return sspi;
        }

        // an NTLM CHALLENGE that answers the NEGOTIATE found in the client's SPNEGO token
        static byte[] Challenge(byte[] spnego)
        {
            int start = IndexOf(spnego, Encoding.ASCII.GetBytes("NTLMSSP\0"));
            uint flags = BitConverter.ToUInt32(spnego, start + 12);
            flags = (flags & ~0x82u) | 0x800000u | 0x10000u;

            byte[] targetName = Encoding.Unicode.GetBytes("STUB");
            byte[] targetInfo = Concat(AvPair(2, "STUB"), AvPair(1, "SQLSTUB"), new byte[4]);
            byte[] serverChallenge = new byte[8];
            new Random().NextBytes(serverChallenge);

            MemoryStream m = new MemoryStream();
            BinaryWriter w = new BinaryWriter(m);
            w.Write(Encoding.ASCII.GetBytes("NTLMSSP\0"));
            w.Write(2);
            WriteField(w, targetName.Length, 56);
            w.Write(flags);
            w.Write(serverChallenge);
            w.Write(0L);
            WriteField(w, targetInfo.Length, 56 + targetName.Length);
            w.Write(new byte[] { 0x06, 0x01, 0xB1, 0x1D, 0x00, 0x00, 0x00, 0x0F });
            w.Write(targetName);
            w.Write(targetInfo);
            return m.ToArray();
        }

        static void WriteField(BinaryWriter w, int length, int offset)
        {
            w.Write((ushort)length);
            w.Write((ushort)length);
            w.Write(offset);
        }

        static byte[] AvPair(ushort id, string value)
        {
            byte[] text = Encoding.Unicode.GetBytes(value);
            return Concat(BitConverter.GetBytes(id), BitConverter.GetBytes((ushort)text.Length), text);
        }

        // NegTokenResp { negState accept-incomplete, supportedMech NTLM, responseToken }
        static byte[] NegTokenResp(byte[] ntlm)
        {
            byte[] negState = Der(0xA0, new byte[] { 0x0A, 0x01, 0x01 });
            byte[] mech = Der(0xA1, new byte[] { 0x06, 0x0A, 0x2B, 0x06, 0x01, 0x04, 0x01, 0x82, 0x37, 0x02, 0x02, 0x0A });
            byte[] token = Der(0xA2, Der(0x04, ntlm));
            return Der(0xA1, Der(0x30, Concat(negState, mech, token)));
        }

        static byte[] Der(byte tag, byte[] content)
        {
            byte[] length;
            if (content.Length < 0x80)
            {
                length = new byte[] { (byte)content.Length };
            }
            else
            {
                length = new byte[] { 0x82, (byte)(content.Length >> 8), (byte)content.Length };
            }
            return Concat(new byte[] { tag }, length, content);
        }

        static byte[] Token(byte token, byte[] data)
        {
            return Concat(new byte[] { token }, BitConverter.GetBytes((ushort)data.Length), data);
        }

        static byte[] LoginAck()
        {
            byte[] body = Concat(new byte[] { 0x01, 0x74, 0x00, 0x00, 0x04 }, BVarChar("SQL Server stand-in"),
                new byte[] { 0x0F, 0x00, 0x00, 0x00 });
            return Token(0xAD, body);
        }

        static byte[] Done(ushort status, long rows)
        {
            return Concat(new byte[] { 0xFD }, BitConverter.GetBytes(status), BitConverter.GetBytes((ushort)0xC1),
                BitConverter.GetBytes(rows));
        }

        // a SQL batch: ALL_HEADERS (its DWORD total length first), then the text
        static byte[] Batch(byte[] message)
        {
            int headers = BitConverter.ToInt32(message, 0);
            string text = Encoding.Unicode.GetString(message, headers, message.Length - headers).Trim();
            if (text.Equals("exec sp_readerrorlog", StringComparison.OrdinalIgnoreCase))
            {
                return ErrorLogRows();
            }
            return Concat(Error("The SQL Server stand-in runs only exec sp_readerrorlog: " + text), Done(0x02, 0));
        }

        static byte[] Error(string text)
        {
            byte[] body = Concat(BitConverter.GetBytes(2812), new byte[] { 1, 16 },
                BitConverter.GetBytes((ushort)text.Length), Encoding.Unicode.GetBytes(text),
                BVarChar("SQLSTUB"), BVarChar(""), BitConverter.GetBytes(1));
            return Token(0xAA, body);
        }

        // LogDate, ProcessInfo, Text: one row a line of the ERRORLOG
        static byte[] ErrorLogRows()
        {
            byte[] collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
            byte[] nvarchar = Concat(new byte[] { 0xE7 }, BitConverter.GetBytes((ushort)8000), collation);
            List<byte[]> parts = new List<byte[]>();
            parts.Add(new byte[] { 0x81, 0x03, 0x00 });
            parts.Add(Column(new byte[] { 0x6F, 0x08 }, "LogDate"));
            parts.Add(Column(nvarchar, "ProcessInfo"));
            parts.Add(Column(nvarchar, "Text"));

            long rows = 0;
            foreach (string line in File.ReadAllLines(errorLogPath))
            {
                DateTime date;
                if (line.Length < 23 || !DateTime.TryParseExact(line.Substring(0, 22), "yyyy-MM-dd HH:mm:ss.ff",
                    CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                {
                    continue;
                }
                string rest = line.Substring(23);
                int space = rest.IndexOf(' ');
                string processInfo = space < 0 ? rest : rest.Substring(0, space);
                string text = space < 0 ? "" : rest.Substring(space).TrimStart();

                TimeSpan sinceMidnight = date.TimeOfDay;
                parts.Add(new byte[] { 0xD1, 0x08 });
                parts.Add(BitConverter.GetBytes((date.Date - new DateTime(1900, 1, 1)).Days));
                parts.Add(BitConverter.GetBytes((uint)Math.Round(sinceMidnight.TotalMilliseconds * 0.3)));
                parts.Add(NVarChar(processInfo));
                parts.Add(NVarChar(text));
                rows++;
            }
            parts.Add(Done(0x10, rows));
            return Concat(parts.ToArray());
        }

        static byte[] Column(byte[] typeInfo, string name)
        {
            return Concat(new byte[] { 0, 0, 0, 0, 0x01, 0x00 }, typeInfo, BVarChar(name));
        }

        static byte[] NVarChar(string value)
        {
            byte[] text = Encoding.Unicode.GetBytes(value);
            return Concat(BitConverter.GetBytes((ushort)text.Length), text);
        }

        static byte[] BVarChar(string value)
        {
            return Concat(new byte[] { (byte)value.Length }, Encoding.Unicode.GetBytes(value));
        }

        static byte[] Concat(params byte[][] parts)
        {
            MemoryStream m = new MemoryStream();
            foreach (byte[] part in parts)
            {
                m.Write(part, 0, part.Length);
            }
            return m.ToArray();
        }

        static int IndexOf(byte[] data, byte[] pattern)
        {
            for (int i = 0; i + pattern.Length <= data.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                {
                    j++;
                }
                if (j == pattern.Length)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
