using System;
using System.Windows.Forms;

namespace DesktopLauncherPrime
{
    internal class ClientConnectForm : Form
    {
        internal TextBox txt_supportId = new TextBox { Left = 12, Top = 12, Width = 160 };
        internal Button btn_connect = new Button { Left = 180, Top = 10, Width = 90, Text = "Verbinden" };
        internal Label lbl_status = new Label { Left = 12, Top = 40, Width = 260 };
        internal Timer timer1 = new Timer { Interval = 1000 };
        internal DateTime startTime;

        public ClientConnectForm()
        {
            ClientSize = new System.Drawing.Size(284, 66);
            Controls.AddRange(new Control[] { txt_supportId, btn_connect, lbl_status });
            btn_connect.Click += btn_connect_Click;
            timer1.Tick += timer1_Tick;
            Load += ClientConnectForm_Load;
        }

        private void ClientConnectForm_Load(object sender, EventArgs e)
        {
            // Two strings are read in fixed order, URL then title; swapping them would mix up the
            // two settings.
            using (var reader = Program.OpenReaderToExeFilePayloadStart(typeof(Program)))
            {
                Properties.Settings.Default.Url = reader.ReadString();
                Properties.Settings.Default.ApplicationTitle = reader.ReadString();
            }
            Text = Properties.Settings.Default.ApplicationTitle;
        }

        private async void btn_connect_Click(object sender, EventArgs e)
        {
            await Program.CreateAndConnectToSessionAsync(txt_supportId.Text);
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            // Ticks come once a second, so the form closes up to about one second after the
            // ten-second mark.
            if (DateTime.Now - startTime >= TimeSpan.FromSeconds(10))
            {
                timer1.Stop();
                Close();
            }
        }
    }
}
