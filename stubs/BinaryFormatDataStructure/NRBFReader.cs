// Stand-in for the BinaryFormatDataStructure library (not served as a package): it reads a .NET
// binary-formatter (NRBF) stream into objects whose fields can be looked up by name, handing the
// decoding on to System.Formats.Nrbf. Only what the office system's legacy item reader calls.
using System.Formats.Nrbf;
using System.IO;

namespace BinaryFormatDataStructure
{
    public static class NRBFReader
    {
        /// <summary>Reads the root record of the stream: a <see cref="BinaryObject"/> for a class, else its value.</summary>
        public static object ReadStream(Stream stream)
        {
            return BinaryObject.ToValue(NrbfDecoder.Decode(stream, leaveOpen: true));
        }
    }

    /// <summary>A serialized class instance; the indexer gives a field's value by member name.</summary>
    public class BinaryObject
    {
        private readonly ClassRecord _record;

        internal BinaryObject(ClassRecord record)
        {
            _record = record;
        }

        public string TypeName => _record.TypeName.FullName;

        public object this[string memberName] => ToValue(_record.GetRawValue(memberName));

        internal static object ToValue(object value)
        {
            switch (value)
            {
                case ClassRecord classRecord:
                    return new BinaryObject(classRecord);
                case SZArrayRecord<byte> bytes:
                    return bytes.GetArray();
                case PrimitiveTypeRecord primitive:
                    return primitive.Value;
                default:
                    return value;
            }
        }
    }
}
