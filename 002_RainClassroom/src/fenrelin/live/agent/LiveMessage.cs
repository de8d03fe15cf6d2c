/*
 * Defines protobuf-net message contracts for two envelopes, CSMessage and SCMessage, and the
 * payload types they carry. Each envelope keeps exactly one payload in a single
 * DiscriminatedUnionObject slot. Assigning any payload property replaces whatever was stored
 * before, and PayloadCase reports which one is active. The leaf types are flat records of strings,
 * integers, bools and nested messages. Every class implements IExtensible, so fields read from the
 * wire that match no declared ProtoMember are kept in its private extension slot instead of being
 * dropped.
 */
namespace fenrelin.live.agent
{
    using global::System;
    using global::System.Collections.Generic;

    #region Messages

    [global::ProtoBuf.ProtoContract()]
    public class CSMessage : global::ProtoBuf.IExtensible
    {
        /// <summary>
        /// Created lazily through GetExtensionObject and filled by protobuf-net with any wire
        /// fields that no ProtoMember below matches. Keeping them lets a message be read and
        /// rewritten without losing unknown fields.
        /// </summary>
        private global::ProtoBuf.IExtension __pbn__extensionData;
        /// <summary>
        /// One slot holds both the field number (discriminator) and the object for all eleven
        /// payload properties, so at most one can be set at a time. A default struct has
        /// discriminator 0, which PayloadCase reports as None.
        /// </summary>
        private global::ProtoBuf.DiscriminatedUnionObject __pbn__payload;

        /// <summary>
        /// Produces "CS", then the active case name, then the payload serialized by Json.NET. With
        /// HeartBeat set to a CSHeartbeat whose Timestamp is 5, the result is CSHeartBeat:
        /// {"Timestamp":5}. With nothing set, the object is null and the result is CSNone: null.
        /// </summary>
        public override string ToString()
        {
            return string.Format("CS{0}: {1}", PayloadCase, Newtonsoft.Json.JsonConvert.SerializeObject(__pbn__payload.Object));
        }
        /// <summary>
        /// This is an explicit interface member, so it is reachable only through an IExtensible
        /// reference, which is how protobuf-net calls it. With createIfMissing false and nothing
        /// stored, it returns null.
        /// </summary>
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
            => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);

        [global::ProtoBuf.ProtoMember(1, Name = @"start_live")]
        public CSStartLive StartLive
        {
            // The getter returns null unless the slot's discriminator is 1. Reading a case that is
            // not active is therefore not an error; it simply yields null.
            get => __pbn__payload.Is(1) ? ((CSStartLive)__pbn__payload.Object) : default;
            // This overwrites the shared slot whatever case it held before. Setting StartLive
            // after HeartBeat leaves HeartBeat reading as null and PayloadCase as StartLive.
            set => __pbn__payload = new global::ProtoBuf.DiscriminatedUnionObject(1, value);
        }
        /// <summary>
        /// protobuf-net calls ShouldSerialize&lt;Property&gt; before writing a member. Because each
        /// of these checks the discriminator, only the active case's field is written to the wire.
        /// </summary>
        public bool ShouldSerializeStartLive() => __pbn__payload.Is(1);
        /// <summary>
        /// This clears the slot only when its discriminator is currently 1. If another case is
        /// active, the call changes nothing.
        /// </summary>
        public void ResetStartLive() => global::ProtoBuf.DiscriminatedUnionObject.Reset(ref __pbn__payload, 1);

        [global::ProtoBuf.ProtoMember(2, Name = @"stop_live")]
        public CSStopLive StopLive
        {
            get => __pbn__payload.Is(2) ? ((CSStopLive)__pbn__payload.Object) : default;
            set => __pbn__payload = new global::ProtoBuf.DiscriminatedUnionObject(2, value);
        }
        public bool ShouldSerializeStopLive() => __pbn__payload.Is(2);
        public void ResetStopLive() => global::ProtoBuf.DiscriminatedUnionObject.Reset(ref __pbn__payload, 2);

