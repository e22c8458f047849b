// Stand-in for Windows' User32, host side: sets the key states that user32.c's GetAsyncKeyState reads.
using System.Runtime.InteropServices;

public static class User32
{
    [DllImport("User32.dll")]
    public static extern void SetKeyState(int vKey, bool isDown);
}
