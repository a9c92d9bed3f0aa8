/*
 * Runs a form while holding a one-byte lock on a temp file named after the form's full type name.
 * A second process running the same form fails at Lock, and that failure is rethrown as a
 * Win32Exception.
 */
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

namespace SingleApp
{
    public static class SingleApplication
    {
        public static void Run(Form form)
        {
            string lockPath = Path.Combine(Path.GetTempPath(), form.GetType().FullName + ".lock");
            using (FileStream stream = new FileStream(lockPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                try
                {
                    stream.Lock(0, 1);
                }
                catch (IOException)
                {
                    throw new Win32Exception(183);
                }
                Application.Run(form);
            }
        }
    }
}
