/*
 * Polls three Windows media keys through GetAsyncKeyState and reports one of them. It checks Next,
 * then Previous, then Play/Pause, so when several match, only the first in that order is returned.
 */
using System;
using System.Runtime.InteropServices;

public static class MediaKeys
{
    [DllImport("User32.dll")]
    public static extern short GetAsyncKeyState(int vKey);

    private static readonly int VK_MEDIA_NEXT_TRACK = 0xB0;
    private static readonly int VK_MEDIA_PREV_TRACK = 0xB1;
    private static readonly int VK_MEDIA_PLAY_PAUSE = 0xB3;

    public enum ButtonType
    {
        None,
        Previous,
        Next,
        Pause
    }

    public static ButtonType GetPressedButton()
    {
        // GetBytes puts the low byte first on little-endian machines, and this test matches only
        // when that byte equals exactly 1.
        if (BitConverter.GetBytes(GetAsyncKeyState(VK_MEDIA_NEXT_TRACK))[0] == 0x01)
        {
            return ButtonType.Next;
        }

        if (BitConverter.GetBytes(GetAsyncKeyState(VK_MEDIA_PREV_TRACK))[0] == 0x01)
        {
            return ButtonType.Previous;
        }

        if (BitConverter.GetBytes(GetAsyncKeyState(VK_MEDIA_PLAY_PAUSE))[0] == 0x01)
        {
            return ButtonType.Pause;
        }

        return ButtonType.None;
    }
}
