using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

/// <summary>
/// The library that the plug-in finds beside it in the tests' folder; it records its calls.
/// </summary>
public static class ScriptHookVDotNet
{
    /// <summary>
    /// Static, so calls pile up across every test in this process.
    /// </summary>
    public static readonly List<string> Calls = new List<string>();

    public static void Init()
    {
        Calls.Add("Init");
    }

    public static void Tick()
    {
        Calls.Add("Tick");
    }

    public static void KeyboardMessage(Keys key, bool status, bool statusCtrl, bool statusShift, bool statusAlt)
    {
        Calls.Add(string.Join(" ", key, status, statusCtrl, statusShift, statusAlt));
    }
}

public class ModuleTests
{
    [Fact]
    public async Task HookRunsTheLibrariesBesideThePlugin()
    {
        string folder = Path.GetDirectoryName(typeof(ScriptHookVDotNet).Assembly.Location);
        string mark = Path.Combine(folder, "ScriptHookVDotNet.Tests.dll:Zone.Identifier");
        string broken = Path.Combine(folder, "ScriptHookVDotNetBroken.dll");
        File.WriteAllText(mark, "[ZoneTransfer]");
        File.WriteAllText(broken, "not an assembly");
        // Started before loading, so a box shown while the hook runs gets closed instead of
        // blocking the test.
        Task<string> messageBox = Task.Run(() => CloseMessageBox());

        ScriptHookV.LoadPlugins(folder);
        ScriptHookV.Frame();
        File.Delete(broken);
        ScriptHookV.Frame();
        ScriptHookV.KeyEvent((uint)Keys.F5, true, false);
        ScriptHookV.KeyEvent((uint)Keys.F5, false, true);

        // A key-down with Alt held records status True and Alt True; the key-up records False for
        // both.
        Assert.Equal(new[] { "Init", "Tick", "Tick", "F5 True False False True", "F5 False False False False" }, ScriptHookVDotNet.Calls);
        Assert.False(File.Exists(mark));
        Assert.Equal("Community Script Hook V .NET", await messageBox);
    }

    /// <summary>
    /// Waits up to 10 s for a message box and closes it, as a user would; returns its caption.
    /// </summary>
    private static string CloseMessageBox()
    {
        // If no form opens within 10 s, the next line throws and the awaited task fails.
        SpinWait.SpinUntil(() => Application.OpenForms.Count > 0, 10000);
        Form box = Application.OpenForms[0];
        box.Invoke(new MethodInvoker(box.Close));
        return box.Text;
    }
}
