/* Stand-in for Windows' user32.dll under Mono on X11. Mono resolves DllImport("user32.dll") to
 * libuser32.so beside the exe; this library does the work of the calls that LexiBridge makes on the
 * X display: RegisterWindowMessage, PostMessage, RegisterHotKey, UnregisterHotKey and keybd_event.
 * A message is posted as the ClientMessage that Mono's X11 driver turns into a posted message. */
#include <X11/Xlib.h>
#include <X11/keysym.h>
#include <X11/extensions/XTest.h>
#include <pthread.h>
#include <poll.h>
#include <stdint.h>

#define WM_HOTKEY 0x0312
#define HWND_BROADCAST 0xffff
#define KEYEVENTF_KEYUP 2
#define MAX_HOTKEYS 16

typedef struct { intptr_t window; int id; unsigned int modifiers, vk; KeyCode code; } Hotkey;

/* One connection of its own, shared by the caller's thread and the key listener under the lock. */
static Display *display;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static Hotkey hotkeys[MAX_HOTKEYS];
static int hotkey_count, grab_refused;
static XErrorHandler previous_handler;

/* Windows virtual-key codes to X keysyms: letters, digits, F-keys and the modifiers. */
static KeySym keysym_of(unsigned int vk)
{
    if (vk >= 'A' && vk <= 'Z') return XK_a + (vk - 'A');
    if (vk >= '0' && vk <= '9') return XK_0 + (vk - '0');
    if (vk >= 0x70 && vk <= 0x87) return XK_F1 + (vk - 0x70);
    switch (vk) {
    case 0x10: return XK_Shift_L;
    case 0x11: return XK_Control_L;
    case 0x12: return XK_Alt_L;
    case 0x5B: return XK_Super_L;
    }
    return NoSymbol;
}

/* MOD_ALT 1, MOD_CONTROL 2, MOD_SHIFT 4 and MOD_WIN 8 as X modifier masks; MOD_NOREPEAT is dropped. */
static unsigned int x_modifiers(unsigned int modifiers)
{
    return (modifiers & 1 ? Mod1Mask : 0) | (modifiers & 2 ? ControlMask : 0)
        | (modifiers & 4 ? ShiftMask : 0) | (modifiers & 8 ? Mod4Mask : 0);
}

static void post(Window window, int message, intptr_t wparam, intptr_t lparam)
{
    XEvent event = { 0 };
    event.xclient.type = ClientMessage;
    event.xclient.window = window;
    event.xclient.message_type = XInternAtom(display, "_SWF_PostMessageAtom", False);
    event.xclient.format = 32;
    event.xclient.data.l[0] = window;
    event.xclient.data.l[1] = message;
    event.xclient.data.l[2] = wparam;
    event.xclient.data.l[3] = lparam;
    XSendEvent(display, window, False, NoEventMask, &event);
}

/* Each press of a grabbed key posts WM_HOTKEY to the window that registered it. */
static void *listen_for_hotkeys(void *unused)
{
    struct pollfd connection = { ConnectionNumber(display), POLLIN, 0 };
    for (;;) {
        poll(&connection, 1, 100);
        pthread_mutex_lock(&lock);
        while (XPending(display)) {
            XEvent event;
            XNextEvent(display, &event);
            if (event.type != KeyPress) continue;
            unsigned int state = event.xkey.state & (Mod1Mask | ControlMask | ShiftMask | Mod4Mask);
            for (int i = 0; i < hotkey_count; i++)
                if (hotkeys[i].code == event.xkey.keycode && x_modifiers(hotkeys[i].modifiers) == state) {
                    /* Ends the grab at once, so keys sent next reach the focused application. */
                    XUngrabKeyboard(display, CurrentTime);
                    post(hotkeys[i].window, WM_HOTKEY, hotkeys[i].id, (hotkeys[i].vk << 16) | (hotkeys[i].modifiers & 15));
                }
        }
        XFlush(display);
        pthread_mutex_unlock(&lock);
    }
    return NULL;
}

/* Called with the lock held; opens the connection and starts the listener the first time. */
static int connected(void)
{
    pthread_t listener;
    if (display) return 1;
    display = XOpenDisplay(NULL);
    if (!display) return 0;
    pthread_create(&listener, NULL, listen_for_hotkeys, NULL);
    pthread_detach(listener);
    return 1;
}

static int on_error(Display *from, XErrorEvent *error)
{
    if (from != display) return previous_handler ? previous_handler(from, error) : 0;
    if (error->error_code == BadAccess) grab_refused = 1;
    return 0;
}

