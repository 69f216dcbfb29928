using System.Windows.Forms;

namespace VALVOBEX.AppSW.IPConfig.UserControls
{
  /// <summary>
  /// A text box for a dotted IPv4 address.
  /// </summary>
  public class IPAddressControl : TextBox
  {
    /// <summary>
    /// Fits the height to the font, as the text box's AutoSize does.
    /// </summary>
    public bool AutoHeight
    {
      get
      {
        return this.AutoSize;
      }
      set
      {
        this.AutoSize = value;
      }
    }

    /// <summary>
    /// The four parts of the address; a missing, empty or unreadable part is 0.
    /// </summary>
    public byte[] GetAddressBytes()
    {
      byte[] bytes = new byte[4];
      string[] parts = this.Text.Split( '.' );
      for( int i = 0; i < bytes.Length && i < parts.Length; i++ )
      {
        byte.TryParse( parts[i], out bytes[i] );
      }
      return bytes;
    }
  }
}
