/*
 * Shows one device as a list row: its name first, then three columns for IP address, MAC address
 * and interface name. The columns show a resolving placeholder until IPInfo is set.
 */
using IxdaLia;
using VALVOBEX.AppSW.IPConfig.Languages;

namespace VALVOBEX.AppSW.IPConfig.ApplicationLogic
{
  class CameraListViewItem : System.Windows.Forms.ListViewItem
  {
    private DeviceInfo _ipInfo;

    public CameraListViewItem( DeviceInfo device ) : base( device.Name )
    {
      this.Name = device.Name;
      _ipInfo = device;

      //Add unassigned values
      this.SubItems.Add(IPConfigResources.RESOLVING);
      this.SubItems.Add(IPConfigResources.RESOLVING);
      this.SubItems.Add(IPConfigResources.RESOLVING);
    }

    protected void SetResolvInfoText()
    {
      if( _ipInfo != null )
      {
        // Subitem 0 is the row text set from the device name by the base constructor, so indices 1
        // to 3 are the three columns added in the constructor.
        this.SubItems[1].Text = this._ipInfo.IPAddress;
        this.SubItems[2].Text = this._ipInfo.MACAddress;
        this.SubItems[3].Text = this._ipInfo.InterfaceName;
      }
    }

    public DeviceInfo IPInfo
    { 
      get
      { 
        return this._ipInfo; 
      }
      set
      { 
        this._ipInfo = value;
        // Setting null keeps whatever the columns last showed.
        SetResolvInfoText();
      }
    }
  }
}
