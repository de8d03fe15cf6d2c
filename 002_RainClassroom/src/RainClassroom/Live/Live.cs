/*
 * Defines the live-streaming vocabulary: a client-side status sequence, error codes banded by
 * phase, and an audio or video type, then a second namespace of enums marked for protobuf-net, so
 * that status and error values decoded from messages map to these members. The client enums carry
 * no serialization attributes, while each agent enum member is paired with the schema name it is
 * known by. Two enums share the name LiveStatus in different namespaces, so code that uses both
 * must qualify them.
 */
using ProtoBuf;

namespace RainClassroom.Live
{
    //直播状态
    public enum LiveStatus
    {
        //未开始直播(默认状态)
        None = 0,

        //直播准备中
        Preparing,

        //等待直播开始
        WaitingLiveStart,

        //直播已经开始
        Living,

        //等待直播停止
        WaitingLiveStop,
    }

    //错误类型
    public enum ErrorType : ushort
    {
        //直播准备(Preparing)阶段错误
        PrepareFailed_Network = 0,
        /// <summary>
        /// Members without an initializer take the previous value plus one, so this is 1 and
        /// PrepareFailed_DX11NotFound is 3.
        /// </summary>
        PrepareFailed_Backend,
        PrepareFailed_Kwai,
        PrepareFailed_DX11NotFound,

        //开始直播(WaitingLiveStart)阶段错误
        StartLiveFailed_Network = 256,
        /// <summary>
        /// Each phase's band starts at a multiple of 256, so this member is 257; a phase can hold
        /// 256 codes before it runs into the next band.
        /// </summary>
        StartLiveFailed_Backend,
        StartLiveFailed_Kwai,

        //开播后直播(Living)阶段错误
        LiveBroken_KwaiReportedError = 512,
        LiveBroken_KwaiKeptCrashing,

        //结束直播(WaitingLiveStop)阶段错误
        StopLiveFailed_CannotKillKwai = 768,

        /// <summary>
        /// This band, at 1024, comes after the four phase bands and matches none of the LiveStatus
        /// phases.
        /// </summary>
        IdleError_KwaiReportedError = 1024,

        //未知错误 65535
        UnknownError = ushort.MaxValue,
    }

    //直播类型
    public enum LiveType
    {
        //电台
        Audio,

        //视频
        Video,
    }
}

namespace fenrelin.live.agent
{
    /// <summary>
    /// protobuf-net writes an enum as its numeric value, so these numbers must stay fixed; the Name
    /// only sets the member's schema name.
    /// </summary>
    [ProtoContract]
    public enum ErrorCategory
    {
        [ProtoEnum(Name = "ErrorCategory_Init")]
        ErrorCategoryInit = 0,
        [ProtoEnum(Name = "ErrorCategory_Business")]
        ErrorCategoryBusiness = 1,
        [ProtoEnum(Name = "ErrorCategory_Living")]
        ErrorCategoryLiving = 2,
    }

    [ProtoContract]
    public enum InitError
    {
        [ProtoEnum(Name = "InitError_OK")]
        InitErrorOK = 0,
        [ProtoEnum(Name = "InitError_Updating")]
        InitErrorUpdating = 1,
        [ProtoEnum(Name = "InitError_AlreadyRunning")]
        InitErrorAlreadyRunning = 2,
        [ProtoEnum(Name = "InitError_CreateDataDirFailed")]
        InitErrorCreateDataDirFailed = 3,
        [ProtoEnum(Name = "InitError_InitConfigFailed")]
        InitErrorInitConfigFailed = 4,
        [ProtoEnum(Name = "InitError_InitAudioFailed")]
        InitErrorInitAudioFailed = 5,
        [ProtoEnum(Name = "InitError_InitVideoFailed")]
        InitErrorInitVideoFailed = 6,
        [ProtoEnum(Name = "InitError_CreateOutputFailed")]
        InitErrorCreateOutputFailed = 7,
        [ProtoEnum(Name = "InitError_CreateRecordingFailed")]
        InitErrorCreateRecordingFailed = 8,
    }

    [ProtoContract]
    public enum BusinessError
    {
        [ProtoEnum(Name = "BusinessError_ClientInternalError")]
        BusinessErrorClientInternalError = 0,	// 客户端内部错误
    }
    /// <summary>
    /// Unlike the enums around it, this one has no ProtoContract, and its values are negative,
    /// grouped in the -200s and -400s by identifier prefix.
    /// </summary>
    public enum LivingErrorCode
    {
        KtpReconnectTimeout = -202,
        KtpCloseWithReconnect = -203,
        KtpCloseWithoutReconnect = -204,
        RtmpRetFailInternalError = -401,
        RtmpRetFailConnectionError = -402, // 连接错误
        RtmpRetFailWrongState = -403, // 状态错误
        RtmpNetworkNotGood = -404,
    }

    /// <summary>
    /// This is distinct from RainClassroom.Live.LiveStatus, and its members and values differ, so
    /// converting between the two needs an explicit mapping rather than a cast.
    /// </summary>
    [ProtoContract]
    public enum LiveStatus
    {
        [ProtoEnum(Name = "LIVE_STATUS_UNKNOWN")]
        LiveStatusUnknown = 0,
        [ProtoEnum(Name = "LIVE_STATUS_STARTED_ERROR")]
        LiveStatusStartedError = 1,
        [ProtoEnum(Name = "LIVE_STATUS_STARTED")]
        LiveStatusStarted = 2,
        [ProtoEnum(Name = "LIVE_STATUS_STOPED_ERROR")]
        LiveStatusStopedError = 3,
        [ProtoEnum(Name = "LIVE_STATUS_STOPED")]
        LiveStatusStoped = 4,
        [ProtoEnum(Name = "LIVE_STATUS_TOKEN_INVALID")]
        LiveStatusTokenInvalid = 5,
        [ProtoEnum(Name = "LIVE_STATUS_IDLE_ERROR")]
        LiveStatusIdleError = 6,
    }

    [ProtoContract]
    public enum WatermarkType
    {
        [ProtoEnum(Name = "WatermarkType_None")]
        WatermarkTypeNone = 0,		// 不带水印
        [ProtoEnum(Name = "WatermarkType_Image")]
        WatermarkTypeImage = 1,		// 带图片水印
    }

    [ProtoContract]
    public enum LivingError
    {
        [ProtoEnum(Name = "LivingError_PushError")]
        LivingErrorPushError = 0,
        [ProtoEnum(Name = "LivingError_RecordingError")]
        LivingErrorRecordingError = 1,
        [ProtoEnum(Name = "LivingError_BadNetwork")]
        LivingErrorBadNetwork = 2,
        [ProtoEnum(Name = "LivingError_GoodNetwork")]
        LivingErrorGoodNetwork = 3,
        [ProtoEnum(Name = "LivingError_PushErrorWithRetry")]
        LivingErrorPushErrorWithRetry = 4,
    }
}
