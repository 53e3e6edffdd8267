/*
 * Modal picker that lists worksheet names in a read-only drop-down and hands the chosen position
 * back to the caller once it closes with OK or Cancel.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace W2W3Windows
{
    internal sealed class ExcelSheetDialog : Form
    {
        private readonly ComboBox sheets = new ComboBox();
        /// <summary>
        /// Reads the combo box position directly, so it follows the order of the constructor's list
        /// and is -1 when that list was empty.
        /// </summary>
        public int SelectedSheetIndex { get { return sheets.SelectedIndex; } }
        public ExcelSheetDialog(IReadOnlyList<string> sheetNames)
        {
            Text = "Choose Excel Worksheet"; StartPosition = FormStartPosition.CenterParent; FormBorderStyle = FormBorderStyle.FixedDialog; MaximizeBox=false; MinimizeBox=false; ShowInTaskbar=false; ClientSize=new Size(470,178); Font=new Font("Segoe UI",9f);
            Label title=new Label{Text="Select the worksheet containing W-2 data",AutoSize=true,Font=new Font("Segoe UI",11f,FontStyle.Bold),Location=new Point(20,18)};
            Label hint=new Label{Text="The first row should contain headings. W-2 records begin on row 2.",AutoSize=true,ForeColor=Color.FromArgb(80,94,108),Location=new Point(21,48)};
            sheets.DropDownStyle=ComboBoxStyle.DropDownList; sheets.Location=new Point(23,78); sheets.Size=new Size(424,28);
            // Preselects the first name so Import works without a click.
            foreach(var n in sheetNames) sheets.Items.Add(n); if(sheets.Items.Count>0) sheets.SelectedIndex=0;
            Button cancel=new Button{Text="Cancel",DialogResult=DialogResult.Cancel,Size=new Size(92,30),Location=new Point(255,128)};
            Button ok=new Button{Text="Import",DialogResult=DialogResult.OK,Size=new Size(92,30),Location=new Point(355,128)}; ok.FlatStyle=FlatStyle.System;
            // Enter presses Import and Escape presses Cancel; each button's DialogResult closes
            // the form with that result.
            Controls.AddRange(new Control[]{title,hint,sheets,cancel,ok}); AcceptButton=ok; CancelButton=cancel;
        }
    }
}
