/*
 * Tests run Discovery and CameraIPConfig against camera lists written by CameraList, whose lines
 * give each camera's kind, model, MAC, addresses, DHCP flag, state and whether DHCP can be set.
 * The Discovery tests attach handlers that write text into concurrent queues, call Start, and poll
 * with Wait.Until until the expected lines appear, then edit the list file to cause a loss. The
 * CameraIPConfig tests connect with a DeviceInfo built by Info, check the returned CameraError,
 * and read the camera's line back to see what the library wrote.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using IxdaLia;
using Xunit;
using static IPConfig.Tests.CameraList;

namespace IPConfig.Tests
{
    public class DiscoveryTests
    {
        [Fact]
        public void Start_RaisesFoundUpdatedAndLost_AndStopEndsTheEvents()
        {
            const string bonjourName = "Bonjour camera with a long name";
            using (CameraList list = new CameraList(
                Camera("bonjour", bonjourName, CameraModel.MODEL_A320S, "00:40:7f:00:00:01", "10.1.0.21", "reachable"),
                Camera("gige", "GigE camera", CameraModel.MODEL_GCAM, "00:11:1c:00:00:01", "10.1.0.31", "unreachable")))
            using (Discovery discovery = new Discovery())
            {
                // The queue lets the handlers enqueue from whatever thread raises them while the
                // test thread polls it with Contains and ToArray.
                ConcurrentQueue<string> events = new ConcurrentQueue<string>();
                discovery.DeviceFound += (sender, e) => events.Enqueue("found " + e.Device.Name);
                // Joining every device field into one string lets a single Contains check all of
                // them against the list values, giving the line built just below for the Bonjour
                // camera.
                discovery.DeviceUpdated += (sender, e) => events.Enqueue(string.Join(" ", "updated", e.Device.Name,
                    e.Device.IPAddress, e.Device.SubnetMask, e.Device.DefaultGateway, e.Device.MACAddress, e.Device.InterfaceName, e.Device.Model));
                discovery.DeviceLost += (sender, e) => events.Enqueue("lost " + e.Device.Name);

                // The handlers are attached before Start so the first events are recorded.
                discovery.Start();
                string bonjourUpdated = "updated " + bonjourName + " 10.1.0.21 255.255.255.0 10.1.0.1 00:40:7f:00:00:01 eth0 MODEL_A320S";
                // Both cameras must be reported as updated, including the GigE camera whose state
                // is unreachable.
                Wait.Until(() => events.Contains(bonjourUpdated)
                    && events.Contains("updated GigE camera 10.1.0.31 255.255.255.0 10.1.0.1 00:11:1c:00:00:01 eth0 MODEL_GCAM"));
                // A snapshot gives both IndexOf calls the same array to search.
                string[] seen = events.ToArray();
                // The range 0 to updated index minus one fails if "found" is missing (index -1) or
                // comes after "updated"; found at 0 and updated at 2 passes.
                Assert.InRange(Array.IndexOf(seen, "found " + bonjourName), 0, Array.IndexOf(seen, bonjourUpdated) - 1);

                // Deleting the camera's line from the file is what makes it disappear from
                // discovery.
                list.Remove("00:40:7f:00:00:01");
                Wait.Until(() => events.Contains("lost " + bonjourName));

                discovery.Stop();
                // The count is taken after Stop, and a late event during the 1.5 s sleep would
                // change it.
                int count = events.Count;
                Thread.Sleep(1500);
                Assert.Equal(count, events.Count);
            }
        }

        [Fact]
        public void Filter_RaisesUpdatedOnlyForAddressesHoldingTheMaskBits()
        {
            using (new CameraList(
                Camera("gige", "Outside", CameraModel.MODEL_GCAM, "00:11:1c:00:00:02", "192.168.5.31", "reachable"),
                Camera("gige", "Inside", CameraModel.MODEL_GCAM, "00:11:1c:00:00:03", "10.1.0.31", "reachable")))
            using (Discovery discovery = new Discovery())
            {
                ConcurrentQueue<string> updated = new ConcurrentQueue<string>();
                discovery.DeviceUpdated += (sender, e) => updated.Enqueue(e.Device.Name);
                discovery.FilterSubnetMask = "10.0.0.0";

                discovery.Start();
                Wait.Until(() => updated.Contains("Inside"));
                // Stopping first means the queue no longer grows while DoesNotContain reads it.
                discovery.Stop();
                Assert.DoesNotContain("Outside", updated);
            }
        }
    }

    public class CameraIPConfigTests
    {
        [Fact]
        public void Connect_AnswersByModelAndCameraState()
        {
            using (new CameraList(
                Camera("bonjour", "S", CameraModel.MODEL_A320S, "00:40:7f:00:00:01", "10.1.0.21", "reachable"),
                Camera("bonjour", "Held", CameraModel.MODEL_Ax8, "00:40:7f:00:00:02", "10.1.0.22", "held"),
                Camera("gige", "G", CameraModel.MODEL_A320G, "00:11:1c:00:00:01", "10.1.0.31", "reachable"),
                Camera("gige", "Unreachable", CameraModel.MODEL_GCAM, "00:11:1c:00:00:02", "10.1.0.32", "unreachable")))
            {
                // Each result depends on the list: reachable gives ConnectionNoError, held gives
                // CameraLocked, unreachable gives ConnectionFailed, and a MAC absent from the list
                // gives CameraNotFound.
                Assert.Equal(CameraError.ConnectionNoError, Connect(Info("S", CameraModel.MODEL_A320S, "00:40:7f:00:00:01", "10.1.0.21")));
                Assert.Equal(CameraError.CameraLocked, Connect(Info("Held", CameraModel.MODEL_Ax8, "00:40:7f:00:00:02", "10.1.0.22")));
                Assert.Equal(CameraError.ConnectionNoError, Connect(Info("G", CameraModel.MODEL_A320G, "00:11:1c:00:00:01", "10.1.0.31")));
                Assert.Equal(CameraError.ConnectionFailed, Connect(Info("Unreachable", CameraModel.MODEL_GCAM, "00:11:1c:00:00:02", "10.1.0.32")));
                Assert.Equal(CameraError.CameraNotFound, Connect(Info("Gone", CameraModel.MODEL_GCAM, "00:11:1c:00:00:09", "10.1.0.39")));
                using (CameraIPConfig config = new CameraIPConfig())
                {
                    // MODEL_UNKNOWN yields CameraUnknown even though the MAC and IP match camera
                    // G.
                    Assert.Equal(CameraError.CameraUnknown, config.Connect(Info("Odd", CameraModel.MODEL_UNKNOWN, "00:11:1c:00:00:01", "10.1.0.31")));
                    // The name "Odd" exists only in the DeviceInfo, so the properties are taken
                    // from it even when Connect fails.
                    Assert.Equal("Odd 10.1.0.31 255.255.255.0 10.1.0.1", string.Join(" ", config.Name, config.Ip, config.SubnetMask, config.Gateway));
                }
            }
        }

        /// <summary>
        /// The same steps run once for a Bonjour camera and once for a GigE camera.
        /// </summary>
        [Theory]
        [InlineData("bonjour", CameraModel.MODEL_Ax8)]
        [InlineData("gige", CameraModel.MODEL_A320G)]
        public void Connected_SetIpThenEnableDhcp_ChangeTheCamera(string kind, CameraModel model)
        {
            using (CameraList list = new CameraList(Camera(kind, "Camera", model, "00:40:7f:00:00:01", "10.1.0.21", "reachable")))
            using (CameraIPConfig config = new CameraIPConfig())
            {
                Assert.Equal(CameraError.ConnectionNoError, config.Connect(Info("Camera", model, "00:40:7f:00:00:01", "10.1.0.21")));
                // The list line is written with DHCP "off", so a fresh connection reports it
                // disabled.
                Assert.False(config.IsDhcpEnabled);

                Assert.True(config.SetIp("10.1.0.50", "255.255.0.0", "10.1.0.254"));
                // The substring checks IP, mask, gateway and the DHCP flag as adjacent fields, so
                // all four must have been written.
                Assert.Contains(";10.1.0.50;255.255.0.0;10.1.0.254;off;", list.Line("00:40:7f:00:00:01"));

                config.EnableDhcp();
                Assert.True(config.IsDhcpEnabled);
                // Only the DHCP field is checked here.
                Assert.Contains(";on;", list.Line("00:40:7f:00:00:01"));
            }
        }

        [Fact]
        public void SetIpDisconnected_ForcesTheSettingsByMacAddress()
        {
            using (CameraList list = new CameraList(
                Camera("gige", "NoDhcp", CameraModel.MODEL_GCAM, "00:11:1c:00:00:01", "10.1.0.31", "unreachable", "no"),
                Camera("bonjour", "S", CameraModel.MODEL_A320S, "00:40:7f:00:00:01", "10.1.0.21", "unreachable")))
            {
                using (CameraIPConfig config = new CameraIPConfig())
                {
                    // Connect fails because the camera is unreachable, yet IsSetDhcpSupported is
                    // still filled in from the "no" flag.
                    Assert.Equal(CameraError.ConnectionFailed, config.Connect(Info("NoDhcp", CameraModel.MODEL_GCAM, "00:11:1c:00:00:01", "10.1.0.31")));
                    Assert.False(config.IsSetDhcpSupported);
                    // Asking for DHCP on a camera that cannot set it fails, and so does an unknown
                    // model.
                    Assert.False(config.SetIpDisconnected("10.1.0.60", "255.255.255.0", "10.1.0.1", true, CameraModel.MODEL_GCAM));
                    Assert.False(config.SetIpDisconnected("10.1.0.60", "255.255.255.0", "10.1.0.1", false, CameraModel.MODEL_UNKNOWN));
                    Assert.True(config.SetIpDisconnected("10.1.0.60", "255.255.255.0", "10.1.0.1", false, CameraModel.MODEL_GCAM));
                    Assert.Contains(";10.1.0.60;", list.Line("00:11:1c:00:00:01"));

                    list.Remove("00:11:1c:00:00:01");
                    // With the line gone, no camera has this MAC and the forced write returns
                    // false.
                    Assert.False(config.SetIpDisconnected("10.1.0.61", "255.255.255.0", "10.1.0.1", false, CameraModel.MODEL_GCAM));
                }
                using (CameraIPConfig config = new CameraIPConfig())
                {
                    Assert.Equal(CameraError.ConnectionFailed, config.Connect(Info("S", CameraModel.MODEL_A320S, "00:40:7f:00:00:01", "10.1.0.21")));
                    Assert.True(config.IsSetDhcpSupported);
                    // With DHCP requested, empty address, mask and gateway are accepted.
                    Assert.True(config.SetIpDisconnected("", "", "", true, CameraModel.MODEL_A320S));
                    Assert.Contains(";on;", list.Line("00:40:7f:00:00:01"));
                }
            }
        }

        [Fact]
        public void Disconnect_ReleasesTheCamera_AndASecondCallDoesNothing()
        {
            using (CameraList list = new CameraList(Camera("gige", "G", CameraModel.MODEL_A320G, "00:11:1c:00:00:01", "10.1.0.31", "reachable")))
            {
                // No using block here, because the test calls Disconnect twice and then Dispose
                // itself.
                CameraIPConfig config = new CameraIPConfig();
                Assert.Equal(CameraError.ConnectionNoError, config.Connect(Info("G", CameraModel.MODEL_A320G, "00:11:1c:00:00:01", "10.1.0.31")));
                config.Disconnect();
                config.Disconnect();
                config.Dispose();
                // After Dispose, SetIp returns false and the file keeps the old IP.
                Assert.False(config.SetIp("10.1.0.50", "255.255.255.0", "10.1.0.1"));
                Assert.Contains(";10.1.0.31;", list.Line("00:11:1c:00:00:01"));
            }
        }

        /// <summary>
        /// Each call gets a fresh instance that is disposed afterwards, so one connection cannot
        /// affect the next.
        /// </summary>
        private static CameraError Connect(DeviceInfo deviceInfo)
        {
            using (CameraIPConfig config = new CameraIPConfig())
            {
                return config.Connect(deviceInfo);
            }
        }
    }
}
