/* Stand-in for Windows' user32.dll under Mono on X11: the window calls the suite imports
 * (RegisterWindowMessage, FindWindow, SendMessage/PostMessage, SetForegroundWindow, ShowWindowAsync,
 * IsIconic, GetForegroundWindow, GetLastInputInfo), answered through Mono's X11 WinForms driver.
 * A handle is the window Control.Handle returns: the only child of the form's outer X window. */
#include <X11/Xlib.h>
#include <X11/Xatom.h>
#include <X11/Xutil.h>
#include <X11/extensions/scrnsaver.h>
#include <string.h>
#include <time.h>

typedef int (*ErrFn)(Display *, XErrorEvent *);
static int ignore_err(Display *d, XErrorEvent *e) { (void)d; (void)e; return 0; }

/* Own connection per call; X errors (a stale handle) are ignored instead of ending the process,
 * and Mono's handler is put back afterwards. One connection stays open for the life of the
 * process, so that a server which resets when its last client leaves keeps registered atoms. */
static Display *keep;
static Display *xopen(ErrFn *old) { Display *d = XOpenDisplay(NULL); if (d) *old = XSetErrorHandler(ignore_err); if (!keep) keep = XOpenDisplay(NULL); return d; }
static void xclose(Display *d, ErrFn old) { XSync(d, False); XSetErrorHandler(old); XCloseDisplay(d); }

static Window first_child(Display *d, Window w, Window *parent)
{
    Window root, par = None, *kids = NULL, r = None; unsigned int n = 0;
    if (XQueryTree(d, w, &root, &par, &kids, &n) && n > 0) r = kids[0];
    if (kids) XFree(kids);
    if (parent) *parent = par;
    return r;
}

static int has_title(Display *d, Window w, const char *title)
{
    Atom t; int f, hit = 0; unsigned long n, left; unsigned char *p = NULL; XTextProperty tp;
    if (XGetWindowProperty(d, w, XInternAtom(d, "_NET_WM_NAME", False), 0, 4096, False,
            XInternAtom(d, "UTF8_STRING", False), &t, &f, &n, &left, &p) == Success && p) {
        hit = f == 8 && strlen(title) == n && !memcmp(p, title, n);
        XFree(p);
        if (hit) return 1;
    }
    if (XGetWMName(d, w, &tp) && tp.value) {
        hit = tp.format == 8 && strlen(title) == tp.nitems && !memcmp(tp.value, title, tp.nitems);
        XFree(tp.value);
    }
    return hit;
}

static long wm_state(Display *d, Window w)
{
    Atom a = XInternAtom(d, "WM_STATE", False), t; int f; unsigned long n, left; unsigned char *p = NULL; long s = -1;
    if (XGetWindowProperty(d, w, a, 0, 2, False, a, &t, &f, &n, &left, &p) == Success && p) {
        if (n > 0) s = ((long *)p)[0];
        XFree(p);
    }
    return s;
}

/* The outer window of a handle: its parent, unless the handle is itself a top-level window. */
static Window outer(Display *d, Window h)
{
    Window par = None;
    first_child(d, h, &par);
    return par == None || par == DefaultRootWindow(d) ? h : par;
}

unsigned int RegisterWindowMessage(const char *name)
{
    ErrFn old; Display *d; unsigned int id = 0;
    if (!name || !*name || !(d = xopen(&old))) return 0;
    id = 0xC000 + (XInternAtom(d, name, False) & 0x3FFF);
    xclose(d, old);
    return id;
}

unsigned int FindWindow(const char *cls, const char *title)
{
    ErrFn old; Display *d; Window root, par, *top = NULL, *sub, found = None; unsigned int n = 0, m, i, j;
    (void)cls;
    if (!title || !(d = xopen(&old))) return 0;
    /* unmapped forms are children of the root; under a window manager they sit one level down */
    if (XQueryTree(d, DefaultRootWindow(d), &root, &par, &top, &n)) {
        for (i = 0; i < n && !found; i++) {
            if (has_title(d, top[i], title)) { found = top[i]; break; }
            sub = NULL; m = 0;
            if (XQueryTree(d, top[i], &root, &par, &sub, &m))
                for (j = 0; j < m && !found; j++) if (has_title(d, sub[j], title)) found = sub[j];
            if (sub) XFree(sub);
        }
    }
    if (top) XFree(top);
    if (found) { Window c = first_child(d, found, NULL); if (c) found = c; }
    xclose(d, old);
    return (unsigned int)found;
}

/* Mono's X11 driver hands a ClientMessage of _SWF_PostMessageAtom to the window's WndProc. */
int PostMessage(unsigned int h, unsigned int msg, int wParam, int lParam)
{
    ErrFn old; Display *d; XEvent e; Status ok;
    if (!h || !(d = xopen(&old))) return 0;
    memset(&e, 0, sizeof e);
    e.xclient.type = ClientMessage;
    e.xclient.display = d;
    e.xclient.window = h;
    e.xclient.message_type = XInternAtom(d, "_SWF_PostMessageAtom", False);
    e.xclient.format = 32;
    e.xclient.data.l[0] = h;
    e.xclient.data.l[1] = msg;
    e.xclient.data.l[2] = wParam;
    e.xclient.data.l[3] = lParam;
    ok = XSendEvent(d, h, False, NoEventMask, &e);
    xclose(d, old);
    return ok != 0;
}

