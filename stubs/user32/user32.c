/* Stand-in for Windows' user32 (GetKeyState, GetKeyboardState, GetFocus) on the X display, for Mono on Linux. */
#include <X11/Xlib.h>
#include <X11/keysym.h>

static Display *dpy;

/* Left and right keysyms of Shift, Control and Alt, in the order of VK_LSHIFT (0xA0) to VK_RMENU (0xA5). */
static const KeySym modifiers[] = { XK_Shift_L, XK_Shift_R, XK_Control_L, XK_Control_R, XK_Alt_L, XK_Alt_R };

static Display *display(void)
{
	if (!dpy)
		dpy = XOpenDisplay(NULL);
	return dpy;
}

/* Fills ks with the keysyms of virtual-key code vk and returns how many there are. */
static int keysyms(int vk, KeySym *ks)
{
	if (vk >= 0x10 && vk <= 0x12)
	{
		ks[0] = modifiers[2 * (vk - 0x10)];
		ks[1] = modifiers[2 * (vk - 0x10) + 1];
		return 2;
	}
	if (vk >= 0xA0 && vk <= 0xA5)
		ks[0] = modifiers[vk - 0xA0];
	else if (vk >= 'A' && vk <= 'Z')
		ks[0] = XK_a + (vk - 'A');
	else if (vk >= '0' && vk <= '9')
		ks[0] = XK_0 + (vk - '0');
	else
		return 0;
	return 1;
}

/* Whether a key of vk is down in the keymap keys of XQueryKeymap. */
static int down(const char *keys, int vk)
{
	KeySym ks[2];
	int i, n = keysyms(vk, ks);

	for (i = 0; i < n; i++)
	{
		KeyCode kc = XKeysymToKeycode(display(), ks[i]);
		if (keys[kc >> 3] & (1 << (kc & 7)))
			return 1;
	}
	return 0;
}

short GetKeyState(int vk)
{
	char keys[32];

	XQueryKeymap(display(), keys);
	return down(keys, vk) ? (short)0x8000 : 0;
}

int GetKeyboardState(unsigned char *state)
{
	char keys[32];
	int vk;

	XQueryKeymap(display(), keys);
	for (vk = 0; vk < 256; vk++)
		state[vk] = down(keys, vk) ? 0x80 : 0;
	return 1;
}

void *GetFocus(void)
{
	Window focus;
	int revert;

	XGetInputFocus(display(), &focus, &revert);
	return (void *)focus;
}