        [global::ProtoBuf.ProtoMember(3, Name = @"start_rtmp_push")]
        public CSStartRtmpPush StartRtmpPush
        {
            get => __pbn__payload.Is(3) ? ((CSStartRtmpPush)__pbn__payload.Object) : default;
            set => __pbn__payload = new global::ProtoBuf.DiscriminatedUnionObject(3, value);
        }
        public bool ShouldSerializeStartRtmpPush() => __pbn__payload.Is(3);
        public void ResetStartRtmpPush() => global::ProtoBuf.DiscriminatedUnionObject.Reset(ref __pbn__payload, 3);

        [global::ProtoBuf.ProtoMember(4, Name = @"stop_rtmp_push")]
        public CSStopRtmpPush StopRtmpPush
        {
            get => __pbn__payload.Is(4) ? ((CSStopRtmpPush)__pbn__payload.Object) : default;
            set => __pbn__payload = new global::ProtoBuf.DiscriminatedUnionObject(4, value);
        }
        public bool ShouldSerializeStopRtmpPush() => __pbn__payload.Is(4);
        public void ResetStopRtmpPush() => global::ProtoBuf.DiscriminatedUnionObject.Reset(ref __pbn__payload, 4);

        /// <summary>
        /// The heartbeat uses field number 5 in this envelope. The number in ProtoMember, the
        /// numbers passed to Is/Reset/the constructor, and the PayloadOneofCase value must all
        /// agree, or the getter and PayloadCase will disagree with what was serialized.
        /// </summary>
        [global::ProtoBuf.ProtoMember(5, Name = @"heart_beat")]
        public CSHeartbeat HeartBeat
        {
            get => __pbn__payload.Is(5) ? ((CSHeartbeat)__pbn__payload.Object) : default;
            set => __pbn__payload = new global::ProtoBuf.DiscriminatedUnionObject(5, value);
        }
        public bool ShouldSerializeHeartBeat() => __pbn__payload.Is(5);
        public void ResetHeartBeat() => global::ProtoBuf.DiscriminatedUnionObject.Reset(ref __pbn__payload, 5);

        [global::ProtoBuf.ProtoMember(6, Name = @"set_preview_status")]
        public CSSetPreviewStatus SetPreviewStatus
        {
            get => __pbn__payload.Is(6) ? ((CSSetPreviewStatus)__pbn__payload.Object) : default;
            set => __pbn__payload = new global::ProtoBuf.DiscriminatedUnionObject(6, value);
        }
        public bool ShouldSerializeSetPreviewStatus() => __pbn__payload.Is(6);
        public void ResetSetPreviewStatus() => global::ProtoBuf.DiscriminatedUnionObject.Reset(ref __pbn__payload, 6);

        [global::ProtoBuf.ProtoMember(7, Name = @"set_audio_parameters")]
        public CSSetAudioParameters SetAudioParameters
        {
            get => __pbn__payload.Is(7) ? ((CSSetAudioParameters)__pbn__payload.Object) : default;
            set => __pbn__payload = new global::ProtoBuf.DiscriminatedUnionObject(7, value);
        }
        public bool ShouldSerializeSetAudioParameters() => __pbn__payload.Is(7);
        public void ResetSetAudioParameters() => global::ProtoBuf.DiscriminatedUnionObject.Reset(ref __pbn__payload, 7);

        [global::ProtoBuf.ProtoMember(8, Name = @"show_main_window")]
        public CSShowMainWindow ShowMainWindow
        {
            get => __pbn__payload.Is(8) ? ((CSShowMainWindow)__pbn__payload.Object) : default;
            set => __pbn__payload = new global::ProtoBuf.DiscriminatedUnionObject(8, value);
        }
        public bool ShouldSerializeShowMainWindow() => __pbn__payload.Is(8);
        public void ResetShowMainWindow() => global::ProtoBuf.DiscriminatedUnionObject.Reset(ref __pbn__payload, 8);

