/*
 * Declares the Windows API call and the message number a window uses to receive terminal session
 * change notifications.
 */
using System;
using System.Runtime.InteropServices;

namespace SessionController
{
    public enum SessionNotifyFlag
    {
        NOTIFY_FOR_THIS_SESSION = 0
    }

    public static class Session
    {
        public const int WM_WTSSESSION_CHANGE = 0x2B1;

        [DllImport("wtsapi32.dll")]
        public static extern bool WTSRegisterSessionNotification(IntPtr hWnd, SessionNotifyFlag dwFlags);
    }
}
