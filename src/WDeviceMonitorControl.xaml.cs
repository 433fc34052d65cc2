/*
 * Shows a device list in a grid through a DeviceMonitorDataModel that the control creates and sets
 * as its own DataContext. Setup hands the device list to the model, then forces the grid to
 * re-read its ItemsSource. UpdateData passes status snapshots to the model, which copies them onto
 * the devices by position. The model subscribes to each device's PropertyChanged and re-raises it
 * as its own, so one listener on the model hears changes from every device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;

namespace MelviRix.WPF.Controls.Monitor
{
  /// <summary>
  /// WDeviceMonitorControl.xaml の相互作用ロジック
  /// </summary>
  public partial class WDeviceMonitorControl : UserControl
  {
    private DeviceMonitorDataModel dataModel;

    public WDeviceMonitorControl()
    {
      InitializeComponent();

      dataModel = new DeviceMonitorDataModel();
      this.DataContext = dataModel;
    }

    public void Setup( List<DeviceInfo>deviceInfos )
    {
      dataModel.Setup( deviceInfos );
      // DeviceView is replaced without raising PropertyChanged, so the grid's binding would keep
      // showing the old view unless it is pulled again here.
      dataGrid.GetBindingExpression( DataGrid.ItemsSourceProperty ).UpdateTarget();
    }

    public void UpdateData( List<DeviceStatus> statusList )
    {
      dataModel.UpdateData( statusList );
    }
  }

  /// <summary>
  /// 機器状態一覧画面用のデータモデルクラス
  /// </summary>
  class DeviceMonitorDataModel : INotifyPropertyChanged
  {
    /// <summary>
    /// Stays null until Setup receives a non-empty list, and UpdateData does nothing until then.
    /// </summary>
    private List<DeviceInfo> devices;

    public ICollectionView DeviceView { get; private set; }

    #region Constructors

    public DeviceMonitorDataModel()
    {
      this.devices = null;
      this.DeviceView = null;
    }
    #endregion

    public void Setup( List<DeviceInfo> deviceInfos )
    {
      // A null or empty list is ignored, and the previous devices and view stay in place. Calling
      // Setup again detaches the old devices before subscribing to the new ones.
      if( deviceInfos != null && deviceInfos.Count > 0 )
      {
        for( int i = 0; this.devices != null && i < this.devices.Count; i++ )
        {
          this.devices[i].PropertyChanged -= deviceStatus_PropertyChanged;
        }
        this.devices = deviceInfos;
        foreach( DeviceInfo device in this.devices )
        {
          device.PropertyChanged += new PropertyChangedEventHandler( deviceStatus_PropertyChanged );
        }

        // GetDefaultView returns the view WPF shares for this list instance, so other bindings to
        // the same list see the same sorting and current item.
        DeviceView = CollectionViewSource.GetDefaultView( this.devices );
      }
    }

    public void UpdateData( List<DeviceStatus> statusList )
    {
      // Statuses are matched to devices by index only, so any entries beyond the shorter list are
      // ignored. statusList must be non-null once devices are set.
      for( int i = 0; this.devices != null && ( i < this.devices.Count && i < statusList.Count ); i++ )
      {
        this.devices[i].UpdateStatus( statusList[i] );
      }
    }

    #region INotifyPropertyChanged Members

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged( string name )
    {
      if( this.PropertyChanged != null )
        this.PropertyChanged( this, new PropertyChangedEventArgs( name ) );
    }
    /// <summary>
    /// The device's event args are passed on unchanged, but with the model as sender, so listeners
    /// get the device's property name and not the device.
    /// </summary>
    protected void deviceStatus_PropertyChanged( Object sender, PropertyChangedEventArgs e )
    {
      if( this.PropertyChanged != null )
      {
        this.PropertyChanged( this, e );
      }
    }

    #endregion
  }

}
