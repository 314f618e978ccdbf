/*
 * Hosts a browser on the Wialon login page and captures the access token that the page returns in
 * its redirect address. The constructor starts navigation. Every completed navigation goes to
 * webBrowser_Navigated, which reads access_token and user_name from a finished sign-in's query and
 * starts the close timer. close_Tick then sets DialogResult to OK and closes the form. After that,
 * Token and UserName hold the captured values.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Web;
using System.Collections.Specialized;

namespace LogisticsPoints
{
    public class WialonToken : Form
    {
        private IContainer components;
        private WebBrowser webBrowser;
        private Timer close;

        /// <summary>
        /// Holds the name passed in until a finished sign-in, then the query's user_name, which is
        /// null if that key is absent.
        /// </summary>
        public String UserName { get; private set; }
        /// <summary>
        /// Stays null until a finished sign-in is seen.
        /// </summary>
        public String Token { get; private set; }

        /// <summary>
        /// client_id is the machine name and Windows user name joined by one backslash, and the
        /// user field is prefilled with username.
        /// </summary>
        public WialonToken(String username)
        {
            InitializeComponent();
            UserName = username;
            webBrowser.Navigate(String.Format( 
                "https://hosting.wialon.com/login.html?lang=ru&client_id={0}\\{1}"+
                "&access_type=-1&flags=1&user={2}",
                Uri.EscapeDataString(Environment.MachineName),
                Uri.EscapeDataString(Environment.UserName),
                Uri.EscapeDataString(UserName)));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(WialonToken));
            webBrowser = new WebBrowser();
            close = new Timer(components);
            SuspendLayout();

            webBrowser.Dock = DockStyle.Fill;
            webBrowser.IsWebBrowserContextMenuEnabled = false;
            webBrowser.Location = new Point(0, 0);
            webBrowser.MinimumSize = new Size(20, 20);
            webBrowser.Name = "webBrowser";
            webBrowser.ScrollBarsEnabled = false;
            webBrowser.Size = new Size(320, 480);
            webBrowser.TabIndex = 0;
            webBrowser.Url = new Uri("", UriKind.Relative);
            webBrowser.Navigated += new WebBrowserNavigatedEventHandler(webBrowser_Navigated);

            close.Interval = 3000;
            close.Tick += new EventHandler(close_Tick);

            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(320, 480);
            Controls.Add(webBrowser);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Icon = (Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "WialonToken";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Получение токена";
            ResumeLayout(false);
        }

        private void webBrowser_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            // Only a navigation whose query ends in '0' counts as a finished sign-in. The token
            // and the server's user_name then replace the given UserName.
            if (webBrowser.Url.Query != "" && webBrowser.Url.Query[webBrowser.Url.Query.Length - 1] == '0' )
            {
                // ParseQueryString drops the leading '?' that Url.Query keeps.
                NameValueCollection query = HttpUtility.ParseQueryString(webBrowser.Url.Query);
                Token = query["access_token"];
                UserName = query["user_name"];
                // Closing waits 3 seconds, after which the form returns DialogResult.OK.
                close.Start();
            }
        }

        private void close_Tick(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
