/*
 * Shows a modal license dialog that, for a vendor and a list of program ids, asks a remote gateway
 * for license counts and download state, then lets the user get or activate a license by
 * credentials, by phone activation, or by picking a program. ShowZenviRaForm copies its arguments
 * into public fields, and ShowDialog then fires the Load handler. That handler builds one hidden
 * button per program, fills the credential boxes from stored values, refreshes the license state
 * and starts the login or phone request that FormAction selects. The chosen program id, major and
 * minor leave through _ProgramId, Major and Minor, which ShowZenviRaForm reads after the dialog
 * closes. A timer repeats the license refresh every 5000 ms until the form closes.
 */
using Embedded;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;


namespace ZenviRa
{
    public partial class frmZenviRa : Form
    {
        /// <summary>
        /// Back colours chosen by GetBackColorByVendor; SMSColor is also the fallback for any
        /// vendor string it does not recognise.
        /// </summary>
        Color SMSColor = Color.FromArgb(86, 39, 39);
        Color DravoTroColor = Color.FromArgb(0, 119, 177);
        /// <summary>
        /// Filled in Load with one button per entry of ProgramList, in the same order, so
        /// ProgramButtonList[0] belongs to ProgramList[0]; each button's Tag holds its program id.
        /// </summary>
        List<Button> ProgramButtonList = new List<Button>();
        public List<string> ProgramList;
        public List<string> ModuleList;

        /// <summary>
        /// Compared only after ToLower, so the vendor match ignores case; a null Vendor would make
        /// those comparisons throw.
        /// </summary>
        public string Vendor = string.Empty;

        public string Identifier = string.Empty;

        public string ServiceHostName = string.Empty;

        /// <summary>
        /// Minor can be overwritten with 99 when a record is found under that minor, and
        /// ShowZenviRaForm returns the changed value.
        /// </summary>
        public int Major;
        public int Minor;
        /// <summary>
        /// Read once in Load to choose between the phone activation path, the credential login path
        /// or neither.
        /// </summary>
        public LicenseFormAction FormAction;
        /// <summary>
        /// Program id reported back to the caller; it stays empty when the dialog closes without a
        /// selection or a successful gateway call.
        /// </summary>
        string _ProgramId = string.Empty;

        public frmZenviRa()
        {
            InitializeComponent();
        }

        /// <summary>
        /// None makes Load only build the buttons and refresh counts; the other two values start a
        /// login or a phone request straight away.
        /// </summary>
        public enum LicenseFormAction
        {
            None = 0,
            GetLicenses = 1,
            ActivateLicenses = 2
        }

        /// <summary>
        /// Sets every field before ShowDialog because the Load handler reads them during the show.
        /// The returned object ignores dlgResult, so a caller tells a cancelled dialog apart only
        /// by an empty ProgramId.
        /// </summary>
        public static LicenseFormResult ShowZenviRaForm(string vendor,
                                              List<string> programmList,
                                              List<string> moduleList,
                                              int major,
                                              int minor,
                                              string identfier,
                                              string serviceHostName,
                                              LicenseFormAction formAction)
        {
             
            Application.EnableVisualStyles();
            var frm = new frmZenviRa();
            frm.Vendor =vendor;
            frm.ProgramList = programmList;
            frm.ModuleList = moduleList;
            frm.Major = major;
            frm.Minor = minor;
            frm.Identifier = identfier;
            frm.ServiceHostName = serviceHostName;
            // An empty or null host name falls back to Program.mHostName, so all later gateway
            // calls and portal URLs use that host.
            if (string.IsNullOrEmpty(serviceHostName))
            {
                frm.ServiceHostName = Program.mHostName;
            }
            frm.FormAction = formAction;
           
            var dlgResult = frm.ShowDialog();
            return new LicenseFormResult() { ProgramId = frm._ProgramId, Major = frm.Major, Minor = frm.Minor };
        }

