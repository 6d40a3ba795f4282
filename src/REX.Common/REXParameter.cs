/*
 * Describes one stored parameter by id, name, type and an attached object. The type-based
 * constructor derives the name from the enum, e.g. `ParameterType.Extension` gives "Extension".
 * `ParameterState` lists the states that lookups check.
 */
using System;

namespace REX.Common
{
    public class REXParameter
    {
        /// <summary>
        /// `MaxData` matches the five Data entries (Data, Data1–Data4) and `MaxBuffer` the ten
        /// Buffer entries (Buffer, Buffer1–Buffer9).
        /// </summary>
        public const int MaxData = 5;
        public const int MaxBuffer = 10;

        public enum ParameterState { Missing, Ok, Copied, Other, ParameterError }

        public Guid Id;
        public String Name;
        public ParameterType Type;
        public Object Object;

        public enum ParameterType
        {
            Parameters,
            Extension,
            Id,
            Group,
            New,
            Data,
            Data1,
            Data2,
            Data3,
            Data4,
            Position,
            Extensions,
            Buffer,
            Buffer1,
            Buffer2,
            Buffer3,
            Buffer4,
            Buffer5,
            Buffer6,
            Buffer7,
            Buffer8,
            Buffer9,
            Tag,
            ViewId
        };
        public REXParameter(ParameterType Type)
        {
            this.Type = Type;
            this.Name = Type.ToString();
        }

        /// <summary>
        /// Type is not set here, so it keeps the default `ParameterType.Parameters`.
        /// </summary>
        public REXParameter(Guid Id, String Name)
        {
            this.Id = Id;
            this.Name = Name;
        }
    }
}
