/*
 * Shows the Wialon hosting login page in an embedded browser, sending the machine name, Windows
 * user name and login in the address. When a redirect brings back a non-empty query ending in '0',
 * the navigation handler reads access_token and user_name from it and starts a timer that closes
 * the form three seconds later. Callers read Token and Username once the dialog has closed, and
 * Token is still null if no such redirect came.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Specialized;

namespace WialonReport
{
	public class WialonToken : Form
	{
        #region Компоненты пользовательского интерфейса

        private System.Windows.Forms.WebBrowser webBrowser;
        /// <summary>
        /// The timer belongs to components and only the navigation handler starts it, so the form
        /// never closes on its own before a matching reply.
        /// </summary>
        private System.Windows.Forms.Timer close;
        private IContainer components;
        #endregion
        /// <summary>
        /// Освобождает все используемые ресурсы.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components is filled by InitializeComponent and owns the close timer, so disposing
            // it also disposes the timer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources
                = new System.ComponentModel.ComponentResourceManager(typeof(WialonToken));
            this.webBrowser = new System.Windows.Forms.WebBrowser();
            this.close = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // webBrowser
            // 
            this.webBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowser.IsWebBrowserContextMenuEnabled = false;
            this.webBrowser.Location = new System.Drawing.Point(0, 0);
            this.webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser.Name = "webBrowser";
            this.webBrowser.ScrollBarsEnabled = false;
            this.webBrowser.Size = new System.Drawing.Size(320, 480);
            this.webBrowser.TabIndex = 0;
            this.webBrowser.WebBrowserShortcutsEnabled = false;
            this.webBrowser.Navigated += new System.Windows.Forms.WebBrowserNavigatedEventHandler(this.webBrowser_Navigated);
            // 
            // close
            // 
            this.close.Interval = 3000;
            this.close.Tick += new System.EventHandler(this.close_Tick);
            // 
            // WialonToken
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(320, 480);
            this.Controls.Add(this.webBrowser);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WialonToken";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Получение токена";
            this.ResumeLayout(false);

        }
        #region Поля

        /// <summary>
        /// Starts as the constructor argument and is then replaced by user_name from the reply.
        /// </summary>
        private string username;
        private string token;
        #endregion
        /// <summary>
        /// Класс формы диалога получения токена пользователя.
        /// </summary>
        /// <param name="username">Логин пользлвателя</param>
        public WialonToken(string username)
		{
            InitializeComponent();            

            this.username = username;
            // client_id joins the machine name and the Windows user name with a backslash. Each
            // part and the login are escaped, so spaces or symbols cannot break the query.
            this.webBrowser.Navigate(String.Format("https://hosting.wialon.com/login.html?lang=ru&client_id={0}\\{1}&access_type=-1&flags=1&user={2}",
                Uri.EscapeDataString(Environment.MachineName), Uri.EscapeDataString(Environment.UserName), Uri.EscapeDataString(username)));
		}
        #region Свойства

        /// <summary>
        /// Свойство для получения логина пользователя.
        /// </summary>
        public string Username
        {
            get { return username; }
        }
        /// <summary>
        /// Свойство для получения токена пользователя.
        /// </summary>
        public string Token
        {
            get { return token; }
        }
        #endregion

        #region Обработчики событий

        /// <summary>
        /// Метод обработки события навигации webBrowser.
        /// </summary>
        /// <param name="sender">Инициатор события.</param>
        /// <param name="e">Аргументы.</param>
        private void webBrowser_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            // Token and user name are read only when the redirected query is non-empty and ends
            // with '0'; until then Token stays null.
            if (this.webBrowser.Url.Query != "" && this.webBrowser.Url.Query[this.webBrowser.Url.Query.Length - 1] == '0')
            {
                // Url.Query begins with '?', which ParseQueryString skips before it splits the
                // pairs.
                NameValueCollection reply = System.Web.HttpUtility.ParseQueryString(this.webBrowser.Url.Query);
                token = reply["access_token"];
                // The user name from the reply replaces the one passed to the constructor.
                username = reply["user_name"];
                // The form closes three seconds later on the timer, not at once.
                this.close.Start();
            }
        }
        private void close_Tick(object sender, EventArgs e)
        {
            this.Close();
        }
        #endregion
	}
}
