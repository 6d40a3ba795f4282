/*
 * Serializes extension data to and from string arrays by way of two overridable hooks. `OnSave`
 * and `OnLoad` receive a binary writer or reader, and return true by default. The Ex variants
 * build streams with `REXSerialization`. The plain variants use a memory stream with Base64 text
 * split into chunks. Overloads without a mode use `ModeObject`.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Autodesk.REX.Framework;


namespace REX.Common
{
    public class REXSerializationHelper
    {
        public virtual bool OnSave(ref BinaryWriter Data, REXSystem.DataOperationType Operation, REXExtensionData.DataMode DataModeSet)
        {
            return true;
        }

        public virtual bool OnLoad(ref BinaryReader Data, REXSystem.DataOperationType Operation, REXExtensionData.DataMode DataModeSet)
        {
            return true;
        }
        public bool SaveToStringEx(ref string[] ToString, REXSystem.DataOperationType Operation)
        {
            return SaveToStringEx(ref ToString, Operation, REXExtensionData.DataMode.ModeObject);
        }

        /// <summary>
        /// The string is produced even when `OnSave` returns false; the return value only reports
        /// the hook's result.
        /// </summary>
        public bool SaveToStringEx(ref string[] ToString, REXSystem.DataOperationType Operation, REXExtensionData.DataMode DataModeSet)
        {
            BinaryWriter Writer = REXSerialization.CreateBinaryWriter();
            bool Ret = OnSave(ref Writer, Operation, DataModeSet);
            REXSerialization.SaveToString(ref ToString, Writer);
            Writer.Close();
            return Ret;
        }

        public bool LoadFromStringEx(ref string[] FromString, REXSystem.DataOperationType Operation)
        {
            return LoadFromStringEx(ref FromString, Operation, REXExtensionData.DataMode.ModeObject);
        }

        /// <summary>
        /// Returns false without calling `OnLoad` when no reader can be built from the strings.
        /// </summary>
        public bool LoadFromStringEx(ref string[] FromString, REXSystem.DataOperationType Operation, REXExtensionData.DataMode DataModeSet)
        {
            BinaryReader Reader = REXSerialization.CreateBinaryReader(ref FromString);
            if (Reader == null) return false;
            bool Ret = OnLoad(ref Reader, Operation, DataModeSet);
            Reader.Close();
            return Ret;
        }

        public bool SaveToString(ref string[] ToString, REXSystem.DataOperationType Operation)
        {
            return SaveToString(ref ToString, Operation, REXExtensionData.DataMode.ModeObject);
        }

        /// <summary>
        /// If `OnSave` returns false, `ToString` becomes an empty array. Otherwise the Base64 text
        /// is split into pieces of at most 2147483646 characters; for example, 2×2147483646+5
        /// characters gives three strings, the last holding 5 characters.
        /// </summary>
        public bool SaveToString(ref string[] ToString,REXSystem.DataOperationType Operation, REXExtensionData.DataMode DataModeSet)
        {
            MemoryStream Buffer = new MemoryStream();
            BinaryWriter Writer = new BinaryWriter(Buffer);
            bool Ret = OnSave(ref Writer, Operation, DataModeSet);
            List<string> retList = new List<string>();
            if (Ret)
            {
                Base64Encoder base64Encoder = new Base64Encoder(Buffer.ToArray());
                char[] base64Array = base64Encoder.GetEncoded();
                if (base64Array.Length > 2147483646)
                {
                    int Index = 0;
                    while (Index + 2147483646 < base64Array.Length)
                    {
                        retList.Add(new string(base64Array, Index, 2147483646));
                        Index = Index + 2147483646;
                    }
                    if (Index < base64Array.Length)
                    {
                      retList.Add(new string(base64Array, Index, base64Array.Length - Index));
                    }
                }
                else
                {
                    retList.Add(new string(base64Array));
                }
            }
            ToString = retList.ToArray();
            Writer.Close();
            return Ret;
        }

        public bool LoadFromString(ref string[] FromString, REXSystem.DataOperationType Operation)
        {
            return LoadFromString(ref FromString, Operation, REXExtensionData.DataMode.ModeObject);
        }
        
        /// <summary>
        /// Joins all pieces in order before decoding, so a chunked save from `SaveToString` reads
        /// back as one stream.
        /// </summary>
        public bool LoadFromString(ref string[] FromString, REXSystem.DataOperationType Operation, REXExtensionData.DataMode DataModeSet)
        {
            List<char> base64List = new List<char>();
            for (int i = 0; i < FromString.Length; i++)
            {
                base64List.AddRange(FromString[i]);

            }
            Base64Decoder base64Decoder = new Base64Decoder(base64List.ToArray());
            BinaryReader Reader = new BinaryReader(new MemoryStream(base64Decoder.GetDecoded()));
            bool Ret = OnLoad(ref Reader, Operation, DataModeSet);
            Reader.Close();
            return Ret;
        }
    }
}
