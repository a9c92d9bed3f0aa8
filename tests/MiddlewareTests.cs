/*
 * Runs the middleware's entry point once, in-process, and drives its window with device and
 * session messages. Results are checked through the log file, the saved version XML and .args
 * files beside the two executables. A simulated drive is a temp folder holding the firmware info
 * file, and plugging it in means deleting and recreating that folder between a removal message and
 * an arrival message. Static fields initialize in order, so the start-up version file is read only
 * after the window exists. Dispose kills both executables after each test.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using static Configuation.AppEnvironment;

public class MiddlewareTests : IDisposable
{
    static readonly string Drive = Path.GetTempPath() + "ZenneVio/", Player = MainAppPath, Tool = UpdateToolPath;
    static readonly Form Window = Start();
    static readonly string StartVersion = File.ReadAllText(CurrentVersionInfoPath);

    static Form Start()
    {
        Set("USB_DRIVE", Drive);
        Set("USB_PRODUCT", DeviceDetectProduct);
        Set("USB_VENDOR", DeviceDetectVendor);
        if (Directory.Exists(CommonAppDataFolder)) Directory.Delete(CommonAppDataFolder, true);
        Insert("1.0");
        new Thread(() => typeof(Middleware.Middleware).Assembly.EntryPoint.Invoke(null, null)) { IsBackground = true }.Start();
        // Polls up to 300 times at 100 ms, about 30 seconds, for the first form. If no form
        // appears, indexing OpenForms throws and every test fails.
        for (int i = 0; i < 300 && Application.OpenForms.Count == 0; i++) Thread.Sleep(100);
        return Application.OpenForms[0];
    }

    static void Set(string name, string value) => Environment.SetEnvironmentVariable(name, value);

    static string Log() => File.ReadAllText(LogFolder + $"/Middleware_{DateTime.Now:yyyyMMdd}.log");

    static void Send(int msg, int wParam)
    {
        // SendMessage is non-public, so reflection finds it by its single by-ref Message
        // parameter. Window.Invoke runs it so the window handles the message on its own thread.
        MethodInfo send = typeof(Form).Assembly.GetType("System.Windows.Forms.XplatUI").GetMethod("SendMessage",
            BindingFlags.Static | BindingFlags.NonPublic, null, new[] { typeof(Message).MakeByRefType() }, null);
        Window.Invoke((Action)(() => send.Invoke(null, new object[] { Message.Create(Window.Handle, msg, (IntPtr)wParam, IntPtr.Zero) })));
    }

    static void Insert(string version)
    {
        Directory.CreateDirectory(Drive);
        // A null version leaves the drive folder without a firmware info file.
        if (version != null) File.WriteAllText(Drive + FirmInfoFileName, "Version=" + version);
    }

    static string Plug(string version)
    {
        Directory.Delete(Drive, true);
        Send(0x219, 0x8004);
        Insert(version);
        Send(0x219, 0x8000);
        return Started(Player);
    }

    static string Started(string app)
    {
        Thread.Sleep(1000);
        // The .args file is read and then deleted so the next check starts clean. Null means no
        // such file appeared within the one-second wait.
        string args = File.Exists(app + ".args") ? File.ReadAllText(app + ".args") : null;
        File.Delete(app + ".args");
        return args;
    }

    public void Dispose()
    {
        KillApplication(Player);
        KillApplication(Tool);
    }

    [Fact]
    public void StartLogsHidesAndSurvivesUnexpectedException()
    {
        Assert.Contains("Starting middleware application", Log());
        File.Move(Player, Tool + ".gone");
        Plug("1.1");
        File.Move(Tool + ".gone", Player);
        Assert.Contains("Critical: Unexpected application exception", Log());
        Window.Invoke((Action)Window.Show);
        Assert.False(Window.Visible);
    }

    [Fact]
    public void SecondStartRefuses()
    {
        // A second copy, run as a separate process, must exit within 30 seconds and log that it
        // refused to start.
        Assert.True(Process.Start("mono", "\"" + typeof(Middleware.Middleware).Assembly.Location + "\"").WaitForExit(30000));
        Assert.Contains("Another middleware is running", Log());
    }

    [Fact]
    public void AttachedPlayerVersionSavedAtStart()
    {
        Assert.Contains("<Version>1.0</Version>", StartVersion);
    }

    [Fact]
    public void PlugInUnlocksRestartsPlayerAndSavesVersion()
    {
        File.WriteAllText(CommonAppDataFolder + "/App.lock", "");
        Process running = Process.Start(Player, "old");
        Assert.Equal("", Plug("2.0"));
        Assert.True(running.HasExited);
        Assert.False(IsAppLocked());
        Assert.Contains("<Version>2.0</Version>", File.ReadAllText(CurrentVersionInfoPath));
        // With no firmware file, Plug still returns arguments, but the log records the version
        // error. A foreign vendor then matches no drive, and nothing starts.
        Assert.NotNull(Plug(null));
        Assert.Contains("Error: Update firmware Version Info Error", Log());
        Set("USB_VENDOR", "Other");
        Assert.Null(Plug("2.1"));
        Set("USB_VENDOR", DeviceDetectVendor);
    }

    [Fact]
    public void DisconnectedSessionStartsNothing()
    {
        Send(0x2B1, 4);
        Assert.Null(Plug("3.0"));
        Send(0x2B1, 3);
        Assert.NotNull(Plug("3.1"));
    }

    [Fact]
    public void LaunchRunsUpdateToolWhenAutoUpdateOn()
    {
        string info = File.ReadAllText(CurrentVersionInfoPath);
        // Replacing every "true" in the version XML with "false" turns AutoUpdate off, so the same
        // message starts no update tool until the original text is restored.
        File.WriteAllText(CurrentVersionInfoPath, info.Replace("true", "false"));
        Send(0x7fff + 100, 0);
        Assert.Null(Started(Tool));
        File.WriteAllText(CurrentVersionInfoPath, info);
        Send(0x7fff + 100, 0);
        Assert.Equal("HIDEN\n", Started(Tool));
    }
}
