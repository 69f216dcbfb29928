/*
 * Lists the cameras that Discovery reports, one details row per camera found by its name, and
 * opens the settings dialog for an activated row. Discovery events arrive on scan threads and
 * reach the UI thread through BeginInvoke: a found camera adds a row with only its name, an update
 * fills in or creates the row, and a lost camera removes it. Discovery starts when the form loads
 * and is disposed when it closes.
 */
using System;
using System.Windows.Forms;

using IxdaLia;

using VALVOBEX.AppSW.IPConfig.ApplicationLogic;
using VALVOBEX.AppSW.IPConfig.Languages;

namespace VALVOBEX.AppSW.IPConfig.Forms
{
  /// <summary>
  /// The main window: one row a camera that the discovery finds, keyed by the camera's name.
  /// </summary>
  public class MainForm : BaseForm
  {
    private readonly Discovery _discovery = new Discovery();
    private ListView lstCameras;

    public MainForm()
    {
      lstCameras = new ListView();
      lstCameras.Dock = DockStyle.Fill;
      lstCameras.View = View.Details;
      lstCameras.FullRowSelect = true;
      lstCameras.MultiSelect = false;
      lstCameras.Name = "lstCameras";
      lstCameras.Columns.Add( "Name", 160 );
      lstCameras.Columns.Add( IPConfigResources.LABEL_IP_ADDRESS, 110 );
      lstCameras.Columns.Add( "MAC address", 120 );
      lstCameras.Columns.Add( "Interface", 80 );
      lstCameras.ItemActivate += new EventHandler( lstCameras_ItemActivate );
      Controls.Add( lstCameras );
      ClientSize = new System.Drawing.Size( 500, 260 );
      Text = IPConfigResources.APPLICATION_TITLE;

      // The events come from the scan threads; each is handed on to the UI thread.
      _discovery.DeviceFound += ( sender, e ) => BeginInvoke( new Action<Device>( AddCamera ), e.Device );
      _discovery.DeviceUpdated += ( sender, e ) => BeginInvoke( new Action<DeviceInfo>( UpdateCamera ), e.Device );
      _discovery.DeviceLost += ( sender, e ) => BeginInvoke( new Action<Device>( RemoveCamera ), e.Device );
    }

    protected override void OnLoad( EventArgs e )
    {
      base.OnLoad( e );
      // Started here and not in the constructor, so the window handle exists before any event
      // calls BeginInvoke, which needs it.
      _discovery.Start();
    }

    protected override void OnFormClosed( FormClosedEventArgs e )
    {
      _discovery.Dispose();
      base.OnFormClosed( e );
    }

    private void AddCamera( Device device )
    {
      // A found camera brings only its name, so the other columns stay empty until an update for
      // that name arrives.
      DeviceInfo deviceInfo = new DeviceInfo();
      deviceInfo.Name = device.Name;
      lstCameras.Items.Add( new CameraListViewItem( deviceInfo ) );
    }

    private void UpdateCamera( DeviceInfo device )
    {
      // The indexer finds a row by key, the item's Name, and gives null when none matches; an
      // update for a camera with no row yet adds one.
      CameraListViewItem item = (CameraListViewItem)lstCameras.Items[ device.Name ];
      if( item == null )
      {
        item = new CameraListViewItem( device );
        lstCameras.Items.Add( item );
      }
      item.IPInfo = device;
    }

    private void RemoveCamera( Device device )
    {
      lstCameras.Items.RemoveByKey( device.Name );
    }

    private void lstCameras_ItemActivate( object sender, EventArgs e )
    {
      // MultiSelect is off, so the activated row is the only selected one; the dialog gets the
      // DeviceInfo that the row's latest update left.
      CameraListViewItem item = (CameraListViewItem)lstCameras.SelectedItems[ 0 ];
      using( CameraSettingsForm form = new CameraSettingsForm( item.IPInfo ) )
      {
        form.ShowDialog( this );
      }
    }
  }
}