/* Another process's window procedure cannot be called synchronously here: the message is posted. */
int SendMessage(unsigned int h, unsigned int msg, int wParam, int lParam)
{
    PostMessage(h, msg, wParam, lParam);
    return 0;
}

int SetForegroundWindow(unsigned int h)
{
    ErrFn old; Display *d; XEvent e; XWindowAttributes wa; Window w; int ok;
    if (!h || !(d = xopen(&old))) return 0;
    w = outer(d, h);
    ok = XGetWindowAttributes(d, w, &wa);
    if (ok) {
        XRaiseWindow(d, w);
        memset(&e, 0, sizeof e);
        e.xclient.type = ClientMessage;
        e.xclient.window = w;
        e.xclient.message_type = XInternAtom(d, "_NET_ACTIVE_WINDOW", False);
        e.xclient.format = 32;
        e.xclient.data.l[0] = 1;
        e.xclient.data.l[1] = CurrentTime;
        XSendEvent(d, DefaultRootWindow(d), False, SubstructureRedirectMask | SubstructureNotifyMask, &e);
        if (wa.map_state == IsViewable) XSetInputFocus(d, h, RevertToParent, CurrentTime);
    }
    xclose(d, old);
    return ok != 0;
}

int ShowWindowAsync(unsigned int h, int cmd)
{
    ErrFn old; Display *d; XWindowAttributes wa; Window w; int was = 0;
    if (!h || !(d = xopen(&old))) return 0;
    w = outer(d, h);
    if (XGetWindowAttributes(d, w, &wa)) {
        was = wa.map_state != IsUnmapped || wm_state(d, w) == IconicState;
        if (cmd == 0) XUnmapWindow(d, w);                                              /* SW_HIDE */
        else if (cmd == 2 || cmd == 6 || cmd == 7 || cmd == 11) XIconifyWindow(d, w, DefaultScreen(d)); /* minimize */
        else XMapRaised(d, w);
    }
    xclose(d, old);
    return was;   /* nonzero if it was visible (or minimized) before */
}

int IsIconic(unsigned int h)
{
    ErrFn old; Display *d; int r;
    if (!h || !(d = xopen(&old))) return 0;
    r = wm_state(d, outer(d, h)) == IconicState;
    xclose(d, old);
    return r;
}

unsigned long GetForegroundWindow(void)
{
    ErrFn old; Display *d; Window w = None, root, c; Atom t; int f, rev; unsigned long n, left; unsigned char *p = NULL;
    if (!(d = xopen(&old))) return 0;
    root = DefaultRootWindow(d);
    if (XGetWindowProperty(d, root, XInternAtom(d, "_NET_ACTIVE_WINDOW", False), 0, 1, False, XA_WINDOW,
            &t, &f, &n, &left, &p) == Success && p) {
        if (n) w = ((Window *)p)[0];
        XFree(p);
    }
    if (w == None) XGetInputFocus(d, &w, &rev);
    if (w == PointerRoot || w == root) w = None;
    if (w != None) {
        Window par = None;
        /* climb to the form's outer window: the one a window manager marked (WM_STATE) or a child of the root */
        while (wm_state(d, w) < 0 && (first_child(d, w, &par), par != None && par != root)) w = par;
        if (par == None && wm_state(d, w) < 0) w = None;
        else if ((c = first_child(d, w, NULL))) w = c;
    }
    xclose(d, old);
    return w;
}

/* LASTINPUTINFO { cbSize; dwTime }: dwTime on the clock of Mono's Environment.TickCount
 * (CLOCK_MONOTONIC_COARSE in milliseconds). */
typedef struct { unsigned int cbSize; unsigned int dwTime; } LASTINPUTINFO;

static unsigned int last_input;

int GetLastInputInfo(LASTINPUTINFO *lii)
{
    ErrFn old; Display *d; XScreenSaverInfo *si; int ev, er, ok = 0; struct timespec ts; unsigned int t;
    if (!lii || lii->cbSize != sizeof *lii || !(d = xopen(&old))) return 0;
    if (XScreenSaverQueryExtension(d, &ev, &er) && (si = XScreenSaverAllocInfo())) {
        if (XScreenSaverQueryInfo(d, DefaultRootWindow(d), si) && !clock_gettime(CLOCK_MONOTONIC_COARSE, &ts)) {
            t = (unsigned int)((long long)ts.tv_sec * 1000 + ts.tv_nsec / 1000000 - (long long)si->idle);
            /* the two clocks disagree by a few ms from call to call: within 100 ms it is the same input */
            if (t - last_input > 100 && last_input - t > 100) last_input = t;
            lii->dwTime = last_input;
            ok = 1;
        }
        XFree(si);
    }
    xclose(d, old);
    return ok;
}
