/*
 * Turns one ICMP ping into a true/false reachability check. The timeout defaults to 1000
 * milliseconds, and failures are logged rather than thrown.
 */
using System;
using System.Reflection;
using System.Net.NetworkInformation;

using log4net;

namespace VALVOBEX.AppSW.IPConfig.ApplicationLogic
{
  class SilentPing
  {
    private int milliseconds = 1000;

    private static ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    public int Timeout
    {
      get
      {
        return this.milliseconds;
      }
      set
      {
        this.milliseconds = value;
      }
    }

    public bool Ping( string ip )
    {
      bool result = false;

      // A null or empty address returns false without sending anything.
      if( string.IsNullOrEmpty( ip ) )
      {
        return result;
      }

      try
      {
        using( System.Net.NetworkInformation.Ping ping = new Ping() )
        { 
          PingReply reply = ping.Send(ip, this.milliseconds);
          // Any reply status other than Success, including a timeout, counts as unreachable.
          result = ( reply.Status == IPStatus.Success );
        }
      }
      catch( Exception ex )
      {
        // Any exception from creating or sending the ping is logged here, and the method still
        // returns false.
        _log.Error( "Silent ping failed?", ex );
      }

      return result;
    }
  }
}