/* The key with and without Caps Lock and Num Lock, so either lock leaves the hotkey working. */
static void grab(KeyCode code, unsigned int modifiers, int on)
{
    static const unsigned int locks[] = { 0, LockMask, Mod2Mask, LockMask | Mod2Mask };
    for (int i = 0; i < 4; i++)
        if (on) XGrabKey(display, code, modifiers | locks[i], DefaultRootWindow(display), False, GrabModeAsync, GrabModeAsync);
        else XUngrabKey(display, code, modifiers | locks[i], DefaultRootWindow(display));
}

/* The same name gives the same id, 0xC000 to 0xFFFF, in every process on the display. */
int RegisterWindowMessage(const uint16_t *name)
{
    char utf8[256];
    int length = 0;
    for (; *name && length < 252; name++) {
        if (*name < 0x80) utf8[length++] = (char)*name;
        else if (*name < 0x800) { utf8[length++] = 0xC0 | (*name >> 6); utf8[length++] = 0x80 | (*name & 0x3F); }
        else { utf8[length++] = 0xE0 | (*name >> 12); utf8[length++] = 0x80 | ((*name >> 6) & 0x3F); utf8[length++] = 0x80 | (*name & 0x3F); }
    }
    utf8[length] = 0;
    pthread_mutex_lock(&lock);
    int id = connected() ? 0xC000 | (int)(XInternAtom(display, utf8, False) & 0x3FFF) : 0;
    pthread_mutex_unlock(&lock);
    return id;
}

/* To one window, or with HWND_BROADCAST to every top-level window: Mono's handle for one is the X
 * window just inside the top-level X window. */
int PostMessage(intptr_t window, int message, intptr_t wparam, intptr_t lparam)
{
    Window root, parent, *children, *inner;
    unsigned int count, inner_count;
    pthread_mutex_lock(&lock);
    int ok = connected();
    if (ok && window != HWND_BROADCAST) post((Window)window, message, wparam, lparam);
    else if (ok && XQueryTree(display, DefaultRootWindow(display), &root, &parent, &children, &count)) {
        for (unsigned int i = 0; i < count; i++) {
            if (!XQueryTree(display, children[i], &root, &parent, &inner, &inner_count)) continue;
            for (unsigned int j = 0; j < inner_count; j++) post(inner[j], message, wparam, lparam);
            if (inner) XFree(inner);
        }
        if (children) XFree(children);
    }
    if (ok) XFlush(display);
    pthread_mutex_unlock(&lock);
    return ok;
}

/* False when another registration here, or another X client, already holds the key. */
int RegisterHotKey(intptr_t window, int id, unsigned int modifiers, unsigned int vk)
{
    pthread_mutex_lock(&lock);
    KeyCode code = connected() ? XKeysymToKeycode(display, keysym_of(vk)) : 0;
    int ok = code != 0 && hotkey_count < MAX_HOTKEYS;
    for (int i = 0; ok && i < hotkey_count; i++)
        ok = !(hotkeys[i].code == code && x_modifiers(hotkeys[i].modifiers) == x_modifiers(modifiers));
    if (ok) {
        grab_refused = 0;
        previous_handler = XSetErrorHandler(on_error);
        grab(code, x_modifiers(modifiers), 1);
        XSync(display, False);
        XSetErrorHandler(previous_handler);
        if (grab_refused) {
            grab(code, x_modifiers(modifiers), 0);
            XSync(display, False);
            ok = 0;
        } else {
            Hotkey added = { window, id, modifiers, vk, code };
            hotkeys[hotkey_count++] = added;
        }
    }
    pthread_mutex_unlock(&lock);
    return ok;
}

int UnregisterHotKey(intptr_t window, int id)
{
    int found = 0;
    pthread_mutex_lock(&lock);
    for (int i = 0; i < hotkey_count; i++)
        if (hotkeys[i].window == window && hotkeys[i].id == id) {
            grab(hotkeys[i].code, x_modifiers(hotkeys[i].modifiers), 0);
            XFlush(display);
            hotkeys[i--] = hotkeys[--hotkey_count];
            found = 1;
        }
    pthread_mutex_unlock(&lock);
    return found;
}

/* The key press or release through XTest. */
void keybd_event(unsigned char vk, unsigned char scan, unsigned int flags, uintptr_t extra)
{
    pthread_mutex_lock(&lock);
    KeyCode code = connected() ? XKeysymToKeycode(display, keysym_of(vk)) : 0;
    if (code) {
        XTestFakeKeyEvent(display, code, !(flags & KEYEVENTF_KEYUP), CurrentTime);
        XFlush(display);
    }
    pthread_mutex_unlock(&lock);
}
