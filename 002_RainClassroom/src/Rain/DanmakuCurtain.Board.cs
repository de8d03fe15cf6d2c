using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using Rain.Definations;
using RainClassroom.Pot;

namespace Rain
{
    /// <summary>
    /// The whiteboard of the overlay (ink pages drawn with the mouse or the pen board) and the
    /// pen board server behind it.
    /// </summary>
    public partial class DanmakuCurtain
    {
        private static readonly Color[] PenColors = { Colors.Red, Colors.Orange, Colors.Yellow, Colors.Green, Colors.Blue, Colors.Purple, Colors.Black };
        private const string BOARDPAGEAPI = "/api/lesson/board/page";
        private const string BOARDSTROKEAPI = "/api/lesson/board/stroke";

        internal double penWidth_Min = 2;
        internal double penWidth_Max = 12;

        private readonly List<StrokeCollection> _inkPages = new List<StrokeCollection>();
        private int _inkPageIndex;
        private double _boardWidth, _boardHeight;
        private int _penColor = PENCOLOR_RED;
        /// <summary>
        /// The pen board's open strokes by contact id.
        /// </summary>
        private readonly Dictionary<int, Stroke> _potStrokes = new Dictionary<int, Stroke>();

        internal bool WhiteBoardShown => whiteBoardOpen;
        internal bool WhiteBoardLoading => BSVM.BoardLoading;
        internal bool WhiteBoardVisible => whiteBoardOpen && !BTVM.Zoomed;

        private void InitWhiteBoardTool()
        {
            _potPostJsonList = new PostJsonList();
            curPage.EditingMode = InkCanvasEditingMode.Ink;
            curPage.SizeChanged += (s, e) =>
            {
                _boardWidth = curPage.ActualWidth;
                _boardHeight = curPage.ActualHeight;
            };
            SetPenColor(PENCOLOR_RED);
            _inkPages.Add(new StrokeCollection());
            curPage.Strokes = sPage.Strokes = _inkPages[0];
            curPage.Tag = 0;
        }

        /// <summary>
        /// Starts the pen board server (and its engine) when the engine is installed; it retries
        /// while no port can be listened on, until the overlay closes.
        /// </summary>
        private void InitPotServer()
        {
            if (!PotHelper.IsPotSupported) return;
            _stopInitPot = false;
            _initPotEngionThread = new Thread(() =>
            {
                var server = new PotServer(this);
                // The board's signal shows once the server has answered the board permission.
                server.AfterCheckBoardPermission += (hasPermission, message) => Dispatcher.BeginInvoke(new Action(() =>
                {
                    PotShowStatus(hasPermission);
                    if (!hasPermission && !string.IsNullOrEmpty(message)) ShowToast(message, 3);
                }));
                while (!_stopInitPot && !server.Initialize())
                {
                    Thread.Sleep(3000);
                }
                if (_stopInitPot) server.Dispose();
                else _potServer = server;
            });
            _initPotEngionThread.IsBackground = true;
            _initPotEngionThread.Start();
        }

        /// <summary>
        /// Stops the pen board server with the overlay.
        /// </summary>
        internal void ClosePotServer()
        {
            _stopInitPot = true;
            _potServer?.Dispose();
            _potServer = null;
            _potPostJsonList?.Dispose();
        }

        internal void PotServerApplySettings(string settings)
        {
            _potServer?.ApplySettings(settings);
        }

        /// <summary>
        /// Opens the whiteboard; called from the pen board's threads too, executeWait waits until
        /// it is shown.
        /// </summary>
        internal void ShowWhiteBoard(bool executeWait)
        {
            Action show = () =>
            {
                BSVM.BoardLoading = true;
                HideUIExcept(boardGrid);
                boardGrid.Visibility = Visibility.Visible;
                whiteBoardOpen = true;
                SetLange();
                ShowInkPage(_inkPageIndex);
                BSVM.BoardLoading = false;
            };
            if (executeWait) Dispatcher.Invoke(show);
            else Dispatcher.BeginInvoke(show);
        }

        internal void WhiteBoardBtn_Click(object sender, RoutedEventArgs e)
        {
            MCBVM.BoxOpen = false;
            if (whiteBoardOpen) CloseBoardGrid_Click(sender, e);
            else if (_isWhiteBoardAuthorized == true) ShowWhiteBoard(false);
            else if (_isWhiteBoardAuthorized == false) ShowToastMessage(NoWhiteBoardPermissionMsg, TimeSpan.FromSeconds(3));
            else
            {
                _showBoardPermissionMsg = true;
                CheckWhiteBoardPermission();
            }
        }

