/*
 * Turns binary data into base64 string arrays and back. A caller writes through the writer from
 * CreateBinaryWriter, then SaveToString encodes the whole stream as a one-element array.
 * CreateBinaryReader joins and decodes such arrays for reading.
 */
using System;
using System.IO;

namespace REX.Common
{
    public static class REXSerialization
    {
        public static BinaryWriter CreateBinaryWriter()
        {
            return new BinaryWriter(new MemoryStream());
        }

        /// <summary>The whole content of the writer's stream, from its start, as base64.</summary>
        public static bool SaveToString(ref string[] ToString, BinaryWriter Writer)
        {
            // Flushing pushes buffered bytes into the stream before it is copied.
            Writer.Flush();
            MemoryStream Buffer = new MemoryStream();
            // Rewinding makes the copy take everything written, whatever the current position, and
            // it leaves the position at the end.
            Writer.BaseStream.Seek(0, SeekOrigin.Begin);
            Writer.BaseStream.CopyTo(Buffer);
            ToString = new string[] { new string(new Base64Encoder(Buffer.ToArray()).GetEncoded()) };
            return true;
        }

        /// <summary>A reader on the decoded strings, or null when there is nothing to read.</summary>
        public static BinaryReader? CreateBinaryReader(ref string[] FromString)
        {
            // A null array, or one holding only empty strings, gives "" and so a null reader, and
            // split pieces are joined before decoding.
            string Data = FromString == null ? "" : String.Concat(FromString);
            if (Data == "") return null;
            return new BinaryReader(new MemoryStream(new Base64Decoder(Data.ToCharArray()).GetDecoded()));
        }
    }

    public class Base64Encoder
    {
        readonly byte[] Data;

        public Base64Encoder(byte[] Data) { this.Data = Data; }

        public char[] GetEncoded() { return Convert.ToBase64String(Data).ToCharArray(); }
    }

    public class Base64Decoder
    {
        readonly char[] Data;

        public Base64Decoder(char[] Data) { this.Data = Data; }

        public byte[] GetDecoded() { return Convert.FromBase64CharArray(Data, 0, Data.Length); }
    }
}
