/*
 * Drives the main window and the camera settings dialog against a camera list set up for each test
 * and disposed after it. MainFormTests checks that rows follow cameras as lines are added and
 * removed; CameraSettingsFormTests opens the dialog for one camera and checks the settings shown,
 * the messages in their order, what is written back to the list, and the cases of unreachable,
 * held, missing and unknown-model cameras.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using IxdaLia;
using VALVOBEX.AppSW.IPConfig.Forms;
using VALVOBEX.AppSW.IPConfig.Languages;
using Xunit;
using static IPConfig.Tests.CameraList;

namespace IPConfig.Tests
{
    public class MainFormTests
    {
        [Fact]
        public void Lists_TheCameras_AndFollowsTheList()
        {
            // One Bonjour and one GigE Vision camera: the Bonjour row comes from a browse and its
            // resolve, the GigE Vision row from the polling scan, and both must show name, IP, MAC
            // and interface joined by spaces.
            using (CameraList list = new CameraList(
                Camera("bonjour", "Hall", CameraModel.MODEL_A320S, "00:40:7f:00:00:01", "10.1.0.21", "reachable"),
                Camera("gige", "Gate", CameraModel.MODEL_A320G, "00:11:1c:00:00:01", "10.1.0.31", "reachable")))
            {
                Ui.Run(ui =>
                {
                    MainForm form = new MainForm();
                    form.Show();
                    ListView rows = Ui.Find<ListView>(form, "lstCameras");
                    ui.Until(() => Row(rows, "Hall") == "Hall 10.1.0.21 00:40:7f:00:00:01 eth0"
                        && Row(rows, "Gate") == "Gate 10.1.0.31 00:11:1c:00:00:01 eth0");

                    // The camera list is read again on every scan, so the added line is found on
                    // the next pass.
                    list.Add(Camera("bonjour", "Bay", CameraModel.MODEL_Ax8, "00:40:7f:00:00:02", "10.1.0.22", "reachable"));
                    ui.Until(() => Row(rows, "Bay") == "Bay 10.1.0.22 00:40:7f:00:00:02 eth0");
                    // Once the line is gone the next browse no longer finds Hall, and
                    // ProcessBonjourScanner hands it over as a removal.
                    list.Remove("00:40:7f:00:00:01");
                    ui.Until(() => !rows.Items.ContainsKey("Hall"));
                    form.Close();
                });
            }
        }

        private static string Row(ListView rows, string name)
        {
            // The key is the row's Name; an absent row gives null, so a condition built on Row
            // stays false instead of throwing.
            ListViewItem row = rows.Items[name];
            return row == null ? null : string.Join(" ", row.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));
        }
    }

    public class CameraSettingsFormTests
    {
        private const string Mac = "00:11:1c:00:00:01";
        /// <summary>
        /// The confirmation text as expected: heading, a blank line, then body; it appears only
        /// before a manual address is written.
        /// </summary>
        private static readonly string Confirm =
            IPConfigResources.CONFIRM_CHANGE_IP_SETTINGS_HEADING + "\r\n\r\n" + IPConfigResources.CONFIRM_CHANGE_IP_SETTINGS_BODY;

        [Fact]
        public void Shows_AReachableCamerasSettings()
        {
            // Replacing ";off;" with ";on;" turns the line's DHCP field on, so the automatic
            // choice must come up checked.
            using (new CameraList(Camera("bonjour", "Hall", CameraModel.MODEL_A320S, Mac, "10.1.0.21", "reachable").Replace(";off;", ";on;")))
            {
                Ui.Run(ui =>
                {
                    CameraSettingsForm form = Open(ui, Info("Hall", CameraModel.MODEL_A320S, Mac, "10.1.0.21"));
                    Assert.Equal("Hall 10.1.0.21 255.255.255.0 10.1.0.1", string.Join(" ", Text(form, "lblCameraName"),
                        Text(form, "ipAddress"), Text(form, "ipSubnetMask"), Text(form, "ipGateway")));
                    Assert.True(Ui.Find<RadioButton>(form, "rdoAutomaticIP").Checked);
                    form.Close();
                });
            }
        }

        [Fact]
        public void AutomaticIp_SwitchesTheCameraToDhcp()
        {
            using (CameraList list = new CameraList(Camera("gige", "Gate", CameraModel.MODEL_A320G, Mac, "10.1.0.31", "reachable")))
            {
                Ui.Run(ui =>
                {
                    CameraSettingsForm form = Open(ui, Info("Gate", CameraModel.MODEL_A320G, Mac, "10.1.0.31"));
                    Ui.Find<RadioButton>(form, "rdoAutomaticIP").Checked = true;
                    Ui.Find<Button>(form, "btnOK").PerformClick();
                    ui.Until(() => form.IsDisposed);
                    Assert.Equal(new[] { IPConfigResources.IP_SETTINGS_CHANGED }, ui.Messages);
                    Assert.Equal(DialogResult.OK, form.DialogResult);
                    // DHCP-support is "yes" when the field is left out, and the camera is
                    // reachable, so Configure writes "on" into the DHCP field with no confirmation
                    // first.
                    Assert.Contains(";on;", list.Line(Mac));
                });
            }
        }

        [Fact]
        public void ManualIp_RefusesEmptyPartsAndBadMasks_ThenSetsAGoodAddress()
        {
            using (CameraList list = new CameraList(Camera("bonjour", "Hall", CameraModel.MODEL_A320S, Mac, "10.1.0.21", "reachable")))
            {
                Ui.Run(ui =>
                {
                    CameraSettingsForm form = Open(ui, Info("Hall", CameraModel.MODEL_A320S, Mac, "10.1.0.21"));
                    // "..." splits on its dots into four empty parts, which must count as an empty
                    // address.
                    Apply(form, "...", "255.255.255.0", "10.1.0.1");
                    Apply(form, "10.1.0.40", "255.255.255.0", "");
                    Apply(form, "10.1.0.40", "", "10.1.0.1");
                    Apply(form, "10.1.0.40", "255.0.255.0", "10.1.0.1");
                    Apply(form, "10.1.0.40", "255.255.255.255", "10.1.0.1");
                    // None of the five refused inputs may reach the list.
                    Assert.Contains(";10.1.0.21;", list.Line(Mac));

                    Apply(form, "10.1.0.40", "255.255.0.0", "10.1.0.254");
                    ui.Until(() => form.IsDisposed);
                    Assert.Equal(new[]
                    {
                        IPConfigResources.IP_ADDRESS_EMPTY, IPConfigResources.GATEWAY_EMPTY, IPConfigResources.SUBNETMASK_EMPTY,
                        IPConfigResources.ERR_SUBNETMASK, IPConfigResources.ERR_SUBNETMASK_COMBI, Confirm, IPConfigResources.IP_SETTINGS_CHANGED
                    }, ui.Messages);
                    // ToLine writes IP, mask, gateway and DHCP in this order, with DHCP off after
                    // a manual address.
                    Assert.Contains(";10.1.0.40;255.255.0.0;10.1.0.254;off;", list.Line(Mac));
                });
            }
        }

        [Fact]
        public void UnreachableCamera_ShowsRed_OffersDhcpOnlyWhereSupported_AndForcesTheAddress()
        {
            using (CameraList list = new CameraList(
                Camera("gige", "Yard", CameraModel.MODEL_GCAM, Mac, "169.254.7.9", "unreachable", "no"),
                Camera("bonjour", "Hall", CameraModel.MODEL_A320S, "00:40:7f:00:00:01", "169.254.7.8", "unreachable")))
            {
                Ui.Run(ui =>
                {
                    CameraSettingsForm hall = Open(ui, Info("Hall", CameraModel.MODEL_A320S, "00:40:7f:00:00:01", "169.254.7.8"));
                    // Hall is unreachable too, but the automatic choice stays enabled for it.
                    Assert.True(Ui.Find<RadioButton>(hall, "rdoAutomaticIP").Enabled);
                    hall.Close();

                    CameraSettingsForm form = Open(ui, Info("Yard", CameraModel.MODEL_GCAM, Mac, "169.254.7.9"));
                    Assert.Equal(Color.Red, Ui.Find<Control>(form, "ipAddress").BackColor);
                    Assert.False(Ui.Find<RadioButton>(form, "rdoAutomaticIP").Enabled);
                    // Request answers Timeout to an unforced request for an unreachable camera, so
                    // the write can only succeed as a forced one.
                    Apply(form, "10.1.0.70", "255.255.255.0", "10.1.0.1");
                    ui.Until(() => form.IsDisposed);
                    Assert.Equal(new[] { Confirm, IPConfigResources.IP_SETTINGS_CHANGED }, ui.Messages);
                    Assert.Contains(";10.1.0.70;", list.Line(Mac));
                });
            }
        }

        [Fact]
        public void HeldGoneOrUnknownCamera_ShowsItsMessage_AndLeavesOnlyCancel()
        {
            using (new CameraList(Camera("bonjour", "Bay", CameraModel.MODEL_Ax8, "00:40:7f:00:00:02", "10.1.0.22", "held")))
            {
                Ui.Run(ui =>
                {
                    foreach (DeviceInfo camera in new[]
                    {
                        Info("Bay", CameraModel.MODEL_Ax8, "00:40:7f:00:00:02", "10.1.0.22"),
                        Info("Gone", CameraModel.MODEL_A320G, Mac, "10.1.0.31"),
                        Info("Odd", CameraModel.MODEL_UNKNOWN, Mac, "10.1.0.31")
                    })
                    {
                        CameraSettingsForm form = Open(ui, camera);
                        ui.Until(() => ui.Messages.Count > 0);
                        Assert.False(Ui.Find<Button>(form, "btnOK").Enabled);
                        Assert.True(Ui.Find<Button>(form, "btnCancel").Enabled);
                        form.Close();
                    }
                    // Bay is held, so Request answers AccessDenied, which Connect turns into
                    // CameraLocked; no line has the MAC used for Gone, so it gets NotFound; Odd's
                    // model is MODEL_UNKNOWN.
                    Assert.Equal(new[] { "Camera is in use by unknown", "Camera not found", "Unknown camera model" }, ui.Messages);
                });
            }
        }

        [Fact]
        public void Cancel_ClosesTheDialog()
        {
            using (new CameraList(Camera("gige", "Gate", CameraModel.MODEL_A320G, Mac, "10.1.0.31", "reachable")))
            {
                Ui.Run(ui =>
                {
                    CameraSettingsForm form = Open(ui, Info("Gate", CameraModel.MODEL_A320G, Mac, "10.1.0.31"));
                    Ui.Find<Button>(form, "btnCancel").PerformClick();
                    // Closing a form shown without ShowDialog disposes it, so Cancel leaves it
                    // disposed straight after the click.
                    Assert.True(form.IsDisposed);
                    Assert.Equal(DialogResult.Cancel, form.DialogResult);
                });
            }
        }

        /// <summary>
        /// Shows the dialog and waits until it has connected to the camera.
        /// </summary>
        private static CameraSettingsForm Open(Ui ui, DeviceInfo camera)
        {
            CameraSettingsForm form = new CameraSettingsForm(camera);
            // Show returns at once, unlike ShowDialog, so the test can keep driving the dialog.
            form.Show();
            ui.Until(() => !Ui.Find<ProgressBar>(form, "progressBar1").Visible);
            return form;
        }

        private static void Apply(CameraSettingsForm form, string ip, string subnetMask, string gateway)
        {
            // Manual is selected first, so the typed address, mask and gateway are the ones OK
            // applies.
            Ui.Find<RadioButton>(form, "rdoManualIP").Checked = true;
            Ui.Find<Control>(form, "ipAddress").Text = ip;
            Ui.Find<Control>(form, "ipSubnetMask").Text = subnetMask;
            Ui.Find<Control>(form, "ipGateway").Text = gateway;
            Ui.Find<Button>(form, "btnOK").PerformClick();
        }

        private static string Text(Form form, string name)
        {
            return Ui.Find<Control>(form, name).Text;
        }
    }
}
