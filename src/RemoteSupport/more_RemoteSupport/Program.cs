/*
 * Starts the client form and, when asked, posts a session name to the configured web service and
 * hands the returned launch URL to dfshim's ShOpenVerbApplication. Success or failure is shown
 * through the static form's status label, connect button, start time and timer. Main must run
 * first, because the session method reaches those controls through _mainForm. It can also position
 * a reader at a data block appended to the end of the running executable.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;

using System.Net;
using System.Web.Script.Serialization;
using System.IO;
using System.Runtime.InteropServices;

namespace DesktopLauncherPrime
{
    internal static class Program
    {
        /// <summary>
        /// Set in Main before the message loop starts; stays null until then.
        /// </summary>
        private static ClientConnectForm _mainForm;

        [DllImport("dfshim", CharSet = CharSet.Auto)]
        static extern void ShOpenVerbApplication(IntPtr hwnd, IntPtr hinstance, string lpcwstr, int dwflags);

        /// <summary>
        ///  The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            _mainForm = new ClientConnectForm();
            Application.Run(_mainForm);
        }

        /// <summary>
        /// Posts to the configured Url plus "/" plus methodName. The whole parameter array is
        /// serialized as one JSON array, so ("GetLaunchFileAndSetUrl", "abc") sends ["abc"]. The
        /// reply body is deserialized to T.
        /// </summary>
        private static async Task<T> CallServiceMethodAsync<T>(string methodName, params object[] parameters)
        {
            string url = Properties.Settings.Default.Url + "/" + methodName;
            var httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
            httpWebRequest.Method = "POST";

            // Serialize parameters to JSON
            var serializer = new JavaScriptSerializer();
            string jsonData = serializer.Serialize(parameters);

            // Disposing the writer flushes and closes the body before the response is requested.
            using (var streamWriter = new StreamWriter(await httpWebRequest.GetRequestStreamAsync()))
            {
                streamWriter.Write(jsonData);
            }

            using (WebResponse response = await httpWebRequest.GetResponseAsync())
            using (Stream stream = response.GetResponseStream())
            using (var streamReader = new StreamReader(stream))
            {
                string jsonResponse = streamReader.ReadToEnd();

                // Deserialize the JSON response
                return serializer.Deserialize<T>(jsonResponse);
            }
        }

        public static async Task CreateAndConnectToSessionAsync(string sessionName)
        {
            // Re-enabled only on the two failure paths; after a launch it stays disabled.
            _mainForm.btn_connect.Enabled = false;
            string launchUrl;
            try
            {
                launchUrl = await CallServiceMethodAsync<string>("GetLaunchFileAndSetUrl", sessionName);
            }
            catch (WebException)
            {
                // Only WebException is caught here; any other exception from the call propagates
                // to the caller.
                _mainForm.lbl_status.Text = "Support-Server nicht erreichbar.";
                _mainForm.lbl_status.ForeColor = System.Drawing.Color.Red;
                _mainForm.btn_connect.Enabled = true;
                return;
            }

            // A null or empty reply is treated as an unknown session id.
            if (string.IsNullOrEmpty(launchUrl))
            {
                _mainForm.lbl_status.Text = "Support-Id nicht gefunden.";
                _mainForm.lbl_status.ForeColor = System.Drawing.Color.Red;
                _mainForm.btn_connect.Enabled = true;
                return;
            }
            else
            {
                ShOpenVerbApplication(IntPtr.Zero, IntPtr.Zero, launchUrl, 0);
            }

            // Timing starts only after the launch call has been made.
            _mainForm.startTime = DateTime.Now;
            _mainForm.timer1.Start();
        }


        public static BinaryReader OpenReaderToExeFilePayloadStart(Type typeInExe)
        {
            try
            {
                var exeFileStream = File.OpenRead(typeInExe.Assembly.Location);

                var exeFileReader = new BinaryReader(exeFileStream);

                // The last 4 bytes hold the payload length. With a 1000-byte file and a stored
                // 100, the reader ends up at offset 900. The reader keeps the file open; closing
                // it is left to the caller.
                exeFileStream.Seek(-4, SeekOrigin.End);
                Int32 payloadLength = exeFileReader.ReadInt32();

                exeFileStream.Seek(-payloadLength, SeekOrigin.End);

                return exeFileReader;
            }
            catch
            {
                throw;
            }
        }
    }
}
