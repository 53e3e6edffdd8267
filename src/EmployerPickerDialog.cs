/*
 * Shows a modal picker that lists one label per employer in a read-only dropdown and reports the
 * chosen position through SelectedIndex once the caller's ShowDialog returns.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace W2W3Windows
{
    public sealed class EmployerPickerDialog : Form
    {
        private readonly ComboBox combo = new ComboBox();
        /// <summary>
        /// Mirrors the combo box, so it is -1 when no labels were supplied; otherwise it indexes
        /// the labels list in the order given.
        /// </summary>
        public int SelectedIndex { get { return combo.SelectedIndex; } }

        public EmployerPickerDialog(string title, IList<string> labels)
        {
            Text = title; StartPosition = FormStartPosition.CenterParent; FormBorderStyle = FormBorderStyle.FixedDialog; MaximizeBox=false; MinimizeBox=false; ShowInTaskbar=false; ClientSize=new Size(560,150); Font=new Font("Segoe UI",9F);
            Label l=new Label{Left=18,Top=18,Width=520,Height=38,Text="This data file contains more than one employer. Choose the employer for this transmittal:"};
            // DropDownList forbids typed text, so the index always matches a listed item;
            // preselecting the first label lets OK work without a click.
            combo.Left=18; combo.Top=60; combo.Width=520; combo.DropDownStyle=ComboBoxStyle.DropDownList; foreach(string s in labels) combo.Items.Add(s); if(combo.Items.Count>0) combo.SelectedIndex=0;
            Button ok=new Button{Text="Use Employer",Left=338,Top=105,Width=105,DialogResult=DialogResult.OK}; Button cancel=new Button{Text="Cancel",Left=453,Top=105,Width=85,DialogResult=DialogResult.Cancel};
            // Enter and Esc map to the two buttons, whose DialogResult values close the form.
            Controls.AddRange(new Control[]{l,combo,ok,cancel}); AcceptButton=ok; CancelButton=cancel;
        }
    }
}
