// Stands in for ScriptHookV and the game, which need Windows: not the real hook, only a window, a
// frame every 40 ms, key events and the hook's calls that the plug-in makes, so that it can run.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;

public static class ScriptHookV
{
    public delegate void KeyboardHandler(uint key, ushort repeats, byte scanCode, bool isExtended, bool isWithAlt, bool wasDownBefore, bool isUpNow);

    private static Action scriptMain;
    private static KeyboardHandler keyboardHandlers;
    private static readonly SemaphoreSlim resumed = new SemaphoreSlim(0);
    private static readonly SemaphoreSlim waiting = new SemaphoreSlim(0);

    [STAThread]
    public static void Main()
    {
        Form game = new Form { Text = "Game", KeyPreview = true };
        game.KeyDown += (sender, e) => KeyEvent((uint)e.KeyCode, e.Alt, false);
        game.KeyUp += (sender, e) => KeyEvent((uint)e.KeyCode, e.Alt, true);
        LoadPlugins(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
        new System.Windows.Forms.Timer { Interval = 40, Enabled = true }.Tick += (sender, e) => Frame();
        Application.Run(game);
    }

    /// <summary>
    /// Loads each plug-in of the folder and runs its module initializer, as loading a DLL runs DllMain.
    /// </summary>
    public static void LoadPlugins(string folder)
    {
        foreach (string file in Directory.GetFiles(folder, "*.asi"))
        {
            RuntimeHelpers.RunModuleConstructor(Assembly.LoadFrom(file).ManifestModule.ModuleHandle);
        }
    }

    /// <summary>
    /// Lets the script main run until its next scriptWait.
    /// </summary>
    public static void Frame()
    {
        if (scriptMain != null)
        {
            resumed.Release();
            waiting.Wait();
        }
    }

    public static void KeyEvent(uint key, bool isWithAlt, bool isUpNow)
    {
        keyboardHandlers?.Invoke(key, 1, 0, false, isWithAlt, isUpNow, isUpNow);
    }

    /// <summary>
    /// Starts the script main on a thread of its own, where it waits for the first frame.
    /// </summary>
    public static void scriptRegister(Module module, Action main)
    {
        scriptMain = main;
        new Thread(() => { resumed.Wait(); main(); }) { IsBackground = true }.Start();
    }

    public static void scriptWait(uint time)
    {
        waiting.Release();
        resumed.Wait();
    }

    public static void keyboardHandlerRegister(KeyboardHandler handler)
    {
        keyboardHandlers += handler;
    }
}
