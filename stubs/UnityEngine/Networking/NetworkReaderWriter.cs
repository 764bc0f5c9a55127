// Stand-in for UNET's NetworkWriter/NetworkReader (little-endian, packed integers) and its generated array readers/writers.
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    public class NetworkWriter
    {
        readonly MemoryStream stream = new MemoryStream();
        readonly BinaryWriter w;

        public NetworkWriter() { w = new BinaryWriter(stream, Encoding.UTF8); }

        public byte[] ToArray() { w.Flush(); return stream.ToArray(); }

        public void Write(float value) => w.Write(value);
        public void Write(bool value) => w.Write(value);
        public void Write(Vector2 value) { w.Write(value.x); w.Write(value.y); }
        public void Write(Vector3 value) { w.Write(value.x); w.Write(value.y); w.Write(value.z); }
        public void Write(Color value) { w.Write(value.r); w.Write(value.g); w.Write(value.b); w.Write(value.a); }

        /// <summary>Length + 1 packed (0 marks null), then UTF-8 bytes.</summary>
        public void Write(string value) => WriteBytesFull(value == null ? null : Encoding.UTF8.GetBytes(value));

        /// <summary>Length + 1 packed (0 marks null), then the bytes.</summary>
        public void WriteBytesFull(byte[] buffer)
        {
            // UNET's NetworkWriter writes strings and byte arrays with a 16-bit byte count and no
            // null marker, so a null string goes out as length 0 and reads back empty there; these
            // packed length + 1 payloads do not match UNET's bytes.
            if (buffer == null) { WritePackedUInt32(0); return; }
            WritePackedUInt32((uint)buffer.Length + 1);
            w.Write(buffer);
        }

        /// <summary>1 byte up to 240, 2 up to 2287, 3 up to 67823, 4 up to 16777215, else 5.</summary>
        public void WritePackedUInt32(uint value)
        {
            if (value <= 240) { w.Write((byte)value); }
            else if (value <= 2287) { w.Write((byte)((value - 240) / 256 + 241)); w.Write((byte)((value - 240) % 256)); }
            else if (value <= 67823) { w.Write((byte)249); w.Write((byte)((value - 2288) / 256)); w.Write((byte)((value - 2288) % 256)); }
            else if (value <= 16777215) { w.Write((byte)250); w.Write((byte)value); w.Write((byte)(value >> 8)); w.Write((byte)(value >> 16)); }
            else { w.Write((byte)251); w.Write(value); }
        }
    }

    public class NetworkReader
    {
        readonly BinaryReader r;

        public NetworkReader() : this(Array.Empty<byte>()) { }
        public NetworkReader(byte[] buffer) { r = new BinaryReader(new MemoryStream(buffer ?? Array.Empty<byte>()), Encoding.UTF8); }

        public int Position => (int)r.BaseStream.Position;
        public int Length => (int)r.BaseStream.Length;

        /// <summary>
        /// Reading past the end throws EndOfStreamException from BinaryReader here, where UNET's
        /// reader throws IndexOutOfRangeException.
        /// </summary>
        public short ReadInt16() => r.ReadInt16();
        public float ReadSingle() => r.ReadSingle();
        public bool ReadBoolean() => r.ReadBoolean();
        public Vector2 ReadVector2() => new Vector2(r.ReadSingle(), r.ReadSingle());
        public Vector3 ReadVector3() => new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
        public Color ReadColor() => new Color(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle());

        public string ReadString()
        {
            var bytes = ReadBytesAndSize();
            return bytes == null ? null : Encoding.UTF8.GetString(bytes);
        }

        public byte[] ReadBytesAndSize()
        {
            uint count = ReadPackedUInt32();
            if (count == 0) return null;
            if (count - 1 > Length - Position) throw new EndOfStreamException("NetworkReader: byte array longer than the message");
            return r.ReadBytes((int)(count - 1));
        }

        public uint ReadPackedUInt32()
        {
            byte a0 = r.ReadByte();
            if (a0 < 241) return a0;
            if (a0 <= 248) return (uint)(240 + 256 * (a0 - 241) + r.ReadByte());
            if (a0 == 249) { uint hi = r.ReadByte(); return 2288 + 256 * hi + r.ReadByte(); }
            if (a0 == 250) { uint b0 = r.ReadByte(), b1 = r.ReadByte(), b2 = r.ReadByte(); return b0 | (b1 << 8) | (b2 << 16); }
            if (a0 == 251) return r.ReadUInt32();
            throw new IndexOutOfRangeException("ReadPackedUInt32() failure: " + a0);
        }
    }
}

namespace Unity
{
    using UnityEngine;
    using UnityEngine.Networking;

    /// <summary>Array readers/writers: count + 1 packed (0 marks null), then the elements.</summary>
    public static class GeneratedNetworkCode
    {
        public static void _WriteArrayVector3_None(NetworkWriter writer, Vector3[] value)
        {
            if (value == null) { writer.WritePackedUInt32(0); return; }
            writer.WritePackedUInt32((uint)value.Length + 1);
            foreach (var v in value) writer.Write(v);
        }

        public static Vector3[] _ReadArrayVector3_None(NetworkReader reader)
        {
            uint count = reader.ReadPackedUInt32();
            if (count == 0) return null;
            var result = new Vector3[count - 1];
            for (int i = 0; i < result.Length; i++) result[i] = reader.ReadVector3();
            return result;
        }

        public static void _WriteArrayInt32_None(NetworkWriter writer, int[] value)
        {
            if (value == null) { writer.WritePackedUInt32(0); return; }
            writer.WritePackedUInt32((uint)value.Length + 1);
            foreach (var v in value) writer.WritePackedUInt32((uint)v);
        }

        public static int[] _ReadArrayInt32_None(NetworkReader reader)
        {
            uint count = reader.ReadPackedUInt32();
            if (count == 0) return null;
            var result = new int[count - 1];
            for (int i = 0; i < result.Length; i++) result[i] = (int)reader.ReadPackedUInt32();
            return result;
        }
    }
}
