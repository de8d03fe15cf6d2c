using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Rain.Definations;
using Rain.Data;
using Rain.Utils;
using Rain.Conf;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace RainClassroom.Video
{
    public class WebBrowserForm : Form
    {
        /// <summary>
        /// Timestamp assigned when the defaults are used or no stored date parses, so any server
        /// copy with a later modify_time replaces the table.
        /// </summary>
        private static DateTime DEFAULT_WEBVEDIOIFRAME_UPDATED = new DateTime(2010, 04, 01, 0, 0, 0, DateTimeKind.Utc);
        /// <summary>
        /// Outer key is the type captured from the link, which must end in "video"; inner key is
        /// the number of '_'-separated id parts; value is a format string using {0}, {1} and so on.
        /// </summary>
        private static Dictionary<string, Dictionary<int, string>> WEB_VIDEO_IFRAMES = null;
        private static DateTime UPDATED_AT;
        /// <summary>
        /// Read by PlayVideo, which waits while it is true.
        /// </summary>
        private static bool UPDATING_IFRAMES = false;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.WebBrowser webBrowser1;

        static WebBrowserForm()
        {
            // The user-level pair is used only when both format and date are non-empty; otherwise
            // both come from app settings.
            string iframes = Utils.GetUserSettingsValueOnly("APPSETTING__VIDEO_IFRAMES_FORMAT");
            string iframes_updated = Utils.GetUserSettingsValueOnly("APPSETTING__VIDEO_IFRAMES_DATE");
            if (string.IsNullOrEmpty(iframes_updated) || string.IsNullOrEmpty(iframes))
            {
                iframes = Utils.GetAppSettingsValue("VIDEO_IFRAMES_FORMAT");
                iframes_updated = Utils.GetAppSettingsValue("VIDEO_IFRAMES_DATE");
            }

            if (string.IsNullOrEmpty(iframes))
            {
                iframes = Utils.GetAppSettingsValue("VIDEO_IFRAMES_FORMAT");
            }

            //获取视频回放格式Json
            if (!string.IsNullOrEmpty(iframes))
            {
                try
                {
                    // Invalid JSON leaves the table null, which selects the built-in defaults
                    // below.
                    WEB_VIDEO_IFRAMES = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<int, string>>>(iframes);
                }
                catch { }
            }

            //当web视频回放播放格式获取不了，增加以下默认值。
            if (WEB_VIDEO_IFRAMES == null || WEB_VIDEO_IFRAMES.Count == 0)
            {
                // Templates beginning with "<" are embed markup written into a blank page; the
                // others are page URLs navigated to directly. Each inner key is the id-part count
                // the template expects, e.g. a key-2 template can use {0} and {1}.
                Dictionary<int, string> formats = null;
                WEB_VIDEO_IFRAMES = new Dictionary<string, Dictionary<int, string>>();
                formats = new Dictionary<int, string>();
                formats[1] = "<iframe src='https://player.youku.com/embed/{0}' frameborder=0 'allowfullscreen' width='100%' height='100%'></iframe>";
                WEB_VIDEO_IFRAMES["ykvideo"] = formats;

                formats = new Dictionary<int, string>();
                formats[1] = "<iframe src=\"https://v.qq.com/txp/iframe/player.html?vid={0}\" frameborder=\"0\" allowFullScreen=\"true\" width=\"100%\" height=\"100%\"></iframe>";
                WEB_VIDEO_IFRAMES["txvideo"] = formats;

                formats = new Dictionary<int, string>();
                formats[2] = "<iframe src=\"https://open.iqiyi.com/developer/player_js/coopPlayerIndex.html?vid={1}&tvId={0}\" frameborder=\"0\" allowfullscreen=\"true\" width=\"100%\" height=\"100%\"></iframe>";
                WEB_VIDEO_IFRAMES["iqyvideo"] = formats;

                formats = new Dictionary<int, string>();
                formats[1] = "<iframe src=\"https://www.youtube.com/embed/{0}\" frameborder=\"0\" allowfullscreen width=\"100%\" height=\"100%\"></iframe>";
                WEB_VIDEO_IFRAMES["ytbvideo"] = formats;

                formats = new Dictionary<int, string>();
                formats[1] = "https://www.bilibili.com/video/av{0}";
                formats[2] = "https://www.bilibili.com/video/av{0}?p={1}";
                WEB_VIDEO_IFRAMES["blblvideo"] = formats;

                formats = new Dictionary<int, string>();
                formats[1] = "https://www.bilibili.com/video/{0}";
                formats[2] = "https://www.bilibili.com/video/{0}?p={1}";
                WEB_VIDEO_IFRAMES["blbvvideo"] = formats;

                UPDATED_AT = DEFAULT_WEBVEDIOIFRAME_UPDATED;
            }
            else
            {
                // Stored dates are converted to UTC so they compare with the server's modify_time,
                // which is also converted to UTC.
                if (!string.IsNullOrEmpty(iframes_updated) && DateTime.TryParse(iframes_updated, out UPDATED_AT))
                {
                    UPDATED_AT = UPDATED_AT.ToUniversalTime();
                }
                else
                {
                    UPDATED_AT = DEFAULT_WEBVEDIOIFRAME_UPDATED;
                }
            }
        }

        /// <summary>
        /// Fetches the table synchronously and replaces it only when the server's modify_time is
        /// strictly later than UPDATED_AT and the data is non-empty. The table is saved to app
        /// settings and any user-level copy is blanked, so the static constructor falls back to app
        /// settings next start; if the app-settings write throws, both values go to user settings
        /// instead. Every error is swallowed.
        /// </summary>
        public static void UpdateVideoIFrames()
        {
            UPDATING_IFRAMES = true;
            try
            {
                CallRet ret = Utils.GetJSON("/api/ppt_global_config/video_iframe", 15000, 0, 0);
                if (ret.OK)
                {
                    GlobalConfigRet<Dictionary<string, Dictionary<int, string>>> r = new GlobalConfigRet<Dictionary<string, Dictionary<int, string>>>();
                    JsonConvert.PopulateObject(ret.Response, r);
                    r.modify_time = r.modify_time.ToUniversalTime();
                    if (UPDATED_AT < r.modify_time && r.data != null && r.data.Count > 0)
                    {
                        WEB_VIDEO_IFRAMES = r.data;
                        // Cleared as soon as the table is swapped so waiting PlayVideo calls can
                        // continue before the settings are written.
                        UPDATING_IFRAMES = false;
                        UPDATED_AT = r.modify_time;

                        bool needUpdateUserConfig = false;

                        try
                        {
                            Utils.UpdateAppSettings("VIDEO_IFRAMES_FORMAT", JsonConvert.SerializeObject(WEB_VIDEO_IFRAMES));
                            if (!string.IsNullOrEmpty(Utils.GetUserSettingsValueOnly("APPSETTING__VIDEO_IFRAMES_FORMAT")))
                            {
                                Utils.UpdateUserSettings("APPSETTING__VIDEO_IFRAMES_FORMAT", "");
                                needUpdateUserConfig = true;
                            }
                            // Written from a UTC value with a trailing Z; the static constructor's
                            // TryParse plus ToUniversalTime reads it back as the same UTC instant,
                            // to the second.
                            Utils.UpdateAppSettings("VIDEO_IFRAMES_DATE", r.modify_time.ToString("yyyy-MM-ddTHH:mm:ssZ"));
                            if (!string.IsNullOrEmpty(Utils.GetUserSettingsValueOnly("APPSETTING__VIDEO_IFRAMES_DATE")))
                            {
                                Utils.UpdateUserSettings("APPSETTING__VIDEO_IFRAMES_DATE", "");
                                needUpdateUserConfig = true;
                            }
                        }
                        catch
                        {
                            Utils.UpdateUserSettings("APPSETTING__VIDEO_IFRAMES_FORMAT", JsonConvert.SerializeObject(WEB_VIDEO_IFRAMES));
                            Utils.UpdateUserSettings("APPSETTING__VIDEO_IFRAMES_DATE", r.modify_time.ToString("yyyy-MM-ddTHH:mm:ssZ"));
                            needUpdateUserConfig = true;
                        }

                        if (needUpdateUserConfig)
                        {
                            // Called only when user settings were changed, so they are saved.
                            Globals.ThisAddIn.SetUserConfig();
                        }
                    }
                }
            }
            catch { }
            finally
            {
                // Runs on every path, including a failed request, an older config and exceptions.
                UPDATING_IFRAMES = false;
            }
        }

        /// <summary>
        /// Form size captured at Load; used as the embed size and as the scroll offset.
        /// </summary>
        private int _Width;
        private int _Height;
        /// <summary>
        /// Last link passed to PlayVideo; a repeat of it returns early. Set to null on hide and on
        /// failed display so the same link can be shown again.
        /// </summary>
        private string _Url = string.Empty;

        public WebBrowserForm()
        {
            // The browser control reads the emulation value once per process, when it is first
            // created, so the value is in the registry before that and pages render in the
            // installed IE's mode. The control otherwise defaults to legacy IE7 mode.
            try
            {
                SetWebBrowserFeatures(GetBrowserVersion());
            }
            catch (Exception e)
            {
                Globals.ThisAddIn.log("SetWebBrowserFeatures failed. " + e.ToString(), LogLevel.ERROR);
            }
            // Registry errors are only logged, so the form is built even when no emulation value
            // could be set.
            InitializeComponent();

            this.Load += WebBrowserForm_Load;
            this.webBrowser1.DocumentCompleted += WebBrowser1_DocumentCompleted;
            this.webBrowser1.NewWindow += WebBrowser1_NewWindow;
            this.VisibleChanged += WebBrowserForm_VisibleChanged;
        }

        /// <summary>
        /// Opens the active element's href in this same browser instead of a new window. e.Cancel
        /// is set outside the try, so the new window is blocked even when navigation fails.
        /// </summary>
        private void WebBrowser1_NewWindow(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                //修复此种视频的播放。
                //格式：<a class="csjEmbed" type="mp4/x-flv" href="视频地址.mp4">
                var eDr = ((WebBrowser)sender).Document.ActiveElement;
                string url = eDr.GetAttribute("href");
                this.webBrowser1.Navigate(url);
            }
            catch (Exception err)
            {
                Globals.ThisAddIn.log($"WebBrowser Navigate (NewWindow) Failed. " + err, LogLevel.ERROR);
            }
            //禁用新的WebBrower，不然会无限的开新窗口。
            e.Cancel = true;
        }

        private void WebBrowserForm_VisibleChanged(object sender, EventArgs e)
        {
            if (!this.Visible)
            {
                //此处设置为Null，关掉以后再滚动窗口，就不会显示关掉的情况。
                _Url = null;
                //加载空白页面
                this.webBrowser1.Navigate("about:blank");
            }

            // On showing, the page is scrolled down by the height captured at Load.
            if (this.Visible && this.webBrowser1.Document != null)
            {
                //设置视频回放窗口为底部显示。
                this.webBrowser1.Document.Window.ScrollTo(0, this._Height);
            }
        }

        /// <summary>
        /// 为了滚动加载的回放视频一直底部显示。
        /// </summary>
        private void WebBrowser1_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            var doc = this.webBrowser1.Document;
            if(doc.Url == null || doc.Url.AbsoluteUri == "about:blank")
            {
                doc.Window.ScrollTo(0, this._Height);
            }
        }

        /// <summary>
        /// Captures the form's size when first loaded, then forces the Normal state and reapplies
        /// that size.
        /// </summary>
        private void WebBrowserForm_Load(object sender, EventArgs e)
        {
            _Width = this.Width;
            _Height = this.Height;
            this.WindowState = FormWindowState.Normal;
            this.Width = _Width;
            this.Height = _Height;
        }

        public void PlayVideo(string videoUrl)
        {
            // A repeat of the current link does nothing, so the page is not reloaded.
            if (_Url == videoUrl) { 
                return; 
            }

            // Blocks the calling thread up to three seconds, checking once per second, and
            // proceeds even if the update is still running.
            for (int i = 3; UPDATING_IFRAMES && i > 0; i--)
            {
                System.Threading.Thread.Sleep(1000);
            }

            // Recorded before the template lookup, so a link with no matching template is still
            // remembered and later calls with it return early.
            _Url = videoUrl;

            string iframe = null;
            try
            {
                //rain://ykvideo/id/XMjYwNTkxNDEyMA__
                Regex r = new Regex("rain://(?<type>[a-zA-Z0-9]+video)/id/(?<id>.+)");
                Match m = r.Match(videoUrl);
                if (m.Success)
                {
                    string type = m.Groups["type"].Value;
                    string id = m.Groups["id"].Value;
                    if (WEB_VIDEO_IFRAMES.ContainsKey(type))
                    {
                        Dictionary<int, string> format = WEB_VIDEO_IFRAMES[type];
                        if (format != null && format.Count > 0)
                        {
                            // Empty parts count: the id "XMjYwNTkxNDEyMA__" from the comment above
                            // splits into three parts, the last two empty, so keys 3, 2 and 1 are
                            // tried in that order.
                            string[] ids = id.Split('_');
                            if (ids != null && ids.Length > 0)
                            {
                                for (int index = ids.Length; index > 0; index--)
                                {
                                    if (format.ContainsKey(index))
                                    {
                                        string iframept = format[index];
                                        // Markup templates get HTML-encoded parts so quotes or
                                        // angle brackets in an id cannot change the markup; URL
                                        // templates get the parts as they are.
                                        object[] args = iframept.StartsWith("<")
                                            ? Array.ConvertAll(ids, s => (object)System.Net.WebUtility.HtmlEncode(s))
                                            : ids;
                                        // A template with more placeholders than parts throws a
                                        // FormatException here; the catch logs it and iframe stays
                                        // null, so nothing is shown.
                                        iframe = string.Format(iframept, args);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch(Exception e)
            {
                Globals.ThisAddIn.log("PlayVideo format iframe failed for video : " + videoUrl, LogLevel.ERROR);
                Globals.ThisAddIn.log(e.ToString(), LogLevel.ERROR);
            }

            try
            {
                if (iframe != null)
                {
                    // Invoke throws when the form has no window handle yet. The outer catch logs
                    // that case and clears _Url.
                    this.Invoke(new Action(() =>
                    {
                        try
                        {
                            this.webBrowser1.ScriptErrorsSuppressed = true;
                            //修复网站标记lang等标记无法显示的问题。
                            if (iframe.StartsWith("<"))
                            {
                                //加载空白页面
                                this.webBrowser1.Navigate("about:blank");
                                //写入源代码
                                this.webBrowser1.Document.Write(iframe);
                                // The first child of the written body is the embed element, sized
                                // to the form size captured at Load.
                                this.webBrowser1.Document.Body.FirstChild.SetAttribute("width", this._Width.ToString());
                                this.webBrowser1.Document.Body.FirstChild.SetAttribute("height", this._Height.ToString());
                                //刷新
                                this.webBrowser1.Refresh();
                            }
                            else
                            {
                                this.webBrowser1.Navigate(iframe);
                            }
                        }
                        catch (Exception e)
                        {
                            Globals.ThisAddIn.log("PlayVideo refresh WebBrowser failed for src : " + iframe, LogLevel.ERROR);
                            Globals.ThisAddIn.log(e.ToString(), LogLevel.ERROR);
                            // Not played: the same link asked again is tried again.
                            _Url = null;
                        }
                    }));
                }
            }
            catch (Exception e)
            {
                Globals.ThisAddIn.log("PlayVideo invoke failed. " + e.ToString(), LogLevel.ERROR);
                _Url = null;
            }
        }

        private void WebBrowserForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            e.Cancel = true;
            this.Hide();
        }
        /// <summary>
        /// Reads svcVersion, then Version, under the Internet Explorer key in the local machine
        /// hive, and returns the number before the first dot. Throws when neither value exists; a
        /// value that does not parse gives 0.
        /// </summary>
        private static int GetBrowserVersion()
        {
            int browserVersion = 0;

            using (var ieKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
                   @"SOFTWARE\Microsoft\Internet Explorer",
                   Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree,
                   System.Security.AccessControl.RegistryRights.QueryValues))
            {
                var version = ieKey.GetValue("svcVersion");
                if (null == version)
                {
                    version = ieKey.GetValue("Version");
                    if (null == version)
                        throw new ApplicationException("Microsoft Internet Explorer is required!");
                }
                int.TryParse(version.ToString().Split('.')[0], out browserVersion);
            }

            return browserVersion;
        }

        private static void SetWebBrowserFeatures(int ieVersion)
        {
            // Skipped at design time so the designer writes nothing to the registry.
            if (System.ComponentModel.LicenseManager.UsageMode != System.ComponentModel.LicenseUsageMode.Runtime)
                return;

            // The value name is the running executable's file name, so the setting applies to the
            // process that hosts this form.
            var appName = System.IO.Path.GetFileName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
            var featureControlRegKey = @"HKEY_CURRENT_USER\Software\Microsoft\Internet Explorer\Main\FeatureControl\";

            Microsoft.Win32.Registry.SetValue(featureControlRegKey + "FEATURE_BROWSER_EMULATION", 
                appName, GetEmulationMode(ieVersion), Microsoft.Win32.RegistryValueKind.DWord);

            // enable the features which are "On" for the full Internet Explorer browser
            Microsoft.Win32.Registry.SetValue(featureControlRegKey + "FEATURE_ENABLE_CLIPCHILDREN_OPTIMIZATION",
                appName, 1, Microsoft.Win32.RegistryValueKind.DWord);
        }

        /// <summary>
        /// Resizes every iframe in the current page to the form's outer size minus fixed offsets: a
        /// 500×400 form gives 484×361.
        /// </summary>
        private void WebBrowserForm_SizeChanged(object sender, EventArgs e)
        {
            if (this.webBrowser1.Document != null)
            {
                //修复调整回放窗口大小时，回放无法跟随改变的问题。
                var aArr = this.webBrowser1.Document.GetElementsByTagName("iframe");
                foreach (HtmlElement aTag in aArr)
                {
                    string w1 = aTag.GetAttribute("width");
                    string w2 = aTag.GetAttribute("height");

                    aTag.SetAttribute("width", (this.Width - 16).ToString());
                    aTag.SetAttribute("height", (this.Height - 39).ToString());
                }
            }
        }

        /// <summary>
        /// Versions 7 to 11 map to version × 1000; anything else, including 0 from an unparsed
        /// version, gets 11000.
        /// </summary>
        private static uint GetEmulationMode(int browserVersion)
        {
            uint mode = 11000; // Internet Explorer 11. Webpages containing standards-based !DOCTYPE directives are displayed in IE11 Standards mode. 
            switch (browserVersion)
            {
                case 7:
                    mode = 7000; // Internet Explorer 7. Webpages containing standards-based !DOCTYPE directives are displayed in IE7 Standards mode.
                    break;
                case 8:
                    mode = 8000; // Internet Explorer 8. Webpages containing standards-based !DOCTYPE directives are displayed in IE8 mode.
                    break;
                case 9:
                    mode = 9000; // Internet Explorer 9. Webpages containing standards-based !DOCTYPE directives are displayed in IE9 mode.                    
                    break;
                case 10:
                    mode = 10000; // Internet Explorer 10.
                    break;
                case 11:
                    mode = 11000; // Internet Explorer 11.
                    break;
            }

            return mode;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.webBrowser1 = new System.Windows.Forms.WebBrowser();
            this.SuspendLayout();
            // 
            // webBrowser1
            // 
            this.webBrowser1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowser1.Location = new System.Drawing.Point(0, 0);
            this.webBrowser1.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser1.Name = "webBrowser1";
            this.webBrowser1.Size = new System.Drawing.Size(423, 340);
            this.webBrowser1.TabIndex = 0;
            // 
            // WebBrowserForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 17F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(423, 340);
            this.Controls.Add(this.webBrowser1);
            this.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "WebBrowserForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.TopMost = true;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.WebBrowserForm_FormClosing);
            this.SizeChanged += new System.EventHandler(this.WebBrowserForm_SizeChanged);
            this.ResumeLayout(false);
        }
    }
}
