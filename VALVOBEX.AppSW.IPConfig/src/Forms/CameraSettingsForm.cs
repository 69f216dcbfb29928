/*
 * Runs a modal dialog that reads and changes a camera's IP settings. When the form is shown, a
 * background worker connects to the camera in the given DeviceInfo, and its completion handler
 * fills in the name, address, mask, gateway and automatic/manual choice, or takes a disconnected
 * or error path depending on the CameraError result. On OK, manual input is validated and
 * confirmed, then a second worker applies the settings and the form closes with DialogResult.OK if
 * that worker reports success. The connect result in _cameraConnected decides both how the fields
 * are filled and which set call the apply worker makes. The single CameraIPConfig is kept for the
 * form's lifetime and is disconnected and disposed when the form closes.
 */
namespace VALVOBEX.AppSW.IPConfig.Forms
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Reflection;
    using System.Windows.Forms;

    using log4net;
    using IxdaLia;

    using VALVOBEX.AppSW.IPConfig.ApplicationLogic;
    using VALVOBEX.AppSW.IPConfig.Languages;

    public class CameraSettingsForm : BaseForm
    {

        private DeviceInfo _ipInfo;
        /// <summary>
        /// Written by the receive worker and read by its completion handler and by the apply
        /// worker, where it chooses between the connected set calls and SetIpDisconnected.
        /// </summary>
        private CameraError _cameraConnected;

        private static readonly ILog _log =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Connected in the receive worker, read when the fields are filled, written to by the
        /// apply worker, and disconnected and disposed in FormClosed.
        /// </summary>
        private CameraIPConfig _ipConfig = new CameraIPConfig();
        /// <summary>
        /// Decides whether the automatic radio button can be clicked on the disconnected path. It
        /// is set true after a good connect and otherwise taken from IsSetDhcpSupported.
        /// </summary>
        private bool _enableDHCP;

        /// <summary>
        /// Set by the apply worker and read in its completion handler to decide whether to close
        /// with OK.
        /// </summary>
        bool _applySucceeded;

        private string _currentIP = string.Empty;

        private IContainer components;


        public CameraSettingsForm(DeviceInfo ipInfo)
        {
            // Any close other than a successful apply reports Cancel to the caller, because only
            // the apply completion handler sets OK.
            DialogResult = DialogResult.Cancel;
            _ipInfo = ipInfo;
            // Stays ConnectionFailed until the receive worker has finished connecting.
            _cameraConnected = CameraError.ConnectionFailed;
            InitializeComponent();
            // The workers are created inside InitializeComponent, so the handlers can only be
            // attached after it has run; before that the worker fields are null.
            InitBgWorkers();
        }

        private void CameraSettingsForm_Shown(object sender, EventArgs e)
        {
            try
            {
                // OK and Cancel stay disabled and the marquee runs until the receive completion
                // handler clears the working state.
                SetWorkingState(true);
                bgWorkerReceive.RunWorkerAsync();
            }
            catch (Exception exc)
            {
                SetWorkingState(true);
                HandleException(exc);
            }
        }

        protected override void ShowUserMessage(string message)
        {
            MessageBox.Show(message, "IP Config", MessageBoxButtons.OK);
        }

        private void InitBgWorkers()
        {
            bgWorkerReceive.DoWork += new DoWorkEventHandler(bgWorkerReceive_DoWork);
            bgWorkerReceive.RunWorkerCompleted +=
                new RunWorkerCompletedEventHandler(bgWorkerReceive_RunWorkerCompleted);

            bgWorkerApply.DoWork += new DoWorkEventHandler(bgWorkerApply_DoWork);
            bgWorkerApply.RunWorkerCompleted +=
                new RunWorkerCompletedEventHandler(bgWorkerApply_RunWorkerCompleted);
        }

        /// <summary>
        /// Apply new IP settings.
        /// </summary>
        private void bgWorkerApply_DoWork(object sender, DoWorkEventArgs e)
        {
            // Starts true and becomes false only in the catch, so any exception, including the one
            // thrown below for a false result, counts as failure.
            _applySucceeded = true;

            try
            {
                 bool ipChangeSucceeded = false;
                 if (_cameraConnected == CameraError.ConnectionNoError)
                 {
                    // The result of EnableDhcp is not checked here, so choosing automatic counts
                    // as success whenever no exception is thrown.
                    if (rdoAutomaticIP.Checked)
                    {
                        _ipConfig.EnableDhcp();
                        ipChangeSucceeded = true;
                    }
                    else
                    {
                        ipChangeSucceeded = _ipConfig.SetIp(ipAddress.Text, ipSubnetMask.Text, ipGateway.Text);
                    }
                 }
                 else
                 {
                     // Without a connection, the three field texts, the automatic choice and the
                     // device model all go to one call, which returns the success flag.
                     ipChangeSucceeded = _ipConfig.SetIpDisconnected(ipAddress.Text, ipSubnetMask.Text, ipGateway.Text, rdoAutomaticIP.Checked, _ipInfo.Model);
                 }

                 // Runs whether the set call returned true or false, so the session is ended
                 // before a false result is turned into an error.
                 _ipConfig.Disconnect();

                 if (ipChangeSucceeded == false)
                 {
                     // Turns a false result into an exception, so it takes the same
                     // HandleException path as any other error and clears _applySucceeded.
                     throw new Exception("Cannot set new IP");
                 }
            }
            catch (Exception exc )
            {
                HandleException(exc);
                _applySucceeded = false;
            }
        }

        private void bgWorkerApply_RunWorkerCompleted(object sender,
                                                      RunWorkerCompletedEventArgs e)
        {
            //Stop current operation
            SetWorkingState(false);

            // On failure the form stays open with its buttons enabled again, so the user can edit
            // the fields and retry.
            if (_applySucceeded == true)
            {
                MessageBox.Show(IPConfigResources.IP_SETTINGS_CHANGED);
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        /// <summary>
        /// Create access to camera and set fields in window.
        /// </summary>
        private void bgWorkerReceive_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Any exception from Connect is mapped to ConnectionFailed, so the completion
                // handler always gets a CameraError value and takes the disconnected path.
                _cameraConnected = _ipConfig.Connect(_ipInfo);
            }
            catch (Exception)
            {
                _cameraConnected = CameraError.ConnectionFailed;
            }
        }

        private void bgWorkerReceive_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            //Stop current operation
            SetWorkingState(false);

            // Only the three named errors block the dialog. Any other result, such as ConnectionFailed
            // from a failed connect, falls through to the disconnected path below.
            if (_cameraConnected == CameraError.ConnectionNoError)
            {
                // After a good connect the automatic option stays available and the fields come
                // from the connected camera.
                _enableDHCP = true;
                GetCameraInfo();
            }
            else if (_cameraConnected == CameraError.CameraLocked)
            {
                ShowUserMessage("Camera is in use by unknown");
                SetConnectionErrorState();
            }
            else if (_cameraConnected == CameraError.CameraNotFound)
            {
                ShowUserMessage("Camera not found");
                SetConnectionErrorState();
            }
            else if (_cameraConnected == CameraError.CameraUnknown)
            {
                ShowUserMessage("Unknown camera model");
                SetConnectionErrorState();
            }
            else
            {
                // On the disconnected path, whether automatic can be chosen depends on what
                // _ipConfig reports it supports.
                _enableDHCP = _ipConfig.IsSetDhcpSupported;
                GetCameraInfoDisconnected();
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // Only manual mode is validated. The checks run as address, gateway, then mask, and
            // the first one that fails shows its own message and stops here.
            if (rdoManualIP.Checked)
            {
                if (CheckIp() == false)
                {
                    return;
                }

                if (CheckGateway() == false)
                {
                    return;
                }

                if (CheckSubnetMask() == false)
                {
                    return;
                }
            }

            // The || short-circuits, so automatic mode applies at once, while manual mode needs
            // the user to confirm the warning with OK.
            if (rdoAutomaticIP.Checked || (ShowWarningMessage() == DialogResult.OK))
            {
                SetWorkingState(true);

                // Redraw before the thread is starting so the buttons are greyed
                Refresh();
                bgWorkerApply.RunWorkerAsync();
                // Redraw to show progress (marquee) bar
                Refresh();
            }
        }

        private DialogResult ShowWarningMessage()
        {
            string caption = IPConfigResources.APPLICATION_TITLE;
            string messageBoxText = IPConfigResources.CONFIRM_CHANGE_IP_SETTINGS_HEADING + "\r\n\r\n" +
                                    IPConfigResources.CONFIRM_CHANGE_IP_SETTINGS_BODY;
           // Returns OK or Cancel from the OKCancel box, with this form as its owner.
           return MessageBox.Show(this, messageBoxText, caption, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            try
            {
                // Disconnect errors are swallowed so that Close always runs. FormClosed then calls
                // Disconnect again.
                _ipConfig.Disconnect();
            }
            catch
            {
            }

            Close();
        }

        private void rdoAutomaticIP_CheckedChanged(object sender, EventArgs e)
        {
            // Both radio handlers pass the automatic button's state, so toggling, which raises
            // both events, ends with the same field state.
            GetUseAutomaticIP(rdoAutomaticIP.Checked);
        }

        private void rdoManualIP_CheckedChanged(object sender, EventArgs e)
        {
            GetUseAutomaticIP(rdoAutomaticIP.Checked);
        }

        /// <summary>
        /// Cancel is disabled along with OK, so the dialog cannot be dismissed with the button
        /// while a worker is running.
        /// </summary>
        private void SetWorkingState(bool working)
        {
            UseWaitCursor = working;
            btnOK.Enabled = !working;
            btnCancel.Enabled = !working;
            progressBar1.Visible = working;
        }

        /// <summary>
        /// Unlike SetWorkingState(false), this keeps OK disabled and disables the manual group, so
        /// Cancel is the only way forward.
        /// </summary>
        private void SetConnectionErrorState()
        {
            UseWaitCursor = false;
            btnOK.Enabled = false;
            btnCancel.Enabled = true;
            progressBar1.Visible = false;
            grpManualIP.Enabled = false;
        }

        private void GetCameraInfo()
        {
            lblCameraName.Text = _ipConfig.Name;
            ipAddress.Text = _ipConfig.Ip;
            ipGateway.Text = _ipConfig.Gateway;
            ipSubnetMask.Text = _ipConfig.SubnetMask;

            bool useAutomaticIPAddress = _ipConfig.IsDhcpEnabled;
            // GetUseAutomaticIP is called directly afterwards because CheckedChanged does not fire
            // when the value does not change. For example, automatic is checked by default and
            // IsDhcpEnabled may also be true.
            rdoAutomaticIP.Checked = useAutomaticIPAddress;
            rdoManualIP.Checked = !useAutomaticIPAddress;
            GetUseAutomaticIP(rdoAutomaticIP.Checked);
        }

        private void GetCameraInfoDisconnected()
        {
            lblCameraName.Text = _ipConfig.Name;
            ipAddress.Text = _ipConfig.Ip;
            // The address field is painted red only on the disconnected path.
            ipAddress.BackColor = Color.Red;
            ipGateway.Text = _ipConfig.Gateway;
            ipSubnetMask.Text = _ipConfig.SubnetMask;

            // StadiumIPs (2.5.12399.1016) unable to set DHCP when lost connection
            rdoAutomaticIP.Enabled = _enableDHCP;
            // Both branches select manual mode. _enableDHCP only decides whether the automatic
            // radio button can still be clicked.
            if (_enableDHCP == false)
            {
                rdoAutomaticIP.Checked = false;
                rdoManualIP.Checked = true;
                GetUseAutomaticIP(rdoAutomaticIP.Checked);
                return;
            }

            rdoAutomaticIP.Checked = false;
            rdoManualIP.Checked = true;
            GetUseAutomaticIP(rdoAutomaticIP.Checked);
        }

        private string FindNextAvailableIPAddress(string startIP)
        {
            bool firstAvaValIPAfound = false;
            SilentPing silentPing;
            string ipAddress = startIP;
            string[] ipAddressSplit = ipAddress.Split('.');
            int add1 = int.Parse(ipAddressSplit[0]);
            int add2 = int.Parse(ipAddressSplit[1]);
            int add3 = int.Parse(ipAddressSplit[2]);
            int add4 = int.Parse(ipAddressSplit[3]);

            for (int i = add4 + 1; i <= 255; i++)
            {
                silentPing = new SilentPing();
                string nextAddress = CreateIPAddress(add1, add2, add3, i);
                if (!silentPing.Ping(nextAddress))
                {
                    firstAvaValIPAfound = true;
                    add4 = i;
                    break;
                }
            }

            if (firstAvaValIPAfound)
            {
                return CreateIPAddress(add1, add2, add3, add4);
            }

            for (int i = 1; i < add4; i++)
            {
                silentPing = new SilentPing();
                string nextAddress = CreateIPAddress(add1, add2, add3, i);
                if (!silentPing.Ping(nextAddress))
                {
                    firstAvaValIPAfound = true;
                    add4 = i;
                    break;
                }
            }

            if (firstAvaValIPAfound)
            {
                return CreateIPAddress(add1, add2, add3, add4);
            }

            return string.Empty;
        }

        private string CreateIPAddress(int firstPart, int secondPart, int thirdPart, int forthPart)
        {
            return firstPart + "." +
                   secondPart + "." +
                   thirdPart + "." +
                   forthPart;
        }

        private void GetUseAutomaticIP(bool useAutomaticIPAddress)
        {
            // Automatic mode disables all three address fields and manual mode enables them. The
            // values stay in the fields in both modes.
            ipAddress.Enabled = !useAutomaticIPAddress;
            ipGateway.Enabled = !useAutomaticIPAddress;
            ipSubnetMask.Enabled = !useAutomaticIPAddress;
        }

        private void CameraSettingsForm_Load(object sender, EventArgs e)
        {
            // Load runs before Shown, so the localized texts replace the designer texts before the
            // receive worker starts.
            LoadResourceStrings();
        }

        private void LoadResourceStrings()
        {
            btnCancel.Text = IPConfigResources.BUTTON_CANCEL;
            btnOK.Text = IPConfigResources.BUTTON_OK;
            rdoManualIP.Text = IPConfigResources.RADIO_MANUAL_IP;
            rdoAutomaticIP.Text = IPConfigResources.RADIO_AUTO_IP;
            lblIP.Text = IPConfigResources.LABEL_IP_ADDRESS;
            lblSubnet.Text = IPConfigResources.LABEL_SUBNET;
            lblDefGateway.Text = IPConfigResources.LABEL_DEFAULT_GATEWAY;
            Text = IPConfigResources.DIALOG_IP_SETTINGS;
        }

        private void CameraSettingsForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Ends the camera session and releases _ipConfig however the form was closed, whether
            // by Cancel, by a successful apply or by the window frame.
            _ipConfig.Disconnect();
            _ipConfig.Dispose();
        }

        private bool CheckIp()
        {
            byte[] ipBytes = ipAddress.GetAddressBytes();

            // Check there is some input
            if (ipBytes[0] == 0)
            {
                MessageBox.Show(IPConfigResources.IP_ADDRESS_EMPTY);
                return false;
            }
            else
            {
                return true;
            }
        }

        private bool CheckGateway()
        {
            // As with the address, a gateway whose first octet is 0 is rejected as empty.
            byte[] gatewayBytes = ipGateway.GetAddressBytes();

            // Check there is some input
            if (gatewayBytes[0] == 0)
            {
                MessageBox.Show(IPConfigResources.GATEWAY_EMPTY);
                return false;
            }
            else
            {
                return true;
            }
        }

        private bool CheckSubnetMask()
        {
            // Lists every valid mask octet, with ones filled from the left. Index 0 is 255 and
            // index 8 is 0, and the checks below refer to them by index.
            int[] _possibleValues = new int[9] {255, 254, 252, 248, 240, 224, 192, 128, 0};

            byte[] subnetBytes = ipSubnetMask.GetAddressBytes();

            //Check there is some input

            if (subnetBytes[0] == 0)
            {
                MessageBox.Show(IPConfigResources.SUBNETMASK_EMPTY);
                return false;
            }
            int[] mask_IP = new int[4];
            mask_IP[0] = subnetBytes[0];
            mask_IP[1] = subnetBytes[1];
            mask_IP[2] = subnetBytes[2];
            mask_IP[3] = subnetBytes[3];
            if (mask_IP[0] != _possibleValues[0])
            {
                MessageBox.Show(IPConfigResources.ERR_SUBNETMASK,
                                IPConfigResources.ERR_SUBNETMASK_CAP);
                ipSubnetMask.Select();
                return false;
            }
            if ((mask_IP[1] != _possibleValues[0] || (mask_IP[2] <= _possibleValues[8]))
                && (((mask_IP[1] != _possibleValues[8] && mask_IP[1] != _possibleValues[7] &&
                      mask_IP[1] != _possibleValues[6] && mask_IP[1] != _possibleValues[5] &&
                      mask_IP[1] != _possibleValues[4] && mask_IP[1] != _possibleValues[3] &&
                      mask_IP[1] != _possibleValues[2] && mask_IP[1] != _possibleValues[1] &&
                      mask_IP[1] != _possibleValues[0])
                     || mask_IP[2] != _possibleValues[8])))
            {
                MessageBox.Show(IPConfigResources.ERR_SUBNETMASK,
                                IPConfigResources.ERR_SUBNETMASK_CAP);
                ipSubnetMask.Select();
                return false;
            }
            if ((mask_IP[2] != 255 || (mask_IP[3] <= _possibleValues[8]))
                && (((mask_IP[2] != _possibleValues[8] && mask_IP[2] != _possibleValues[7] &&
                      mask_IP[2] != _possibleValues[6] && mask_IP[2] != _possibleValues[5] &&
                      mask_IP[2] != _possibleValues[4] && mask_IP[2] != _possibleValues[3] &&
                      mask_IP[2] != _possibleValues[2] && mask_IP[2] != _possibleValues[1] &&
                      mask_IP[2] != _possibleValues[0])
                     || mask_IP[3] != _possibleValues[8])))
            {
                MessageBox.Show(IPConfigResources.ERR_SUBNETMASK,
                                IPConfigResources.ERR_SUBNETMASK_CAP);
                ipSubnetMask.Select();
                return false;
            }
            if ((mask_IP[3] != _possibleValues[8] && mask_IP[3] != _possibleValues[7] &&
                 mask_IP[3] != _possibleValues[6] && mask_IP[3] != _possibleValues[5] &&
                 mask_IP[3] != _possibleValues[4] && mask_IP[3] != _possibleValues[3] &&
                 mask_IP[3] != _possibleValues[2]))
            {
                if ((mask_IP[3] == _possibleValues[1] || mask_IP[3] == _possibleValues[0]))
                // unvalid combination of 3 and 4 byte
                {
                    MessageBox.Show(IPConfigResources.ERR_SUBNETMASK_COMBI,
                                    IPConfigResources.ERR_SUBNETMASK_CAP);
                    ipSubnetMask.Select();
                    return false;
                }
                else
                {
                    MessageBox.Show(IPConfigResources.ERR_SUBNETMASK,
                                    IPConfigResources.ERR_SUBNETMASK_CAP);
                    ipSubnetMask.Select();
                    return false;
                }
            }
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            // components is null unless the designer created it, so only then is there something
            // to dispose before the base form cleans up.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Besides layout, this sets automatic IP as checked by default, links Cancel to Escape
        /// through CancelButton and OK to Enter through AcceptButton, and wires the Load, Shown and
        /// FormClosed handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.rdoManualIP = new System.Windows.Forms.RadioButton();
            this.rdoAutomaticIP = new System.Windows.Forms.RadioButton();
            this.grpManualIP = new System.Windows.Forms.GroupBox();
            this.lblDefGateway = new System.Windows.Forms.Label();
            this.lblSubnet = new System.Windows.Forms.Label();
            this.lblIP = new System.Windows.Forms.Label();
            this.ipGateway = new VALVOBEX.AppSW.IPConfig.UserControls.IPAddressControl();
            this.ipAddress = new VALVOBEX.AppSW.IPConfig.UserControls.IPAddressControl();
            this.ipSubnetMask = new VALVOBEX.AppSW.IPConfig.UserControls.IPAddressControl();
            this.lblCameraName = new System.Windows.Forms.Label();
            this.bgWorkerApply = new System.ComponentModel.BackgroundWorker();
            this.bgWorkerReceive = new System.ComponentModel.BackgroundWorker();
            this.grpManualIP.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(194, 202);
            this.btnCancel.Margin = new System.Windows.Forms.Padding(2);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 6;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            //
            // btnOK
            //
            this.btnOK.Location = new System.Drawing.Point(115, 202);
            this.btnOK.Margin = new System.Windows.Forms.Padding(2);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 5;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            //
            // progressBar1
            //
            this.progressBar1.Location = new System.Drawing.Point(11, 24);
            this.progressBar1.Margin = new System.Windows.Forms.Padding(2);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(258, 12);
            this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.progressBar1.TabIndex = 1;
            //
            // rdoManualIP
            //
            this.rdoManualIP.AutoSize = true;
            this.rdoManualIP.BackColor = System.Drawing.Color.Transparent;
            this.rdoManualIP.Location = new System.Drawing.Point(11, 81);
            this.rdoManualIP.Margin = new System.Windows.Forms.Padding(2);
            this.rdoManualIP.Name = "rdoManualIP";
            this.rdoManualIP.Size = new System.Drawing.Size(159, 17);
            this.rdoManualIP.TabIndex = 3;
            this.rdoManualIP.TabStop = true;
            this.rdoManualIP.Text = "Use the following IP address";
            this.rdoManualIP.UseVisualStyleBackColor = false;
            this.rdoManualIP.CheckedChanged += new System.EventHandler(this.rdoManualIP_CheckedChanged);
            //
            // rdoAutomaticIP
            //
            this.rdoAutomaticIP.AutoSize = true;
            this.rdoAutomaticIP.BackColor = System.Drawing.Color.Transparent;
            this.rdoAutomaticIP.Checked = true;
            this.rdoAutomaticIP.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.rdoAutomaticIP.Location = new System.Drawing.Point(11, 54);
            this.rdoAutomaticIP.Margin = new System.Windows.Forms.Padding(2);
            this.rdoAutomaticIP.Name = "rdoAutomaticIP";
            this.rdoAutomaticIP.Size = new System.Drawing.Size(173, 17);
            this.rdoAutomaticIP.TabIndex = 2;
            this.rdoAutomaticIP.TabStop = true;
            this.rdoAutomaticIP.Text = "Obtain IP address automatically";
            this.rdoAutomaticIP.UseVisualStyleBackColor = false;
            this.rdoAutomaticIP.CheckedChanged += new System.EventHandler(this.rdoAutomaticIP_CheckedChanged);
            //
            // grpManualIP
            //
            this.grpManualIP.Controls.Add(this.lblDefGateway);
            this.grpManualIP.Controls.Add(this.lblSubnet);
            this.grpManualIP.Controls.Add(this.lblIP);
            this.grpManualIP.Controls.Add(this.ipGateway);
            this.grpManualIP.Controls.Add(this.ipAddress);
            this.grpManualIP.Controls.Add(this.ipSubnetMask);
            this.grpManualIP.Location = new System.Drawing.Point(11, 97);
            this.grpManualIP.Margin = new System.Windows.Forms.Padding(2);
            this.grpManualIP.Name = "grpManualIP";
            this.grpManualIP.Padding = new System.Windows.Forms.Padding(2);
            this.grpManualIP.Size = new System.Drawing.Size(258, 98);
            this.grpManualIP.TabIndex = 4;
            this.grpManualIP.TabStop = false;
            //
            // lblDefGateway
            //
            this.lblDefGateway.AutoSize = true;
            this.lblDefGateway.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lblDefGateway.Location = new System.Drawing.Point(5, 72);
            this.lblDefGateway.Name = "lblDefGateway";
            this.lblDefGateway.Size = new System.Drawing.Size(84, 13);
            this.lblDefGateway.TabIndex = 4;
            this.lblDefGateway.Text = "Default gateway";
            //
            // lblSubnet
            //
            this.lblSubnet.AutoSize = true;
            this.lblSubnet.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lblSubnet.Location = new System.Drawing.Point(5, 48);
            this.lblSubnet.Name = "lblSubnet";
            this.lblSubnet.Size = new System.Drawing.Size(69, 13);
            this.lblSubnet.TabIndex = 2;
            this.lblSubnet.Text = "Subnet mask";
            //
            // lblIP
            //
            this.lblIP.AutoSize = true;
            this.lblIP.Location = new System.Drawing.Point(5, 24);
            this.lblIP.Name = "lblIP";
            this.lblIP.Size = new System.Drawing.Size(57, 13);
            this.lblIP.TabIndex = 0;
            this.lblIP.Text = "IP address";
            //
            // ipGateway
            //
            this.ipGateway.AutoHeight = true;
            this.ipGateway.BackColor = System.Drawing.SystemColors.Window;
            this.ipGateway.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.ipGateway.Location = new System.Drawing.Point(121, 65);
            this.ipGateway.Margin = new System.Windows.Forms.Padding(2);
            this.ipGateway.MinimumSize = new System.Drawing.Size(87, 20);
            this.ipGateway.Name = "ipGateway";
            this.ipGateway.ReadOnly = false;
            this.ipGateway.Size = new System.Drawing.Size(123, 20);
            this.ipGateway.TabIndex = 5;
            this.ipGateway.Text = "...";
            //
            // ipAddress
            //
            this.ipAddress.AutoHeight = true;
            this.ipAddress.BackColor = System.Drawing.SystemColors.Window;
            this.ipAddress.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.ipAddress.Location = new System.Drawing.Point(121, 17);
            this.ipAddress.Margin = new System.Windows.Forms.Padding(2);
            this.ipAddress.MinimumSize = new System.Drawing.Size(87, 20);
            this.ipAddress.Name = "ipAddress";
            this.ipAddress.ReadOnly = false;
            this.ipAddress.Size = new System.Drawing.Size(123, 20);
            this.ipAddress.TabIndex = 1;
            this.ipAddress.Text = "...";
            //
            // ipSubnetMask
            //
            this.ipSubnetMask.AutoHeight = true;
            this.ipSubnetMask.BackColor = System.Drawing.SystemColors.Window;
            this.ipSubnetMask.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.ipSubnetMask.Location = new System.Drawing.Point(121, 41);
            this.ipSubnetMask.Margin = new System.Windows.Forms.Padding(2);
            this.ipSubnetMask.MinimumSize = new System.Drawing.Size(87, 20);
            this.ipSubnetMask.Name = "ipSubnetMask";
            this.ipSubnetMask.ReadOnly = false;
            this.ipSubnetMask.Size = new System.Drawing.Size(123, 20);
            this.ipSubnetMask.TabIndex = 3;
            this.ipSubnetMask.Text = "...";
            //
            // lblCameraName
            //
            this.lblCameraName.Location = new System.Drawing.Point(11, 14);
            this.lblCameraName.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblCameraName.Name = "lblCameraName";
            this.lblCameraName.Size = new System.Drawing.Size(258, 38);
            this.lblCameraName.TabIndex = 0;
            //
            // CameraSettingsForm
            //
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(282, 237);
            this.Controls.Add(this.grpManualIP);
            this.Controls.Add(this.rdoManualIP);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.rdoAutomaticIP);
            this.Controls.Add(this.lblCameraName);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(2);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CameraSettingsForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "IP Address Settings";
            this.Load += new System.EventHandler(this.CameraSettingsForm_Load);
            this.Shown += new System.EventHandler(this.CameraSettingsForm_Shown);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.CameraSettingsForm_FormClosed);
            this.grpManualIP.ResumeLayout(false);
            this.grpManualIP.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOK;
        private UserControls.IPAddressControl ipAddress;
        private System.Windows.Forms.Label lblCameraName;
        private UserControls.IPAddressControl ipGateway;
        private UserControls.IPAddressControl ipSubnetMask;
        private System.Windows.Forms.GroupBox grpManualIP;
        private System.Windows.Forms.RadioButton rdoManualIP;
        private System.Windows.Forms.RadioButton rdoAutomaticIP;
        /// <summary>
        /// Both workers are created in InitializeComponent; their DoWork and completion handlers
        /// are attached in InitBgWorkers.
        /// </summary>
        private BackgroundWorker bgWorkerApply;
        private System.Windows.Forms.ProgressBar progressBar1;
        private BackgroundWorker bgWorkerReceive;
        private System.Windows.Forms.Label lblDefGateway;
        private System.Windows.Forms.Label lblSubnet;
        private System.Windows.Forms.Label lblIP;
    }
}
