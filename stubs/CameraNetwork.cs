// Stand-in for what this machine lacks: the cameras on the network, the Bonjour service that
// advertises some of them and the Pleora SDK that finds and configures the GigE Vision ones.
// The cameras are the lines of a plain text list whose path the CAMERA_LIST environment variable
// names (stubs/cameras.txt is a sample). The list is read again on every call, so a line added or
// deleted is a camera plugged in or out, and what a camera is told to set is written back to it.
using System;
using System.Collections.Generic;
using System.IO;

namespace Stubs
{
    /// <summary>
    /// How a camera answers a connection or a setting.
    /// </summary>
    public enum CameraAnswer
    {
        OK,
        NotFound,
        Timeout,
        AccessDenied,
        Refused
    }

    /// <summary>
    /// One line of the list: kind (bonjour or gige); name; model; MAC; IP; mask; gateway;
    /// DHCP (on or off); host interface; state (reachable, unreachable or held) and, for a
    /// GigE Vision camera, whether it can be set to DHCP (yes or no, yes when left out).
    /// </summary>
    public sealed class NetworkCamera
    {
        public string Kind;
        public string Name;
        public string Model;
        public string MACAddress;
        public string IPAddress;
        public string SubnetMask;
        public string DefaultGateway;
        public bool Dhcp;
        public string InterfaceName;
        public string State;
        public bool DhcpSupported;

        internal static NetworkCamera Parse(string line)
        {
            string[] fields = line.Split(';');
            if (line.TrimStart().StartsWith("#") || fields.Length < 10)
            {
                return null;
            }
            NetworkCamera camera = new NetworkCamera();
            camera.Kind = fields[0].Trim();
            camera.Name = fields[1].Trim();
            camera.Model = fields[2].Trim();
            camera.MACAddress = fields[3].Trim();
            camera.IPAddress = fields[4].Trim();
            camera.SubnetMask = fields[5].Trim();
            camera.DefaultGateway = fields[6].Trim();
            camera.Dhcp = fields[7].Trim() == "on";
            camera.InterfaceName = fields[8].Trim();
            camera.State = fields[9].Trim();
            camera.DhcpSupported = fields.Length < 11 || fields[10].Trim() != "no";
            return camera;
        }

        internal string ToLine()
        {
            return string.Join(";", this.Kind, this.Name, this.Model, this.MACAddress, this.IPAddress,
                this.SubnetMask, this.DefaultGateway, this.Dhcp ? "on" : "off", this.InterfaceName,
                this.State, this.DhcpSupported ? "yes" : "no");
        }
    }

    public static class CameraNetwork
    {
        private static readonly object s_listLock = new object();

        /// <summary>
        /// The cameras of one kind that answer a Bonjour browse (bonjour) or a GigE Vision
        /// discovery (gige): all of them, whatever their state, as both reach across subnets.
        /// </summary>
        public static List<NetworkCamera> Find(string kind)
        {
            List<NetworkCamera> cameras = new List<NetworkCamera>();
            foreach (string line in ReadList())
            {
                NetworkCamera camera = NetworkCamera.Parse(line);
                if (camera != null && camera.Kind == kind)
                {
                    cameras.Add(camera);
                }
            }
            return cameras;
        }

        /// <summary>
        /// Opens a connection to the camera with this MAC address.
        /// </summary>
        public static CameraAnswer Connect(string macAddress)
        {
            return Request(macAddress, false, null);
        }

        /// <summary>
        /// Sets DHCP, or else the fixed address, mask and gateway, on the camera with this MAC
        /// address: over a connection, or forced without one (forced) as GigE Vision's FORCEIP
        /// reaches a camera whatever its state.
        /// </summary>
        public static CameraAnswer Configure(string macAddress, string ip, string subnetMask, string gateway, bool dhcp, bool forced)
        {
            return Request(macAddress, forced, delegate (NetworkCamera camera)
            {
                if (dhcp && !camera.DhcpSupported)
                {
                    return false;
                }
                camera.Dhcp = dhcp;
                if (!dhcp)
                {
                    camera.IPAddress = ip;
                    camera.SubnetMask = subnetMask;
                    camera.DefaultGateway = gateway;
                }
                return true;
            });
        }

        private static CameraAnswer Request(string macAddress, bool forced, Func<NetworkCamera, bool> change)
        {
            lock (s_listLock)
            {
                string[] lines = ReadList();
                for (int i = 0; i < lines.Length; i += 1)
                {
                    NetworkCamera camera = NetworkCamera.Parse(lines[i]);
                    if (camera == null || !string.Equals(camera.MACAddress, macAddress, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    if (!forced && camera.State == "unreachable")
                    {
                        return CameraAnswer.Timeout;
                    }
                    if (!forced && camera.State == "held")
                    {
                        return CameraAnswer.AccessDenied;
                    }
                    if (change == null)
                    {
                        return CameraAnswer.OK;
                    }
                    if (!change(camera))
                    {
                        return CameraAnswer.Refused;
                    }
                    lines[i] = camera.ToLine();
                    File.WriteAllLines(Environment.GetEnvironmentVariable("CAMERA_LIST"), lines);
                    return CameraAnswer.OK;
                }
                return CameraAnswer.NotFound;
            }
        }

        private static string[] ReadList()
        {
            string path = Environment.GetEnvironmentVariable("CAMERA_LIST");
            lock (s_listLock)
            {
                return string.IsNullOrEmpty(path) || !File.Exists(path) ? new string[0] : File.ReadAllLines(path);
            }
        }
    }
}