        /// <summary>
        /// Example: Vendor "DravoTro" lowers to "dravotro" and yields DravoTroColor; "Other" falls
        /// through to SMSColor.
        /// </summary>
        Color GetBackColorByVendor()
        {
            if (this.Vendor.ToLower() == "sms")
            {
                return SMSColor;
            }
            if (this.Vendor.ToLower() == "dravotro")
            {
                return DravoTroColor;
            }
            return SMSColor;
        }

        /// <summary>
        /// Runs on ShowDialog. The fields set by ShowZenviRaForm must already hold values, and
        /// ProgramList and ModuleList must not be null.
        /// </summary>
        private void frmZenviRa_Load(object sender, EventArgs e)
        {
            this.Icon = Resources.SoftwareCenter;
            btnLogin.Visible = false;
            if (this.Vendor.ToLower() == "sms")
            {
                Text = "SMS - Software-/Lizenzverwaltung";
                pbLogo.Image = Resources.logo_sms_neu;
            }
            else if (this.Vendor.ToLower() == "dravotro")
            {
                Text = "DravoTro - Software-/Lizenzverwaltung";
                pbLogo.Image = Resources.Logo_gs;
            }
            else
            {
                Text = "Software Service Center";
            }

            this.BackColor = GetBackColorByVendor();
            // Prefills the user id and password from values stored per vendor and host, so the
            // automatic login below can run without typing.
            tbUserId.Text = RemoteGateway.GetRegistryValue(Vendor, ServiceHostName);
            tbPassword.Text = RemoteGateway.GetRegistryBackupValue(Vendor, this.ServiceHostName);
            int buttonCounter = 0;

            lblAvailableLicenses.Visible = false;
            foreach (var progId in this.ProgramList)
            {
                // RequestStatus is used as the program's display name; GetAvailableLicenses
                // fetches it again on each refresh.
                var progName = RemoteGateway.RequestStatus(Vendor, progId, ServiceHostName);

                Button dynamicButton = new Button();
                dynamicButton.Name = "btn_Program_" + progId;
                dynamicButton.Tag = progId;
                dynamicButton.Text = progName;
                this.pnlLogin.Controls.Add(dynamicButton);
                // Height shrinks as the program count grows, from 50 for one program down to 30
                // for five; six or more keep the Button's default height.
                dynamicButton.Width = 270;

                if (this.ProgramList.Count == 1)
                {
                    dynamicButton.Height = 50;
                }
                else if (this.ProgramList.Count == 2)
                {
                    dynamicButton.Height = 45;
                }
                else if (this.ProgramList.Count == 3)
                {
                    dynamicButton.Height = 40;
                }
                else if (this.ProgramList.Count == 4)
                {
                    dynamicButton.Height = 35;
                }
                else if (this.ProgramList.Count == 5)
                {
                    dynamicButton.Height = 30;
                }

                dynamicButton.Click += new EventHandler(dynamicButton_Click);
                dynamicButton.Left = 256;
                // Buttons stack downward from the user id box with 10 pixels between them; with
                // three programs (height 40), the third button's top is tbUserId.Top + 50 * 2.
                dynamicButton.Top = tbUserId.Top + ((dynamicButton.Height + 10) * buttonCounter);
                dynamicButton.UseVisualStyleBackColor = true;
                // Buttons stay hidden until btnInfoLicenses_Click widens the form and shows them.
                dynamicButton.Visible = false;
                this.ProgramButtonList.Add(dynamicButton);
                buttonCounter++;
            }
            // Runs once before the timer starts; in GetLicenses mode it can already close the
            // dialog if a program is found as downloaded.
            GetAvailableLicenses();
            if (this.ProgramList.Count != 1)
            {
                btnPhoneRequest.Visible = false;
                btnLogin.Visible = false;
            }
            lblAvailableLicenses.Visible = false;
            btnRequest.Visible = false;
            timer1.Enabled = true;

            // Activation mode reuses btnRequest as a caption showing the first program's name, so
            // ProgramList must hold at least one id, then goes straight to the phone request and
            // skips the login path.
            if (FormAction == LicenseFormAction.ActivateLicenses)
            {
                btnRequest.Visible = true;
                btnRequest.Text = ProgramButtonList[0].Text;
                btnRequest.Top = 253;
                this.RequestLicensesByPhone();
                return;
            }
            else if (FormAction == LicenseFormAction.GetLicenses)
            {
                // Only the first known vendor gets the button that reveals the program list in
                // GetLicenses mode.
                if (this.Vendor.ToLower() == "sms")
                {
                    btnRequest.Visible = true;
                }
                this.LoginByUserNamePassword();
            }
        }

