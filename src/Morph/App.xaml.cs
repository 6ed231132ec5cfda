/*
 * Runs the Silverlight application's lifecycle. On startup it picks a UI culture from the thread's
 * current culture, then creates MainPage as the root visual. When no debugger is attached,
 * unhandled exceptions are marked handled, so the app keeps running, and they are reported to the
 * hosting browser as a thrown JavaScript error.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Browser;
using System.Threading;
using System.Globalization;
using Morph.Resources;
using System.Windows.Resources;
using MorphLib.Graphics;
using MorphLib;
namespace Morph
{
    public partial class App : Application
    {

        public String _AppMessageContent { get; set; }
        public bool App_LoginState { get; set; }
        
        public System.Windows.Media.Imaging.WriteableBitmap App_Logobitmap { get; set; }

        public App()
        {

            // Handlers are attached before InitializeComponent, so they are in place before
            // Startup is raised.
            this.Startup += this.Application_Startup;
            this.Exit += this.Application_Exit;
            this.UnhandledException += this.Application_UnhandledException;
            this.InitializeComponent();

        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // get Language  from user system
            String  strCurrentCulture = System.Threading.Thread.CurrentThread.CurrentCulture.Name.ToLower();
            // An empty culture name, as for the invariant culture, skips the whole chain and
            // leaves CurrentUICulture unchanged.
            if (strCurrentCulture.Length > 0)
            {
                //german language
                if (strCurrentCulture.Substring(0, 2) == "de")
                {
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("de-de");
                }
                else if (strCurrentCulture.Substring(0, 2) == "fr")
                {
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("fr-fr");

                }
                else if (strCurrentCulture.Substring(0, 2) == "es")
                {
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("es-es");

                }
                else if (strCurrentCulture.Substring(0, 2) == "pt")
                {
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("pt-pt");

                }

                else if (strCurrentCulture.Substring(0, 2) == "tr")
                {
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("tr-tr");

                }

                else if (strCurrentCulture.Substring(0, 2) == "hu")
                {
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("hu-hu");

                }
                else if (strCurrentCulture.Substring(0,2) ==  "ru")
                {
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("ru-ru");
                   
                }
                else if (strCurrentCulture == "zh-cn")
                {
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("zh-cn");
                    
                }
                else if (strCurrentCulture == "zh-tw" || strCurrentCulture == "zh-hk")
                {
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("zh-tw");

                }



                else 
                {
                    // Any other non-empty culture, for example "it-it", gets English.
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-us");

                }
            }


            // MainPage is created only after the UI culture is set, so resource lookups made while
            // it is built use the chosen culture.
            this.RootVisual = new MainPage();
        }

        /// <summary>
        /// As a field initializer this runs when App is constructed, before Application_Startup
        /// changes the UI culture.
        /// </summary>
        public Morph.Resources.Strings strbinding = new Morph.Resources.Strings();  



        private void Application_Exit(object sender, EventArgs e)
        {
        }

        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // If the app is running outside of the debugger then report the exception using
            // the browser's exception mechanism. On IE this will display it a yellow alert 
            // icon in the status bar and Firefox will display a script error.
            if (!System.Diagnostics.Debugger.IsAttached)
            {

                // NOTE: This will allow the application to continue running after an exception has been thrown
                // but not handled. 
                // For production applications this error handling should be replaced with something that will 
                // report the error to the website and stop the application.
                e.Handled = true;
                // BeginInvoke queues the report on the dispatcher, so the handler returns first
                // and the report runs later on the UI thread.
                Deployment.Current.Dispatcher.BeginInvoke(delegate { ReportErrorToDOM(e); });
            }
        }
        private void ReportErrorToDOM(ApplicationUnhandledExceptionEventArgs e)
        {
            try
            {
                String errorMsg = e.ExceptionObject.Message + e.ExceptionObject.StackTrace;
                // Backslashes are doubled first so the "\n" sequences added afterwards are not
                // doubled again. Double quotes become single quotes so they cannot end the
                // JavaScript string literal. "\r\n" is replaced before lone "\r" and "\n", so
                // "a\r\nb" becomes the literal text a\nb, not a\n\nb.
                errorMsg = errorMsg.Replace("\\", "\\\\").Replace('"', '\'').Replace("\r\n", @"\n").Replace("\r", @"\n").Replace("\n", @"\n");

                // The evaluated script throws, so the browser reports a script error containing
                // the message. Any failure while reporting is swallowed by the empty catch.
                System.Windows.Browser.HtmlPage.Window.Eval("throw new Error(\"Unhandled Error in Silverlight Application " + errorMsg + "\");");
            }
            catch (Exception)
            {
            }
        }
    }
}
