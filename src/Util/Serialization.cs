/*
 * Each component is stored as a four-byte little-endian float, so a Vector2 takes 8 bytes and a
 * Color 16. Nothing marks the type in the stream, so each reader must be called at the position
 * where its matching writer wrote.
 */
using System.IO;
using UnityEngine;

namespace Util
{
    /// <summary>
    /// Writes and reads engine values on binary streams
    /// </summary>
    public static class Serialization
    {
        public static void WriteVector2(Vector2 v, BinaryWriter writer)
        {
            writer.Write(v.x);
            writer.Write(v.y);
        }

        public static Vector2 ReadVector2(BinaryReader reader)
        {
            float x = reader.ReadSingle();
            return new Vector2(x, reader.ReadSingle());
        }

        public static void WriteColor(Color c, BinaryWriter writer)
        {
            writer.Write(c.r);
            writer.Write(c.g);
            writer.Write(c.b);
            writer.Write(c.a);
        }

        public static Color ReadColor(this BinaryReader reader)
        {
            // Reads in WriteColor's order: r, g, b, then alpha.
            float r = reader.ReadSingle(), g = reader.ReadSingle(), b = reader.ReadSingle();
            return new Color(r, g, b, reader.ReadSingle());
        }
    }
}
