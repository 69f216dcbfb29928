/*
 * Form base that logs an exception and passes its message to a user-message hook, which does
 * nothing unless a derived form overrides it.
 */
using System;
using System.Reflection;

using log4net;

namespace VALVOBEX.AppSW.IPConfig.Forms
{
  public class BaseForm : System.Windows.Forms.Form
  {
    private static ILog _log = LogManager.GetLogger( MethodBase.GetCurrentMethod().DeclaringType );

    protected void HandleException( Exception ex )
    { 
      _log.Error( ex.Message, ex );

      ShowUserMessage( ex.Message );
    }

    protected virtual void ShowUserMessage( string message )
    {}
  }
}
