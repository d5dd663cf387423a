/*
 * Attribute that marks a field or property for protobuf serialization under a positive numeric
 * tag, with an optional name, data format and option flags. The tag is fixed at construction. The
 * four boolean properties read and write one shared flags field, so each setter changes only its
 * own bit, while Options reads or replaces all bits at once. Setting Options after a boolean
 * property therefore discards that earlier setting.
 */
using System;
namespace ProtoBuf
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public class ProtoMemberAttribute : Attribute
    {
        
        
        
        public ProtoMemberAttribute(int tag)
        {
            // Zero and negative tags are rejected, so a stored tag is always at least 1.
            if (tag <= 0) throw new ArgumentOutOfRangeException("tag");
            this.tag = tag;
        }
        private readonly int tag;
        private MemberSerializationOptions options;

        
        
        
        public string Name { get { return name; } set { name = value; } }
        private string name;

        
        
        
        public DataFormat DataFormat { get { return dataFormat; } set { dataFormat = value; } }
        private DataFormat dataFormat;

        
        
        
        public int Tag { get { return tag; } }

        
        
        
        public bool IsRequired {
            // True only when the Required bit is set, whatever other bits are set too.
            get { return (options & MemberSerializationOptions.Required) == MemberSerializationOptions.Required; }
            // Clearing uses the complement mask, so the other flags, such as Packed, keep their
            // values.
            set { if (value) options |= MemberSerializationOptions.Required; else options &= ~MemberSerializationOptions.Required; }
        }

        
        
        
        public bool IsPacked {
            get { return (options & MemberSerializationOptions.Packed) == MemberSerializationOptions.Packed; }
            set { if (value) options |= MemberSerializationOptions.Packed; else options &= ~MemberSerializationOptions.Packed; }
        }

        
        
        
        public bool AsReference
        {
            get { return (options & MemberSerializationOptions.AsReference) == MemberSerializationOptions.AsReference; }
            set { if (value) options |= MemberSerializationOptions.AsReference; else options &= ~MemberSerializationOptions.AsReference; }
        }

        
        
        
        public bool DynamicType
        {
            get { return (options & MemberSerializationOptions.DynamicType) == MemberSerializationOptions.DynamicType; }
            set { if (value) options |= MemberSerializationOptions.DynamicType; else options &= ~MemberSerializationOptions.DynamicType; }
        }
        
        
        
        
        public MemberSerializationOptions Options
        {
            get { return options; }
            set { options = value; }
        }
    }
}
