/* Stand-in for the two user32.dll functions the add-in imports, and the keyboard the host's picks listen to.
 * SendMessageA: there is no host window procedure to receive the message, so it is answered with 0.
 * keybd_event: a press of Escape (VK_ESCAPE, not a key-up) is remembered until TakeEscape collects it;
 * the host stand-in's waiting pick calls TakeEscape and cancels when it returns 1. */
static volatile int escape_pending;

int SendMessageA(void *hwnd, int msg, void *wparam, void *lparam)
{
    return 0;
}

void keybd_event(unsigned char vk, unsigned char scan, int flags, int extra)
{
    if (vk == 0x1B && !(flags & 2))
        escape_pending = 1;
}

int TakeEscape(void)
{
    int pending = escape_pending;
    escape_pending = 0;
    return pending;
}
