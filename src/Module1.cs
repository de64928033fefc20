/*
 * Bridges the hook's native callbacks to managed runtimes stored beside this assembly. On module
 * load it registers a script entry and a keyboard handler with the hook. The script entry loads
 * each matching file that loads, stores its Init, Tick and KeyboardMessage methods in the shared
 * lists of LoaderData, and calls each Init. It then calls each Tick in an endless loop. Key events
 * are translated and passed to each stored KeyboardMessage method.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;

internal class Module1
{
    [DllImport("kernel32", EntryPoint = "DeleteFile", CharSet = CharSet.Unicode)]
    public static extern int DeleteFile(string name);

    internal static void ManagedInit()
    {
        Type type;
        IEnumerator<string> enumerator;
        string current = null;
        string folder;
        Assembly assembly = null;
        // Clearing first means a second call rebuilds the lists instead of registering each
        // runtime twice.
        LoaderData.InitMethods.Clear();
        LoaderData.TickMethods.Clear();
        LoaderData.KeyboardMethods.Clear();
        folder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        // Searches only this assembly's folder, matching any suffix after the prefix, such as
        // ScriptHookVDotNet3.dll.
        enumerator = Directory.EnumerateFiles(folder, "ScriptHookVDotNet*.dll").GetEnumerator();
        try
        {
            while (enumerator.MoveNext())
            {
                current = enumerator.Current;
                try
                {
                    // Deletes the Zone.Identifier stream, which marks a file as downloaded and can
                    // make LoadFrom refuse it; the result is ignored, so a missing stream is
                    // harmless.
                    Module1.DeleteFile(string.Concat(current, ":Zone.Identifier"));
                    assembly = Assembly.LoadFrom(current);
                }
                catch (Exception exception)
                {
                    // A failed load is reported and skipped, so one bad file does not stop the
                    // others.
                    MessageBox.Show(string.Concat("FATAL: Unable to load '", current, "' due to the following exception:\n\n", exception.ToString()), "Community Script Hook V .NET");
                    continue;
                }
                type = assembly.GetType("ScriptHookVDotNet");
                // A static class compiles as abstract, so only static ScriptHookVDotNet types
                // pass; assemblies without one are skipped silently.
                if (type == null || !type.IsAbstract)
                {
                    continue;
                }
                // The three lists are appended together, so index i in each refers to the same
                // runtime.
                LoaderData.InitMethods.Add(type.GetMethod("Init", BindingFlags.Static | BindingFlags.Public));
                LoaderData.TickMethods.Add(type.GetMethod("Tick", BindingFlags.Static | BindingFlags.Public));
                LoaderData.KeyboardMethods.Add(type.GetMethod("KeyboardMessage", BindingFlags.Static | BindingFlags.Public));
            }
        }
        finally
        {
            if (enumerator != null)
            {
                enumerator.Dispose();
            }
        }
        IEnumerator<MethodInfo> initEnumerator = LoaderData.InitMethods.GetEnumerator();
        if (initEnumerator.MoveNext())
        {
            do
            {
                initEnumerator.Current.Invoke(null, null);
            }
            while (initEnumerator.MoveNext());
        }
    }

    internal static void ManagedTick()
    {
        IEnumerator<MethodInfo> enumerator = LoaderData.TickMethods.GetEnumerator();
        if (enumerator.MoveNext())
        {
            do
            {
                enumerator.Current.Invoke(null, null);
            }
            while (enumerator.MoveNext());
        }
    }

    internal static void ManagedKeyboardMessage(uint key, [MarshalAs(UnmanagedType.U1)] bool status, [MarshalAs(UnmanagedType.U1)] bool statusCtrl, [MarshalAs(UnmanagedType.U1)] bool statusShift, [MarshalAs(UnmanagedType.U1)] bool statusAlt)
    {
        // Boxed once and shared by every call; the uint is cast to Keys, whose values equal
        // Windows virtual-key codes.
        object[] arguments = new object[] { (Keys)key, status, statusCtrl, statusShift, statusAlt };
        IEnumerator<MethodInfo> enumerator = LoaderData.KeyboardMethods.GetEnumerator();
        if (enumerator.MoveNext())
        {
            do
            {
                enumerator.Current.Invoke(null, arguments);
            }
            while (enumerator.MoveNext());
        }
    }

    /// <summary>
    /// Runs when the hook loads the plug-in, as DllMain does.
    /// </summary>
    [ModuleInitializer]
    internal static void DllMain()
    {
        ScriptHookV.scriptRegister(typeof(Module1).Module, Module1.ScriptMain);
        ScriptHookV.keyboardHandlerRegister(Module1.KeyboardHandler);
    }

    /// <summary>
    /// Run once by ScriptHookV; never returns.
    /// </summary>
    internal static void ScriptMain()
    {
        Module1.ManagedInit();
        while (true)
        {
            Module1.ManagedTick();
            // Hands control back to the hook with a zero wait before the next Tick.
            ScriptHookV.scriptWait(0);
        }
    }

    /// <summary>
    /// Gets each key event; the hook passes no Ctrl or Shift state.
    /// </summary>
    internal static void KeyboardHandler(uint key, ushort repeats, byte scanCode, bool isExtended, bool isWithAlt, bool wasDownBefore, bool isUpNow)
    {
        Keys modifiers = Control.ModifierKeys;
        // Ctrl and Shift are read from the current modifier state; status is true while the key is
        // down, since isUpNow is false then.
        Module1.ManagedKeyboardMessage(key, !isUpNow, (modifiers & Keys.Control) != 0, (modifiers & Keys.Shift) != 0, isWithAlt);
    }
}
