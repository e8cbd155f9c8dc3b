// Stand-in for the KBEngine network protocol: a self-describing binary codec keeping CLR types, shared with stubs/Servers.
namespace KBEngine
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;

    /// <summary>
    /// Values: a one-byte tag, then the value. Messages: a 4-byte little-endian length, then one encoded list
    /// whose first element is the message name (string) and the rest its arguments.
    /// Client to server: login(user, pass, byte[] datas), relogin(user, pass, int playerId),
    /// baseCall(int entityId, method, List args).
    /// Server to client: loginOK(), loginFailed(ushort code, byte[] datas), reloginOK(), reloginFailed(ushort code),
    /// createEntity(className, int id, Dictionary props), destroyEntity(int id), setProperty(int id, name, value),
    /// callClient(int id, method, List args), kick(ushort code).
    /// </summary>
    public static class Wire
    {
        // Error codes the stand-ins use; KBEngineApp.serverErr describes them.
        public const ushort Success = 0;
        public const ushort ErrNoConnection = 1;
        public const ushort ErrNamePassword = 4;
        public const ushort ErrLoginElsewhere = 9;
        public const ushort ErrNoSession = 11;

        const int MaxMessage = 16 * 1024 * 1024;

        enum Tag : byte
        {
            Null, Byte, SByte, UShort, Short, UInt, Int, ULong, Long, Float, Double, Bool, String, Bytes, List, Dict
        }

        public static void Write(BinaryWriter w, object v)
        {
            if (v != null && v.GetType().IsEnum)
            {
                v = Convert.ChangeType(v, Enum.GetUnderlyingType(v.GetType()));
            }
            switch (v)
            {
                case null: w.Write((byte)Tag.Null); break;
                case byte x: w.Write((byte)Tag.Byte); w.Write(x); break;
                case sbyte x: w.Write((byte)Tag.SByte); w.Write(x); break;
                case ushort x: w.Write((byte)Tag.UShort); w.Write(x); break;
                case short x: w.Write((byte)Tag.Short); w.Write(x); break;
                case uint x: w.Write((byte)Tag.UInt); w.Write(x); break;
                case int x: w.Write((byte)Tag.Int); w.Write(x); break;
                case ulong x: w.Write((byte)Tag.ULong); w.Write(x); break;
                case long x: w.Write((byte)Tag.Long); w.Write(x); break;
                case float x: w.Write((byte)Tag.Float); w.Write(x); break;
                case double x: w.Write((byte)Tag.Double); w.Write(x); break;
                case bool x: w.Write((byte)Tag.Bool); w.Write(x); break;
                case string x: w.Write((byte)Tag.String); w.Write(x); break;
                case byte[] x: w.Write((byte)Tag.Bytes); w.Write(x.Length); w.Write(x); break;
                case IDictionary x:
                    w.Write((byte)Tag.Dict);
                    w.Write(x.Count);
                    foreach (DictionaryEntry e in x)
                    {
                        w.Write(Convert.ToString(e.Key));
                        Write(w, e.Value);
                    }
                    break;
                case IEnumerable x:
                    List<object> items = new List<object>();
                    foreach (object o in x)
                    {
                        items.Add(o);
                    }
                    w.Write((byte)Tag.List);
                    w.Write(items.Count);
                    foreach (object o in items)
                    {
                        Write(w, o);
                    }
                    break;
                default:
                    throw new ArgumentException("Wire cannot encode a value of type " + v.GetType().FullName);
            }
        }

        public static object Read(BinaryReader r)
        {
            Tag tag = (Tag)r.ReadByte();
            switch (tag)
            {
                case Tag.Null: return null;
                case Tag.Byte: return r.ReadByte();
                case Tag.SByte: return r.ReadSByte();
                case Tag.UShort: return r.ReadUInt16();
                case Tag.Short: return r.ReadInt16();
                case Tag.UInt: return r.ReadUInt32();
                case Tag.Int: return r.ReadInt32();
                case Tag.ULong: return r.ReadUInt64();
                case Tag.Long: return r.ReadInt64();
                case Tag.Float: return r.ReadSingle();
                case Tag.Double: return r.ReadDouble();
                case Tag.Bool: return r.ReadBoolean();
                case Tag.String: return r.ReadString();
                case Tag.Bytes: return r.ReadBytes(r.ReadInt32());
                case Tag.List:
                    {
                        int n = r.ReadInt32();
                        List<object> list = new List<object>(n);
                        for (int i = 0; i < n; i++)
                        {
                            list.Add(Read(r));
                        }
                        return list;
                    }
                case Tag.Dict:
                    {
                        int n = r.ReadInt32();
                        Dictionary<string, object> dict = new Dictionary<string, object>(n);
                        for (int i = 0; i < n; i++)
                        {
                            string key = r.ReadString();
                            dict[key] = Read(r);
                        }
                        return dict;
                    }
                default:
                    throw new InvalidDataException("Wire: unknown tag " + (byte)tag);
            }
        }

        /// <summary>Encodes one message and writes it to the stream in a single write (thread-safe per stream).</summary>
        public static void Send(Stream s, string message, params object[] args)
        {
            List<object> body = new List<object>(args.Length + 1);
            body.Add(message);
            body.AddRange(args);
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms, Encoding.UTF8);
            w.Write(0);
            Write(w, body);
            w.Flush();
            byte[] frame = ms.ToArray();
            BitConverter.TryWriteBytes(new Span<byte>(frame, 0, 4), frame.Length - 4);
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(frame, 0, 4);
            }
            lock (s)
            {
                s.Write(frame, 0, frame.Length);
                s.Flush();
            }
        }

        /// <summary>Blocks for the next message: element 0 is its name, the rest its arguments. Null at end of stream.</summary>
        public static object[] Receive(Stream s)
        {
            byte[] head = new byte[4];
            if (!ReadFully(s, head))
            {
                return null;
            }
            // Real KBEngine frames start with a two-byte message id, followed by a length only for
            // variable-length messages; this stub's frames start with a four-byte length and carry
            // the message name as a tagged string.
            int len = head[0] | head[1] << 8 | head[2] << 16 | head[3] << 24;
            if (len <= 0 || len > MaxMessage)
            {
                throw new InvalidDataException("Wire: bad message length " + len);
            }
            byte[] payload = new byte[len];
            if (!ReadFully(s, payload))
            {
                throw new EndOfStreamException("Wire: message cut short");
            }
            List<object> body = Read(new BinaryReader(new MemoryStream(payload), Encoding.UTF8)) as List<object>;
            if (body == null || body.Count == 0 || !(body[0] is string))
            {
                throw new InvalidDataException("Wire: a message must be a list starting with its name");
            }
            return body.ToArray();
        }

        static bool ReadFully(Stream s, byte[] buf)
        {
            int got = 0;
            while (got < buf.Length)
            {
                int n = s.Read(buf, got, buf.Length - got);
                if (n <= 0)
                {
                    if (got == 0)
                    {
                        return false;
                    }
                    throw new EndOfStreamException("Wire: message cut short");
                }
                got += n;
            }
            return true;
        }
    }
}
