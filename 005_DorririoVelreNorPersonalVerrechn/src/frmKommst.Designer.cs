namespace Dorririo.VelreNor.PersonalVerrechnung.KommSt
{
    partial class frmKommst
    {
        /// <summary>
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Die zu verwendenden Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Windows Form-Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            Janus.Windows.GridEX.GridEXLayout JGrid_DesignTimeLayout = new Janus.Windows.GridEX.GridEXLayout();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmKommst));
            this.JGrid = new Janus.Windows.GridEX.GridEX();
            this.kommStMeldungGemeindeCollectionBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.lblKommSt = new System.Windows.Forms.Label();
            this.lblKommSt_gem = new System.Windows.Forms.Label();
            this.frFinanzamt = new System.Windows.Forms.GroupBox();
            this.nuFinanzamtNr = new System.Windows.Forms.MaskedTextBox();
            this.lblSteuernummer = new System.Windows.Forms.Label();
            this.txtSteuerNummer = new System.Windows.Forms.TextBox();
            this.frMonat = new System.Windows.Forms.GroupBox();
            this.txtZeitraum = new System.Windows.Forms.MaskedTextBox();
            this.lblFormat = new System.Windows.Forms.Label();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.panKommSt = new System.Windows.Forms.Panel();
            this.panDetail = new System.Windows.Forms.Panel();
            this.panGemeinden = new System.Windows.Forms.Panel();
            this.panGemeinde = new System.Windows.Forms.Panel();
            this.cmdLöschen = new System.Windows.Forms.Button();
            this.cmdGemeinde = new System.Windows.Forms.Button();
            this.cbVertretung = new System.Windows.Forms.CheckBox();
            this.txtKennZiffer = new System.Windows.Forms.MaskedTextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.lblOrt = new System.Windows.Forms.Label();
            this.lblStraße = new System.Windows.Forms.Label();
            this.txtPLZ = new System.Windows.Forms.MaskedTextBox();
            this.txtOrt = new System.Windows.Forms.TextBox();
            this.txtStraße = new System.Windows.Forms.TextBox();
            this.txtGemeinde = new System.Windows.Forms.TextBox();
            this.lblGemeinde = new System.Windows.Forms.Label();
            this.txtVertretung = new System.Windows.Forms.TextBox();
            this.panKopf = new System.Windows.Forms.Panel();
            this.panTView = new System.Windows.Forms.Panel();
            this.tView = new Dorririo.VelreNor.PersonalVerrechnung.KommSt.NoClickTree();
            this.editDatum = new System.Windows.Forms.DateTimePicker();
            this.TBar = new System.Windows.Forms.ToolStrip();
            this.cmdExit = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.pbSenden = new System.Windows.Forms.ToolStripButton();
            this.cmdSpeichern = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.pbDrucken = new System.Windows.Forms.ToolStripDropDownButton();
            this.pbDruckenAuswahl = new System.Windows.Forms.ToolStripMenuItem();
            this.pbDruckenAlle = new System.Windows.Forms.ToolStripMenuItem();
            this.pbDruckenEins = new System.Windows.Forms.ToolStripMenuItem();
            this.pbExport = new System.Windows.Forms.ToolStripDropDownButton();
            this.pbExportAuswahl = new System.Windows.Forms.ToolStripMenuItem();
            this.pbExportAlle = new System.Windows.Forms.ToolStripMenuItem();
            this.pbExportEins = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.cmdFinanzOnline = new System.Windows.Forms.ToolStripButton();
            this.pbHilfe = new System.Windows.Forms.ToolStripButton();
            this.TBarHersteller = new System.Windows.Forms.ToolStrip();
            this.lblHersteller = new System.Windows.Forms.ToolStripLabel();
            this.ComboHersteller = new System.Windows.Forms.ToolStripComboBox();
            this.cmdHersteller = new System.Windows.Forms.ToolStripButton();
            ((System.ComponentModel.ISupportInitialize)(this.JGrid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.kommStMeldungGemeindeCollectionBindingSource)).BeginInit();
            this.frFinanzamt.SuspendLayout();
            this.frMonat.SuspendLayout();
            this.panKommSt.SuspendLayout();
            this.panDetail.SuspendLayout();
            this.panGemeinden.SuspendLayout();
            this.panGemeinde.SuspendLayout();
            this.panKopf.SuspendLayout();
            this.panTView.SuspendLayout();
            this.TBar.SuspendLayout();
            this.TBarHersteller.SuspendLayout();
            this.SuspendLayout();
            // 
            // JGrid
            // 
            this.JGrid.AllowDelete = Janus.Windows.GridEX.InheritableBoolean.True;
            this.JGrid.ColumnAutoResize = true;
            this.JGrid.DataSource = this.kommStMeldungGemeindeCollectionBindingSource;
            JGrid_DesignTimeLayout.LayoutString = resources.GetString("JGrid_DesignTimeLayout.LayoutString");
            this.JGrid.DesignTimeLayout = JGrid_DesignTimeLayout;
            this.JGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.JGrid.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.JGrid.GroupByBoxVisible = false;
            this.JGrid.HideSelection = Janus.Windows.GridEX.HideSelection.HighlightInactive;
            this.JGrid.Location = new System.Drawing.Point(0, 0);
            this.JGrid.Name = "JGrid";
            this.JGrid.RowHeaders = Janus.Windows.GridEX.InheritableBoolean.True;
            this.JGrid.SelectionMode = Janus.Windows.GridEX.SelectionMode.SingleSelection;
            this.JGrid.Size = new System.Drawing.Size(705, 329);
            this.JGrid.TabIndex = 0;
            // 
            // kommStMeldungGemeindeCollectionBindingSource
            // 
            this.kommStMeldungGemeindeCollectionBindingSource.DataSource = typeof(Dorririo.VelreNor.PersonalVerrechnung.KommSt.KommSt_Meldung_Gemeinde_Collection);
            // 
            // lblKommSt
            // 
            this.lblKommSt.AutoSize = true;
            this.lblKommSt.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblKommSt.Location = new System.Drawing.Point(2, 8);
            this.lblKommSt.Name = "lblKommSt";
            this.lblKommSt.Size = new System.Drawing.Size(385, 20);
            this.lblKommSt.TabIndex = 2;
            this.lblKommSt.Text = "Kommunalsteuererklärung für das Kalenderjahr";
            // 
            // lblKommSt_gem
            // 
            this.lblKommSt_gem.AutoSize = true;
            this.lblKommSt_gem.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblKommSt_gem.Location = new System.Drawing.Point(3, 35);
            this.lblKommSt_gem.Name = "lblKommSt_gem";
            this.lblKommSt_gem.Size = new System.Drawing.Size(391, 16);
            this.lblKommSt_gem.TabIndex = 3;
            this.lblKommSt_gem.Text = "gemäß § 11 Abs 4 Kommunalsteuergesetz 1993 (KommStG 1993)";
            // 
            // frFinanzamt
            // 
            this.frFinanzamt.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.frFinanzamt.Controls.Add(this.nuFinanzamtNr);
            this.frFinanzamt.Controls.Add(this.lblSteuernummer);
            this.frFinanzamt.Controls.Add(this.txtSteuerNummer);
            this.frFinanzamt.Location = new System.Drawing.Point(547, 8);
            this.frFinanzamt.Name = "frFinanzamt";
            this.frFinanzamt.Size = new System.Drawing.Size(152, 47);
            this.frFinanzamt.TabIndex = 1;
            this.frFinanzamt.TabStop = false;
            this.frFinanzamt.Text = "FA-Nr. ";
            // 
            // nuFinanzamtNr
            // 
            this.nuFinanzamtNr.Location = new System.Drawing.Point(9, 18);
            this.nuFinanzamtNr.Mask = "00";
            this.nuFinanzamtNr.Name = "nuFinanzamtNr";
            this.nuFinanzamtNr.PromptChar = '0';
            this.nuFinanzamtNr.Size = new System.Drawing.Size(53, 20);
            this.nuFinanzamtNr.TabIndex = 1;
            this.nuFinanzamtNr.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.nuFinanzamtNr.TextMaskFormat = System.Windows.Forms.MaskFormat.IncludePrompt;
            // 
            // lblSteuernummer
            // 
            this.lblSteuernummer.AutoSize = true;
            this.lblSteuernummer.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblSteuernummer.Location = new System.Drawing.Point(65, 0);
            this.lblSteuernummer.Name = "lblSteuernummer";
            this.lblSteuernummer.Size = new System.Drawing.Size(75, 13);
            this.lblSteuernummer.TabIndex = 25;
            this.lblSteuernummer.Text = "Steuernummer";
            // 
            // txtSteuerNummer
            // 
            this.txtSteuerNummer.Location = new System.Drawing.Point(68, 18);
            this.txtSteuerNummer.Name = "txtSteuerNummer";
            this.txtSteuerNummer.Size = new System.Drawing.Size(76, 20);
            this.txtSteuerNummer.TabIndex = 2;
            // 
            // frMonat
            // 
            this.frMonat.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.frMonat.Controls.Add(this.txtZeitraum);
            this.frMonat.Controls.Add(this.lblFormat);
            this.frMonat.Location = new System.Drawing.Point(399, 8);
            this.frMonat.Name = "frMonat";
            this.frMonat.Size = new System.Drawing.Size(142, 47);
            this.frMonat.TabIndex = 0;
            this.frMonat.TabStop = false;
            this.frMonat.Text = "Monat der Schließung";
            this.frMonat.Visible = false;
            // 
            // txtZeitraum
            // 
            this.txtZeitraum.Location = new System.Drawing.Point(17, 17);
            this.txtZeitraum.Mask = "00-0000";
            this.txtZeitraum.Name = "txtZeitraum";
            this.txtZeitraum.PromptChar = ' ';
            this.txtZeitraum.Size = new System.Drawing.Size(54, 20);
            this.txtZeitraum.TabIndex = 0;
            this.txtZeitraum.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // lblFormat
            // 
            this.lblFormat.AutoSize = true;
            this.lblFormat.Location = new System.Drawing.Point(72, 20);
            this.lblFormat.Name = "lblFormat";
            this.lblFormat.Size = new System.Drawing.Size(54, 13);
            this.lblFormat.TabIndex = 1;
            this.lblFormat.Text = "(MM-JJJJ)";
            // 
            // splitter1
            // 
            this.splitter1.BackColor = System.Drawing.Color.White;
            this.splitter1.Cursor = System.Windows.Forms.Cursors.VSplit;
            this.splitter1.Location = new System.Drawing.Point(227, 0);
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new System.Drawing.Size(4, 505);
            this.splitter1.TabIndex = 2;
            this.splitter1.TabStop = false;
            // 
            // panKommSt
            // 
            this.panKommSt.Controls.Add(this.panDetail);
            this.panKommSt.Controls.Add(this.splitter1);
            this.panKommSt.Controls.Add(this.panTView);
            this.panKommSt.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panKommSt.Location = new System.Drawing.Point(0, 50);
            this.panKommSt.Name = "panKommSt";
            this.panKommSt.Size = new System.Drawing.Size(936, 505);
            this.panKommSt.TabIndex = 9;
            // 
            // panDetail
            // 
            this.panDetail.Controls.Add(this.panGemeinden);
            this.panDetail.Controls.Add(this.panGemeinde);
            this.panDetail.Controls.Add(this.panKopf);
            this.panDetail.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panDetail.Location = new System.Drawing.Point(231, 0);
            this.panDetail.Name = "panDetail";
            this.panDetail.Size = new System.Drawing.Size(705, 505);
            this.panDetail.TabIndex = 12;
            // 
            // panGemeinden
            // 
            this.panGemeinden.Controls.Add(this.JGrid);
            this.panGemeinden.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panGemeinden.Location = new System.Drawing.Point(0, 176);
            this.panGemeinden.Name = "panGemeinden";
            this.panGemeinden.Size = new System.Drawing.Size(705, 329);
            this.panGemeinden.TabIndex = 10;
            // 
            // panGemeinde
            // 
            this.panGemeinde.Controls.Add(this.cmdLöschen);
            this.panGemeinde.Controls.Add(this.cmdGemeinde);
            this.panGemeinde.Controls.Add(this.cbVertretung);
            this.panGemeinde.Controls.Add(this.txtKennZiffer);
            this.panGemeinde.Controls.Add(this.label2);
            this.panGemeinde.Controls.Add(this.lblOrt);
            this.panGemeinde.Controls.Add(this.lblStraße);
            this.panGemeinde.Controls.Add(this.txtPLZ);
            this.panGemeinde.Controls.Add(this.txtOrt);
            this.panGemeinde.Controls.Add(this.txtStraße);
            this.panGemeinde.Controls.Add(this.txtGemeinde);
            this.panGemeinde.Controls.Add(this.lblGemeinde);
            this.panGemeinde.Controls.Add(this.txtVertretung);
            this.panGemeinde.Dock = System.Windows.Forms.DockStyle.Top;
            this.panGemeinde.Location = new System.Drawing.Point(0, 65);
            this.panGemeinde.Name = "panGemeinde";
            this.panGemeinde.Size = new System.Drawing.Size(705, 111);
            this.panGemeinde.TabIndex = 9;
            this.panGemeinde.Paint += new System.Windows.Forms.PaintEventHandler(this.panGemeinde_Paint);
            // 
            // cmdLöschen
            // 
            this.cmdLöschen.AutoSize = true;
            this.cmdLöschen.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.cmdLöschen.Location = new System.Drawing.Point(256, 6);
            this.cmdLöschen.Name = "cmdLöschen";
            this.cmdLöschen.Size = new System.Drawing.Size(77, 23);
            this.cmdLöschen.TabIndex = 26;
            this.cmdLöschen.Text = "&löschen";
            this.cmdLöschen.UseVisualStyleBackColor = true;
            // 
            // cmdGemeinde
            // 
            this.cmdGemeinde.AutoSize = true;
            this.cmdGemeinde.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.cmdGemeinde.Location = new System.Drawing.Point(164, 6);
            this.cmdGemeinde.Name = "cmdGemeinde";
            this.cmdGemeinde.Size = new System.Drawing.Size(86, 23);
            this.cmdGemeinde.TabIndex = 25;
            this.cmdGemeinde.Text = "Gemeinde &neu";
            this.cmdGemeinde.UseVisualStyleBackColor = true;
            // 
            // cbVertretung
            // 
            this.cbVertretung.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cbVertretung.AutoSize = true;
            this.cbVertretung.Location = new System.Drawing.Point(378, 3);
            this.cbVertretung.Name = "cbVertretung";
            this.cbVertretung.Size = new System.Drawing.Size(297, 17);
            this.cbVertretung.TabIndex = 5;
            this.cbVertretung.Text = "Steuerliche Vertretung (Name, Anschrift, Telefon/Telefax)";
            this.cbVertretung.UseVisualStyleBackColor = true;
            // 
            // txtKennZiffer
            // 
            this.txtKennZiffer.HidePromptOnLeave = true;
            this.txtKennZiffer.HideSelection = false;
            this.txtKennZiffer.Location = new System.Drawing.Point(79, 11);
            this.txtKennZiffer.Mask = "00000";
            this.txtKennZiffer.Name = "txtKennZiffer";
            this.txtKennZiffer.Size = new System.Drawing.Size(76, 20);
            this.txtKennZiffer.TabIndex = 0;
            this.txtKennZiffer.Tag = "Gemeindekennziffer";
            this.txtKennZiffer.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(15, 14);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(57, 13);
            this.label2.TabIndex = 24;
            this.label2.Text = "Kennziffer:";
            // 
            // lblOrt
            // 
            this.lblOrt.AutoSize = true;
            this.lblOrt.Location = new System.Drawing.Point(15, 83);
            this.lblOrt.Name = "lblOrt";
            this.lblOrt.Size = new System.Drawing.Size(24, 13);
            this.lblOrt.TabIndex = 23;
            this.lblOrt.Text = "Ort:";
            // 
            // lblStraße
            // 
            this.lblStraße.AutoSize = true;
            this.lblStraße.Location = new System.Drawing.Point(15, 60);
            this.lblStraße.Name = "lblStraße";
            this.lblStraße.Size = new System.Drawing.Size(41, 13);
            this.lblStraße.TabIndex = 22;
            this.lblStraße.Text = "Straße:";
            // 
            // txtPLZ
            // 
            this.txtPLZ.Location = new System.Drawing.Point(79, 80);
            this.txtPLZ.Mask = "0000";
            this.txtPLZ.Name = "txtPLZ";
            this.txtPLZ.PromptChar = ' ';
            this.txtPLZ.Size = new System.Drawing.Size(45, 20);
            this.txtPLZ.TabIndex = 3;
            this.txtPLZ.Tag = "PLZ";
            this.txtPLZ.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // txtOrt
            // 
            this.txtOrt.Location = new System.Drawing.Point(130, 80);
            this.txtOrt.Name = "txtOrt";
            this.txtOrt.Size = new System.Drawing.Size(203, 20);
            this.txtOrt.TabIndex = 4;
            this.txtOrt.Tag = "Ort";
            // 
            // txtStraße
            // 
            this.txtStraße.Location = new System.Drawing.Point(79, 57);
            this.txtStraße.Name = "txtStraße";
            this.txtStraße.Size = new System.Drawing.Size(254, 20);
            this.txtStraße.TabIndex = 2;
            this.txtStraße.Tag = "Straße";
            // 
            // txtGemeinde
            // 
            this.txtGemeinde.Location = new System.Drawing.Point(79, 34);
            this.txtGemeinde.Name = "txtGemeinde";
            this.txtGemeinde.Size = new System.Drawing.Size(254, 20);
            this.txtGemeinde.TabIndex = 1;
            this.txtGemeinde.Tag = "Gemeinde";
            // 
            // lblGemeinde
            // 
            this.lblGemeinde.AutoSize = true;
            this.lblGemeinde.Location = new System.Drawing.Point(15, 37);
            this.lblGemeinde.Name = "lblGemeinde";
            this.lblGemeinde.Size = new System.Drawing.Size(58, 13);
            this.lblGemeinde.TabIndex = 16;
            this.lblGemeinde.Text = "Gemeinde:";
            // 
            // txtVertretung
            // 
            this.txtVertretung.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.txtVertretung.Enabled = false;
            this.txtVertretung.Location = new System.Drawing.Point(378, 21);
            this.txtVertretung.Multiline = true;
            this.txtVertretung.Name = "txtVertretung";
            this.txtVertretung.Size = new System.Drawing.Size(321, 82);
            this.txtVertretung.TabIndex = 6;
            // 
            // panKopf
            // 
            this.panKopf.Controls.Add(this.lblKommSt_gem);
            this.panKopf.Controls.Add(this.lblKommSt);
            this.panKopf.Controls.Add(this.frMonat);
            this.panKopf.Controls.Add(this.frFinanzamt);
            this.panKopf.Dock = System.Windows.Forms.DockStyle.Top;
            this.panKopf.Location = new System.Drawing.Point(0, 0);
            this.panKopf.Name = "panKopf";
            this.panKopf.Size = new System.Drawing.Size(705, 65);
            this.panKopf.TabIndex = 0;
            // 
            // panTView
            // 
            this.panTView.BackColor = System.Drawing.Color.White;
            this.panTView.Controls.Add(this.tView);
            this.panTView.Dock = System.Windows.Forms.DockStyle.Left;
            this.panTView.Location = new System.Drawing.Point(0, 0);
            this.panTView.Name = "panTView";
            this.panTView.Padding = new System.Windows.Forms.Padding(5);
            this.panTView.Size = new System.Drawing.Size(227, 505);
            this.panTView.TabIndex = 0;
            // 
            // tView
            // 
            this.tView.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.tView.CheckBoxes = true;
            this.tView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tView.HideSelection = false;
            this.tView.Location = new System.Drawing.Point(5, 5);
            this.tView.Name = "tView";
            this.tView.Size = new System.Drawing.Size(217, 495);
            this.tView.TabIndex = 0;
            // 
            // editDatum
            // 
            this.editDatum.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.editDatum.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.editDatum.Location = new System.Drawing.Point(839, 30);
            this.editDatum.Name = "editDatum";
            this.editDatum.Size = new System.Drawing.Size(91, 20);
            this.editDatum.TabIndex = 2;
            // 
            // TBar
            // 
            this.TBar.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.TBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cmdExit,
            this.toolStripSeparator1,
            this.pbSenden,
            this.cmdSpeichern,
            this.toolStripSeparator3,
            this.pbDrucken,
            this.pbExport,
            this.toolStripSeparator2,
            this.cmdFinanzOnline,
            this.pbHilfe});
            this.TBar.Location = new System.Drawing.Point(0, 0);
            this.TBar.Name = "TBar";
            this.TBar.Size = new System.Drawing.Size(936, 25);
            this.TBar.Stretch = true;
            this.TBar.TabIndex = 0;
            this.TBar.Text = "TBar";
            // 
            // cmdExit
            // 
            this.cmdExit.Image = ((System.Drawing.Image)(resources.GetObject("cmdExit.Image")));
            this.cmdExit.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cmdExit.Name = "cmdExit";
            this.cmdExit.Size = new System.Drawing.Size(72, 22);
            this.cmdExit.Text = "Schli&eßen";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // pbSenden
            // 
            this.pbSenden.Image = ((System.Drawing.Image)(resources.GetObject("pbSenden.Image")));
            this.pbSenden.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.pbSenden.Name = "pbSenden";
            this.pbSenden.Size = new System.Drawing.Size(230, 22);
            this.pbSenden.Text = "&Senden über FINANZOnline (Web-Service)";
            this.pbSenden.Click += new System.EventHandler(this.pbSenden_Click_1);
            // 
            // cmdSpeichern
            // 
            this.cmdSpeichern.Image = ((System.Drawing.Image)(resources.GetObject("cmdSpeichern.Image")));
            this.cmdSpeichern.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cmdSpeichern.Name = "cmdSpeichern";
            this.cmdSpeichern.Size = new System.Drawing.Size(74, 22);
            this.cmdSpeichern.Text = "Speichern";
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 25);
            // 
            // pbDrucken
            // 
            this.pbDrucken.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.pbDruckenAuswahl,
            this.pbDruckenAlle,
            this.pbDruckenEins});
            this.pbDrucken.Image = ((System.Drawing.Image)(resources.GetObject("pbDrucken.Image")));
            this.pbDrucken.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.pbDrucken.Name = "pbDrucken";
            this.pbDrucken.Size = new System.Drawing.Size(75, 22);
            this.pbDrucken.Text = "&Drucken";
            this.pbDrucken.Click += new System.EventHandler(this.pbDrucken_Click_1);
            // 
            // pbDruckenAuswahl
            // 
            this.pbDruckenAuswahl.Name = "pbDruckenAuswahl";
            this.pbDruckenAuswahl.Size = new System.Drawing.Size(266, 22);
            this.pbDruckenAuswahl.Text = "Ausdruck für ausgewählte Gemeinde";
            this.pbDruckenAuswahl.Click += new System.EventHandler(this.pbDruckenAuswahl_Click);
            // 
            // pbDruckenAlle
            // 
            this.pbDruckenAlle.Name = "pbDruckenAlle";
            this.pbDruckenAlle.Size = new System.Drawing.Size(266, 22);
            this.pbDruckenAlle.Text = "Formulare für alle Gemeinden drucken";
            // 
            // pbDruckenEins
            // 
            this.pbDruckenEins.Name = "pbDruckenEins";
            this.pbDruckenEins.Size = new System.Drawing.Size(266, 22);
            this.pbDruckenEins.Text = "Jede Meldung einmal ausdrucken";
            // 
            // pbExport
            // 
            this.pbExport.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.pbExport.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.pbExportAuswahl,
            this.pbExportAlle,
            this.pbExportEins});
            this.pbExport.Image = ((System.Drawing.Image)(resources.GetObject("pbExport.Image")));
            this.pbExport.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.pbExport.Name = "pbExport";
            this.pbExport.Size = new System.Drawing.Size(75, 22);
            this.pbExport.Text = "PDF-Export";
            // 
            // pbExportAuswahl
            // 
            this.pbExportAuswahl.Name = "pbExportAuswahl";
            this.pbExportAuswahl.Size = new System.Drawing.Size(284, 22);
            this.pbExportAuswahl.Text = "Export für ausgewählte Gemeinde";
            // 
            // pbExportAlle
            // 
            this.pbExportAlle.Name = "pbExportAlle";
            this.pbExportAlle.Size = new System.Drawing.Size(284, 22);
            this.pbExportAlle.Text = "Formulare für alle Gemeinden exportieren";
            // 
            // pbExportEins
            // 
            this.pbExportEins.Name = "pbExportEins";
            this.pbExportEins.Size = new System.Drawing.Size(284, 22);
            this.pbExportEins.Text = "Jede Meldung einmal exportieren";
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            // 
            // cmdFinanzOnline
            // 
            this.cmdFinanzOnline.AutoSize = false;
            this.cmdFinanzOnline.Image = ((System.Drawing.Image)(resources.GetObject("cmdFinanzOnline.Image")));
            this.cmdFinanzOnline.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cmdFinanzOnline.Name = "cmdFinanzOnline";
            this.cmdFinanzOnline.Size = new System.Drawing.Size(109, 22);
            this.cmdFinanzOnline.Text = "FINANZOnline.at";
            this.cmdFinanzOnline.Click += new System.EventHandler(this.cmdFinanzOnline_Click_1);
            // 
            // pbHilfe
            // 
            this.pbHilfe.Image = ((System.Drawing.Image)(resources.GetObject("pbHilfe.Image")));
            this.pbHilfe.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.pbHilfe.Name = "pbHilfe";
            this.pbHilfe.Size = new System.Drawing.Size(48, 22);
            this.pbHilfe.Text = "&Hilfe";
            // 
            // TBarHersteller
            // 
            this.TBarHersteller.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.TBarHersteller.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.lblHersteller,
            this.ComboHersteller,
            this.cmdHersteller});
            this.TBarHersteller.Location = new System.Drawing.Point(0, 25);
            this.TBarHersteller.Name = "TBarHersteller";
            this.TBarHersteller.Size = new System.Drawing.Size(936, 25);
            this.TBarHersteller.Stretch = true;
            this.TBarHersteller.TabIndex = 1;
            this.TBarHersteller.Text = "TBarHersteller";
            // 
            // lblHersteller
            // 
            this.lblHersteller.AutoSize = false;
            this.lblHersteller.Name = "lblHersteller";
            this.lblHersteller.Size = new System.Drawing.Size(60, 22);
            this.lblHersteller.Text = "Hersteller:";
            // 
            // ComboHersteller
            // 
            this.ComboHersteller.AutoToolTip = true;
            this.ComboHersteller.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ComboHersteller.Name = "ComboHersteller";
            this.ComboHersteller.Size = new System.Drawing.Size(300, 25);
            // 
            // cmdHersteller
            // 
            this.cmdHersteller.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.cmdHersteller.Image = ((System.Drawing.Image)(resources.GetObject("cmdHersteller.Image")));
            this.cmdHersteller.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.cmdHersteller.Name = "cmdHersteller";
            this.cmdHersteller.Size = new System.Drawing.Size(23, 22);
            this.cmdHersteller.Text = "&Hersteller bearbeiten";
            this.cmdHersteller.Click += new System.EventHandler(this.cmdHersteller_Click);
            // 
            // frmKommst
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(936, 555);
            this.Controls.Add(this.panKommSt);
            this.Controls.Add(this.editDatum);
            this.Controls.Add(this.TBarHersteller);
            this.Controls.Add(this.TBar);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(944, 400);
            this.Name = "frmKommst";
            this.Text = "Kommunalsteuererklärung";
            ((System.ComponentModel.ISupportInitialize)(this.JGrid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.kommStMeldungGemeindeCollectionBindingSource)).EndInit();
            this.frFinanzamt.ResumeLayout(false);
            this.frFinanzamt.PerformLayout();
            this.frMonat.ResumeLayout(false);
            this.frMonat.PerformLayout();
            this.panKommSt.ResumeLayout(false);
            this.panDetail.ResumeLayout(false);
            this.panGemeinden.ResumeLayout(false);
            this.panGemeinde.ResumeLayout(false);
            this.panGemeinde.PerformLayout();
            this.panKopf.ResumeLayout(false);
            this.panKopf.PerformLayout();
            this.panTView.ResumeLayout(false);
            this.TBar.ResumeLayout(false);
            this.TBar.PerformLayout();
            this.TBarHersteller.ResumeLayout(false);
            this.TBarHersteller.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private Janus.Windows.GridEX.GridEX JGrid;
        private System.Windows.Forms.Label lblKommSt;
        private System.Windows.Forms.Label lblKommSt_gem;
        private System.Windows.Forms.GroupBox frFinanzamt;
        private System.Windows.Forms.TextBox txtSteuerNummer;
        private System.Windows.Forms.BindingSource kommStMeldungGemeindeCollectionBindingSource;
        private System.Windows.Forms.GroupBox frMonat;
        private System.Windows.Forms.Splitter splitter1;
        private System.Windows.Forms.Panel panKommSt;
        private System.Windows.Forms.Panel panKopf;
        private NoClickTree tView;
        private System.Windows.Forms.TextBox txtVertretung;
        private System.Windows.Forms.DateTimePicker editDatum;
        private System.Windows.Forms.ToolStrip TBar;
        private System.Windows.Forms.ToolStripButton pbSenden;
        private System.Windows.Forms.Panel panGemeinden;
        private System.Windows.Forms.Panel panGemeinde;
        private System.Windows.Forms.TextBox txtOrt;
        private System.Windows.Forms.TextBox txtStraße;
        private System.Windows.Forms.TextBox txtGemeinde;
        private System.Windows.Forms.Label lblGemeinde;
        private System.Windows.Forms.MaskedTextBox txtPLZ;
        private System.Windows.Forms.Label lblOrt;
        private System.Windows.Forms.Label lblStraße;
        private System.Windows.Forms.MaskedTextBox txtKennZiffer;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label lblFormat;
        private System.Windows.Forms.MaskedTextBox txtZeitraum;
        private System.Windows.Forms.CheckBox cbVertretung;
        private System.Windows.Forms.ToolStripButton cmdFinanzOnline;
        private System.Windows.Forms.ToolStripButton cmdExit;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton cmdSpeichern;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStrip TBarHersteller;
        private System.Windows.Forms.ToolStripLabel lblHersteller;
        private System.Windows.Forms.ToolStripComboBox ComboHersteller;
        private System.Windows.Forms.Button cmdGemeinde;
        private System.Windows.Forms.Button cmdLöschen;
        private System.Windows.Forms.Label lblSteuernummer;
        private System.Windows.Forms.ToolStripButton cmdHersteller;
        private System.Windows.Forms.Panel panTView;
        private System.Windows.Forms.Panel panDetail;
        private System.Windows.Forms.MaskedTextBox nuFinanzamtNr;
        private System.Windows.Forms.ToolStripDropDownButton pbDrucken;
        private System.Windows.Forms.ToolStripMenuItem pbDruckenAuswahl;
        private System.Windows.Forms.ToolStripMenuItem pbDruckenAlle;
        private System.Windows.Forms.ToolStripMenuItem pbDruckenEins;
        private System.Windows.Forms.ToolStripButton pbHilfe;
        private System.Windows.Forms.ToolStripDropDownButton pbExport;
        private System.Windows.Forms.ToolStripMenuItem pbExportAuswahl;
        private System.Windows.Forms.ToolStripMenuItem pbExportAlle;
        private System.Windows.Forms.ToolStripMenuItem pbExportEins;
    }
}
