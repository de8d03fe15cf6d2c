/*
 * Wraps a server's lesson and live-stream endpoints for the active user and lesson. Each call
 * builds a request object whose getters read the current user, lesson and culture. The object is
 * posted as JSON on a background task, and the reply is parsed by status code. CheckPermission
 * fills the static watermark fields. Prepare advances the BizId sequence and fetches AppId and
 * AppToken. StartLive stores the LiveId that StopLive later sends back, so StartLive must succeed
 * before StopLive.
 */
using Rain.Data;
using Rain.Definations;
using System;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace RainClassroom.Live
{
    public static class LiveClient
    {
        /// <summary>
        /// Defaults of 0, null and -1 mean no watermark. Only CheckPermission writes these fields:
        /// it resets them first, then copies the image values when the server supplies a usable
        /// watermark.
        /// </summary>
        public static int Watermark_Type = 0;
        public static string Watermark_Image_Url = null;
        public static int Watermark_Image_Width = -1;
        public static int Watermark_Image_Height = -1;
        public static int Watermark_Image_Offset_X = -1;
        public static int Watermark_Image_Offset_Y = -1;

        /// <summary>
        /// Runs the blocking Utils.PostJSON call on a LongRunning task, so the caller's thread is
        /// not held while the request is in flight. CallRetAdapter then turns its CallRet into a
        /// status-and-body pair.
        /// </summary>
        private static async Task<(HttpStatusCode, string)> PostJson(string api, object req)
        {
            CallRet resp = await Task.Factory.StartNew(() =>
            {
                return Utils.PostJSON(api, req, 100000, 0, 0, null);
            }, TaskCreationOptions.LongRunning);

            return await CallRetAdapter.Adapt(resp);
        }

        /// <summary>
        /// Expects exactly 200 OK, whose body is deserialized into TResponse. For 401 and 500 it
        /// reads the body's "msg" field into the exception text, falling back to "NUL". Any other
        /// status throws with the whole status and body serialized. Failures, including bad JSON,
        /// are logged and rethrown with a bare throw, so the original stack trace is kept.
        /// </summary>
        private static async Task<TResponse> PostServer<TRequest, TResponse>(string api, TRequest req)
        {
            try
            {
                Globals.ThisAddIn.log($"{nameof(LiveClient)}: posting {typeof(TRequest).Name}: {JsonConvert.SerializeObject(req)}");
                var (status, content) = await PostJson(api, req);
                switch (status)
                {
                    case HttpStatusCode.OK:
                        Globals.ThisAddIn.log($"{nameof(LiveClient)}: receiving {typeof(TResponse).Name}: {content}");
                        return JsonConvert.DeserializeObject<TResponse>(content);
                    case HttpStatusCode.Unauthorized:
                    case HttpStatusCode.InternalServerError:
                        throw new LiveClientException($"Server returned {status}: " + (JsonConvert.DeserializeObject<CommonErrorResponse>(content)?.Message ?? "NUL"));
                    default:
                        throw new LiveClientException("Not recognized status code in response: " + JsonConvert.SerializeObject((status, content)));
                }
            }
            catch (Exception ex)
            {
                Globals.ThisAddIn.log($"{nameof(LiveClient)} throws {ex}");
                throw;
            }
        }

        /// <summary>
        /// Unlike the typed overload, only 204 NoContent counts as success. A 200 reply lands in
        /// the default branch and throws as an unrecognized status.
        /// </summary>
        private static async Task PostServer<TRequest>(string api, TRequest req)
        {
            try
            {
                Globals.ThisAddIn.log($"{nameof(LiveClient)}: posting {typeof(TRequest).Name}: {JsonConvert.SerializeObject(req)}");
                var (status, content) = await PostJson(api, req);
                switch (status)
                {
                    case HttpStatusCode.NoContent:
                        return;
                    case HttpStatusCode.Unauthorized:
                    case HttpStatusCode.InternalServerError:
                        throw new LiveClientException($"Server returned {status}: " + (JsonConvert.DeserializeObject<CommonErrorResponse>(content)?.Message ?? "NUL"));
                    default:
                        throw new LiveClientException("Not recognized status code in response: " + JsonConvert.SerializeObject((status, content)));
                }
            }
            catch (Exception ex)
            {
                Globals.ThisAddIn.log($"{nameof(LiveClient)} throws {ex}");
                throw;
            }
        }

        /// <summary>
        /// The getters are evaluated each time the object is serialized, so the values reflect the
        /// user, lesson and connected devices at posting time, not at construction. JsonProperty
        /// renames the members to "UserID" and "LessonID".
        /// </summary>
        private class CheckPermissionRequest
        {
            [JsonProperty("UserID")]
            public uint UserId => LiveClient.UserId;
            public string Auth => Globals.ThisAddIn.ActiveUser.Auth;
            public string Version => "1.6";
            public string Language => Rain.ResourcesManager.CurrentUsedCultureName;
            [JsonProperty("LessonID")]
            public uint LessonId => LiveClient.CurrentLessonId;
            public uint PermissionType => 2;
            /// <summary>
            /// The out flag from GetConnectedPotDevices is discarded; only the returned identities
            /// are sent.
            /// </summary>
            public string[] BoardIdentity => Pot.PotServer.GetConnectedPotDevices(out bool _);
        }

        private class CheckPermissionResponse : RainRet
        {
            public DataClass Data { get; set; }
            public class DataClass
            {
                public bool HasPermission { get; set; }
                public string NoPermissionMessage { get; set; }
                public Watermark Watermark { get; set; }
            }
            public class Watermark
            {
                public WatermarkType WatermarkType;
                /// <summary>
                /// Pre-created so a response that omits the image object still leaves a non-null
                /// instance.
                /// </summary>
                public ImageWatermark ImageWatermark = new ImageWatermark();
            }
            public enum WatermarkType
            {
                None=0, Image=1
            }
            public class ImageWatermark
            {
                public string url;
                public int width;
                public int height;
                public int offset_x;
                public int offset_y;
            }
        }

        /// <summary>
        /// Posts through PostJson directly instead of PostServer. A non-200 status therefore throws
        /// with only the code, without reading an error body.
        /// </summary>
        public static async Task CheckPermission()
        {
            try
            {
                // Cleared before the request, so a failure or a reply without a watermark leaves
                // the defaults rather than values from an earlier check.
                Watermark_Type = 0;
                Watermark_Image_Url = null;
                Watermark_Image_Width = -1;
                Watermark_Image_Height = -1;
                Watermark_Image_Offset_X = -1;
                Watermark_Image_Offset_Y = -1;

                var req = new CheckPermissionRequest();
                Globals.ThisAddIn.log($"Check permission request: {JsonConvert.SerializeObject(req)}", LogLevel.Debug);
                var (statusCode, respString) = await PostJson("/api/lesson/pc_check_permission", req);
                if (statusCode != HttpStatusCode.OK) throw new LiveClientException($"Check permission response status: {statusCode}");
                Globals.ThisAddIn.log($"Check permission response: {respString}", LogLevel.Debug);
                var rsp = JsonConvert.DeserializeObject<CheckPermissionResponse>(respString);
                // Integer division keeps only the hundreds digit: 204/100 is 2 and passes, while
                // 403/100 is 4 and throws. Any status outside 200–299 is rejected.
                if (rsp.Status / 100 != 2)
                {
                    throw new LiveClientException(rsp.Data?.NoPermissionMessage ?? "Unknown reason");
                }
                else if (!rsp.Data.HasPermission)
                {
                    throw new LiveClientNoPermissionException(rsp.Data?.NoPermissionMessage ?? "Unknown reason");
                }

                Boolean ret = (rsp.Data != null && rsp.Data.Watermark != null); 
                if (ret)
                {
                    CheckPermissionResponse.Watermark watermark = rsp.Data.Watermark;
                    // The image is copied only when the type is not None and a non-empty url
                    // exists. Otherwise the reset defaults stay in place.
                    if (watermark.WatermarkType != CheckPermissionResponse.WatermarkType.None && watermark.ImageWatermark != null && !string.IsNullOrEmpty(watermark.ImageWatermark.url))
                    {
                        Watermark_Type = (int)(watermark.WatermarkType);
                        Watermark_Image_Url = watermark.ImageWatermark.url;
                        Watermark_Image_Width = watermark.ImageWatermark.width;
                        Watermark_Image_Height = watermark.ImageWatermark.height;
                        Watermark_Image_Offset_X = watermark.ImageWatermark.offset_x;
                        Watermark_Image_Offset_Y = watermark.ImageWatermark.offset_y;
                    }
                }
            }
            catch (Exception ex)
            {
                Globals.ThisAddIn.log($"Check permission error: {ex}", LogLevel.Debug);
                throw;
            }
        }

        public static string AppId { get; private set; }
        public static string AppToken { get; private set; }
        private static uint CurrentLessonId => (uint)Globals.ThisAddIn.ActiveLesson.ID;
        /// <summary>
        /// Joins the lesson id with the milliseconds elapsed since the Unix epoch in UTC. Lesson 42
        /// at t milliseconds gives "42-t", so each new session string is distinct even for the same
        /// lesson.
        /// </summary>
        private static string FormatLessonId() => $"{CurrentLessonId}-{(long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds}";
        private static string lastLessonId = null;
        private static string LessonId
        {
            get
            {
                // Lazily created on first read. UpdateSequenceNumber replaces the value whenever
                // the lesson or user changes.
                if (lastLessonId == null)
                {
                    lastLessonId = FormatLessonId();
                }
                return lastLessonId;
            }
        }
        /// <summary>
        /// Combines the product id, the session string and the current sequence number, for example
        /// PRODUCT_ID/42-t/3. It changes after each Prepare call.
        /// </summary>
        public static string BizId => $"{Rain.Conf.Config.PRODUCT_ID}/{LessonId}/{sequenceNumber}";
        public static uint UserId => (uint)Globals.ThisAddIn.ActiveUser.UserID;
        /// <summary>
        /// Starts as null, so the first UpdateSequenceNumber call always sees a user change and
        /// resets.
        /// </summary>
        private static uint? lastUserId = null;
        private static int sequenceNumber = 0;
        private static void UpdateSequenceNumber()
        {
            // The trailing "-" in the prefix check matters. For lesson 4 against a stored "42-t",
            // "4-" does not match, so a new session starts. A bare "4" would wrongly match. A
            // changed user also starts a new session.
            if (string.IsNullOrEmpty(lastLessonId) || !lastLessonId.StartsWith(CurrentLessonId.ToString() + "-", StringComparison.OrdinalIgnoreCase) || lastUserId != UserId)
            {
                // A new session restarts numbering at 0. Repeated calls for the same lesson and
                // user count 1, 2, 3 and so on.
                lastLessonId = FormatLessonId();
                lastUserId = UserId;
                sequenceNumber = 0;
            }
            else
            {
                sequenceNumber++;
            }
        }

        public static async Task Prepare()
        {
            // The sequence advances before the request, so BizId already names the new stream even
            // if fetching the parameters then fails.
            UpdateSequenceNumber();
            var resp = await PostServer<GetKsParamsRequest, GetKsParamsResponse>("/api/add-in-tmp/get_ks_params", new GetKsParamsRequest());
            AppId = resp.AppId;
            AppToken = resp.AppToken;
        }

        private class GetKsParamsRequest
        {
            [JsonProperty("UserID")]
            public uint UserId => LiveClient.UserId;
            public string Auth => Globals.ThisAddIn.ActiveUser.Auth;
            public string Version => "1.6";
            public string Language => Rain.ResourcesManager.CurrentUsedCultureName;
        }

        private class GetKsParamsResponse
        {
            [JsonProperty("app_id")]
            public string AppId { get; set; }
            [JsonProperty("app_token")]
            public string AppToken { get; set; }
        }

        private class StartLiveKsRequest
        {
            [JsonProperty("UserID")]
            public uint UserId => LiveClient.UserId;
            public string Auth => Globals.ThisAddIn.ActiveUser.Auth;
            public string Version => "1.6";
            public string Language => Rain.ResourcesManager.CurrentUsedCultureName;
            public string StreamName { get; set; }
            public string LiveType { get; set; }
            [JsonProperty("LessonID")]
            public uint LessonId => LiveClient.CurrentLessonId;
        }

        private class StartLiveKsResponse
        {
            [JsonProperty("LiveID")]
            public uint LiveId { get; set; }
        }

        /// <summary>
        /// Holds the id from the last successful StartLive. It stays at the uint default of 0 until
        /// one succeeds.
        /// </summary>
        public static uint LiveId { get; private set; }

        public static async Task StartLive(string streamName, string liveType)
        {
            // The server's LiveID is kept only if the post returns 200 with a parseable body;
            // otherwise the exception propagates and LiveId is unchanged.
            var resp = await PostServer<StartLiveKsRequest, StartLiveKsResponse>("/api/add-in-tmp/start_live_ks", new StartLiveKsRequest { StreamName = streamName, LiveType = liveType });
            LiveId = resp.LiveId;
        }

        private class StopLiveKsRequest
        {
            [JsonProperty("UserID")]
            public uint UserId => LiveClient.UserId;
            public string Auth => Globals.ThisAddIn.ActiveUser.Auth;
            public string Version => "1.6";
            public string Language => Rain.ResourcesManager.CurrentUsedCultureName;
            [JsonProperty("LiveID")]
            public uint LiveId { get; set; }
            [JsonProperty("LessonID")]
            public uint LessonId => LiveClient.CurrentLessonId;
        }

        /// <summary>
        /// Formed as PRODUCT_VERSION, a hyphen, then PRODUCT_ID.
        /// </summary>
        public static string Extra1 => Rain.Conf.Config.PRODUCT_VERSION + "-" + Rain.Conf.Config.PRODUCT_ID;
        public static string Extra2 => "";

        public static async Task StopLive()
        {
            // Sends the stored LiveId, so it stops whatever StartLive last recorded, and expects a
            // 204 reply.
            await PostServer("/api/add-in-tmp/stop_live_ks", new StopLiveKsRequest { LiveId = LiveId });
        }

        /// <summary>
        /// Maps the "msg" key of error bodies. Both PostServer overloads use it to build exception
        /// text for 401 and 500 replies.
        /// </summary>
        private class CommonErrorResponse
        {
            [JsonProperty("msg")]
            public string Message { get; set; }
        }
    }
}
