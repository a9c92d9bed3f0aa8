/*
 * Runs as a hidden, minimized form that watches for a configured USB storage device and starts the
 * main player application when one arrives during an active session. The constructor hooks
 * DeviceProvider's arrival and removal events, registers for session-change notifications and then
 * reads storage already attached. WndProc keeps m_isActiveSession current from session messages,
 * and OnDeviceArrival reads that flag before launching anything. Every device path that is handled
 * goes through UpdateCurrentFirmwareVersion, which copies the device's firmware version into the
 * user's version info file.
 */
using System;
using System.Windows.Forms;
using System.IO;

using USBHelper.DeviceDetector;
using MP_Config = Configuation.AppEnvironment;
using MP_Log = Logger.Log;

namespace Middleware
{
    public partial class Middleware : Form
    {
        const string APP_NAME = "ZenneVioMusicPlayer.exe";
        const int WM_SHOWWINDOW = 0x00000018;

        const int WM_USER = 0x00007fff;
        /// <summary>
        /// Custom message id; when WndProc receives it, it calls RunUpdateTool.
        /// </summary>
        const int WM_APP_LAUNCH = WM_USER + 100;

        private DeviceProvider m_DeviceProvider;
        /// <summary>
        /// Storage paths found at startup; only the first element is ever read.
        /// </summary>
        private string[] m_UsbStorages;

        /// <summary>
        /// Starts true, so a device arriving before any session message is treated as arriving in
        /// an active session.
        /// </summary>
        bool m_isActiveSession = true;
        #region Constructor and Destructor 
        public Middleware()
        {
            InitializeComponent();
            
            // Reading this.Handle creates the window handle, which DeviceProvider receives along
            // with the configured vendor and product ids.
            m_DeviceProvider = new DeviceProvider(this.Handle, MP_Config.DeviceDetectVendor, MP_Config.DeviceDetectProduct);
            m_DeviceProvider.OnDeviceArrival += new DeviceArrivalEventHandler(OnDeviceArrival);
            m_DeviceProvider.OnDeviceRemoval += new DeviceRemovalEventHandler(OnDeviceRemoval);

            // Session messages reach this form through WndProc, so the handle created above must
            // already exist.
            RegisterSessionNotification();

            // Runs after the events are wired, but it only updates version info and never launches
            // the application.
            DetectUsbDevice();
            
        }
        private void RegisterSessionNotification()
        {
            m_isActiveSession = true;
            SessionController.Session.WTSRegisterSessionNotification(this.Handle, SessionController.SessionNotifyFlag.NOTIFY_FOR_THIS_SESSION);
        }

        private void DetectUsbDevice()
        {
            m_UsbStorages = m_DeviceProvider.GetStorage();

            if (m_UsbStorages.Length > 0)
            {
                MP_Log.Information("{0} attached at middleware startup time, number of device: {1}"
                    , MP_Config.DeviceDescription, m_UsbStorages.Length);

                // With two devices attached, only m_UsbStorages[0] supplies the firmware version.
                UpdateCurrentFirmwareVersion(m_UsbStorages[0]);
            }
        }

        private void OnDeviceArrival(string path)
        {
            if (m_isActiveSession)
            {
                MP_Log.Information("Active session, start application.");
                // When the lock is held, it is released and the running main app is killed, so the
                // StartApplication call below starts a fresh instance.
                if (MP_Config.IsAppLocked())
                {
                    MP_Config.AppUnlock();
                    MP_Config.KillApplication(MP_Config.MainAppPath);
                }

                // Runs before the launch so the app starts with this device's version already
                // saved; a failure here is swallowed, so the launch still happens.
                UpdateCurrentFirmwareVersion(path);

                MP_Config.StartApplication(MP_Config.MainAppPath);
            }
            else
            {
                MP_Log.Information("Not a active session, do not start application.");
            }
        }

        private void OnDeviceRemoval(string path)
        {
        }

        private void UpdateCurrentFirmwareVersion(string storagePath)
        {
            try
            {
                // For example, the storage root "E:\" combined with FirmInfoFileName gives the
                // info file's path on the device.
                string firminfoPath = Path.Combine(storagePath, MP_Config.FirmInfoFileName);
                Configuation.KTMP3System ktmp3System = new Configuation.KTMP3System(firminfoPath);

                //Load the original file then save to the user version info file.
                Configuation.VersionInfo versionInfo = new Configuation.VersionInfo(MP_Config.CurrentVersionInfoPath);
                // Only the firmware version is replaced; every other field loaded from the file is
                // saved back as it was.
                versionInfo.FirmwareInfo.Version = ktmp3System.Version;
                versionInfo.SaveVersionInfo();
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing or unreadable info file, is only logged.
                MP_Log.Error("Update firmware Version Info Error: {0}", ex.Message);
            }
        }

        #endregion

        protected void RunUpdateTool()
        {
            Configuation.VersionInfo versionInfo = new Configuation.VersionInfo(MP_Config.CurrentVersionInfoPath);
            // The update tool starts only when the saved version info has AutoUpdate set.
            if (versionInfo.AutoUpdate)
            {
                MP_Config.StartApplication(MP_Config.UpdateToolPath, "HIDEN");
            }
        }

        #region Event Handle

        #region Windows Message Handler
        protected override void WndProc(ref Message m)
        {
            try
            {
                
                if (m.Msg == SessionController.Session.WM_WTSSESSION_CHANGE)
                {
                    MP_Log.Information("Session message at {0}", DateTime.Now.ToString());
                    MP_Log.Information("WParam: 0x{0:X8}", m.WParam.ToInt32());

                    int wParam = m.WParam.ToInt32();
                    // Codes 2 and 4 clear the active flag and codes 1 and 3 set it; any other code
                    // leaves it unchanged.
                    if (wParam == 4 || wParam == 2)
                    {
                        m_isActiveSession = false;
                    }
                    else if (wParam == 3 || wParam == 1)
                    {
                        m_isActiveSession = true;
                    }
                }

                if (m.Msg == WM_SHOWWINDOW)
                {
                    // Hides the form whenever it is shown, so it stays invisible; the message
                    // still goes on to base.WndProc.
                    this.Hide();
                }

                if (m.Msg == WM_APP_LAUNCH)
                {
                    RunUpdateTool();
                }
            }
            catch (System.InvalidOperationException e)
            {
                MP_Log.Error("Failed to check device status", e);
            }
            catch (System.NotImplementedException e)
            {
                MP_Log.Error("Failed to check device status", e);
            }
            catch(Exception e)
            {
                // Exceptions are logged and not rethrown, so the message loop keeps running.
                MP_Log.Error("UnHandled exception. Msg:{0}", e);
            }
            // Every message, whether handled above or not, reaches the base form's default
            // processing.
            base.WndProc(ref m);
        }
        #endregion 
        #endregion

    }
}
