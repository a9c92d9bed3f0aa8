/*
 * Entry point that sets up file logging, installs handlers that log unhandled exceptions, and runs
 * the Middleware form through SingleApp.SingleApplication. The logger is set up before anything
 * else so that later startup steps can write to it.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.ComponentModel;

using MP_Config = Configuation.AppEnvironment;
using MP_Log = Logger.Log;

namespace Middleware
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            //Set up logger first

            MP_Config.ShareFolder(MP_Config.CommonAppDataFolder); 

            // The listener receives the product name and the "Middleware_{0}.log" file name
            // pattern, and its level and folder come from configuration.
            Logger.FileTraceListener listener = new Logger.FileTraceListener(MP_Config.ProductName, "Middleware_{0}.log");
            listener.Level = MP_Config.LoggerLevel;
            listener.LogFolderPath = MP_Config.LogFolder;
            
            // The listener is added before the first Information call, so the startup message is
            // written to the file.
            MP_Log.Listeners.Add(listener);

            MP_Log.Information("Starting middleware application...");

            // Both handlers only log. ThreadException covers exceptions from the UI message loop,
            // and UnhandledException covers exceptions that escape elsewhere.
            Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);


            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            try
            {
                // The form is constructed before Run is called, so device detection and session
                // registration have already happened by then.
                SingleApp.SingleApplication.Run(new Middleware());
            }
            catch (Win32Exception ex)
            {
                // A Win32Exception is logged as another running instance, and Main then returns,
                // ending the process.
                MP_Log.Warning("Another middleware is running. Msg:{0}", ex);
            }
        }

        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            if (e.Exception != null)
            {
                MP_Log.Critical("Unexpected application exception in middleware {0}", e.Exception);
            }
            else
            {
                MP_Log.Critical("Unexpected application exception in middleware");
            }
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (e.ExceptionObject != null)
            {
                // The "as" cast yields null when ExceptionObject is not an Exception, and the
                // message is then logged with a null argument.
                MP_Log.Critical("Unexpected domain exception in middleware {0}", e.ExceptionObject as Exception);
            }
            else
            {
                MP_Log.Critical("Unexpected domain exception in middleware");
            }
        }
        
    }
}