        /// <summary>
        /// Computes the lowest license count over all programs, then updates each program button
        /// and the btnRequest caption. In GetLicenses mode it closes the dialog as soon as a
        /// program is found as already downloaded. ModuleList must hold at least one entry because
        /// ModuleList[0] is read.
        /// </summary>
        void GetAvailableLicenses()
        {
            // Start value caps the count at 100; counts of 3 and 7 give 3, and an empty
            // ProgramList leaves 100.
            int availableLicences = 100;
            foreach (var progId in this.ProgramList)
            {
                var result = RemoteGateway.QueryCount(this.Vendor, progId, this.Major, this.Minor, ServiceHostName);

                if (result < availableLicences)
                {
                    availableLicences = result;
                }
            }

            foreach (var dynamicButton in this.ProgramButtonList)
            {
                var progId = dynamicButton.Tag.ToString();
                var progName = RemoteGateway.RequestStatus(this.Vendor, progId, ServiceHostName);

                // For the first known vendor a record under minor 99 is checked first; a hit sets
                // Minor to 99 so the caller receives that minor.
                if (this.Vendor.ToLower() == "sms")
                {
                    if (RemoteGateway.SubmitRecord(Vendor, progId, this.Major, 99, ModuleList[0], this.Identifier, ServiceHostName))
                    {
                        dynamicButton.Text = progName + " - Bereits heruntergeladen";

                        if (this.FormAction == LicenseFormAction.GetLicenses)
                        {
                            this._ProgramId = progId;
                            this.Minor = 99;
                            DialogResult = System.Windows.Forms.DialogResult.OK;
                            Close();
                        }
                    }
                }

                // A record under the current Minor marks the program as downloaded only if
                // ConfirmUpdate also succeeds.
                if (RemoteGateway.SubmitRecord(Vendor, progId, this.Major, this.Minor, ModuleList[0], this.Identifier, ServiceHostName))
                {

                    if (RemoteGateway.ConfirmUpdate(Vendor, progId, this.Major, Minor, ModuleList[0], Identifier, ServiceHostName))
                    {
                        dynamicButton.Text = progName + " - Bereits heruntergeladen";

                        if (this.FormAction == LicenseFormAction.GetLicenses)
                        {
                            _ProgramId = progId;
                            DialogResult = System.Windows.Forms.DialogResult.OK;
                            this.Close();
                        }
                    }
                    // Any program with an existing record skips the caption and enable updates
                    // below, so its button is never disabled for an empty pool.
                    continue;
                }

                // Example: a count of 1 gives the singular caption, 4 the plural one, and 0 or a
                // negative count the empty-pool text.
                if (availableLicences == 1)
                {
                    btnRequest.Text = "Es wird " + availableLicences + " verfügbare Lizenz benötigt!";
                }
                else if (availableLicences > 1)
                {
                    btnRequest.Text = "Es werden " + availableLicences + " verfügbare Lizenzen benötigt!";
                }
                else if (availableLicences <= 0)
                {
                    btnRequest.Text = "Keine Lizenzen im Pool verfügbar!";
                }

                if (this.ProgramList.Count == 1)
                {
                    btnPhoneRequest.Visible = false;
                    btnLogin.Visible = false;
                }

                if (availableLicences == 1)
                {
                    dynamicButton.Text = progName;
                }
                else
                {
                    dynamicButton.Text = progName;
                }

                // Disabling the button keeps the user from picking a program when the pool is
                // empty.
                if (availableLicences <= 0)
                {
                    lblAvailableLicenses.Text = "Keine Lizenzen im Pool verfügbar!";
                    dynamicButton.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Checks the length before login so that a wrong-length entry shows a message, whereas
        /// LoginByUserNamePassword itself returns silently on the same check.
        /// </summary>
        private void btnSubmit_Click(object sender, EventArgs e)
        {
            // Accepted input is exactly 8 characters of user id and 4 of password; content is not
            // checked.
            if (tbUserId.Text.Length != 8 || tbPassword.Text.Length != 4)
            {
                MessageBox.Show("Bitte geben Sie Ihre gültige Kundennummer und ihr Passwort ein!", "Anmeldeinformation - TALTANOR");
                return;
            }

            LoginByUserNamePassword();
        }

        private void btnRequest_Click(object sender, EventArgs e)
        {
            RequestLicensesByPhone();
        }

        /// <summary>
        /// Asks whether to open the web portal and, on Yes, starts the default handler for a URL
        /// built from ServiceHostName on port 8080 with the vendor as the query parameter.
        /// </summary>
        void LoginByIdentifier(string content)
        {
            if (MessageBox.Show(content + " Wollen Sie sich auf der Webeite einloggen?", "Anmeldung - TALTANOR", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                var myProcess = Process.Start(
                    $"http://{ServiceHostName}:8080/ServiceCenter/HandlePortalRequest.ashx?Vendor={Vendor}");
            }
        }

        /// <summary>
        /// Opens the same portal page with the first program id, Major and Minor added as query
        /// parameters.
        /// </summary>
        private void btnLogin_Click(object sender, EventArgs e)
        {
            var url = "http://" + ServiceHostName + ":8080/ServiceCenter/HandlePortalRequest.ashx?Vendor=" +
                      Vendor + "&Program=" + ProgramList[0] + "&Major=" + Major.ToString() + "&Minor=" +
                      Minor.ToString();
            var aa = Process.Start(
                url);
        }

        /// <summary>
        /// Handler shared by all program buttons; the Tag set in Load tells which program was
        /// picked.
        /// </summary>
        void dynamicButton_Click(object sender, EventArgs e)
        {
            this._ProgramId = ((Button)sender).Tag.ToString();
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Tries the stored or typed credentials against the gateway, then submits a batch for each
        /// program and closes with the first program that has a record. If no program succeeds, it
        /// offers the web portal with the info text from the last batch call.
        /// </summary>
        private void LoginByUserNamePassword()
        {
            Cursor.Current = Cursors.WaitCursor;

            // With the server unreachable the user is offered the web portal instead; nothing is
            // submitted.
            if (!RemoteGateway.IsServerOk(ServiceHostName))
            {
                Cursor.Current = Cursors.Default;
                LoginByIdentifier("Für Ihre Anforderung muss die TALTANOR-Webseite benutzt werden.");
                return;
            }

            // Returns without a message because Load calls this with prefilled values that may be
            // empty.
            if (tbUserId.Text.Length != 8 || tbPassword.Text.Length != 4)
            {
                Cursor.Current = Cursors.Default;
                return;
            }

            if (!RemoteGateway.IsStatusOk(Vendor, tbUserId.Text, tbPassword.Text, ServiceHostName))
            {
                Cursor.Current = Cursors.Default;
                MessageBox.Show("Falsche Anmeldeinformation!");
                return;
            }

            var infoText = string.Empty;
            foreach (var progId in this.ProgramList)
            {
                // The first known vendor tries minor 99 before the current Minor; a record under
                // 99 ends the loop with Minor set to 99.
                if (Vendor.ToLower() == "sms")
                {
                    infoText = RemoteGateway.SubmitBatch(this.Vendor, progId, this.Major, 99, ModuleList, tbUserId.Text, tbPassword.Text, this.ServiceHostName);
                    if (RemoteGateway.SubmitRecord(Vendor, progId, this.Major, 99, ModuleList[0], this.Identifier, ServiceHostName))
                    {
                        Cursor.Current = Cursors.Default;
                        this._ProgramId = progId;
                        this.Minor = 99;
                        DialogResult = System.Windows.Forms.DialogResult.OK;
                        this.Close();
                        return;
                    }
                }
                infoText = RemoteGateway.SubmitBatch(this.Vendor, progId, this.Major, this.Minor, ModuleList, tbUserId.Text, tbPassword.Text, this.ServiceHostName);

                // The first program whose record exists after its batch wins; later programs are
                // not submitted.
                if (RemoteGateway.SubmitRecord(Vendor, progId, this.Major, this.Minor, ModuleList[0], this.Identifier, ServiceHostName))
                {
                    // For the DravoTroColor vendor a phone request follows the successful login
                    // before the dialog closes.
                    if (this.Vendor.ToLower() == "dravotro")
                    {
                        this.RequestLicensesByPhone();
                    }
                    Cursor.Current = Cursors.Default;
                    this._ProgramId = progId;
                    DialogResult = System.Windows.Forms.DialogResult.OK;
                    this.Close();
                    return;
                }
            }

            // Reached only when no program got a record; infoText is the reply of the last
            // SubmitBatch call, or empty if ProgramList is empty.
            Cursor.Current = Cursors.Default;
            LoginByIdentifier(infoText);
        }

        /// <summary>
        /// Sends activation records for each program with the entered credentials and closes the
        /// dialog on the first empty reply. If the server is unreachable or the credentials are
        /// rejected, it opens the phone activation dialog for the first program instead and then
        /// closes with OK.
        /// </summary>
        private void RequestLicensesByPhone()
        {
            Cursor.Current = Cursors.WaitCursor;

            if (!RemoteGateway.IsServerOk(ServiceHostName))
            {
                Cursor.Current = Cursors.Default;
                frmPhoneActivation.ShowPhoneActivation(Vendor, ProgramList[0], ModuleList, Major,Minor, ServiceHostName);
                DialogResult = System.Windows.Forms.DialogResult.OK;
                this.Close();            
                return;
            }

            // Unlike the login path, a wrong-length entry here shows a message and leaves the
            // dialog open.
            if (tbUserId.Text.Length != 8 || tbPassword.Text.Length != 4)
            {
                Cursor.Current = Cursors.Default;
                var dlgResult = MessageBox.Show("Bitte geben Sie Ihre gültige Kundennummer und ihr Passwort ein!",
                    "Anmeldeinformation - TALTANOR");
                return;
            }

            if (!RemoteGateway.IsStatusOk(Vendor, tbUserId.Text, tbPassword.Text, ServiceHostName))
            {
                Cursor.Current = Cursors.Default;
                frmPhoneActivation.ShowPhoneActivation(Vendor, ProgramList[0], ModuleList, Major, Minor, ServiceHostName);
                DialogResult = System.Windows.Forms.DialogResult.OK;
                this.Close();
                return;
            }

            var infoText = string.Empty;
            foreach (var progId in this.ProgramList)
            {
                infoText = RemoteGateway.SubmitBatchRecords(this.Vendor, progId, this.Major, this.Minor,
                    ModuleList, tbUserId.Text, tbPassword.Text, this.ServiceHostName);
                // After the "- OK: " marker is removed, an empty string counts as success; any
                // text left over is treated as a list of problems.
                infoText = infoText.Replace("- OK: ", "");

                if (string.IsNullOrEmpty(infoText))
                {
                    Cursor.Current = Cursors.Default;
                    // The success message appears only in activation mode; in other modes the
                    // dialog closes without one.
                    if (this.FormAction == LicenseFormAction.ActivateLicenses)
                    {
                        var dlgResult =
                            MessageBox.Show(
                                $"Der Aktivierungscode wurde erfolgreich per Sofortaktivierung gesendet. Sollten Sie den Aktivierungscode nicht erhalten, überprüfen Sie ihre Konfiguration in Q-DAS.", "Lizenzen - TALTANOR");
                    }

                    this.DialogResult = System.Windows.Forms.DialogResult.OK;
                    this.Close();
                    return;
                }
                else
                {
                    var lastInfoText = "Der Aktivierungscode wurde wegen folgender Problemen nicht abgeschickt\n";
                    // Each ", " separator in the reply becomes a new line, so "A, B" is shown as
                    // two lines.
                    lastInfoText += infoText.Replace(", ", Environment.NewLine);
                    lastInfoText += Environment.NewLine;
                    lastInfoText += Environment.NewLine;
                    if (this.Vendor.ToLower() == "sms")
                    {
                        lastInfoText += "Um den Aktivierungscode per E-Mail zu erhalten, wählen Sie die Option FROM CAQ in der Talentmediathek und senden Sie die Rohdaten (bitte noch nicht die .mdc-Datei öffnen).";
                    }
                    else if (this.Vendor.ToLower() == "dravotro")
                    {
                        lastInfoText += "Um den Aktivierungscode per E-Mail zu erhalten, wählen Sie die Option in der DravoTro Demonstrationssoftware und senden Sie die Rohdaten (bitte noch nicht aufruimen).";
                    }
                    Cursor.Current = Cursors.Default;
                    // A failure for one program does not stop the loop, so in activation mode each
                    // failing program shows its own message.
                    if (this.FormAction == LicenseFormAction.ActivateLicenses)
                    {
                        MessageBox.Show(lastInfoText, "Lizenzen - TALTANOR");
                    }
                }
            }

            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Enter moves focus to the submit button without clicking it, so a second Enter is needed
        /// to submit.
        /// </summary>
        private void tbPassword_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                btnSubmit.Focus();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Refreshes counts and download state every 5000 ms; in GetLicenses mode this can close
        /// the dialog once a download is detected.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            GetAvailableLicenses();
        }

        /// <summary>
        /// Stops the timer so that no further refresh runs against a closed form.
        /// </summary>
        private void frmZenviRa_FormClosed(object sender, FormClosedEventArgs e)
        {
            timer1.Enabled = false;
        }

        /// <summary>
        /// Opens a vendor-specific information page in the default browser.
        /// </summary>
        private void btnInfo_Click(object sender, EventArgs e)
        {
            var url = string.Empty;
            if (Vendor.ToLower() == "sms")
            {
                url = "https://velmevio.de/taltanor_stgtest.html";
            }
            else if (Vendor.ToLower() == "dravotro")
            {
                url = "https://dravotro-germany.de/taltanor_stg.html";
            }
            // A vendor that matches neither known string opens nothing.
            if (string.IsNullOrEmpty(url))
            {
                return;
            }
            var myProcess = Process.Start(url);
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// On the first call it widens the form by 270 pixels and moves the program buttons next to
        /// the licence label; later calls skip the widening. It then shows all program buttons, or
        /// picks the only one at once.
        /// </summary>
        private void btnInfoLicenses_Click(object sender, EventArgs e)
        {

            // The label's visibility doubles as the flag that the form is already widened, since
            // it is made visible right after.
            if (!lblAvailableLicenses.Visible)
            {
                Width += 270;
                pnlLogin.Width += 270;
                btnInfo.Left += 270;
                btnClose.Left += 270;
                foreach (var butt in ProgramButtonList)
                {
                    butt.Left = lblAvailableLicenses.Left;
                }
            }
            lblAvailableLicenses.Visible = true;
            foreach (var butt in ProgramButtonList)
            {
                // With a single program there is nothing to choose, so that program is returned at
                // once.
                if (ProgramButtonList.Count == 1)
                {
                    this._ProgramId = butt.Tag.ToString();
                    DialogResult = System.Windows.Forms.DialogResult.OK;
                    this.Close();
                }
                butt.Visible = true;
            }
        }

        /// <summary>
        /// Enter moves focus from the user id to the password box and is marked handled.
        /// </summary>
        private void tbUserId_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                tbPassword.Focus();
                e.Handled = true;
            }
        }
    }

  
}