        [global::ProtoBuf.ProtoMember(9, Name = @"close_server")]
        public CSCloseServer CloseServer
        {
            get => __pbn__payload.Is(9) ? ((CSCloseServer)__pbn__payload.Object) : default;
            set => __pbn__payload = new global::ProtoBuf.DiscriminatedUnionObject(9, value);
        }
        public bool ShouldSerializeCloseServer() => __pbn__payload.Is(9);
        public void ResetCloseServer() => global::ProtoBuf.DiscriminatedUnionObject.Reset(ref __pbn__payload, 9);

        /// <summary>
        /// SetContext and AddWatermark take field numbers 10 and 11. Any new case needs a fresh
        /// number not used by the ten above.
        /// </summary>
        [global::ProtoBuf.ProtoMember(10, Name = @"set_context")]
        public CSSetContext SetContext
        {
            get => __pbn__payload.Is(10) ? ((CSSetContext)__pbn__payload.Object) : default;
            set => __pbn__payload = new global::ProtoBuf.DiscriminatedUnionObject(10, value);
        }
        public bool ShouldSerializeSetContext() => __pbn__payload.Is(10);
        public void ResetSetContext() => global::ProtoBuf.DiscriminatedUnionObject.Reset(ref __pbn__payload, 10);

        [global::ProtoBuf.ProtoMember(11, Name = @"add_watermark")]
        public CSAddWatermark AddWatermark
        {
            get => __pbn__payload.Is(11) ? ((CSAddWatermark)__pbn__payload.Object) : default;
            set => __pbn__payload = new global::ProtoBuf.DiscriminatedUnionObject(11, value);
        }
        public bool ShouldSerializeAddWatermark() => __pbn__payload.Is(11);
        public void ResetAddWatermark() => global::ProtoBuf.DiscriminatedUnionObject.Reset(ref __pbn__payload, 11);