        /// <summary>
        /// Asks the server whether the teacher may share the whiteboard, as the pen board's
        /// permission is asked; no answer denies it. A click that waited for the answer acts on it.
        /// </summary>
        private void CheckWhiteBoardPermission()
        {
            if (_checkingWhiteBoardPermission) return;
            _checkingWhiteBoardPermission = true;
            RainClassroom.RainUser user = RainClassroom.Globals.ThisAddIn.ActiveUser;
            int lessonId = RainClassroom.Globals.ThisAddIn.ActiveLesson == null ? 0 : RainClassroom.Globals.ThisAddIn.ActiveLesson.ID;
            _checkWhiteBoardPermissionThread = new Thread(() =>
            {
                bool permitted = false;
                try
                {
                    var ret = RainClassroom.Utils.PostJSON("/api/lesson/pc_check_whiteboard_permission",
                        new { userid = user.UserID, accesstoken = user.Auth, version = "1.6", lang = ResourcesManager.CurrentUsedCultureName, lessonid = lessonId });
                    if (ret.OK)
                    {
                        var jo = Newtonsoft.Json.Linq.JObject.Parse(ret.Response);
                        permitted = jo["HasPermission"] != null && jo["HasPermission"].Type == Newtonsoft.Json.Linq.JTokenType.Boolean && (bool)jo["HasPermission"];
                    }
                }
                catch { }
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    _isWhiteBoardAuthorized = permitted;
                    _checkingWhiteBoardPermission = false;
                    if (_showBoardPermissionMsg)
                    {
                        _showBoardPermissionMsg = false;
                        WhiteBoardBtn_Click(null, null);
                    }
                }));
            }) { IsBackground = true };
            _checkWhiteBoardPermissionThread.Start();
        }

        internal void CloseBoardGrid_Click(object sender, RoutedEventArgs e)
        {
            boardGrid.Visibility = Visibility.Collapsed;
            statusPopup.IsOpen = false;
            BTVM.Zoomed = false;
            whiteBoardOpen = false;
            SetLange();
        }

        internal void NewWhitePage_Click(object sender, RoutedEventArgs e)
        {
            _inkPages.Insert(_inkPageIndex + 1, new StrokeCollection());
            ShowInkPage(_inkPageIndex + 1);
        }

        /// <summary>
        /// Sends the whole page to the class again.
        /// </summary>
        internal void SendInkPage_Click(object sender, RoutedEventArgs e)
        {
            _needToResendWBPage = true;
            SendBoardNav(_inkPageIndex);
        }

        internal void InkPagePrevious_Click(object sender, RoutedEventArgs e)
        {
            if (_inkPageIndex > 0) ShowInkPage(_inkPageIndex - 1);
        }

        internal void InkPageNext_Click(object sender, RoutedEventArgs e)
        {
            if (_inkPageIndex < _inkPages.Count - 1) ShowInkPage(_inkPageIndex + 1);
        }

        /// <summary>
        /// Shows a page on the board and its small view; the class follows after the sync delay.
        /// </summary>
        private void ShowInkPage(int index)
        {
            _inkPageIndex = index;
            curPage.Strokes = sPage.Strokes = _inkPages[index];
            curPage.Tag = index;
            inkSyncTimer.Stop();
            inkSyncTimer.Start();
        }

        /// <summary>
        /// Sends a page with all its strokes to the class; also when the page must be sent again
        /// (after a reconnection or on request).
        /// </summary>
        private void SendBoardNav(int pid)
        {
            if (RainClassroom.Globals.ThisAddIn.ActiveLesson == null || pid < 0 || pid >= _inkPages.Count) return;
            var strokes = _inkPages[pid].Select(s => new
            {
                color = s.DrawingAttributes.Color.ToString(),
                width = s.DrawingAttributes.Width,
                points = s.StylusPoints.Select(p => new[] { p.X, p.Y })
            }).ToList();
            _potPostJsonList.SendAdd(BOARDPAGEAPI, new
            {
                lessonid = RainClassroom.Globals.ThisAddIn.ActiveLesson.ID,
                page = pid,
                pages = _inkPages.Count,
                resend = _needToResendWBPage,
                width = _boardWidth,
                height = _boardHeight,
                strokes
            });
            _needToResendWBPage = false;
        }

        /// <summary>
        /// Uploads a piece of a pen board stroke (points in board coordinates); called from the
        /// pen board's threads.
        /// </summary>
        internal void SendStroke(string action, List<StrokePoint> points, long dt, long duration)
        {
            if (RainClassroom.Globals.ThisAddIn.ActiveLesson == null) return;
            _potPostJsonList.SendAdd(BOARDSTROKEAPI, new
            {
                lessonid = RainClassroom.Globals.ThisAddIn.ActiveLesson.ID,
                page = _inkPageIndex,
                action,
                dt,
                duration,
                color = PenColors[_penColor].ToString(),
                points = points.Select(p => new[] { p.x, p.y, p.w }).ToList()
            });
        }

        private void CanvasStrokes_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The pen board has the canvas while it draws.
            if (drawingPot) e.Handled = true;
        }

        private void CanvasStrokes_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            inkSyncTimer.Stop();
        }

        private void CanvasStrokes_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _hasNewWBCache = true;
            inkSyncTimer.Start();
        }

        private void CanvasStrokes_StrokeErasing(object sender, InkCanvasStrokeErasingEventArgs e)
        {
            _hasNewWBCache = true;
            inkSyncTimer.Stop();
            inkSyncTimer.Start();
        }

        internal void ChangePenColor_Red()
        {
            SetPenColor(PENCOLOR_RED);
        }

        internal void ChangePenColor_Blue()
        {
            SetPenColor(PENCOLOR_BLUE);
        }

        internal void ChangePenColor_Black()
        {
            SetPenColor(PENCOLOR_BLACK);
        }

        private void SetPenColor(int index)
        {
            _penColor = index;
            curPage.DefaultDrawingAttributes.Color = PenColors[index];
        }

        /// <summary>
        /// Fits the pen board's area (device units) into the board, centred and keeping its
        /// proportions: board = device * scale + offset.
        /// </summary>
        internal void CalcPotLocationParams(double devWidth, double devHeight, out double scale, out double xOffset, out double yOffset)
        {
            scale = Math.Min(_boardWidth / devWidth, _boardHeight / devHeight);
            xOffset = (_boardWidth - devWidth * scale) / 2;
            yOffset = (_boardHeight - devHeight * scale) / 2;
        }

        /// <summary>
        /// Draws one segment of a pen board contact: a pen-down (or an unknown contact) starts a
        /// stroke, a pen-up ends it; the eraser removes the ink it passes over.
        /// </summary>
        internal void DrawStroke_Pot2(PotServer.TDU[] segment)
        {
            var from = segment[0];
            var to = segment[1];
            if (to.t == 1)
            {
                curPage.Strokes.Erase(new[] { new Point(from.pt.x, from.pt.y), new Point(to.pt.x, to.pt.y) }, new EllipseStylusShape(to.pt.w, to.pt.h));
            }
            else
            {
                if (from.pt.s == 1 || !_potStrokes.TryGetValue(to.pt.id, out Stroke stroke))
                {
                    var attributes = curPage.DefaultDrawingAttributes.Clone();
                    attributes.Width = attributes.Height = Math.Max(from.pt.w, penWidth_Min);
                    stroke = new Stroke(new StylusPointCollection(new[] { new StylusPoint(from.pt.x, from.pt.y) }), attributes);
                    curPage.Strokes.Add(stroke);
                    _potStrokes[to.pt.id] = stroke;
                }
                stroke.StylusPoints.Add(new StylusPoint(to.pt.x, to.pt.y));
            }
            if (to.pt.s == 0)
            {
                _potStrokes.Remove(to.pt.id);
                _hasNewWBCache = true;
            }
            drawingPot = _potStrokes.Count > 0;
        }

        /// <summary>
        /// Drawing of the first pen board version: the points collected so far, as one stroke;
        /// with transform they are still in device units.
        /// </summary>
        internal void DrawStrokes_Pot1(PotServer.DrawData data, bool transform)
        {
            double scale = 1, xOffset = 0, yOffset = 0;
            if (transform) CalcPotLocationParams(data.dev_width, data.dev_height, out scale, out xOffset, out yOffset);
            Dispatcher.Invoke(() =>
            {
                var points = data.data_points.Skip(data.seek_draw).Select(d => new StylusPoint(d.pt.x * scale + xOffset, d.pt.y * scale + yOffset)).ToList();
                if (points.Count == 0) return;
                if (data.CurStroke == null)
                {
                    data.CurStroke = new Stroke(new StylusPointCollection(points), curPage.DefaultDrawingAttributes.Clone());
                    curPage.Strokes.Add(data.CurStroke);
                }
                else
                {
                    data.CurStroke.StylusPoints.Add(new StylusPointCollection(points));
                }
                data.seek_draw = data.data_points.Count - 1;
            });
        }
    }
}
