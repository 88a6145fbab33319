/*
 * Shows a modal sign-in dialog that hosts a WebBrowser and pulls an access token out of the
 * browser's URLs. When the form is shown, the browser opens a fixed start address. The Navigating,
 * Navigated and DocumentCompleted events each pass their URL to DetectAccessToken, which stores
 * AccessToken and sets a logged-in flag once a URL contains a given value. The first
 * DocumentCompleted that fires after that flag is set pumps messages briefly and closes the dialog
 * with OK. Callers read AccessToken only after ShowDialog returns OK.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Threading;

namespace FacebookAction
{
    public class AuthenticationForm : Form
    {
        /// <summary>
        /// AccessToken starts as an empty string, so a caller that reads it after the dialog is
        /// cancelled gets "" and not null.
        /// </summary>
        public AuthenticationForm()
        {
            InitializeComponent();
            AccessToken = string.Empty;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private IContainer components;
        private Button btn_Cancel;
        private Label label1;
        private Panel panel1;
        private WebBrowser wb;

        /// <summary>
        /// Layout and text for each control come from the form's resources through ApplyResources,
        /// keyed by the same strings used as control names. Because CancelButton is btn_Cancel,
        /// Escape also closes the dialog with Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AuthenticationForm));
            this.wb = new System.Windows.Forms.WebBrowser();
            this.btn_Cancel = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // wb
            // 
            resources.ApplyResources(this.wb, StringTable.aa(2041195108));
            this.wb.Name = StringTable.aa(2041195108);
            this.wb.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.wb_DocumentCompleted);
            this.wb.Navigated += new System.Windows.Forms.WebBrowserNavigatedEventHandler(this.wb_Navigated);
            this.wb.Navigating += new System.Windows.Forms.WebBrowserNavigatingEventHandler(this.wb_Navigating);
            this.wb.NewWindow += new System.ComponentModel.CancelEventHandler(this.wb_NewWindow);
            // 
            // btn_Cancel
            // 
            resources.ApplyResources(this.btn_Cancel, StringTable.aa(2041195094));
            this.btn_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btn_Cancel.Name = StringTable.aa(2041195094);
            this.btn_Cancel.UseVisualStyleBackColor = true;
            this.btn_Cancel.Click += new System.EventHandler(this.btn_Cancel_Click);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, StringTable.aa(2041195081));
            this.label1.Name = StringTable.aa(2041195081);
            // 
            // panel1
            // 
            resources.ApplyResources(this.panel1, StringTable.aa(2041195190));
            this.panel1.Controls.Add(this.wb);
            this.panel1.Name = StringTable.aa(2041195190);
            // 
            // AuthenticationForm
            // 
            resources.ApplyResources(this, StringTable.aa(2041195171));
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btn_Cancel;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btn_Cancel);
            this.MinimizeBox = false;
            this.Name = StringTable.aa(2041195183);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.TopMost = true;
            this.Shown += new System.EventHandler(this.AuthenticationForm_Shown);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        
        /// <summary>
        /// Empty until DetectAccessToken finds a token URL. After that it is whatever the parsed
        /// query held, which can be null if the expected entry is absent.
        /// </summary>
        public string AccessToken
        {
            get { return m_accessToken; }
            set { m_accessToken = value; }
        }

        /// <summary>
        /// Navigation starts only once the form is visible. Setting Url begins loading, and that
        /// raises the browser events that look for the token.
        /// </summary>
        private void AuthenticationForm_Shown(object sender, EventArgs e)
        {
            wb.Show();            
            wb.Url = new Uri(StringTable.aa(2041195144));
        }

        /// <summary>
        /// The same check runs on Navigating, Navigated and DocumentCompleted, so the token is
        /// caught on whichever of these events carries the matching URL.
        /// </summary>
        private void wb_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            DetectAccessToken(e.Url);    
        }

        /// <summary>
        /// If the text contains the value of StringTable.aa(2041195330), everything up to and
        /// including the first '?' is dropped. Without a '?', IndexOf gives -1 and the whole text
        /// is kept. Each '&amp;' piece with exactly one '=' becomes a trimmed pair, and any other
        /// piece keeps its untrimmed first part with an empty value. For example,
        /// "a=1&amp;b&amp;c=2=3" gives a="1", b="" and c="". Any exception, such as from a null
        /// query, returns the entries collected so far.
        /// </summary>
        public static NameValueCollection ParseQueryString(string query)
        {
            NameValueCollection nameValueTable = new NameValueCollection();
            try
            {
                if (query.Contains(StringTable.aa(2041195330)))
                {
                    query = query.Substring(query.IndexOf('?') + 1);
                }

                foreach (string s in query.Split('&'))
                {
                    string[] param = s.Split('=');
                    if (param.Length == 2)
                    {
                        nameValueTable.Add(param[0].Trim(), param[1].Trim());
                    }
                    else
                    {
                        nameValueTable.Add(param[0], String.Empty);
                    }
                }
            }
            catch { }

            return nameValueTable;
        }

        /// <summary>
        /// The match is done on the lower-cased URL, but the cut uses the original URL and removes
        /// as many leading characters as the matched value has. The token is therefore found when
        /// the URL begins with that value. The rest is parsed as a query, and its entry under
        /// StringTable.aa(2041195397) becomes AccessToken.
        /// </summary>
        private void DetectAccessToken(Uri url)
        {
            string lowerUrl = url.ToString().ToLowerInvariant();
            if (lowerUrl.Contains(StringTable.aa(2041195338)))
            {
                string startString = url.ToString().Substring(StringTable.aa(2041195338).Length);                
                startString = ParseQueryString(startString)[StringTable.aa(2041195397)];
                AccessToken = startString;

                // The flag is set even when the entry is missing, and nothing here clears it
                // again.
                m_isLoggedIn = true;
            }  
        }

        private void wb_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            DetectAccessToken(e.Url);
        }

        /// <summary>
        /// Setting DialogResult on a modal form closes it, so OK is returned only after a token URL
        /// has been seen.
        /// </summary>
        private void wb_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            DetectAccessToken(e.Url);
            if (m_isLoggedIn)
            {
                doDummyDoEvents();
                DialogResult = DialogResult.OK;
            }            
        }

        /// <summary>
        /// Runs Application.DoEvents 50 times with a 10 ms sleep after each, which waits at least
        /// about 500 ms while still processing pending window messages.
        /// </summary>
        private static void doDummyDoEvents()
        {
            int counter = 0;
            do
            {
                Application.DoEvents();
                Thread.Sleep(10);
                counter++;

            } while (counter < 50);
        }

        /// <summary>
        /// Cancelling stops any request to open a new window, so all browsing stays inside this
        /// dialog.
        /// </summary>
        private void wb_NewWindow(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
        }

        private void btn_Cancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }

        private string m_accessToken;
        private bool m_isLoggedIn;
    }
}