        /// <summary>
        /// This casts the raw discriminator straight to the enum. A discriminator with no matching
        /// member would show as an unnamed numeric enum value rather than throw.
        /// </summary>
        public PayloadOneofCase PayloadCase => (PayloadOneofCase)__pbn__payload.Discriminator;
        /// <summary>
        /// Each member's value equals the ProtoMember number of the property with the same name.
        /// ToString and PayloadCase rely on this to name the active case.
        /// </summary>
        public enum PayloadOneofCase
        {
            None = 0,
            StartLive = 1,
            StopLive = 2,
            StartRtmpPush = 3,
            StopRtmpPush = 4,
            HeartBeat = 5,
            SetPreviewStatus = 6,
            SetAudioParameters = 7,
            ShowMainWindow = 8,
            CloseServer = 9,
            SetContext = 10,
            AddWatermark = 11,
        }
    }

    /// <summary>
    /// This mirrors CSMessage, with its own independent numbering from 1 to 8. Field 1 here is
    /// live_status_changed, whereas field 1 in CSMessage is start_live. Bytes must be deserialized
    /// into the envelope type they were written from, or the payload is misread.
    /// </summary>
    [global::ProtoBuf.ProtoContract()]
    public class SCMessage : global::ProtoBuf.IExtensible
    {
        private global::ProtoBuf.IExtension __pbn__extensionData;
        /// <summary>
        /// This is the single shared payload slot for the eight SC cases. The same one-at-a-time
        /// rules as in CSMessage apply.
        /// </summary>
        private global::ProtoBuf.DiscriminatedUnionObject __pbn__payload;

        public override string ToString()
        {
            // The format matches CSMessage.ToString but uses the "SC" prefix, so log lines show
            // which envelope type was printed.
            return string.Format("SC{0}: {1}", PayloadCase, Newtonsoft.Json.JsonConvert.SerializeObject(__pbn__payload.Object));
        }
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
            => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);

        [global::ProtoBuf.ProtoMember(1, Name = @"live_status_changed")]
        public SCLiveStatusChanged LiveStatusChanged
        {
            get => __pbn__payload.Is(1) ? ((SCLiveStatusChanged)__pbn__payload.Object) : default;
            set => __pbn__payload = new global::ProtoBuf.DiscriminatedUnionObject(1, value);
        }
        public bool ShouldSerializeLiveStatusChanged() => __pbn__payload.Is(1);
        public void ResetLiveStatusChanged() => global::ProtoBuf.DiscriminatedUnionObject.Reset(ref __pbn__payload, 1);

        [global::ProtoBuf.ProtoMember(2, Name = @"start_rtmp_push_response")]
        public SCStartRtmpPushResponse StartRtmpPushResponse
        {
            get => __pbn__payload.Is(2) ? ((SCStartRtmpPushResponse)__pbn__payload.Object) : default;
            set => __pbn__payload = new global::ProtoBuf.DiscriminatedUnionObject(2, value);
        }
        public bool ShouldSerializeStartRtmpPushResponse() => __pbn__payload.Is(2);
        public void ResetStartRtmpPushResponse() => global::ProtoBuf.DiscriminatedUnionObject.Reset(ref __pbn__payload, 2);

        [global::ProtoBuf.ProtoMember(3, Name = @"stop_rtmp_push_response")]
        public SCStopRtmpPushResponse StopRtmpPushResponse
        {
            get => __pbn__payload.Is(3) ? ((SCStopRtmpPushResponse)__pbn__payload.Object) : default;
            set => __pbn__payload = new global::ProtoBuf.DiscriminatedUnionObject(3, value);
        }
        public bool ShouldSerializeStopRtmpPushResponse() => __pbn__payload.Is(3);
        public void ResetStopRtmpPushResponse() => global::ProtoBuf.DiscriminatedUnionObject.Reset(ref __pbn__payload, 3);

        [global::ProtoBuf.ProtoMember(4, Name = @"heart_beat_ack")]
        public SCHeartbeatAck HeartBeatAck
        {
            get => __pbn__payload.Is(4) ? ((SCHeartbeatAck)__pbn__payload.Object) : default;
            set => __pbn__payload = new global::ProtoBuf.DiscriminatedUnionObject(4, value);
        }
        public bool ShouldSerializeHeartBeatAck() => __pbn__payload.Is(4);
        public void ResetHeartBeatAck() => global::ProtoBuf.DiscriminatedUnionObject.Reset(ref __pbn__payload, 4);

        [global::ProtoBuf.ProtoMember(5, Name = @"audio_parameters_changed")]
        public SCAudioParametersChanged AudioParametersChanged
        {
            get => __pbn__payload.Is(5) ? ((SCAudioParametersChanged)__pbn__payload.Object) : default;
            set => __pbn__payload = new global::ProtoBuf.DiscriminatedUnionObject(5, value);
        }
        public bool ShouldSerializeAudioParametersChanged() => __pbn__payload.Is(5);
        public void ResetAudioParametersChanged() => global::ProtoBuf.DiscriminatedUnionObject.Reset(ref __pbn__payload, 5);

        [global::ProtoBuf.ProtoMember(6, Name = @"setting_done")]
        public SCSettingDone SettingDone
        {
            get => __pbn__payload.Is(6) ? ((SCSettingDone)__pbn__payload.Object) : default;
            set => __pbn__payload = new global::ProtoBuf.DiscriminatedUnionObject(6, value);
        }
        public bool ShouldSerializeSettingDone() => __pbn__payload.Is(6);
        public void ResetSettingDone() => global::ProtoBuf.DiscriminatedUnionObject.Reset(ref __pbn__payload, 6);

        [global::ProtoBuf.ProtoMember(7, Name = @"set_context_response")]
        public SCSetContextResponse SetContextResponse
        {
            get => __pbn__payload.Is(7) ? ((SCSetContextResponse)__pbn__payload.Object) : default;
            set => __pbn__payload = new global::ProtoBuf.DiscriminatedUnionObject(7, value);
        }
        public bool ShouldSerializeSetContextResponse() => __pbn__payload.Is(7);
        public void ResetSetContextResponse() => global::ProtoBuf.DiscriminatedUnionObject.Reset(ref __pbn__payload, 7);

        /// <summary>
        /// Field 8 carries the same SCClientErrorInfo type that SCLiveStatusChanged nests as
        /// ErrorInfo. Here it is sent as a standalone payload.
        /// </summary>
        [global::ProtoBuf.ProtoMember(8, Name = @"client_error")]
        public SCClientErrorInfo ClientError
        {
            get => __pbn__payload.Is(8) ? ((SCClientErrorInfo)__pbn__payload.Object) : default;
            set => __pbn__payload = new global::ProtoBuf.DiscriminatedUnionObject(8, value);
        }
        public bool ShouldSerializeClientError() => __pbn__payload.Is(8);
        public void ResetClientError() => global::ProtoBuf.DiscriminatedUnionObject.Reset(ref __pbn__payload, 8);

        /// <summary>
        /// This is read from the discriminator exactly as in CSMessage.
        /// </summary>
        public PayloadOneofCase PayloadCase => (PayloadOneofCase)__pbn__payload.Discriminator;
        public enum PayloadOneofCase
        {
            None = 0,
            LiveStatusChanged = 1,
            StartRtmpPushResponse = 2,
            StopRtmpPushResponse = 3,
            HeartBeatAck = 4,
            AudioParametersChanged = 5,
            SettingDone = 6,
            SetContextResponse = 7,
            ClientError = 8,
        }
    }

    /// <summary>
    /// Every string here is initialized to "" and marked DefaultValue(""). protobuf-net omits a
    /// string equal to "" when writing. When the field is absent on read, the property keeps ""
    /// rather than becoming null.
    /// </summary>
    [global::ProtoBuf.ProtoContract()]
    public class CSSetContext : global::ProtoBuf.IExtensible
    {
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
            => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);

        [global::ProtoBuf.ProtoMember(1, Name = @"app_id")]
        [global::System.ComponentModel.DefaultValue("")]
        public string AppId { get; set; } = "";

        [global::ProtoBuf.ProtoMember(2, Name = @"biz_id")]
        [global::System.ComponentModel.DefaultValue("")]
        public string BizId { get; set; } = "";

        /// <summary>
        /// UserId is written as an unsigned varint. A value of 0 is treated as the implicit default
        /// and is not emitted, so 0 and "not set" look the same to a reader.
        /// </summary>
        [global::ProtoBuf.ProtoMember(3, Name = @"user_id")]
        public ulong UserId { get; set; }

        [global::ProtoBuf.ProtoMember(4, Name = @"app_token")]
        [global::System.ComponentModel.DefaultValue("")]
        public string AppToken { get; set; } = "";

        [global::ProtoBuf.ProtoMember(5, Name = @"stream_type")]
        [global::System.ComponentModel.DefaultValue("")]
        public string StreamType { get; set; } = "";
        private global::ProtoBuf.IExtension __pbn__extensionData;
    }

    /// <summary>
    /// This type has no declared fields, so its presence as case 7 of SCMessage is the whole
    /// message. Any fields that do arrive go to the extension data.
    /// </summary>
    [global::ProtoBuf.ProtoContract()]
    public class SCSetContextResponse : global::ProtoBuf.IExtensible
    {
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
            => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);
        private global::ProtoBuf.IExtension __pbn__extensionData;
    }

    /// <summary>
    /// Only field numbers 6 and 7 are declared. Fields 1 to 5 from the wire are not mapped and end
    /// up in the extension data.
    /// </summary>
    [global::ProtoBuf.ProtoContract()]
    public class CSStartLive : global::ProtoBuf.IExtensible
    {
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
            => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);

        [global::ProtoBuf.ProtoMember(6, Name = @"extra1")]
        [global::System.ComponentModel.DefaultValue("")]
        public string Extra1 { get; set; } = "";

        [global::ProtoBuf.ProtoMember(7, Name = @"extra2")]
        [global::System.ComponentModel.DefaultValue("")]
        public string Extra2 { get; set; } = "";
        private global::ProtoBuf.IExtension __pbn__extensionData;
    }

    [global::ProtoBuf.ProtoContract()]
    public class CSStopLive : global::ProtoBuf.IExtensible
    {
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
            => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);

        /// <summary>
        /// A StopReason of "" is not written, so a CSStopLive with an empty reason serializes to
        /// zero bytes but still marks case 2 in the envelope.
        /// </summary>
        [global::ProtoBuf.ProtoMember(1, Name = @"stop_reason")]
        [global::System.ComponentModel.DefaultValue("")]
        public string StopReason { get; set; } = "";
        private global::ProtoBuf.IExtension __pbn__extensionData;
    }

    /// <summary>
    /// The declared field numbers are 1 and 3 to 6, with no field 2. The four dimensions are uint,
    /// so they cannot hold negative offsets, and a value of 0 is omitted on the wire.
    /// </summary>
    [global::ProtoBuf.ProtoContract()]
    public class ImageWatermark : global::ProtoBuf.IExtensible
    {
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
            => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);

        [global::ProtoBuf.ProtoMember(1, Name = @"url")]
        [global::System.ComponentModel.DefaultValue("")]
        public string Url { get; set; } = "";

        [global::ProtoBuf.ProtoMember(3, Name = @"width")]
        public uint Width { get; set; }

        [global::ProtoBuf.ProtoMember(4, Name = @"height")]
        public uint Height { get; set; }

        [global::ProtoBuf.ProtoMember(5, Name = @"offset_x")]
        public uint OffsetX { get; set; }

        [global::ProtoBuf.ProtoMember(6, Name = @"offset_y")]
        public uint OffsetY { get; set; }
        private global::ProtoBuf.IExtension __pbn__extensionData;
    }

    /// <summary>
    /// Type (field 1) is an ordinary property outside the one-of slot. Setting it does not select
    /// Image, and setting Image does not change Type; the two are written independently.
    /// </summary>
    [global::ProtoBuf.ProtoContract()]
    public class CSAddWatermark : global::ProtoBuf.IExtensible
    {
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
            => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);

        [global::ProtoBuf.ProtoMember(1, Name = @"type")]
        public WatermarkType Type { get; set; }

        [global::ProtoBuf.ProtoMember(2, Name = @"image")]
        public ImageWatermark Image
        {
            // This returns null unless discriminator 2 is active, for the same reason as the
            // envelope getters.
            get => __pbn__payload.Is(2) ? ((ImageWatermark)__pbn__payload.Object) : default;
            set => __pbn__payload = new global::ProtoBuf.DiscriminatedUnionObject(2, value);
        }
        /// <summary>
        /// Image is written only while it is the active case, even though it is the sole member of
        /// this one-of.
        /// </summary>
        public bool ShouldSerializeImage() => __pbn__payload.Is(2);
        public void ResetImage() => global::ProtoBuf.DiscriminatedUnionObject.Reset(ref __pbn__payload, 2);

        public PayloadOneofCase PayloadCase => (PayloadOneofCase)__pbn__payload.Discriminator;
        /// <summary>
        /// The only values are None (0) and Image (2), matching the single property in the slot.
        /// </summary>
        public enum PayloadOneofCase
        {
            None = 0,
            Image = 2,
        }
        private global::ProtoBuf.IExtension __pbn__extensionData;
        /// <summary>
        /// This slot holds only the Image case. It starts at discriminator 0, so PayloadCase is
        /// None until Image is assigned.
        /// </summary>
        private global::ProtoBuf.DiscriminatedUnionObject __pbn__payload;
    }

    [global::ProtoBuf.ProtoContract()]
    public class SCClientErrorInfo : global::ProtoBuf.IExtensible
    {
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
            => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);

        [global::ProtoBuf.ProtoMember(1, Name = @"error_category")]
        public ErrorCategory ErrorCategory { get; set; }

        /// <summary>
        /// ErrorCode is a signed int, while the RTMP responses below use uint. In protobuf, a
        /// negative int32 is a plain varint and takes ten bytes on the wire.
        /// </summary>
        [global::ProtoBuf.ProtoMember(2, Name = @"error_code")]
        public int ErrorCode { get; set; }

        [global::ProtoBuf.ProtoMember(3, Name = @"error_message")]
        [global::System.ComponentModel.DefaultValue("")]
        public string ErrorMessage { get; set; } = "";
        private global::ProtoBuf.IExtension __pbn__extensionData;
    }

    [global::ProtoBuf.ProtoContract()]
    public class SCLiveStatusChanged : global::ProtoBuf.IExtensible
    {
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
            => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);

        [global::ProtoBuf.ProtoMember(1, Name = @"live_status")]
        public LiveStatus LiveStatus { get; set; }

        [global::ProtoBuf.ProtoMember(2, Name = @"live_status_message")]
        [global::System.ComponentModel.DefaultValue("")]
        public string LiveStatusMessage { get; set; } = "";

        /// <summary>
        /// This is a nested message with no initializer. It stays null when the field is absent, so
        /// readers must check it before use.
        /// </summary>
        [global::ProtoBuf.ProtoMember(3, Name = @"error_info")]
        public SCClientErrorInfo ErrorInfo { get; set; }
        private global::ProtoBuf.IExtension __pbn__extensionData;
    }

    [global::ProtoBuf.ProtoContract()]
    public class CSStartRtmpPush : global::ProtoBuf.IExtensible
    {
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
            => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);

        /// <summary>
        /// RtmpUrl defaults to "" and is not written when empty. A push request with no URL
        /// therefore arrives as an empty CSStartRtmpPush.
        /// </summary>
        [global::ProtoBuf.ProtoMember(1, Name = @"rtmp_url")]
        [global::System.ComponentModel.DefaultValue("")]
        public string RtmpUrl { get; set; } = "";
        private global::ProtoBuf.IExtension __pbn__extensionData;
    }

    [global::ProtoBuf.ProtoContract()]
    public class SCStartRtmpPushResponse : global::ProtoBuf.IExtensible
    {
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
            => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);

        /// <summary>
        /// With ErrorCode 0 and an empty ErrorMessage, neither field is written and the response
        /// body has zero bytes. A reader still gets 0 and "" from the defaults.
        /// </summary>
        [global::ProtoBuf.ProtoMember(1, Name = @"error_code")]
        public uint ErrorCode { get; set; }

        [global::ProtoBuf.ProtoMember(2, Name = @"error_message")]
        [global::System.ComponentModel.DefaultValue("")]
        public string ErrorMessage { get; set; } = "";
        private global::ProtoBuf.IExtension __pbn__extensionData;
    }

    [global::ProtoBuf.ProtoContract()]
    public class CSStopRtmpPush : global::ProtoBuf.IExtensible
    {
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
            => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);

        /// <summary>
        /// This has the same layout as CSStopLive (field 1, a string that defaults to ""), but it
        /// is a separate type so each envelope case keeps its own class.
        /// </summary>
        [global::ProtoBuf.ProtoMember(1, Name = @"stop_reason")]
        [global::System.ComponentModel.DefaultValue("")]
        public string StopReason { get; set; } = "";
        private global::ProtoBuf.IExtension __pbn__extensionData;
    }

    [global::ProtoBuf.ProtoContract()]
    public class SCStopRtmpPushResponse : global::ProtoBuf.IExtensible
    {
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
            => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);

        /// <summary>
        /// The layout matches SCStartRtmpPushResponse: a uint code at field 1 and a string message
        /// at field 2, both omitted at their defaults.
        /// </summary>
        [global::ProtoBuf.ProtoMember(1, Name = @"error_code")]
        public uint ErrorCode { get; set; }

        [global::ProtoBuf.ProtoMember(2, Name = @"error_message")]
        [global::System.ComponentModel.DefaultValue("")]
        public string ErrorMessage { get; set; } = "";
        private global::ProtoBuf.IExtension __pbn__extensionData;
    }

    [global::ProtoBuf.ProtoContract()]
    public class CSHeartbeat : global::ProtoBuf.IExtensible
    {
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
            => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);

        /// <summary>
        /// Timestamp is an unsigned varint at field 1. A value of 0 is not written, so a heartbeat
        /// with Timestamp 0 has an empty body.
        /// </summary>
        [global::ProtoBuf.ProtoMember(1, Name = @"timestamp")]
        public ulong Timestamp { get; set; }
        private global::ProtoBuf.IExtension __pbn__extensionData;
    }

    [global::ProtoBuf.ProtoContract()]
    public class SCHeartbeatAck : global::ProtoBuf.IExtensible
    {
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
            => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);

        /// <summary>
        /// This is the same field number and type as CSHeartbeat.Timestamp, so the two messages
        /// share an identical wire layout.
        /// </summary>
        [global::ProtoBuf.ProtoMember(1, Name = @"timestamp")]
        public ulong Timestamp { get; set; }
        private global::ProtoBuf.IExtension __pbn__extensionData;
    }

    [global::ProtoBuf.ProtoContract()]
    public class CSSetPreviewStatus : global::ProtoBuf.IExtensible
    {
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
            => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);

        /// <summary>
        /// A false value is the default and is omitted, so an empty CSSetPreviewStatus decodes as
        /// OpenPreview false.
        /// </summary>
        [global::ProtoBuf.ProtoMember(1, Name = @"open_preview")]
        public bool OpenPreview { get; set; }
        private global::ProtoBuf.IExtension __pbn__extensionData;
    }

    [global::ProtoBuf.ProtoContract()]
    public class CSSetAudioParameters : global::ProtoBuf.IExtensible
    {
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
            => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);

        /// <summary>
        /// MicMute and SpeakerMute are independent bools at fields 1 and 2, each omitted when
        /// false. A message with both false has an empty body.
        /// </summary>
        [global::ProtoBuf.ProtoMember(1, Name = @"mic_mute")]
        public bool MicMute { get; set; }

        [global::ProtoBuf.ProtoMember(2, Name = @"speaker_mute")]
        public bool SpeakerMute { get; set; }
        private global::ProtoBuf.IExtension __pbn__extensionData;
    }

    [global::ProtoBuf.ProtoContract()]
    public class SCAudioParametersChanged : global::ProtoBuf.IExtensible
    {
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
            => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);

        /// <summary>
        /// The field numbers and types are identical to CSSetAudioParameters, so either type's
        /// bytes decode into the other with the same values.
        /// </summary>
        [global::ProtoBuf.ProtoMember(1, Name = @"mic_mute")]
        public bool MicMute { get; set; }

        [global::ProtoBuf.ProtoMember(2, Name = @"speaker_mute")]
        public bool SpeakerMute { get; set; }
        private global::ProtoBuf.IExtension __pbn__extensionData;
    }

    /// <summary>
    /// This type has no declared fields. Setting it as case 8 of CSMessage is the entire content of
    /// the message.
    /// </summary>
    [global::ProtoBuf.ProtoContract()]
    public class CSShowMainWindow : global::ProtoBuf.IExtensible
    {
        global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
            => global::ProtoBuf.Extensible.GetExtensionObject(ref __pbn__extensionData, createIfMissing);
        private global::ProtoBuf.IExtension __pbn__extensionData;
    }
    #endregion
}
