/*
 * A modal form that edits the SSA filing (EFW2/EFW2C) and contact settings inside an
 * ApplicationSettings object. The constructor turns null employer values into empty strings,
 * builds the layout, and then fills the controls from the current settings. If the company name is
 * blank, it copies in the employer data instead. The save button runs ValidateAndSave, which
 * gathers every failing rule into one warning. Only when no rule fails does it write the fields
 * back into the same settings object, persist it through SettingsStore, and close with OK. Cancel
 * closes without writing anything.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace W2W3Windows
{


    #region SSA Filing Settings
    // Dedicated SSA settings editor with form-specific validation.

    public sealed class SsaSettingsDialog : Form
    {
        /// <summary>
        /// Edited in place by SaveValues, so the caller sees the changes only when it passed a
        /// non-null instance; otherwise a private new object is edited and saved.
        /// </summary>
        private readonly ApplicationSettings settings;
        /// <summary>
        /// These employer values are never null after construction and are read only by
        /// UseEmployer.
        /// </summary>
        private readonly string employerName;
        private readonly string employerAddress1;
        private readonly string employerAddress2;
        private readonly string employerCity;
        private readonly string employerState;
        private readonly string employerZip;
        private readonly string employerEin;
        /// <summary>
        /// Field initializers run before the constructor body, so every control already exists when
        /// Build places it and LoadValues fills it.
        /// </summary>
        private readonly TextBox bso = T(), ein = T(), vendor = T(), wfid = T();
        private readonly TextBox companyName = T(), companyLocation = T(), companyDelivery = T(), companyCity = T(), companyState = T(), companyZip = T(), companyZip4 = T();
        private readonly TextBox submitterName = T(), submitterLocation = T(), submitterDelivery = T(), submitterCity = T(), submitterState = T(), submitterZip = T(), submitterZip4 = T();
        private readonly TextBox contactName = T(), contactEmail = T(), contactPhone = T(), contactExt = T(), contactFax = T();
        private readonly ComboBox preparer = new ComboBox();
        private readonly CheckBox resub = new CheckBox { Text = "Yes - resubmission", AutoSize = true };

        /// <summary>
        /// Build must run before LoadValues: LoadValues sets preparer.SelectedIndex, which needs
        /// the items Build adds, and setting resub.Checked there fires the handler Build wires up.
        /// </summary>
        public SsaSettingsDialog(ApplicationSettings settings, string employerName, string address1, string address2, string city, string state, string zip, string employerEin, string title)
        {
            this.settings = settings ?? new ApplicationSettings();
            this.employerName = employerName ?? "";
            employerAddress1 = address1 ?? "";
            employerAddress2 = address2 ?? "";
            employerCity = city ?? "";
            employerState = state ?? "";
            employerZip = zip ?? "";
            this.employerEin = employerEin ?? "";
            Text = title;
            StartPosition = FormStartPosition.CenterParent;
            MinimumSize = new Size(830, 690);
            ClientSize = new Size(880, 735);
            Font = new Font("Segoe UI", 9F);
            // The host panel below has a fixed height, so AutoScroll lets the content scroll when
            // the window is resized below it.
            AutoScroll = true;
            Build();
            LoadValues();
        }

        static TextBox T() { return new TextBox { Width = 270 }; }
        Label L(string text) { return new Label { Text = text, AutoSize = true, Margin = new Padding(3, 7, 3, 3) }; }
        void AddRow(TableLayoutPanel p, int row, string l1, Control c1, string l2, Control c2)
        {
            // Each row holds two label/control pairs across the four columns, with labels in
            // columns 0 and 2.
            p.Controls.Add(L(l1), 0, row); p.Controls.Add(c1, 1, row); p.Controls.Add(L(l2), 2, row); p.Controls.Add(c2, 3, row);
        }
        /// <summary>
        /// Returns a bold header label; the caller still has to span it across all four columns.
        /// </summary>
        Label Section(string text) { return new Label { Text = text, AutoSize = false, Height = 28, Dock = DockStyle.Top, Font = new Font("Segoe UI", 10F, FontStyle.Bold), ForeColor = Color.FromArgb(20, 69, 108), Padding = new Padding(0, 6, 0, 0) }; }

        void Build()
        {
            var host = new Panel { Dock = DockStyle.Top, Height = 700, Padding = new Padding(18) };
            Controls.Add(host);
            var intro = new Label { Left = 18, Top = 12, Width = 820, Height = 70, Text = "SSA EFW2/EFW2C files require submitter and contact information. Enter the 4-digit NACTP vendor code assigned to the company selling this software.\r\nResubmission: check Yes ONLY when SSA rejected a previous file and supplied its WFID. Leave unchecked for first-time filings and ordinary corrections.", ForeColor = Color.FromArgb(60, 75, 90) };
            host.Controls.Add(intro);
            var panel = new TableLayoutPanel { Left = 18, Top = 88, Width = 842, Height = 504, ColumnCount = 4, RowCount = 18, AutoSize = false, Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };
            // Two fixed 135-pixel label columns, with the two input columns sharing the remaining
            // width equally.
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 135)); panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50)); panel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 135)); panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            host.Controls.Add(panel); panel.BringToFront();

            // The item order must match the code array { "A", "L", "S", "P", "O" } used in
            // LoadValues and SaveValues, because index is the only link between them.
            preparer.DropDownStyle = ComboBoxStyle.DropDownList; preparer.Width = 270; preparer.Items.AddRange(new object[] { "A - Accounting firm", "L - Self-prepared", "S - Service bureau", "P - Parent company", "O - Other" });
            AddRow(panel, 0, "BSO User ID", bso, "Submitter EIN", ein);
            AddRow(panel, 1, "NACTP vendor code", vendor, "Preparer", preparer);
            AddRow(panel, 2, "Resubmission?", resub, "WFID (only if Yes)", wfid);
            // WFID stays disabled until Resubmission is checked; unchecking clears it, so
            // SaveValues then stores an empty WFID.
            wfid.Enabled = false; resub.CheckedChanged += (_, __) => { wfid.Enabled = resub.Checked; if (!resub.Checked) wfid.Clear(); };
            new ToolTip().SetToolTip(resub, "Check only when the SSA has REJECTED a prior submission and given you a six-character WFID.");
            // GetControlFromPosition fetches the header label just added at column 0 so it can
            // span all four columns.
            panel.Controls.Add(Section("Company submitting the file"), 0, 3); panel.SetColumnSpan(panel.GetControlFromPosition(0, 3), 4);
            AddRow(panel, 4, "Company name", companyName, "Location address", companyLocation);
            AddRow(panel, 5, "Delivery address", companyDelivery, "City", companyCity);
            AddRow(panel, 6, "State", companyState, "ZIP / +4", Wrap(companyZip, companyZip4));
            panel.Controls.Add(Section("Submitter"), 0, 7); panel.SetColumnSpan(panel.GetControlFromPosition(0, 7), 4);
            AddRow(panel, 8, "Submitter name", submitterName, "Location address", submitterLocation);
            AddRow(panel, 9, "Delivery address", submitterDelivery, "City", submitterCity);
            AddRow(panel, 10, "State", submitterState, "ZIP / +4", Wrap(submitterZip, submitterZip4));
            panel.Controls.Add(Section("Contact"), 0, 11); panel.SetColumnSpan(panel.GetControlFromPosition(0, 11), 4);
            AddRow(panel, 12, "Contact name", contactName, "Email", contactEmail);
            AddRow(panel, 13, "Phone", contactPhone, "Extension", contactExt);
            // An empty label fills the fourth cell of the last row.
            AddRow(panel, 14, "Fax", contactFax, "", new Label());

            var useEmployer = new Button { Text = "Use Employer Info for Company", Width = 190, Height = 32, Left = 18, Top = 612 };
            var copyCompany = new Button { Text = "Copy Company to Submitter", Width = 185, Height = 32, Left = 218, Top = 612 };
            // The doubled ampersand shows a literal "&" instead of marking a mnemonic key.
            var save = new Button { Text = "Save Settings && Continue", Width = 180, Height = 34, Left = 580, Top = 612, BackColor = Color.FromArgb(42, 103, 165), ForeColor = Color.White, FlatStyle = FlatStyle.Flat };
            // Its DialogResult closes the form on click without any handler, so nothing is
            // validated or saved.
            var cancel = new Button { Text = "Cancel", Width = 90, Height = 34, Left = 770, Top = 612, DialogResult = DialogResult.Cancel };
            host.Controls.AddRange(new Control[] { useEmployer, copyCompany, save, cancel });
            useEmployer.Click += (_, __) => UseEmployer(); copyCompany.Click += (_, __) => CopyCompany(); save.Click += (_, __) => ValidateAndSave();
            // Enter triggers the save click, and so validation; Esc acts like Cancel.
            AcceptButton = save; CancelButton = cancel;
        }
        /// <summary>
        /// Puts the ZIP (115) and +4 (70) boxes side by side in a 270-wide flow panel so the pair
        /// lines up with the other inputs.
        /// </summary>
        static Control Wrap(TextBox a, TextBox b) { a.Width = 115; b.Width = 70; return new FlowLayoutPanel { Width = 270, Height = 27, FlowDirection = FlowDirection.LeftToRight, WrapContents = false, Margin = new Padding(0), Controls = { a, b } }; }

        void LoadValues()
        {
            // A null section is replaced by an empty default that is not attached to settings;
            // SaveValues attaches real ones.
            var s = settings.Ssa ?? new SsaSettings();
            var c = settings.Contact ?? new ContactSettings();
            bso.Text = s.BsoUserId; ein.Text = s.SubmitterEin; vendor.Text = s.VendorCode; wfid.Text = s.WageFileIdentifier; resub.Checked = s.Resubmission;
            // Maps the stored code to a list index: "s" becomes "S" and selects index 2, null
            // becomes "O" (4), and an unknown code such as "X" gives -1, which falls back to 4
            // (Other).
            int idx = Array.IndexOf(new[] { "A", "L", "S", "P", "O" }, (s.PreparerCode ?? "O").ToUpperInvariant()); preparer.SelectedIndex = idx < 0 ? 4 : idx;
            companyName.Text = s.CompanyName; companyLocation.Text = s.CompanyLocation; companyDelivery.Text = s.CompanyDelivery; companyCity.Text = s.CompanyCity; companyState.Text = s.CompanyState; companyZip.Text = s.CompanyZip; companyZip4.Text = s.CompanyZipExt;
            submitterName.Text = s.SubmitterName; submitterLocation.Text = s.SubmitterLocation; submitterDelivery.Text = s.SubmitterDelivery; submitterCity.Text = s.SubmitterCity; submitterState.Text = s.SubmitterState; submitterZip.Text = s.SubmitterZip; submitterZip4.Text = s.SubmitterZipExt;
            // Area and number are joined and stripped to digits, so "555" and "123-4567" display
            // as "5551234567"; SaveValues splits this back apart.
            contactName.Text = c.Name; contactEmail.Text = c.Email; contactPhone.Text = Digits(c.PhoneArea + c.Phone); contactExt.Text = c.PhoneExtension; contactFax.Text = Digits(c.FaxArea + c.Fax);
            // On first use the company section is pre-filled from the employer.
            if (string.IsNullOrWhiteSpace(companyName.Text)) UseEmployer();
        }
        void UseEmployer() { companyName.Text = employerName; companyLocation.Text = employerAddress2; companyDelivery.Text = employerAddress1; companyCity.Text = employerCity; companyState.Text = employerState; var z = Digits(employerZip); companyZip.Text = z.Length >= 5 ? z.Substring(0, 5) : z; companyZip4.Text = z.Length > 5 ? z.Substring(5, Math.Min(4, z.Length - 5)) : ""; if (string.IsNullOrWhiteSpace(ein.Text)) ein.Text = employerEin; }
        /// <summary>
        /// Copies whatever is on screen now, including unsaved edits, not the stored values.
        /// </summary>
        void CopyCompany() { submitterName.Text = companyName.Text; submitterLocation.Text = companyLocation.Text; submitterDelivery.Text = companyDelivery.Text; submitterCity.Text = companyCity.Text; submitterState.Text = companyState.Text; submitterZip.Text = companyZip.Text; submitterZip4.Text = companyZip4.Text; }
        /// <summary>
        /// Every rule is checked, so all failures are shown together. EIN, vendor code, ZIP and
        /// phone count only digits, so "12-3456789" passes as an EIN. The BSO ID needs exactly 8
        /// characters of any kind after trimming. The email only needs an "@", and the WFID is
        /// checked only when Resubmission is ticked.
        /// </summary>
        void ValidateAndSave()
        {
            var issues = new List<string>();
            if (bso.Text.Trim().Length != 8) issues.Add("BSO User ID must be 8 characters.");
            if (Digits(ein.Text).Length != 9) issues.Add("Submitter EIN must contain 9 digits.");
            if (Digits(vendor.Text).Length != 4) issues.Add("NACTP software vendor code must contain 4 digits.");
            if (string.IsNullOrWhiteSpace(companyName.Text)) issues.Add("Company name is required.");
            if (string.IsNullOrWhiteSpace(companyDelivery.Text)) issues.Add("Company delivery address is required.");
            if (string.IsNullOrWhiteSpace(companyCity.Text)) issues.Add("Company city is required.");
            if (string.IsNullOrWhiteSpace(companyState.Text)) issues.Add("Company state is required.");
            if (Digits(companyZip.Text).Length < 5) issues.Add("Company ZIP is required.");
            if (string.IsNullOrWhiteSpace(submitterName.Text)) issues.Add("Submitter name is required. Use Copy Company to Submitter if they are the same.");
            if (string.IsNullOrWhiteSpace(submitterDelivery.Text)) issues.Add("Submitter delivery address is required.");
            if (string.IsNullOrWhiteSpace(submitterCity.Text)) issues.Add("Submitter city is required.");
            if (string.IsNullOrWhiteSpace(submitterState.Text)) issues.Add("Submitter state is required.");
            if (Digits(submitterZip.Text).Length < 5) issues.Add("Submitter ZIP is required.");
            if (string.IsNullOrWhiteSpace(contactName.Text)) issues.Add("Contact name is required.");
            if (string.IsNullOrWhiteSpace(contactEmail.Text) || !contactEmail.Text.Contains("@")) issues.Add("A valid contact email is required.");
            if (Digits(contactPhone.Text).Length < 10) issues.Add("Contact phone must include area code and number.");
            if (resub.Checked && wfid.Text.Trim().Length != 6) issues.Add("A 6-character WFID is required for a resubmission.");
            // The form stays open and nothing is written while any issue remains.
            if (issues.Count > 0) { MessageBox.Show(string.Join("\r\n", issues), "SSA Filing Settings", MessageBoxButtons.OK, MessageBoxIcon.Warning); return; }
            // The settings are changed and persisted before the dialog reports OK and closes.
            SaveValues(); DialogResult = DialogResult.OK; Close();
        }
        void SaveValues()
        {
            if (settings.Ssa == null) settings.Ssa = new SsaSettings();
            if (settings.Contact == null) settings.Contact = new ContactSettings();
            var s = settings.Ssa; var c = settings.Contact;
            // EIN and vendor code are saved trimmed but keep any punctuation. Math.Max keeps index
            // -1 (no selection) from throwing and maps it to "A".
            s.BsoUserId = bso.Text.Trim(); s.SubmitterEin = ein.Text.Trim(); s.VendorCode = vendor.Text.Trim(); s.PreparerCode = new[] { "A", "L", "S", "P", "O" }[Math.Max(0, preparer.SelectedIndex)]; s.Resubmission = resub.Checked; s.WageFileIdentifier = wfid.Text.Trim();
            s.CompanyName = companyName.Text.Trim(); s.CompanyLocation = companyLocation.Text.Trim(); s.CompanyDelivery = companyDelivery.Text.Trim(); s.CompanyCity = companyCity.Text.Trim(); s.CompanyState = companyState.Text.Trim(); s.CompanyZip = companyZip.Text.Trim(); s.CompanyZipExt = companyZip4.Text.Trim();
            s.SubmitterName = submitterName.Text.Trim(); s.SubmitterLocation = submitterLocation.Text.Trim(); s.SubmitterDelivery = submitterDelivery.Text.Trim(); s.SubmitterCity = submitterCity.Text.Trim(); s.SubmitterState = submitterState.Text.Trim(); s.SubmitterZip = submitterZip.Text.Trim(); s.SubmitterZipExt = submitterZip4.Text.Trim();
            // The phone digits are split after the first three: "5551234567" gives area "555" and
            // number "1234567". Fewer than three digits, such as "55", give an empty area and
            // number "55". The fax is split the same way.
            c.Name = contactName.Text.Trim(); c.Email = contactEmail.Text.Trim(); var p = Digits(contactPhone.Text); c.PhoneArea = p.Length >= 3 ? p.Substring(0, 3) : ""; c.Phone = p.Length > 3 ? p.Substring(3) : p; c.PhoneExtension = contactExt.Text.Trim(); var f = Digits(contactFax.Text); c.FaxArea = f.Length >= 3 ? f.Substring(0, 3) : ""; c.Fax = f.Length > 3 ? f.Substring(3) : f;
            // The whole settings object is written, not just the SSA and contact sections.
            SettingsStore.Save(settings);
        }
        /// <summary>
        /// Null becomes an empty string; only characters for which char.IsDigit is true are kept,
        /// so "(555) 123-4567" becomes "5551234567".
        /// </summary>
        static string Digits(string s) { return new string((s ?? "").Where(char.IsDigit).ToArray()); }
    }
    #endregion
}
