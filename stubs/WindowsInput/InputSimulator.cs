// Stand-in for the WindowsInput key-stroke simulator: only the members this project calls. A modified key stroke is
// sent to the focused window through the Windows keybd_event call (modifier down, key down, key up, modifier up).
using System;
using System.Runtime.InteropServices;
using WindowsInput.Native;

namespace WindowsInput
{
    public interface IKeyboardSimulator
    {
        IKeyboardSimulator ModifiedKeyStroke(VirtualKeyCode modifierKeyCode, VirtualKeyCode keyCode);
    }

    public class InputSimulator
    {
        public IKeyboardSimulator Keyboard { get; } = new KeyboardSimulator();
    }

    internal sealed class KeyboardSimulator : IKeyboardSimulator
    {
        private const uint KeyEventKeyUp = 0x0002;

        [DllImport("user32.dll")]
        private static extern void keybd_event(byte virtualKey, byte scanCode, uint flags, UIntPtr extraInfo);

        public IKeyboardSimulator ModifiedKeyStroke(VirtualKeyCode modifierKeyCode, VirtualKeyCode keyCode)
        {
            keybd_event((byte)modifierKeyCode, 0, 0, UIntPtr.Zero);
            keybd_event((byte)keyCode, 0, 0, UIntPtr.Zero);
            keybd_event((byte)keyCode, 0, KeyEventKeyUp, UIntPtr.Zero);
            keybd_event((byte)modifierKeyCode, 0, KeyEventKeyUp, UIntPtr.Zero);
            return this;
        }
    }
}

namespace WindowsInput.Native
{
    public enum VirtualKeyCode : ushort
    {
        MENU = 0x12,
        SPACE = 0x20
    }
}
