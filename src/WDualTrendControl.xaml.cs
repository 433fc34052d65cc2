/*
 * Wraps two trend graphs, a main one and a sub one that starts collapsed, in one control and
 * routes calls to them. Zoom, Y-axis, line-width and cursor commands go to whichever trend holds
 * the focus. That focus is tracked in focusTrendIndex and set by Setup, by clicks on a trend and
 * by hiding the sub trend. Data updates, start and stop, marks and limits go to both trends, with
 * data reaching the sub trend only while it is visible. Setup stores the data provider, both
 * display settings and the group index that later calls reuse, so it comes before them. Mark
 * events from either trend pass through shared forwarding handlers, SetLinkMode can tie the
 * cursors of the two trends together, and ShowSubTrend couples their view ranges while both are
 * shown.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.IO;
using MelviRix.Data.Core;
using MelviRix.Graph.Trend;

using WinColor = System.Windows.Media.Color;
using Brushes = System.Windows.Media.Brushes;
using SizeChangedEventArgs = System.Windows.SizeChangedEventArgs;
using UserControl = System.Windows.Controls.UserControl;
using Brush = System.Windows.Media.Brush;
using Point = System.Windows.Point;
using RoutedEventArgs = System.Windows.RoutedEventArgs;

namespace MelviRix.WPF.Controls.Monitor
{
    /// <summary>
    /// MainTrendとSubTrednの２つのグラフを含む
    /// </summary>
    public partial class WDualTrendControl : UserControl
    {
        /// <summary>
        /// データプロバイダー
        /// </summary>
        private IDataProvider dataProvider;
        /// <summary>
        /// メイントレンドの表示項目リスト
        /// </summary>
        private DisplaySetting mainDisplaySetting;
        /// <summary>
        /// サブトレンドの表示項目リスト
        /// </summary>
        private DisplaySetting subDisplaySetting;
        /// <summary>
        /// 表示アイテム
        /// 入力の1グループに相当する。
        /// </summary>
        private int groupIndex;
        /// <summary>
        /// フォーカス中のトレンドインデックス
        /// </summary>
        private int focusTrendIndex = -1;
        /// <summary>
        /// フォーカス中のトレンドインデックスを返す．
        ///（-1）：なし
        ///（0）：メイントレンド
        ///（1）：サブトレンド
        /// </summary>
        public int FocusTrendIndex
        {
            get { return focusTrendIndex; }
        }
        /// <summary>
        /// サブトレンドの表示状態を返す
        /// （true）表示
        /// （false）非表示
        /// </summary>
        public bool IsSubTrendVisible
        {
            // Only Visible counts, and the sub trend is Collapsed after Setup and after
            // ShowSubTrend(false), so both of those give false.
            get { return (trendSub.Visibility == Visibility.Visible); }
        }
        /// <summary>
        /// Yスケールの自動調整モード
        /// </summary>
        private bool yZoomAuto;
        /// <summary>
        /// メイントレンドのカーソルの移動に対するイベント
        /// サブトレンドのカーソルを合わせるために使用する
        /// </summary>
        private TrendCursorChangedEvent mainTrendCursorChangedEvent;
        /// <summary>
        /// サブトレンドのカーソルの移動に対するイベント
        /// メイントレンドのカーソルを合わせるために使用する
        /// </summary>
        private TrendCursorChangedEvent subTrendCursorChangedEvent;
        /// <summary>
        /// カーソルを移動したときのイベントハンドラー
        /// </summary>
        public TrendCursorChangedEvent CursorChangedEvent;
        /// <summary>
        /// UserControl_Loadedでカーソルの転送ハンドラーを登録済みならtrue
        /// </summary>
        private bool cursorForwardingAdded;
        /// <summary>
        /// トレンドにフォーカスが変化したときのイベント
        /// </summary>
        public EventHandler TrendFocusChanged;
        /// <summary>
        /// マークが選択されたときのイベント
        /// </summary>
        public EventHandler MarkActivated;
        /// <summary>
        /// マークが削除されたときのイベント
        /// </summary>
        public EventHandler MarkDeleted;
        /// <summary>
        /// マークの値が変わったときのイベント
        /// </summary>
        public EventHandler MarkValueChanged;
        /// <summary>
        /// 表示範囲が変わったときのイベント
        /// </summary>
        public ViewRangeChangedHandler ViewRangeChangedEvent;
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public WDualTrendControl()
        {
            // InitializeComponent creates trendMain, trendSub and the borders from the XAML, so it
            // has to run before any handler below is attached to them.
            InitializeComponent();
            focusTrendIndex = -1;
            groupIndex = 0;
            // The two cursor relays are kept in fields rather than attached here, so SetLinkMode
            // can add and later remove the very same delegate instances. Each relay moves the
            // other trend's cursor only while that trend is visible.
            mainTrendCursorChangedEvent = (s, cursorA, cursorB) =>
            {
                if (trendSub.Visibility == Visibility.Visible)
                {
                    trendSub.UpdateCursor(cursorA, cursorB);
                }
            };

            subTrendCursorChangedEvent = (s, cursorA, cursorB) =>
            {
                if (trendMain.Visibility == Visibility.Visible)
                {
                    trendMain.UpdateCursor(cursorA, cursorB);
                }
            };


            // Mark activation is forwarded to this control's MarkActivated with the original
            // sender. The field is checked when the mark fires, so subscribers added after
            // construction still get it.
            trendMain.MarkActivated += (s, e) =>
            {
                if (MarkActivated != null)
                {
                    MarkActivated(s, e);
                }
            };
            // The sub trend gets the same delegate that the main trend holds at this point, so
            // marks activated in either trend go through the one forwarding lambda. Delegates are
            // immutable, so handlers added to trendMain.MarkActivated after this line do not reach
            // the sub trend.
            trendSub.MarkActivated = trendMain.MarkActivated;
            trendMain.MarkDeleted += (s, e) =>
            {
                if (MarkDeleted != null)
                {
                    MarkDeleted(s, e);
                }
            };
            // Deletions are shared the same way, so both trends raise MarkDeleted through one
            // forwarding lambda.
            trendSub.MarkDeleted = trendMain.MarkDeleted;

            // A changed mark is written to both display settings, whichever trend it came from, and
            // passed on through MarkValueChanged. A null setting, or a sender that is not a
            // MarkBase, is skipped.
            trendMain.MarkValueChanged += (s, e) =>
            {
                if (mainDisplaySetting != null)
                {
                    MarkBase mark = s as MarkBase;
                    if (mark != null)
                    {
                        mainDisplaySetting.AddMark(mark.GetDataMark());
                    }
                }
                if (subDisplaySetting != null)
                {
                    MarkBase mark = s as MarkBase;
                    if (mark != null)
                    {
                        subDisplaySetting.AddMark(mark.GetDataMark());
                    }
                }
                if (MarkValueChanged != null)
                {
                    MarkValueChanged(s, e);
                }
            };
            // Unlike the assignments above, += appends the main trend's delegate to whatever the
            // sub trend already holds, so a mark changed in the sub trend runs the same
            // store-and-forward lambda.
            trendSub.MarkValueChanged += trendMain.MarkValueChanged;

            // Only view-range changes of the main trend are raised outward, with trendMain as
            // sender. The sub trend's ViewRangeChangedEvent is instead set by ShowSubTrend to
            // drive the main trend.
            trendMain.ViewRangeChangedEvent += (rangeA, rangeB) =>
            {
                OnViewRangeChanged(trendMain, rangeA, rangeB);
            };

            // A click on a trend gives it the focus, so the toolbar acts on that trend.
            trendMain.MouseDownEventHandler += (s, e) => OnTrendFocused(trendMain, null);
            trendSub.MouseDownEventHandler += (s, e) => OnTrendFocused(trendSub, null);
        }
        /// <summary>
        /// 初期化する
        /// </summary>
        /// <param name="dataProvider">データプロバイダー</param>
        /// <param name="mainSetting">メイントレンドの表示項目</param>
        /// <param name="subSetting">サブトレンドの表示項目</param>
        /// <param name="groupIndex">グループ番号</param>
        public void Setup(IDataProvider dataProvider, DisplaySetting mainSetting, DisplaySetting subSetting, int groupIndex)
        {
            // The arguments are kept because later calls reuse them. UpdateData and CheckYAxis
            // read mainDisplaySetting and dataProvider, ShowSubTrend reapplies subDisplaySetting,
            // and groupIndex selects the group and builds mark masks.
            this.dataProvider = dataProvider;
            this.mainDisplaySetting = mainSetting;
            this.subDisplaySetting = subSetting;
            this.groupIndex = groupIndex;

            trendMain.Setup(dataProvider, mainDisplaySetting, groupIndex);
            trendMain.Visibility = Visibility.Visible;
            trendSub.Setup(dataProvider, subDisplaySetting, groupIndex);
            // The sub trend is set up with its data but starts Collapsed, and ShowSubTrend(true)
            // reveals it.
            trendSub.Visibility = Visibility.Collapsed;

            // focusTrendIndex is set to 0 before OnTrendFocused, so that call sees no change and
            // neither redraws borders nor raises TrendFocusChanged. ShowFocusTrendBorder is
            // therefore called directly to mark the main trend.
            focusTrendIndex = 0;
            OnTrendFocused(trendMain, null);
            ShowFocusTrendBorder();
        }
        /// <summary>
        /// トレンドを終了する時の後始末を行う．
        /// </summary>
        public void FinalizeControl()
        {
            trendMain.FinalizeControl();
            trendSub.FinalizeControl();
        }
        /// <summary>
        /// トレンドの表示内容を消去する．
        /// </summary>
        public void Reset()
        {
            trendMain.Reset();
            trendSub.Reset();
        }
        /// <summary>
        /// メイントレンドの表示項目を更新する．
        /// </summary>
        /// <param name="setting">表示項目</param>
        /// <param name="flush">再描画する時はtrue,しない時はfalse.省略するとtrueとして処理される．</param>
        public void UpdateMainDisplaySetting(DisplaySetting setting, bool flush = true)
        {
            // The passed setting goes to the main trend, but the mainDisplaySetting field stays
            // the one given to Setup, and that stored setting is what UpdateData and
            // SetHistoryMode reapply.
            trendMain.UpdateSetting(setting, groupIndex, flush);
        }
        /// <summary>
        /// サブトレンドの表示項目を更新する．
        /// </summary>
        /// <param name="setting">表示項目</param>
        /// <param name="flush">再描画する時はtrue,しない時はfalse.省略するとtrueとして処理される．</param>
        public void UpdateSubDisplaySetting(DisplaySetting setting, bool flush = true)
        {
            // The subDisplaySetting field is likewise left unchanged, and ShowSubTrend reapplies
            // the one from Setup.
            trendSub.UpdateSetting(setting, groupIndex, flush);
        }
        /// <summary>
        /// チャネルから取得した生データを表示する
        /// </summary>
        /// <param name="flush">再描画する時はtrue,しない時はfalse.省略するとtrueとして処理される．</param>
        public void UpdateData(bool flush = true)
        {
            // CheckYAxis runs only in Y auto mode because && short-circuits. When it widens any
            // wave scale, the main setting is reapplied before the redraw so the new limits take
            // effect. Only the main trend's scales are checked.
            if (yZoomAuto == true && this.CheckYAxis() == true)
            {
                UpdateMainDisplaySetting(mainDisplaySetting, flush);
            }
            trendMain.UpdateData(flush);
            // A collapsed sub trend gets no data update, and its setting is reapplied when
            // ShowSubTrend runs.
            if (trendSub.Visibility == Visibility.Visible)
            {
                trendSub.UpdateData(flush);
            }
        }
        /// <summary>
        /// トレンドを開始する
        /// </summary>
        public void Start()
        {
            trendMain.Start();
            trendSub.Start();
        }
        /// <summary>
        /// トレンドを停止する
        /// </summary>
        public void Stop()
        {
            trendMain.Stop();
            trendSub.Stop();
        }
        /// <summary>
        /// ヒストリーモードの時のWave表示に対応
        /// lineGroupを読みに行くモード
        /// </summary>
        /// <param name="history"></param>
        public void SetHistoryMode(bool history)
        {
            // The main trend reloads its setting only when the history flag actually flips. The
            // sub trend only takes the flag, and its setting is reapplied the next time
            // ShowSubTrend runs.
            if (trendMain.IsHistoryWave != history)
            {
                trendMain.IsHistoryWave = history;
                trendMain.UpdateSetting(mainDisplaySetting, groupIndex, true);
            }

            trendSub.IsHistoryWave = history;
        }
        /// <summary>
        /// 最大時間軸スケールを設定する．
        /// </summary>
        /// <param name="mainTrendMaxScale">最大時間軸スケール(s)</param>
        /// <param name="subTrendMaxScale">最大時間軸スケール(s)</param>
        public void SetMaxScale(int mainTrendMaxScale, int subTrendMaxScale)
        {
            trendMain.SetMaxScale(mainTrendMaxScale);
            trendSub.SetMaxScale(subTrendMaxScale);
        }
        /// <summary>
        /// サブトレンドの表示、非表示を切り替える．
        /// </summary>
        /// <param name="show">表示するときはtrue、非表示のときfalse</param>
        public void ShowSubTrend(bool show = false)
        {
            // While both trends are shown, a range change in the main trend moves the sub trend's
            // left edge to rangeA, and a view-range change in the sub trend is pushed to the main
            // trend. Hiding clears both links so the collapsed trend is not driven.
            if (show == true)
            {
                //カーソルを合わせる
                trendMain.RangeChangedEvent = (rangeA, rangeB) => { trendSub.SetViewStartDataNo(rangeA); };//左端を合わせる
                trendSub.ViewRangeChangedEvent = (rangeA, rangeB) => { trendMain.UpdateRangePos(rangeA, rangeB); };//表示域の変更を反映する
            }
            else
            {
                trendMain.RangeChangedEvent = null;
                trendSub.ViewRangeChangedEvent = null;
                // The hidden sub trend gives the focus back to the main trend.
                if (focusTrendIndex == 1)
                {
                    OnTrendFocused(trendMain, null);
                }
            }
            // Visibility is set before AutoLayout because the size handler counts visible trends
            // to decide whether to halve the height.
            trendSub.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            this.AutoLayout();
            // The rest is queued at ContextIdle, so it runs after the dispatcher has processed
            // pending layout and rendering work for the new visibility and sizes.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                long mainCursorA, mainCursorB;
                //メイントレンドからカーソルを合わせる
                trendMain.GetCursor(out mainCursorA, out mainCursorB);
                // Cursor positions are copied only when both are non-negative, since -1 is what
                // this control reports for an erased cursor. The sub trend then auto-zooms on the
                // cursor range, as ZoomAuto(true) does.
                if (mainCursorA >= 0 && mainCursorB >= 0)
                {
                    trendSub.UpdateCursor(mainCursorA, mainCursorB);
                    trendSub.AutoZoomXAxis(true);
                }
                // With the sub trend hidden, both ends stay -1 and are passed to the main trend as
                // they are. When it is shown, the main trend takes the sub trend's current view
                // range.
                long viewStartDataNo = -1;
                long viewEndDataNo = -1;
                if (show == true)
                {
                    trendSub.GetViewRange(out viewStartDataNo, out viewEndDataNo);
                }
                trendMain.UpdateRangePos(viewStartDataNo, viewEndDataNo);
                // The sub trend reloads the setting stored by Setup each time, whether it is being
                // shown or hidden.
                trendSub.UpdateSetting(this.subDisplaySetting, this.groupIndex, true);
            }), System.Windows.Threading.DispatcherPriority.ContextIdle);
        }
        /// <summary>
        /// カーソルの移動をリンクするかを設定する．
        /// </summary>
        /// <param name="link">リンクするときはtrue,しないときはfalse.</param>
        public void SetLinkMode(bool link)
        {
            if (link == true)
            {
                // The same delegate instances are used, so each true call adds one more
                // subscription of the stored relays and each false call removes one. A false call
                // with nothing added changes nothing.
                trendMain.CursorChangedEvent += mainTrendCursorChangedEvent;
                trendSub.CursorChangedEvent += subTrendCursorChangedEvent;
            }
            else
            {
                trendMain.CursorChangedEvent -= mainTrendCursorChangedEvent;
                trendSub.CursorChangedEvent -= subTrendCursorChangedEvent;
            }
        }
        /// <summary>
        /// グラフを拡大する．表示範囲の時間は1/2になる．
        /// </summary>
        public void ZoomIn()
        {
            // Any focus index other than 0, including -1 before Setup, sends the command to the
            // sub trend. The other focus-based methods below branch the same way.
            if (focusTrendIndex == 0)
            {
                trendMain.ZoomIn();
            }
            else
            {
                trendSub.ZoomIn();
            }
        }
        /// <summary>
        /// グラフを縮小する．表示範囲の時間は2倍になる．
        /// </summary>
        public void ZoomOut()
        {
            if (focusTrendIndex == 0)
            {
                trendMain.ZoomOut();
            }
            else
            {
                trendSub.ZoomOut();
            }
        }
        /// <summary>
        /// 自動的に拡大縮小を調整する．
        /// </summary>
        /// <param name="useCursor">カーソル位置のみで表示するときはtrue，全範囲表示するときはfalse．省略時はtrue．</param>
        public void ZoomAuto(bool useCursor = true)
        {
            if (focusTrendIndex == 0)
            {
                // After the main trend auto-zooms, its scale is written into the stored main
                // setting's group, so the zoom survives when UpdateData or SetHistoryMode
                // reapplies that setting. The sub trend's setting is not updated.
                trendMain.AutoZoomXAxis(useCursor);
                int scale = trendMain.GetScale();
                mainDisplaySetting.groups[groupIndex].dataPerLine = scale;
            }
            else
            {
                trendSub.AutoZoomXAxis(useCursor);
            }
        }
        /// <summary>
        /// 表示スケールを指定する．秒で指定する．
        /// </summary>
        /// <param name="scale">スケール</param>
        public void SetZoom(int scale)
        {
            if (focusTrendIndex == 0)
            {
                trendMain.SetZoom(scale);
                // This is the same write-back as in ZoomAuto: the stored main setting keeps the
                // chosen scale, and a sub trend zoom is not stored.
                mainDisplaySetting.groups[groupIndex].dataPerLine = scale;
            }
            else
            {
                trendSub.SetZoom(scale);
            }
        }
        /// <summary>
        /// DataOutOfView発生時の挙動を設定する
        /// </summary>
        public void SetZoomAutoMode(bool auto)
        {
            if (auto == true)
            {
                // In auto mode every DataOutOfView from the main trend zooms it out one step,
                // which doubles the shown time range according to ZoomOut. The sub trend has no
                // such handler.
                trendMain.DataOutOfView = (sender, args) =>
                {
                    trendMain.ZoomOut();
                };
            }
            else
            {
                trendMain.DataOutOfView = null;
            }
        }
        /// <summary>
        /// フォーカス中のトレンドの表示スケールを返す．
        /// 秒で取得する．
        /// </summary>
        /// <returns>表示範囲
        /// メイントレンドの時は、メイントレンドのスケールを返す
        /// サブトレンドの時は、サブトレンドのスケールを返す
        /// </returns>
        public int GetScale()
        {
            // The initial 1 is always overwritten, since both branches assign scale.
            int scale = 1;
            if (focusTrendIndex == 0)
            {
                scale = trendMain.GetScale();
            }
            else
            {
                scale = trendSub.GetScale();
            }
            return scale;
        }
        /// <summary>
        /// フォーカス中のトレンドのグラフを上下に拡大する．
        /// </summary>
        public void ZoomInY()
        {
            if (focusTrendIndex == 0)
            {
                trendMain.ZoomInYAxis();
            }
            else
            {
                trendSub.ZoomInYAxis();
            }
        }
        /// <summary>
        /// フォーカス中のトレンドのグラフを上下に縮小する．
        /// </summary>
        public void ZoomOutY()
        {
            if (focusTrendIndex == 0)
            {
                trendMain.ZoomOutYAxis();
            }
            else
            {
                trendSub.ZoomOutYAxis();
            }
        }
        /// <summary>
        /// Y軸のスケールを自動的に再設定する
        /// </summary>
        /// <param name="auto"></param>
        public void SetYZoomAutoMode(bool auto)
        {
            // The value is only stored here, and UpdateData reads it on each call to decide
            // whether to run CheckYAxis.
            this.yZoomAuto = auto;
        }
        /// <summary>
        /// フォーカス中のトレンドのY軸の対象Waveを指定する．
        /// </summary>
        /// <param name="waveNo">Wave(0-19)</param>
        public void SetActiveYAxisNo(int waveNo)
        {
            if (focusTrendIndex == 0)
            {
                trendMain.SetActiveWaveNo(waveNo);
            }
            else
            {
                trendSub.SetActiveWaveNo(waveNo);
            }
        }
        /// <summary>
        /// 指定したトレンドのY軸の対象Waveを指定する．
        /// </summary>
        /// <param name="trendNo">トレンド(0,1)</param>
        /// <param name="waveNo">Wave(0-19)</param>
        public void SetActiveYAxisNo(int trendNo, int waveNo)
        {
            // Unlike the one-argument overload, this ignores focus: 0 picks the main trend and any
            // other number picks the sub trend.
            if (trendNo == 0)
            {
                trendMain.SetActiveWaveNo(waveNo);
            }
            else
            {
                trendSub.SetActiveWaveNo(waveNo);
            }
        }
        /// <summary>
        /// フォーカス中のトレンドのY軸の表示域を指定する．
        /// </summary>
        /// <param name="zone">表示域</param>
        public void SetYAxisZone(TrendZone zone)
        {
            if (focusTrendIndex == 0)
            {
                trendMain.SetYAxisZone(zone);
            }
            else
            {
                trendSub.SetYAxisZone(zone);
            }
        }
        /// <summary>
        /// フォーカス中のトレンドのグラフの線の太さを指定する．
        /// </summary>
        /// <param name="lineSize">線の太さ</param>
        public void SetLineSize(TrendLineSize lineSize)
        {
            if (focusTrendIndex == 0)
            {
                trendMain.SetLineWidth(lineSize);
            }
            else
            {
                trendSub.SetLineWidth(lineSize);
            }
        }
        /// <summary>
        /// フォーカス中のトレンドのカーソルを消去する．
        /// </summary>
        public void HideCursor()
        {
            if (focusTrendIndex == 0)
            {
                trendMain.HideCursor();
            }
            else
            {
                trendSub.HideCursor();
            }
        }
        /// <summary>
        /// カーソル位置のWave値の表示をする
        /// </summary>
        /// <param name="visible"></param>
        public void ShowCursorValue(bool visible)
        {
            trendMain.ShowCursorValue(visible);
            trendSub.ShowCursorValue(visible);
        }
        /// <summary>
        /// フォーカス中のトレンドのカーソル位置を取得する．
        /// </summary>
        /// <param name="cursorA">カーソルA</param>
        /// <param name="cursorB">カーソルB</param>
        public void GetCursor(out long cursorA, out long cursorB)
        {
            // Both outputs start at -1 before the focused trend fills them.
            cursorA = -1;
            cursorB = -1;
            if (focusTrendIndex == 0)
            {
                trendMain.GetCursor(out cursorA, out cursorB);
            }
            else
            {
                trendSub.GetCursor(out cursorA, out cursorB);
            }
        }
        /// <summary>
        /// カーソルを移動する．メイントレンドと、表示中のサブトレンドに対して作用する．
        /// </summary>
        /// <param name="cursorA">カーソル位置(dataNo)CursorAが移動する</param>
        /// <param name="cursorB">カーソル位置CursorBが移動する</param>
        public void UpdateCursor(long cursorA, long cursorB)
        {
            // The main trend always moves, while the sub trend moves only while it is visible,
            // matching the linked relays.
            trendMain.UpdateCursor(cursorA, cursorB);
            if (trendSub.Visibility == Visibility.Visible)
            {
                trendSub.UpdateCursor(cursorA, cursorB);
            }
        }
        /// <summary>
        /// リミットの表示モードを指定する．
        /// </summary>
        /// <param name="limit">リミットを表示するときはtrue,表示しないときはfalse.</param>
        public void SetLimitMode(bool limit)
        {
            trendMain.SetLimitMode(limit);
            trendSub.SetLimitMode(limit);
        }
        /// <summary>
        /// 両方のトレンドにマークを追加する．
        /// </summary>
        /// <param name="mark">マーク</param>
        public void AppendMark(DataMark mark)
        {
            // The mark's own number, group mask, data number and label are copied to both trends
            // with redraw on.
            trendMain.AppendMark(mark.MarkNo, mark.groupMask, mark.dataNo, mark.label, true);
            trendSub.AppendMark(mark.MarkNo, mark.groupMask, mark.dataNo, mark.label, true);
        }
        /// <summary>
        /// 両方のトレンドにマークを追加する．
        /// </summary>
        /// <param name="markNo">マーク番号 0～99</param>
        /// <param name="mark">ラベル</param>
        public void AppendMark(int markNo, string mark)
        {
            // The group mask has one bit for this control's group, so groupIndex 3 gives 1L << 3 =
            // 8. C# uses only the low six bits of a long shift count, so 64 would give 1.
            trendMain.AppendMark(markNo, (1L << groupIndex), mark, true);
            trendSub.AppendMark(markNo, (1L << groupIndex), mark, true);
        }
        /// <summary>
        /// 日付指定でマークを表示する
        /// （退院時刻等）
        /// </summary>
        /// <param name="markNo"></param>
        /// <param name="dataNo"></param>
        /// <param name="mark"></param>
        public void AppendMark(int markNo, long dataNo, string mark)
        {
            // This uses the same single-group mask, but with an explicit dataNo.
            trendMain.AppendMark(markNo, (1L << groupIndex), dataNo, mark, true);
            trendSub.AppendMark(markNo, (1L << groupIndex), dataNo, mark, true);
        }
        /// <summary>
        /// 両方のトレンドにマークを追加する．
        /// </summary>
        /// <param name="markNo">マーク番号 0～99</param>
        /// <param name="group">グループ</param>
        /// <param name="dataNo">データ開始からの経過時間で指定する</param>
        /// <param name="mark">ラベル</param>
        /// <param name="flush">再描画する時はtrue,しない時はfalse.省略するとtrueとして処理される．</param>
        public void AppendMark(int markNo, long group, long dataNo, string mark, bool flush = true)
        {
            trendMain.AppendMark(markNo, group, dataNo, mark, flush);
            trendSub.AppendMark(markNo, group, dataNo, mark, flush);
        }
        /// <summary>
        /// 作成済みのマークを変更する．
        /// </summary>
        /// <param name="mark">マーク</param>
        /// <param name="dataNo">データ開始からの経過時間で指定する</param>
        /// <param name="param">ラベル</param>
        public void UpdateMark(MarkBase mark, long dataNo, string param)
        {
            trendMain.UpdateMark(mark, dataNo, param);
            trendSub.UpdateMark(mark, dataNo, param);
        }
        /// <summary>
        /// 両方のトレンドのマークを削除する．
        /// </summary>
        /// <param name="start">範囲指定する時の始点</param>
        /// <param name="end">範囲指定施時の終点</param>
        public void DeleteMark(long start, long end)
        {
            trendMain.DeleteMark(start, end);
            trendSub.DeleteMark(start, end);
        }
        /// <summary>
        /// 両方のトレンドの描画モードを設定する．
        /// </summary>
        /// <param name="mode">描画モード</param>
        public void SetUpdateMode(UpdateMode mode)
        {
            trendMain.SetUpdateMode(mode);
            trendSub.SetUpdateMode(mode);
        }
        /// <summary>
        /// 現在のトレンドの描画イメージを返す．
        /// （コントロール）
        /// </summary>
        /// <returns>イメージ</returns>
        public System.Drawing.Image GetImage()
        {
            // The main image is taken as it is. imageB is null while the sub trend is hidden, and
            // in that case the main image alone is returned.
            System.Drawing.Image imageA = this.GetMainTrendImage();
            System.Drawing.Image imageB = this.GetSubTrendImage();
            System.Drawing.Image imageAB = imageA;
            if (imageB != null)
            {
                try
                {
                    // With both trends visible, the whole control is rendered at 96 dpi into a
                    // bitmap of its actual size, truncated to whole pixels. It is then PNG-encoded
                    // so GDI+ can load it.
                    RenderTargetBitmap image = new RenderTargetBitmap((int)this.ActualWidth, (int)this.ActualHeight, 96, 96, PixelFormats.Pbgra32);
                    image.Render(this);
                    PngBitmapEncoder encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(image));
                    using (Stream stream = new MemoryStream())
                    {
                        encoder.Save(stream);
                        // Rewinding lets FromStream read the PNG from its first byte, since Save
                        // left the position at the end.
                        stream.Position = 0;
                        // GDI+ needs the stream for the decoded image's lifetime, so a copy is kept.
                        using (System.Drawing.Image decoded = System.Drawing.Image.FromStream(stream))
                        {
                            imageAB = new Bitmap(decoded);
                        }
                        using (Graphics g = Graphics.FromImage(imageAB))
                        {
                            // The trend images are stacked over the rendered copy, with the main
                            // image at the origin and the sub image at y equal to the main image's
                            // height. A 300 pixel tall main image, for example, puts the sub image
                            // at y 300.
                            g.DrawImage(imageA, 0, 0);
                            g.DrawImage(imageB, 0, imageA.Height);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // On failure the message goes to the console. If the failure comes before the
                    // copy in imageAB is made, the main image alone is returned.
                    System.Console.WriteLine(ex.Message);
                }

            }
            return imageAB;
        }
        /// <summary>
        /// メイントレンドの描画イメージを返す．
        /// </summary>
        public System.Drawing.Image GetMainTrendImage()
        {
            return trendMain.GetImage();
        }
        /// <summary>
        /// サブトレンドの描画イメージを返す．
        /// </summary>
        public System.Drawing.Image GetSubTrendImage()
        {
            System.Drawing.Image image = null;
            // A collapsed sub trend gives null, which GetImage uses to skip stacking.
            if (trendSub.Visibility == Visibility.Visible)
            {
                image = trendSub.GetImage();
            }
            return image;
        }
        /// <summary>
        /// トレンドを再調整する．
        /// </summary>
        public void AutoLayout()
        {
            // This reuses the size handler, which reads neither sender nor e, so the null
            // arguments do not matter there.
            UserControl_SizeChanged(this, null);
        }
        /// <summary>
        /// OnViewRangeChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="rangeA"></param>
        /// <param name="rangeB"></param>
        public void OnViewRangeChanged(object sender, long rangeA, long rangeB)
        {
            // This is raised from the main trend's ViewRangeChangedEvent with trendMain as sender.
            // The handler field is read at call time, so nothing fires while it is null.
            if (ViewRangeChangedEvent!=null)
            {
                ViewRangeChangedEvent(sender, rangeA, rangeB);
            }
        }
        /// <summary>
        /// Returns the Y display range of waveNo in the focused trend. Both outputs start at 0
        /// before the trend fills them.
        /// </summary>
        public void GetYAxisDisplayRange(int waveNo, out double yMin, out double yMax)
        {
            yMin = 0;
            yMax = 0;
            if (focusTrendIndex == 0)
            {
                trendMain.GetYAxisDisplayRange(waveNo, out yMin, out yMax);
            }
            else
            {
                trendSub.GetYAxisDisplayRange(waveNo, out yMin, out yMax);
            }
        }
        //
        // イベントハンドラー
        //

        /// <summary>
        /// Loadedイベントハンドラー
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded comes again on every tab switch, so the forwarding handlers are added only
            // on the first one.
            if (cursorForwardingAdded)
            {
                return;
            }
            cursorForwardingAdded = true;
            //マウスのイベントを登録する．
            trendMain.CursorChangedEvent += (s, cursorA, cursorB) =>
            {
                if (CursorChangedEvent != null)
                {
                    CursorChangedEvent(s, cursorA, cursorB);
                }
            };
            trendSub.CursorChangedEvent += (s, cursorA, cursorB) =>
            {
                if (CursorChangedEvent != null)
                {
                    CursorChangedEvent(s, cursorA, cursorB);
                }
            };
        }
        /// <summary>
        /// SizeChangedイベントハンドラー
        /// コントロールのサイズが変化した時の動作を規定する．
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // count is the number of visible trends: 1, or 2 when the sub trend is visible.
            int count = 1;
            if (trendSub.Visibility == Visibility.Visible)
            {
                count++;
            }

            // Before layout has given the control a size, ActualWidth and ActualHeight are 0 and
            // nothing is resized.
            if (this.ActualWidth > 0 && this.ActualHeight > 0)
            {
                int width = (int)this.ActualWidth;
                int height = (int)this.ActualHeight;

                trendPanel.Width = width;
                trendPanel.Height = height;

                if (count == 2)
                {
                    // With both trends shown, each gets half the height by integer division, so
                    // 601 pixels gives 300. A height of 1 gives 0, and the check below then skips
                    // sizing.
                    height = height / 2;
                }
                if (width > 0 && height > 0)
                {
                    // Both trends take the same size, 2 pixels smaller than their share in each
                    // direction, so 800 by 300 becomes 798 by 298. The collapsed sub trend is
                    // sized too, so it already fits when shown.
                    trendMain.Width = (width - 2);
                    trendMain.Height = (height - 2);
                    trendSub.Width = (width - 2);
                    trendSub.Height = (height - 2);

                }
            }

        }
        /// <summary>
        /// トレンドがフォーカスされた時のイベントハンドラー
        /// 選ばれたトレンドの枠を表示する．
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnTrendFocused(object sender, RoutedEventArgs e)
        {
            // Any sender other than trendMain counts as the sub trend. Borders and
            // TrendFocusChanged change only when the index actually changes, so repeated clicks on
            // the same trend do nothing. e is not read.
            int previousFocusIndex = this.focusTrendIndex;
            if (sender == trendMain)
            {
                focusTrendIndex = 0;
            }
            else
            {
                focusTrendIndex = 1;
            }
            if (focusTrendIndex != previousFocusIndex)
            {
                ShowFocusTrendBorder();
                if (TrendFocusChanged != null)
                {
                    this.TrendFocusChanged(this, null);
                }
            }
        }
        /// <summary>
        /// フォーカス中のトレンドのカーソルを消去する．
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnEraseCursor(object sender, RoutedEventArgs e)
        {
            // The focused trend's cursor is hidden, and -1 for both cursors is reported with that
            // trend as sender. This is the same no-cursor value that ShowSubTrend checks for.
            if (focusTrendIndex == 0)
            {
                trendMain.HideCursor();
                if (this.CursorChangedEvent != null)
                {
                    this.CursorChangedEvent(this.trendMain, -1, -1);
                }
            }
            else
            {
                trendSub.HideCursor();
                if (this.CursorChangedEvent != null)
                {
                    this.CursorChangedEvent(this.trendSub, -1, -1);
                }
            }
        }
        /// <summary>
        /// フォーカス中のトレンドの枠を表示する．
        /// </summary>
        private void ShowFocusTrendBorder()
        {
            // Both borders are cleared first so only the focused one shows the light-blue brush,
            // and with focus -1 both stay transparent. A new brush is made on each call.
            borderMain.BorderBrush = Brushes.Transparent;
            borderSub.BorderBrush = Brushes.Transparent;
            Brush brush = new SolidColorBrush(WinColor.FromRgb(102, 204, 255));
            if (focusTrendIndex == 0)
            {
                borderMain.BorderBrush = brush;
            }
            if (focusTrendIndex == 1)
            {
                borderSub.BorderBrush = brush;
            }
        }
        /// <summary>
        /// チャネルの最小値、最大値がスケールを超えていれば、スケールを広げる
        /// </summary>
        /// <returns>スケールを変更したときはtrue</returns>
        private bool CheckYAxis()
        {
            // This runs only from UpdateData in Y auto mode and needs the dataProvider and
            // mainDisplaySetting from Setup. Waves not in use are skipped.
            bool changed = false;
            GroupSetting group = this.mainDisplaySetting.groups[groupIndex];
            for (int i = 0; i < group.waves.Length; i++)
            {
                WaveSetting wave = group.waves[i];
                if (wave.use == true)
                {
                    // The channel is the one whose tag carries the wave's logical channel number.
                    IChannel channel = null;
                    // A linear search runs over TagNum channels, and the channel == null condition
                    // stops it at the first match. A wave with no matching channel is left as it
                    // is.
                    for (int ch = 0; ch < this.dataProvider.TagNum && channel == null; ch++)
                    {
                        IChannel channelTemp = this.dataProvider.GetChannel(ch);
                        if (channelTemp != null && channelTemp.GetTagInfo().channelInfo.no == wave.logicalChNo)
                        {
                            channel = channelTemp;
                        }
                    }
                    if (channel != null)
                    {
                        long t;
                        // The out time values are ignored, and only the channel's extreme values
                        // are compared.
                        double min = channel.GetMin(out t);
                        double max = channel.GetMax(out t);
                        // Scales are only widened, never narrowed. With a 0 to 100 scale and a
                        // channel range of -5 to 80, scaleMin becomes -5, scaleMax stays 100 and
                        // the result is true.
                        if (min < wave.scaleMin)
                        {
                            //最小値を変更する
                            wave.scaleMin = min;
                            changed = true;
                        }
                        if (max > wave.scaleMax)
                        {
                            //最大値を変更する
                            wave.scaleMax = max;
                            changed = true;
                        }
                    }
                }
            }
            return changed;
        }
    }
}
