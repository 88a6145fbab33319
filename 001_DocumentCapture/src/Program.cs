using DocumentCapture;

namespace DocumentCapture
{
    internal static class Program
    {
        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [System.STAThread]
        static void Main()
        {
            System.Threading.Mutex mutexApp = null;
            // for multi-language

#if DEBUG
            Program.LangSel();
#endif
            try
            {
                mutexApp = new System.Threading.Mutex(false, System.Windows.Forms.Application.ProductName);
            }
            catch (System.Exception)
            {
                return;
            }

            try
            {
                if (mutexApp.WaitOne(0, false))
                {
                    System.Windows.Forms.Application.EnableVisualStyles();
                    System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);

                    System.Windows.Forms.Application.Run(new MainForm());

                }
            }
            catch (System.Exception)
            {
            }
            if (mutexApp != null)
            {
                mutexApp.Close();
            }
        }

        /// debug language selection from the first argument
        /// exe en for English
        /// exe ja for Japanese
        /// exe th for Thai
        /// exe de-DE for German
        [System.Diagnostics.Conditional("DEBUG")]
        static void LangSel()
        {
            try
            {
                var cultureInfo = new System.Globalization.CultureInfo(System.Environment.GetCommandLineArgs()[1]);
                System.Threading.Thread.CurrentThread.CurrentUICulture = cultureInfo;
                System.Threading.Thread.CurrentThread.CurrentCulture = cultureInfo;
            }
            catch
            {
            }
        }
    }
}
