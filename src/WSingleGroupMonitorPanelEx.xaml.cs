/*
 * Hosts a trend graph (`trend`) and a digital display (`digital`) for one group and acts as the
 * single entry point to both. Setup hands the data provider and the main and sub DisplaySettings
 * to the children and keeps the two settings, so that later mark additions, changes and deletions
 * are written to both settings as well as the trend. Most public methods forward straight to the
 * trend, and the trend's events are re-raised through the panel's delegate fields. SetVisible
 * starts or stops each child and rearranges a three-by-three grid, splitter drags feed the chosen
 * sizes back into the ratios, and GetImage combines both children into one picture.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;
using MelviRix.Data.Core;
using MelviRix.Graph.Trend;
using WpfGraphics = System.Windows.Media;

namespace MelviRix.WPF.Controls.Monitor
{
	/// <summary>
	/// WSingleGroupMonitorPanelEx.xaml の相互作用ロジック
	/// </summary>
	public partial class WSingleGroupMonitorPanelEx : UserControl
	{
		/// <summary>
		/// Stored by Setup and null until then; the mark methods AddMark, DeleteMark and UpdateMark
		/// use them without a check, so Setup must run first, while the MarkValueChanged handler
		/// skips whichever one is still null.
		/// </summary>
		DisplaySetting mainDisplaySetting = null;
		DisplaySetting subDisplaySetting = null;

		/// <summary>
		/// Read by SetVisible for the grid layout and by GetImage to place the digital image;
		/// changing it alone moves nothing until one of those runs.
		/// </summary>
		public System.Windows.Controls.Orientation Orient { get; set; }
		/// <summary>
		/// Star weights for the trend and digital cells when both are shown, e.g. 3 and 1 give the
		/// trend three quarters of the space left after the 2-pixel splitter track; the splitter
		/// handlers overwrite them after a drag.
		/// </summary>
		public double TrendRatio { get; set; }
		public double DigitalRatio { get; set; }

		public int GroupNo { get; private set; }
		/// <summary>
		/// Focus index 0 is the main trend, and every other index counts as the sub trend, so
		/// exactly one of these two properties is true.
		/// </summary>
		public bool IsMainTrendFocus { get { return this.trend.FocusTrendIndex == 0; } }
		public bool IsSubTrendFocus { get { return this.trend.FocusTrendIndex != 0; } }
		public bool IsSubTrendVisible { get { return this.trend.IsSubTrendVisible; } }

		/// <summary>
		/// Public delegate fields rather than events; each relay below checks for null before
		/// invoking, so leaving one unassigned is allowed.
		/// </summary>
		public TrendCursorChangedEvent CursorChangedEvent;
		public EventHandler TrendFocusChanged = null;

		public EventHandler DisplayRatioChanged = null;

		public EventHandler MarkActivated = null;
		public EventHandler MarkDeleted = null;

		public ViewRangeChangedHandler ViewRangeChangedEvent = null;


		public WSingleGroupMonitorPanelEx()
		{
			// Must come first, because it creates the `trend` and `digital` children that the
			// subscriptions below attach to.
			this.InitializeComponent();

			this.TrendRatio = 1;
			this.DigitalRatio = 1;
			this.Orient = Orientation.Vertical;

			// イベント
			this.trend.CursorChangedEvent += (sender, cursorA, cursorB) =>
			{
				if (this.CursorChangedEvent != null) {
					this.CursorChangedEvent(this, cursorA, cursorB);
				}
			};
			this.trend.TrendFocusChanged += (sender, args) =>
			{
				if (this.TrendFocusChanged != null) {
					this.TrendFocusChanged(sender, args);
				}
			};
			this.trend.MarkActivated += (s, e) =>
			{
				if (this.MarkActivated != null) {
					this.MarkActivated(s, e);
				}
			};
			this.trend.MarkDeleted += (s, e) =>
			{
				if (this.MarkDeleted != null) {
					this.MarkDeleted(s, e);
				}
			};
			// マークの値更新

			this.trend.MarkValueChanged += (s, e) =>
			{
				if (this.mainDisplaySetting != null) {
					MarkBase mark = s as MarkBase;
					if (mark != null) {
						this.mainDisplaySetting.AddMark(mark.GetDataMark());
					}
				}
				if (this.subDisplaySetting != null) {
					MarkBase mark = s as MarkBase;
					if (mark != null) {
						this.subDisplaySetting.AddMark(mark.GetDataMark());
					}
				}
			};

			// 表示範囲変更通知
			this.trend.ViewRangeChangedEvent += (sender, rangeA, rangeB) =>
			{
				this.OnViewRangeChanged(sender, rangeA, rangeB);
			};
		}

		/// <summary>
		/// The digital display gets only the main setting, and only the marks in the main setting's
		/// dataMarks are replayed into the trend, each with flush false.
		/// </summary>
		public void Setup(IDataProvider dataProvider, DisplaySetting mainSetting, DisplaySetting subSetting, int groupNo)
		{
			this.mainDisplaySetting = mainSetting;
			this.subDisplaySetting = subSetting;
			this.GroupNo = groupNo;
			this.trend.Setup(dataProvider, mainSetting, subSetting, groupNo);
			this.digital.Setup(dataProvider, mainSetting, groupNo);

			// マーク取得
			foreach(int key in mainSetting.dataMarks.Keys)
			{
				var m = mainSetting.dataMarks[key];
				this.trend.AppendMark(m.MarkNo, m.groupMask, m.dataNo, m.label, false);
			}
		}

		/// <summary>
		/// Finalizes both children; no other teardown is done here.
		/// </summary>
		public void FinalizePanel()
		{
			this.trend.FinalizeControl();
			this.digital.FinalizeControl();
		}

		public void Reset()
		{
			this.trend.Reset();
		}

		/// <summary>
		/// The digital display again receives only the main setting, together with the GroupNo
		/// stored by Setup. The fields kept by Setup for the mark methods are not replaced here.
		/// </summary>
		public void UpdateSetting(DisplaySetting mainSetting, DisplaySetting subSetting, bool flush = true)
		{
			this.trend.UpdateMainDisplaySetting(mainSetting, flush);
			this.trend.UpdateSubDisplaySetting(subSetting, flush);
			this.digital.UpdateSetting(mainSetting, this.GroupNo, flush);
		}

		public void UpdateData(bool flush = true)
		{
			this.trend.UpdateData(flush);
			this.digital.UpdateData(flush);
		}

		public void SetHistoryMode(bool history)
		{
			this.trend.SetHistoryMode(history);
		}

		public void SetMaxScale(int mainTrendMaxScale, int subTrendMaxScale)
		{
			this.trend.SetMaxScale(mainTrendMaxScale, subTrendMaxScale);
		}

		public void ShowSubTrend(bool show = false)
		{
			this.trend.ShowSubTrend(show);
		}

		public void SetLinkMode(bool link)
		{
			this.trend.SetLinkMode(link);
		}

		public void ZoomIn()
		{
			this.trend.ZoomIn();
		}

		public void ZoomOut()
		{
			this.trend.ZoomOut();
		}

		public void ZoomAuto(bool useCursor = true)
		{
			this.trend.ZoomAuto(useCursor);
		}

		public void SetZoom(int scale)
		{
			this.trend.SetZoom(scale);
		}

		public void SetZoomAutoMode(bool auto)
		{
			this.trend.SetZoomAutoMode(auto);
		}

		public int GetScale()
		{
			return this.trend.GetScale();
		}

		public void ZoomInY()
		{
			this.trend.ZoomInY();
		}

		public void ZoomOutY()
		{
			this.trend.ZoomOutY();
		}

		public void SetYZoomAutoMode(bool auto)
		{
			this.trend.SetYZoomAutoMode(auto);
		}

		public void SetActiveYAxisNo(int waveNo)
		{
			this.trend.SetActiveYAxisNo(waveNo);
		}

		public void SetActiveYAxisNo(int trendNo, int waveNo)
		{
			this.trend.SetActiveYAxisNo(trendNo, waveNo);
		}

		public void SetYAxisZone(TrendZone zoneType)
		{
			this.trend.SetYAxisZone(zoneType);
		}

		public void SetLineSize(TrendLineSize lineSize)
		{
			this.trend.SetLineSize(lineSize);
		}

		public void HideCursor()
		{
			this.trend.HideCursor();
		}

		public void ShowCursorValue(bool visible)
		{
			this.trend.ShowCursorValue(visible);
		}

		public void GetCursor(out long cursorA, out long cursorB)
		{
			this.trend.GetCursor(out cursorA, out cursorB);
		}

		public void SetUpdateMode(UpdateMode mode)
		{
			this.trend.SetUpdateMode(mode);
		}

		public void UpdateCursor(long cursorA, long cursorB)
		{
			this.trend.UpdateCursor(cursorA, cursorB);
		}

		public void SetLimitMode(bool limit)
		{
			this.trend.SetLimitMode(limit);
		}

		public void AppendMark(int markNo, string mark)
		{
			this.trend.AppendMark(markNo, mark);
		}

		public void AppendMark(int markNo, long dataNo, string mark)
		{
			this.trend.AppendMark(markNo, dataNo, mark);
		}

		public void DeleteMark(long start, long end)
		{
			this.trend.DeleteMark(start, end);
		}

		/// <summary>
		/// Hidden or collapsed children give null images. When both exist, the whole control is
		/// rendered at 96 dpi, round-tripped through PNG into a GDI+ Bitmap, and the two images are
		/// drawn over it: the trend at the origin and the digital display below it (vertical) or to
		/// its right (horizontal). For a vertical panel with an 800×300 trend image, the digital
		/// image is drawn at (0, 300).
		/// </summary>
		public System.Drawing.Image GetImage()
		{
			System.Drawing.Image trendImage = this.GetTrendImage();
			System.Drawing.Image digitalImage = this.GetDigitalImage();

			System.Drawing.Image res = null;

			if (trendImage != null && digitalImage != null) {
				try {
					// ActualWidth and ActualHeight are cut to whole pixels by the cast; a zero
					// size makes RenderTargetBitmap throw, which ends in the catch below.
					RenderTargetBitmap rtb = new RenderTargetBitmap((int)this.ActualWidth, (int)this.ActualHeight, 96, 96, WpfGraphics.PixelFormats.Pbgra32);
					rtb.Render(this);
					PngBitmapEncoder png = new PngBitmapEncoder();
					png.Frames.Add(BitmapFrame.Create(rtb));
					// GDI+ needs the stream for the decoded image's lifetime, so res is a copy
					// made while the stream is open and stays usable after the block.
					using (Stream s = new MemoryStream()) {
						png.Save(s);			//Png形式でストリームに保存
						// Rewinds the stream so FromStream reads the PNG from its first byte.
						s.Position = 0;
						using (System.Drawing.Image decoded = System.Drawing.Image.FromStream(s)) {
							res = new Bitmap(decoded);
						}

						using (Graphics g = Graphics.FromImage(res)) {
							g.DrawImage(trendImage, 0, 0);
							if (this.Orient == System.Windows.Controls.Orientation.Vertical) {
								g.DrawImage(digitalImage, 0, trendImage.Height);
							} else {
								g.DrawImage(digitalImage, trendImage.Width, 0);
							}
						}
					}
				} catch (System.Exception e) {
					// Any failure in rendering, encoding or drawing leaves only the trend image as
					// the result.
					System.Console.WriteLine(e.Message);
					// The trend image is returned when the two parts cannot be put together.
					res = trendImage;
				}

			} else if (trendImage != null) {
				// With a single visible child its image is returned unchanged; with none, the
				// final branch returns null.
				res = trendImage;
			} else if (digitalImage != null) {
				res = digitalImage;
			} else {
				res = trendImage;
			}

			return res;
		}

		/// <summary>
		/// Only Visibility.Visible counts; both Collapsed and Hidden give null.
		/// </summary>
		public System.Drawing.Image GetTrendImage()
		{
			System.Drawing.Image img = null;

			if (this.trend.Visibility == Visibility.Visible) {
				img = this.trend.GetImage();
			}

			return img;
		}

		public System.Drawing.Image GetDigitalImage()
		{
			System.Drawing.Image img = null;

			if (this.digital.Visibility == Visibility.Visible) {
				img = digital.GetImage();
			}

			return img;
		}

		/// <summary>
		/// Only stores the orientation; the grid is rearranged the next time SetVisible runs.
		/// </summary>
		public void SetOritation(Orientation o)
		{
			this.Orient = o;
		}

		/// <summary>
		/// When the whole monitor is hidden, both children become Hidden rather than Collapsed, so
		/// they keep their layout space while stopped, and the grid falls back to a single cell.
		/// Otherwise each child is made Visible and started, or Collapsed and stopped, on its own
		/// flag.
		/// </summary>
		public void SetVisible(bool monitorVisible, bool trendVisible, bool digitalVisible)
		{
			if (monitorVisible) {
				this.trend.Visibility = (trendVisible ? Visibility.Visible : Visibility.Collapsed);
				this.digital.Visibility = (digitalVisible ? Visibility.Visible : Visibility.Collapsed);

				// YAxis表示更新
				if (trendVisible) {
					this.trend.Start();
				} else {
					this.trend.Stop();
				}

				if (digitalVisible) {
					this.digital.Start();
				} else {
					this.digital.Stop();
				}


				this.UpdateSubMonitorSize(this.Orient, trendVisible, digitalVisible);
			} else {
				this.trend.Visibility = Visibility.Hidden;
				this.digital.Visibility = Visibility.Hidden;
				// YAxis表示更新
				this.trend.Stop();
				this.digital.Stop();
				this.UpdateSubMonitorSize(this.Orient, false, false);
			}
		}

		/// <summary>
		/// マーク追加
		/// </summary>
		/// <param name="dataNo">DataNo</param>
		/// <param name="groupMask">GroupMask</param>
		/// <param name="mark">Mark label</param>
		/// <param name="flush">Flush</param>
		public void AddMark(long dataNo, long groupMask, string mark, bool flush = true)
		{
			// MarkNo -1 leaves numbering to the main setting; the number it returns is the one
			// given to the trend, and the same DataMark object is then passed to the sub setting.
			DataMark dataMark = new DataMark() {
				MarkNo = -1,
				dataNo = dataNo,
				groupMask = groupMask,
				label = mark,
				time = DateTime.Now,
				dataTime = DateTime.Now
			};
			// markは共通
			int markNo = mainDisplaySetting.AddMark(dataMark);
			subDisplaySetting.AddMark(dataMark);

			this.trend.AppendMark(markNo, groupMask, dataNo, mark, flush);
		}

		public void DeleteMark(int groupNo, long start, long end)
		{
			// groupNo becomes a one-bit mask, e.g. 3 gives 8. C# uses only the low six bits of a
			// shift count for long, so 64 gives 1 again. The trend deletion below takes no group.
			this.mainDisplaySetting.DeleteMark(1L << groupNo, start, end);
			this.subDisplaySetting.DeleteMark(1L << groupNo, start, end);
			this.trend.DeleteMark(start, end);
		}

		public void UpdateMark(MelviRix.Graph.Trend.MarkBase mark, long dataNo, string param)
		{
			// Both settings are brought up to date before the trend applies the new data number
			// and parameter.
			this.mainDisplaySetting.AddMark(mark.GetDataMark());
			this.subDisplaySetting.AddMark(mark.GetDataMark());

			trend.UpdateMark(mark, dataNo, param);
		}

		#region imple of inner event handler

		/// <summary>
		/// Public so the constructor's lambda can call it; the trend's sender is passed through
		/// unchanged.
		/// </summary>
		public void OnViewRangeChanged(object sender, long rangeA, long rangeB)
		{
			if (this.ViewRangeChangedEvent != null) {
				this.ViewRangeChangedEvent(sender, rangeA, rangeB);
			}
		}

		public void GetYAxisDisplayRange(int waveNo, out double yMin, out double yMax)
		{
			this.trend.GetYAxisDisplayRange(waveNo, out yMin, out yMax);
		}

		#endregion

		/// <summary>
		/// 監視画面版面サイズ更新
		/// </summary>
		/// <param name="o">Orientation</param>
		/// <param name="trendVisible">Trend表示フラグ</param>
		/// <param name="digitalVisible">Digital表示表示フラグ</param>
		private void UpdateSubMonitorSize(Orientation o, bool trendVisible, bool digitalVisible)
		{
			// Row 2 and column 2 are the splitter tracks. With both children shown, the trend and
			// digital cells share the space by TrendRatio and DigitalRatio with a 100-pixel
			// minimum each and a 2-pixel track between them, while the other direction collapses
			// to its first cell. With one child shown, that child is placed in cell (0,0) filling
			// the grid; the other is already Collapsed by SetVisible.
			if (trendVisible && digitalVisible) {
				if (o == Orientation.Vertical) {
					this.row01.Height = new GridLength(1.0 * this.TrendRatio, GridUnitType.Star);
					this.row01.MinHeight = 100;
					this.row02.Height = new GridLength(2, GridUnitType.Pixel);
					this.row03.Height = new GridLength(1.0 * this.DigitalRatio, GridUnitType.Star);
					this.row03.MinHeight = 100;
					this.col01.Width = new GridLength(1.0, GridUnitType.Star);
					this.col01.MinWidth = 0;
					this.col02.Width = new GridLength(0, GridUnitType.Star);
					this.col03.Width = new GridLength(0, GridUnitType.Star);
					this.col03.MinWidth = 0;

					// Placement is set every time because an earlier layout in the other
					// orientation may have put the digital display in column 2 or row 2.
					Grid.SetRow(this.trend, 0);
					Grid.SetRow(this.digital, 2);
					Grid.SetColumn(this.trend, 0);
					Grid.SetColumn(this.digital, 0);
				} else {
					this.row01.Height = new GridLength(1.0, GridUnitType.Star);
					this.row01.MinHeight = 0;
					this.row02.Height = new GridLength(0, GridUnitType.Star);
					this.row03.Height = new GridLength(0, GridUnitType.Star);
					this.row03.MinHeight = 0;
					this.col01.Width = new GridLength(1.0 * this.TrendRatio, GridUnitType.Star);
					this.col01.MinWidth = 100;
					this.col02.Width = new GridLength(2, GridUnitType.Pixel);
					this.col03.Width = new GridLength(1.0 * this.DigitalRatio, GridUnitType.Star);
					this.col03.MinWidth = 100;

					Grid.SetRow(this.trend, 0);
					Grid.SetRow(this.digital, 0);
					Grid.SetColumn(this.trend, 0);
					Grid.SetColumn(this.digital, 2);
				}
			} else if (trendVisible && !digitalVisible) {
				this.row01.Height = new GridLength(1.0, GridUnitType.Star);
				this.row01.MinHeight = 0;
				this.row02.Height = new GridLength(0, GridUnitType.Star);
				this.row03.Height = new GridLength(0, GridUnitType.Star);
				this.row03.MinHeight = 0;
				this.col01.Width = new GridLength(1.0, GridUnitType.Star);
				this.col01.MinWidth = 0;
				this.col02.Width = new GridLength(0, GridUnitType.Star);
				this.col03.Width = new GridLength(0, GridUnitType.Star);
				this.col03.MinWidth = 0;

				// The digital display's cell is left as it was; it is Collapsed in this state.
				Grid.SetRow(this.trend, 0);
				Grid.SetColumn(this.trend, 0);
			} else if (!trendVisible && digitalVisible) {
				this.row01.Height = new GridLength(1.0, GridUnitType.Star);
				this.row01.MinHeight = 0;
				this.row02.Height = new GridLength(0, GridUnitType.Star);
				this.row03.Height = new GridLength(0, GridUnitType.Star);
				this.row03.MinHeight = 0;
				this.col01.Width = new GridLength(1.0, GridUnitType.Star);
				this.col01.MinWidth = 0;
				this.col02.Width = new GridLength(0, GridUnitType.Star);
				this.col03.Width = new GridLength(0, GridUnitType.Star);
				this.col03.MinWidth = 0;

				Grid.SetRow(this.digital, 0);
				Grid.SetColumn(this.digital, 0);
			} else {
				// Neither child is placed here; both are Collapsed or Hidden, and the grid is
				// reduced to one full cell.
				this.row01.Height = new GridLength(1.0, GridUnitType.Star);
				this.row01.MinHeight = 0;
				this.row02.Height = new GridLength(0, GridUnitType.Star);
				this.row03.Height = new GridLength(0, GridUnitType.Star);
				this.row03.MinHeight = 0;
				this.col01.Width = new GridLength(1.0, GridUnitType.Star);
				this.col01.MinWidth = 0;
				this.col02.Width = new GridLength(0, GridUnitType.Star);
				this.col03.Width = new GridLength(0, GridUnitType.Star);
				this.col03.MinWidth = 0;
			}

			// At most one splitter shows: the row splitter for vertical and the column splitter
			// for horizontal, and only when both children are shown.
			this.splitterH.Visibility = (o == Orientation.Vertical && trendVisible && digitalVisible ? Visibility.Visible : Visibility.Collapsed);
			this.splitterV.Visibility = (o == Orientation.Horizontal && trendVisible && digitalVisible ? Visibility.Visible : Visibility.Collapsed);
		}

		#region imple of EventHandler of child object

		private void splitterH_DragCompleted(object sender, DragCompletedEventArgs e)
		{
			// Reads back whatever star values the drag left in the two rows and keeps them as the
			// new ratios, so the next SetVisible restores the dragged sizes. The event is raised
			// with null arguments.
			this.TrendRatio = this.row01.Height.Value;
			this.DigitalRatio = this.row03.Height.Value;

			if (this.DisplayRatioChanged != null) {
				this.DisplayRatioChanged(this, null);
			}
		}

		private void splitterV_DragCompleted(object sender, DragCompletedEventArgs e)
		{
			// Same as the row splitter, but for the trend and digital columns of a horizontal
			// layout.
			this.TrendRatio = this.col01.Width.Value;
			this.DigitalRatio = this.col03.Width.Value;

			if (this.DisplayRatioChanged != null) {
				this.DisplayRatioChanged(this, null);
			}
		}

		#endregion
	}
}
