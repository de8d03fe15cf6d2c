/*
 * Protocol Buffers message contracts for protobuf-net. SCSettingDone carries a canceled flag as
 * field 1; CSCloseServer carries a close reason string as field 1. Each keeps a private extension
 * object, which protobuf-net uses to hold fields it does not recognise.
 */
namespace fenrelin.live.agent
{
    [global::ProtoBuf.ProtoContract()]
    public class SCSettingDone : global::ProtoBuf.IExtensible
    {
        private global::ProtoBuf.IExtension __pbn__extensionData;
        /// <summary>
        /// Creates the extension store on demand when createIfMissing is true.
        /// </summary>
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);
        }

        [global::ProtoBuf.ProtoMember(1, Name = @"canceled")]
        public bool Canceled { get; set; }

        public SCSettingDone()
        {
        }
    }

    [global::ProtoBuf.ProtoContract()]
    public class CSCloseServer : global::ProtoBuf.IExtensible
    {
        private global::ProtoBuf.IExtension __pbn__extensionData;
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
        {
            return global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);
        }

        /// <summary>
        /// The DefaultValue matches the "" initializer, so protobuf-net can omit an empty reason
        /// when serializing, and a missing field reads back as empty, not null.
        /// </summary>
        [global::ProtoBuf.ProtoMember(1, Name = @"close_reason")]
        [global::System.ComponentModel.DefaultValue("")]
        public string CloseReason { get; set; } = "";

        public CSCloseServer()
        {
        }
    }
}
