/*
 * Start window that shows the assembly version in its title and either exits or opens the upgrade
 * window Form2.
 */
using System;
using System.Reflection;
using System.Windows.Forms;

namespace WindowsFormsApplication1
{
    public partial class Form1 : Form
    {
        public Form1()
        {
            InitializeComponent();
            // Major.Minor.Build, e.g. version 1.2.3 gives the title "R4320P Upgrade Tool v.
            // 1.2.3".
            string version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Major.ToString()
                + "." + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Minor.ToString()
                + "." + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Build.ToString();
            this.Text = this.Text + " v. " + version;
        }

        private void nextBt_Click(object sender, EventArgs e)
        {
            Form2 f = new Form2();
            f.Location = this.Location;

            this.Hide();
            // ShowDialog blocks until Form2 closes, and Form2's Manual start position keeps it at
            // Form1's place. Form1 stays hidden, so the application then exits.
            f.ShowDialog();
            Application.Exit();
        }

        private void closeBt_Click(object sender, EventArgs e)
        {
            Application.Exit();
        }
    }
}
