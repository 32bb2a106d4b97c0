using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using ScreenRecorder.Core.Native;

namespace ScreenRecorder.App.Services;

/// <summary>Глобальные (системные) сочетания клавиш, привязанные к окну.</summary>
public sealed class HotkeyManager : IDisposable
{
    private readonly IntPtr _handle;
    private readonly HwndSource _source;
    private readonly Dictionary<int, Action> _actions = new();

    public HotkeyManager(Window window)
    {
        _handle = new WindowInteropHelper(window).EnsureHandle();
        _source = HwndSource.FromHwnd(_handle);
        _source.AddHook(WndProc);
    }

    /// <summary>false, если сочетание уже занято другой программой.</summary>
    public bool Register(ModifierKeys modifiers, Key key, Action action)
    {
        int id = _actions.Count + 1;
        // Флаги ModifierKeys совпадают с MOD_ALT, MOD_CONTROL, MOD_SHIFT, MOD_WIN.
        if (!NativeMethods.RegisterHotKey(_handle, id, (uint)modifiers, (uint)KeyInterop.VirtualKeyFromKey(key)))
            return false;

        _actions[id] = action;
        return true;
    }

    public void Dispose()
    {
        foreach (int id in _actions.Keys) NativeMethods.UnregisterHotKey(_handle, id);
        _actions.Clear();
        _source.RemoveHook(WndProc);
    }

    private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
        if (msg == NativeMethods.WM_HOTKEY && _actions.TryGetValue(wParam.ToInt32(), out Action? action))
        {
            action();
            handled = true;
        }
        return IntPtr.Zero;
    }
}
