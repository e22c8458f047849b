/* Stand-in for Windows' User32.dll: GetAsyncKeyState answers the key states that the host sets. */
static unsigned char down[256], pressed[256];

/* Host side: a key goes down or up; going down counts as a press until the next query. */
void SetKeyState(int vKey, int isDown)
{
    if (isDown && !down[vKey & 255])
        pressed[vKey & 255] = 1;
    down[vKey & 255] = isDown != 0;
}

/* High bit while the key is down, low bit for a press since the last query. */
short GetAsyncKeyState(int vKey)
{
    short state = (short)((down[vKey & 255] ? 0x8000 : 0) | pressed[vKey & 255]);
    pressed[vKey & 255] = 0;
    return state;
}
