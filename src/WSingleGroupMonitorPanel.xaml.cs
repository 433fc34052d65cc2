/*
 * Hosts a trend pane and a digital pane for one monitor group and lays them out together in a 3 by
 * 3 grid. The constructor relays events from the two child controls to public delegate fields,
 * each checked for null when it fires, so handlers may be attached at any time. Setup must come
 * first because it records GroupNo, which later calls use for mark masks and settings. Most other
 * calls go to the trend alone. SetVisible combines the visibility flags with the pause flag to
 * decide which child runs, then rebuilds the grid. The static pane ratios are shared by every
 * panel and are rewritten whenever a splitter drag ends.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using MelviRix.Data.Core;
using MelviRix.Graph.Trend;

namespace MelviRix.WPF.Controls.Monitor
{
  /// <summary>
  /// SingleGroupMonitorPanel.xaml の相互作用ロジック
  /// </summary>
  public partial class WSingleGroupMonitorPanel : UserControl
  {

    public delegate void CursorChangedHandler( long cursorA, long cursorB );

    /// <summary>
    /// Set only by SetPause and read only by SetVisible, so pausing doesn't stop a child that is
    /// already running.
    /// </summary>
    private bool pause;

    /// <summary>
    /// Reads as false and ignores writes while the trend element is null.
    /// </summary>
    public bool IsHistoryWave 
    { 
      get
      {
        bool ret = false;
        if( trend != null )
        {
          ret = trend.IsHistoryWave;
        }
        return ret;
      }
      set
      {
        if( trend != null )
        {
          trend.IsHistoryWave = value;
        }
      }
    }
    public int GroupNo { get; private set; }
    /// <summary>
    /// Star weights for the trend and digital panes when both are shown; being static, one splitter
    /// drag changes the split for every panel's next layout.
    /// </summary>
    public static double TrendRatio { get; set; }
    public static double DigitalRatio { get; set; }
    /// <summary>
    /// Read only when SetVisible rebuilds the grid, so changing it, here or through SetOritation,
    /// has no effect until the next SetVisible call.
    /// </summary>
    public Orientation Orient { get; set; }

    /// <summary>
    /// These are public delegate fields and not events, so an assignment with = replaces every
    /// handler attached before it.
    /// </summary>
    public TrendCursorChangedEvent CursorChangedEvent;
    public UpdateModeChangedHander UpdateModeChanged;
    public EventHandler PauseOnEvent;
    public EventHandler PauseOffEvent;
    public EventHandler ZoneTypeChanged;
    public MouseEventHandler MouseDownEventHandler;

    public EventHandler MarkActivated;
    public EventHandler MarkValueChanged;
    public EventHandler MarkDeleted;
    public RangeChangedHandler ViewRangeChangedEvent;

    static WSingleGroupMonitorPanel()
    {
      // Equal weights give a 1:1 split until a splitter is dragged.
      TrendRatio = 1.0;
      DigitalRatio = 1.0;
    }

    public WSingleGroupMonitorPanel()
    {
      InitializeComponent();
      Orient = Orientation.Vertical;

      // Unlike the other relays, this one reports the panel itself as sender instead of the child
      // control.
      trend.CursorChangedEvent += ( object sender, long cursorA, long cursorB ) =>
      {
        if( CursorChangedEvent != null )
        {
          CursorChangedEvent( this, cursorA, cursorB );
        }
      };

      trend.PauseOnEvent += ( object sender, EventArgs args ) =>
      {
        if( PauseOnEvent != null )
        {
          PauseOnEvent( sender, args );
        }
      };

      trend.PauseOffEvent += ( object sender, EventArgs args ) =>
      {
        if( PauseOffEvent != null )
        {
          PauseOffEvent( sender, args );
        }
      };

      trend.UpdateModeChangedEvent += ( UpdateMode newMode ) =>
        {
          if( UpdateModeChanged != null )
          {
            UpdateModeChanged( newMode );
          }
        };

      trend.ZoneTypeChanged += ( object s, EventArgs args ) => 
      { 
        if( ZoneTypeChanged != null )
        {
          ZoneTypeChanged( s, args );
        }
      };

      trend.MouseDownEventHandler += ( object s, MouseEventArgs e ) =>
      {
        if( MouseDownEventHandler != null )
        {
          MouseDownEventHandler( s, e );
        }
      };

      // Mouse-down from both children goes to the same handler, so only the sender tells the panes
      // apart.
      digital.MouseDownEventHandler += ( object s, MouseEventArgs e ) =>
        {
          if( MouseDownEventHandler != null )
          {
            MouseDownEventHandler( s, e );
          }
        };

      trend.MarkActivated += ( s, e ) =>
      {
        if( MarkActivated != null )
        {
          MarkActivated( s, e );
        }
      };
      trend.MarkValueChanged += ( s, e ) =>
        {
          if( MarkValueChanged != null )
          {
            MarkValueChanged( s, e );
          }
        };
      trend.MarkDeleted += ( s, e ) =>
        {
          if( MarkDeleted != null )
          {
            MarkDeleted( s, e );
          }
        };

      // Assigned with = rather than +=, so this relay replaces any handler already stored in the
      // trend's field.
      trend.ViewRangeChangedEvent = ( rangeA, rangeB ) =>
      {
        if( ViewRangeChangedEvent != null )
        {
          ViewRangeChangedEvent( rangeA, rangeB );
        }
      };

    }

    public void Setup( IDataProvider dataProvider, DisplaySetting setting, int groupNo )
    {
      // Stored before the children are set up, because UpdateSetting and the AppendMark overloads
      // read it later.
      GroupNo = groupNo;
      trend.Setup( dataProvider, setting, groupNo );
      digital.Setup( dataProvider, setting, groupNo );
    }

    public void UpdateData( bool flush = true )
    {
      // A collapsed pane gets no data at all, which saves its drawing work; UpdateSetting, by
      // contrast, reaches both panes whatever their visibility.
      if( trend.Visibility == Visibility.Visible )
      {
        trend.UpdateData( flush );
      }
      if( digital.Visibility == Visibility.Visible )
      {
        digital.UpdateData( flush );
      }
    }

    public void UpdateCursor( long cursorA, long cursorB )
    {
      trend.UpdateCursor( cursorA, cursorB );
    }

    public void UpdateSetting( DisplaySetting setting, bool flush = true )
    {
      trend.UpdateSetting( setting, GroupNo, flush );
      digital.UpdateSetting( setting, GroupNo, flush );
    }

    public DateTime GetCursorTime( long cursor )
    {
      return trend.GetCursorTime( cursor );
    }
    
    public void UpdateRange( long cursorA, long cursorB )
    {
      trend.UpdateRangePos( cursorA, cursorB );
    }

    public void UpdateViewRange( long cursorA, long cursorB )
    {
      // cursorA becomes the first data number shown in the trend.
      trend.SetViewStartDataNo( cursorA );
    }

    public void SetBorder( Brush borderBrush )
    {
      border.BorderBrush = borderBrush;
    }

    /// <summary>
    /// A pane runs only when it is visible and the panel is not paused. For example, (true, true,
    /// false) with pause set shows the trend but leaves it stopped, and collapses and stops the
    /// digital pane. When monitorVisible is false, both panes are collapsed and stopped whatever
    /// the other flags say.
    /// </summary>
    public void SetVisible( bool monitorVisible, bool trendVisible, bool digitalVisible )
    {
      if( monitorVisible )
      {
        trend.Visibility = trendVisible ? Visibility.Visible : Visibility.Collapsed;
        digital.Visibility = digitalVisible ? Visibility.Visible : Visibility.Collapsed;
        if( trendVisible && !pause )
        {
          trend.Start();
        }
        else
        {
          trend.Stop();
        }
        if( digitalVisible && !pause )
        {
          digital.Start();
        }
        else
        {
          digital.Stop();
        }
        this.UpdateSubMonitorSize( trendVisible, digitalVisible, Orient );
      }
      else
      {
        trend.Visibility = Visibility.Collapsed;
        digital.Visibility = Visibility.Collapsed;
        trend.Stop();
        digital.Stop();

        this.UpdateSubMonitorSize( false, false, Orient );
      }
    }

    public void ZoomIn()
    {
      trend.ZoomIn();
    }

    public void ZoomOut()
    {
      trend.ZoomOut();
    }

    public void SetZoom( int scale )
    {
      trend.SetZoom( scale );
    }

    public void AppendMark( int markNo, string mark, bool flush = true )
    {
      // One bit per group, e.g. GroupNo 3 gives mask 8; C# uses only the low 6 bits of a shift
      // count for long, so GroupNo 64 would give bit 0 again.
      long groupMask = 1L << GroupNo;
      trend.AppendMark( markNo, groupMask, mark, flush );
    }

    public void AppendMark( int markNo, long dataNo, string mark, bool flush = true )
    {
      long groupMask = 1L << GroupNo;
      trend.AppendMark( markNo, groupMask, dataNo, mark, flush );
    }

    /// <summary>
    /// The caller supplies the mask, so one mark can cover several groups, e.g. 5 for groups 0 and
    /// 2.
    /// </summary>
    public void AppendMark( int markNo, long dataNo, long groupMask, string mark, bool flush = true )
    {
      trend.AppendMark( markNo, groupMask, dataNo, mark, flush );
    }

    /// <summary>
    /// Only records the flag; it takes effect at the next SetVisible.
    /// </summary>
    public void SetPause( bool pause )
    {
      this.pause = pause;
    }

    public void UpdateMark( MarkBase mark, long dataNo, string param )
    {
      trend.UpdateMark( mark, dataNo, param );
    }

    public void DeleteMark( long start, long end )
    {
      trend.DeleteMark( start, end );
    }

    public void DeleteMark( MarkBase mark )
    {
      trend.DeleteMark( mark );
    }
    
    public void SetYAxisZone( TrendZone zoneType )
    {
      trend.SetYAxisZone( zoneType );
    }

    public void SetActiveYAxisNo( int waveNo )
    {
      trend.SetActiveWaveNo( waveNo );
    }

    public void ZoomInYAxis()
    {
      trend.ZoomInYAxis();
    }

    public void ZoomOutYAxis()
    {
      trend.ZoomOutYAxis();
    }

    public void SetLimitMode( bool limit )
    {
      trend.SetLimitMode( limit );
    }

    public void AutoZoomXAxis( bool useCursor=true ) 
    { 
      trend.AutoZoomXAxis( useCursor );
    }
    
    public void SetZoomAutoMode( bool auto ) 
    {
      trend.SetZoomAutoMode( auto );
    }
    public void SetYZoomAutoMode( bool auto )
    {
      trend.SetYZoomAutoMode( auto );
    }

    public void ZoomAuto( bool useCursor = true )
    {
      // Does the same as AutoZoomXAxis.
      trend.AutoZoomXAxis( useCursor );
    }

    public void FinalizePanel()
    {
      // Finalizes both children, whether visible or not.
      this.trend.FinalizeControl();
      this.digital.FinalizeControl();
    }

    public void GetCursor( out long cursorA, out long cursorB )
    {
      trend.GetCursor( out cursorA, out cursorB );
    }

    public void HideCursor()
    {
      trend.HideCursor();
    }

    public void SetLineWidth( TrendLineSize lineSize )
    {
      this.trend.SetLineWidth( lineSize );
    }

    public void ShowCursorValue( bool visible )
    {
      this.trend.ShowCursorValue( visible );
    }

    public int GetScale()
    {
      return this.trend.GetScale();
    }

    public void GetYAxisDisplayRange( int waveNo, out double yMin, out double yMax )
    {
      this.trend.GetYAxisDisplayRange( waveNo, out yMin, out yMax );
    }

    public System.Drawing.Image GetImage()
    {
      return this.trend.GetImage();
    }

    public System.Drawing.Bitmap PrintToImage( double ratio=1.0 )
    {
      return trend.PrintToImage( 0, 0 );
    }
    public System.Drawing.Bitmap PrintToRangeImage(int bmWidth=0, int bmHeight=0, double ratio = 1.0)
    {
      return trend.PrintToRangeImage(bmWidth,bmHeight);
    }

    public void Print( System.Drawing.Graphics gr, float xScale, float yScale, int x, int y, int width, int height, long startNo, long endNo, double gridTime, out long pageEndDataNo, bool printOut=true )
    {
      // Draws the trend pane only; pageEndDataNo is whatever the trend reports back.
      trend.Print( gr, xScale, yScale, x, y, width, height, startNo, endNo, gridTime, out pageEndDataNo, printOut );
    }

    public System.Drawing.Image GetTrendImage()
    {
      System.Drawing.Image image = null;
      // Returns null for a collapsed trend, whereas GetImage asks the trend whatever its
      // visibility.
      if( trend.Visibility == Visibility.Visible )
      {
        image = trend.GetImage();
      }
      return image;
    }
    public System.Drawing.Image GetDigitalImage()
    {
      System.Drawing.Image image = null;
      if( digital.Visibility == Visibility.Visible )
      {
        image = digital.GetImage();
      }
      return image;
    }

    public void SetUpdateMode( UpdateMode mode )
    {
      trend.SetUpdateMode( mode );
    }

    public UpdateMode GetUpdateMode()
    {
      return trend.GetUpdateMode();
    }

    public void SetOritation( System.Windows.Controls.Orientation o )
    {
      // Stores the orientation only; the grid is rearranged at the next SetVisible.
      Orient = o;
    }

    #region Private functions

    /// <summary>
    /// Rows 0 and 2 or columns 0 and 2 hold the panes, and the middle row or column is the 2 px
    /// splitter gap. With both panes shown, the ratios set the split: TrendRatio 3 and DigitalRatio
    /// 1 vertically give the trend three quarters of the height left after the gap, and never less
    /// than 100 px. With one pane or none, every other row and column collapses to zero stars and
    /// the first cell fills the grid.
    /// </summary>
    private void UpdateSubMonitorSize( bool trendVisible, bool digitalVisible, System.Windows.Controls.Orientation o=System.Windows.Controls.Orientation.Vertical )
    {
      if( trendVisible && digitalVisible )
      {
        // Horizontal places the panes side by side in columns 0 and 2 with a 2 px gap. Each pane
        // is at least 100 px wide.
        if( o == System.Windows.Controls.Orientation.Horizontal )
        {
          this.row01.Height = new GridLength( 1, GridUnitType.Star );
          this.row01.MinHeight = 0.0;
          this.row02.Height = new GridLength( 0, GridUnitType.Star );
          this.row03.Height = new GridLength( 0, GridUnitType.Star );
          this.row03.MinHeight = 0.0;

          this.col01.Width = new GridLength( TrendRatio, GridUnitType.Star );
          this.col01.MinWidth = 100.0;
          this.col02.Width = new GridLength( 2, GridUnitType.Pixel );
          this.col03.Width = new GridLength( DigitalRatio, GridUnitType.Star );
          this.col03.MinWidth = 100.0;

          Grid.SetRow( this.trend, 0 );
          Grid.SetRow( this.digital, 0 );
          Grid.SetColumn( this.trend, 0 );
          Grid.SetColumn( this.digital, 2 );
        }
        else
        {
          // Vertical stacks the trend above the digital readout in rows 0 and 2. Each pane is at
          // least 100 px high.
          this.row01.Height = new GridLength( TrendRatio, GridUnitType.Star );
          this.row01.MinHeight = 100.0;
          this.row02.Height = new GridLength( 2, GridUnitType.Pixel );
          this.row03.Height = new GridLength( DigitalRatio, GridUnitType.Star );
          this.row03.MinHeight = 100.0;

          this.col01.Width = new GridLength( 1, GridUnitType.Star );
          this.col01.MinWidth = 0.0;
          this.col02.Width = new GridLength( 0, GridUnitType.Star );
          this.col03.Width = new GridLength( 0, GridUnitType.Star );
          this.col03.MinWidth = 0.0;

          Grid.SetRow( this.trend, 0 );
          Grid.SetRow( this.digital, 2 );
          Grid.SetColumn( this.trend, 0 );
          Grid.SetColumn( this.digital, 0 );
        }
      }
      else if( trendVisible && !digitalVisible )
      {
        // Only the trend is shown, and it takes the single full-size cell.
        this.row01.Height = new GridLength( 1, GridUnitType.Star );
        this.row01.MinHeight = 0.0;
        this.row02.Height = new GridLength( 0, GridUnitType.Star );
        this.row03.Height = new GridLength( 0, GridUnitType.Star );
        this.row03.MinHeight = 0.0;

        this.col01.Width = new GridLength( 1, GridUnitType.Star );
        this.col01.MinWidth = 0.0;
        this.col02.Width = new GridLength( 0, GridUnitType.Star );
        this.col03.Width = new GridLength( 0, GridUnitType.Star );
        this.col03.MinWidth = 0.0;

        Grid.SetRow( this.trend, 0 );
        Grid.SetColumn( this.trend, 0 );
      }
      else if( !trendVisible && digitalVisible )
      {
        this.row01.Height = new GridLength( 1, GridUnitType.Star );
        this.row01.MinHeight = 0.0;
        this.row02.Height = new GridLength( 0, GridUnitType.Star );
        this.row03.Height = new GridLength( 0, GridUnitType.Star );
        this.row03.MinHeight = 0.0;

        this.col01.Width = new GridLength( 1, GridUnitType.Star );
        this.col01.MinWidth = 0.0;
        this.col02.Width = new GridLength( 0, GridUnitType.Star );
        this.col03.Width = new GridLength( 0, GridUnitType.Star );
        this.col03.MinWidth = 0.0;

        // The digital pane is moved into cell 0,0 so that it fills the grid instead of sitting in
        // a zero-sized row or column.
        Grid.SetRow( this.digital, 0 );
        Grid.SetColumn( this.digital, 0 );
      }
      else
      {
        // Sizes are reset but no pane is moved, since the caller has already collapsed both.
        this.row01.Height = new GridLength( 1, GridUnitType.Star );
        this.row01.MinHeight = 0.0;
        this.row02.Height = new GridLength( 0, GridUnitType.Star );
        this.row03.Height = new GridLength( 0, GridUnitType.Star );
        this.row03.MinHeight = 0.0;

        this.col01.Width = new GridLength( 1, GridUnitType.Star );
        this.col01.MinWidth = 0.0;
        this.col02.Width = new GridLength( 0, GridUnitType.Star );
        this.col03.Width = new GridLength( 0, GridUnitType.Star );
        this.col03.MinWidth = 0.0;
      }

      // splitterH sits in row 1, the 2 px gap of the stacked Vertical layout. splitterV sits in
      // column 1, the gap of the side-by-side Horizontal layout.
      splitterH.Visibility = ( o == System.Windows.Controls.Orientation.Vertical && trendVisible && digitalVisible ) ? Visibility.Visible : Visibility.Collapsed;
      splitterV.Visibility = ( o == System.Windows.Controls.Orientation.Horizontal && trendVisible && digitalVisible ) ? Visibility.Visible : Visibility.Collapsed;
    }

    public void Start()
    {
      // Starts both panes regardless of visibility or the pause flag, unlike SetVisible.
      this.trend.Start();
      this.digital.Start();
    }

    public void Stop()
    {
      this.trend.Stop();
      this.digital.Stop();
    }

    public void SetMaxScale( int scale )
    {
      trend.SetMaxScale( scale );
    }

    public void SetMinScale( int scale )
    {
      trend.SetMinScale( scale );
    }

    public void DrawAlarmAndData( long startNo, long endNo )
    {
      this.trend.DrawAlarmAndData( startNo, endNo );
    }

    public void Reset()
    {
      this.trend.Reset();
    }
    public WTrendControl GetTrendControl()
    {
      return trend;
    }
    #endregion
    private void splitterH_DragCompleted( object sender, DragCompletedEventArgs e )
    {
      // Reads the star values the splitter left on the rows and stores them in the static ratios,
      // so every panel's next layout uses the new vertical split.
      TrendRatio = row01.Height.Value;
      DigitalRatio = row03.Height.Value;
    }

    private void splitterV_DragCompleted( object sender, DragCompletedEventArgs e )
    {
      // Same as the vertical splitter, but reads the columns of the side-by-side layout.
      TrendRatio = col01.Width.Value;
      DigitalRatio = col03.Width.Value;
    }

  }

  /// <summary>
  /// Public fields matching the three arguments of WSingleGroupMonitorPanel.Setup: group number,
  /// data provider and display setting.
  /// </summary>
  public class SMonitorGroupInfo
  {
    public int MonitorGroupNo;
    public IDataProvider DataProvider;
    public DisplaySetting DisplaySetting;

  }
}
