/*
 * Installs a process-wide low-level keyboard hook that watches for one key together with an exact
 * Ctrl/Alt/Shift combination. When that combination is pressed, it queues the callback on the WPF
 * dispatcher and consumes both the press and the matching release. Nothing is detected until
 * Register runs. Register calls Unregister first, so calling it again replaces both the hook and
 * the binding. Every keystroke it does not consume is forwarded through CallNextHookEx, and
 * Dispose simply unregisters.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace GalriVo.App.Overlay;

/// <summary>
/// Listens for one globally-configured hotkey and toggles the overlay. The registered hotkey is
/// arbitrary (see <see cref="Hotkeys"/>), so this uses a low-level keyboard hook rather than the
/// fixed VK/modifier set RegisterHotKey accepts; the callback is marshalled onto the UI thread.
/// </summary>
public sealed class GlobalHotkeyManager : IDisposable
{
    private const int WH_KEYBOARD_LL = 13;
    private const int WM_KEYDOWN = 0x0100;
    private const int WM_KEYUP = 0x0101;
    private const int WM_SYSKEYDOWN = 0x0104;
    private const int WM_SYSKEYUP = 0x0105;

    private const int VK_SHIFT = 0x10;
    private const int VK_CONTROL = 0x11;
    private const int VK_MENU = 0x12;

    private readonly Action _callback;
    private readonly int _hotkeyId;
    /// <summary>
    /// Holds the delegate handed to SetWindowsHookEx, so the garbage collector cannot reclaim it
    /// while native code still calls it.
    /// </summary>
    private LowLevelKeyboardProc? _proc;
    private nint _hookHandle;
    private HotkeyBinding? _binding;
    /// <summary>
    /// Set on the matched press and cleared on the key's release. While the key is held, it blocks
    /// auto-repeat key-downs from firing the callback again, and it tells the key-up branch whether
    /// to swallow the release.
    /// </summary>
    private bool _keyIsDown;

    /// <summary>
    /// Mirrors the native hook structure field for field; only VkCode is read.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct KBDLLHOOKSTRUCT
    {
        public uint VkCode;
        public uint ScanCode;
        public uint Flags;
        public uint Time;
        public nint ExtraInfo;
    }

    private delegate nint LowLevelKeyboardProc(int nCode, nint wParam, nint lParam);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern nint SetWindowsHookEx(int idHook, LowLevelKeyboardProc lpfn, nint hMod, uint dwThreadId);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool UnhookWindowsHookEx(nint hhk);

    [DllImport("user32.dll")]
    private static extern nint CallNextHookEx(nint hhk, int nCode, nint wParam, nint lParam);

    [DllImport("user32.dll")]
    private static extern short GetAsyncKeyState(int vKey);

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
    private static extern nint GetModuleHandle(string lpModuleName);

    public GlobalHotkeyManager(Action callback, int hotkeyId = 1)
    {
        _callback = callback;
        _hotkeyId = hotkeyId;
    }

    public bool Register(HotkeyBinding binding)
    {
        Unregister();
        _binding = binding;
        _proc = HookProc;
        using var module = Process.GetCurrentProcess().MainModule;
        // Thread id 0 makes the hook global across the desktop. A zero handle means installation
        // failed, and Register then returns false.
        _hookHandle = SetWindowsHookEx(WH_KEYBOARD_LL, _proc, GetModuleHandle(module?.ModuleName), 0);
        return _hookHandle != 0;
    }

    public void Unregister()
    {
        if (_hookHandle != 0)
        {
            // The unhook result is ignored; the handle is zeroed either way.
            UnhookWindowsHookEx(_hookHandle);
            _hookHandle = 0;
        }

        _proc = null;
        _binding = null;
        _keyIsDown = false;
    }

    private nint HookProc(int nCode, nint wParam, nint lParam)
    {
        // Negative codes must go straight to CallNextHookEx. With no binding, every key passes
        // through.
        if (nCode >= 0 && _binding is { } binding)
        {
            int message = wParam.ToInt32();
            var info = Marshal.PtrToStructure<KBDLLHOOKSTRUCT>(lParam);
            bool isDown = message == WM_KEYDOWN || message == WM_SYSKEYDOWN;
            bool isUp = message == WM_KEYUP || message == WM_SYSKEYUP;

            if (isDown)
            {
                // A press with the wrong modifiers, or an auto-repeat while _keyIsDown is set,
                // falls through to the next hook unchanged.
                if (info.VkCode == binding.VirtualKey && !_keyIsDown && ModifiersMatch(binding.Modifiers))
                {
                    _keyIsDown = true;
                    // InvokeAsync lets the hook return promptly. If there is no current
                    // Application, the callback is skipped.
                    System.Windows.Application.Current?.Dispatcher.InvokeAsync(_callback);
                    // A nonzero return stops the keystroke from reaching other applications.
                    return 1; // swallow
                }
            }
            else if (isUp && info.VkCode == binding.VirtualKey)
            {
                // The release clears state whatever the modifiers are, but it is swallowed only if
                // its press was. A release that follows an unmatched press therefore still reaches
                // the foreground app.
                bool wasDown = _keyIsDown;
                _keyIsDown = false;
                if (wasDown)
                {
                    return 1; // swallow the matching key-up too
                }
            }
        }

        return CallNextHookEx(_hookHandle, nCode, wParam, lParam);
    }

    private static bool ModifiersMatch(uint required)
    {
        // GetAsyncKeyState reads the physical keyboard, which stays current while another
        // application has the foreground; its high bit (0x8000) means "currently pressed".
        bool ctrlDown = (GetAsyncKeyState(VK_CONTROL) & 0x8000) != 0;
        bool altDown = (GetAsyncKeyState(VK_MENU) & 0x8000) != 0;
        bool shiftDown = (GetAsyncKeyState(VK_SHIFT) & 0x8000) != 0;

        // Uses the bits Alt 0x0001, Ctrl 0x0002 and Shift 0x0004. For example, required 0x0006
        // means Ctrl+Shift.
        bool ctrlRequired = (required & 0x0002) != 0;
        bool altRequired = (required & 0x0001) != 0;
        bool shiftRequired = (required & 0x0004) != 0;

        // Requires an exact match: with 0x0006 required, Ctrl+Shift+Alt fails because Alt must be
        // up, and so does Ctrl alone.
        return ctrlDown == ctrlRequired && altDown == altRequired && shiftDown == shiftRequired;
    }

    public void Dispose() => Unregister();
}
