/*
 * Enables visual styles and GDI+ text defaults, then runs MainForm's message loop on an STA thread
 * until it closes.
 */
using System;
using System.Windows.Forms;

using VALVOBEX.AppSW.IPConfig.Forms;

namespace VALVOBEX.AppSW.IPConfig
{
  static class Program
  {
    [STAThread]
    static void Main()
    {
      Application.EnableVisualStyles();
      Application.SetCompatibleTextRenderingDefault( false );
      Application.Run( new MainForm() );
    }
  }
}
