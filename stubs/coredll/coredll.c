/* Stand-in for coredll.dll, Windows CE's system library, as P/Invoked by TSound, NotifyIcon and outscreen.
   Built into bin/libcoredll.so (see TVControl.csproj); PlaySoundW answers whether the sound file exists, the rest answer success and harmless handles. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

/* Mono marshals a string with the default charset (TSound's DllImport names none) as a UTF-8 char*,
   CharSet.Unicode as UTF-16LE. Tell them apart by the second byte: a UTF-16LE string whose first
   character is ASCII (a path: '/', '\\', a drive letter) has 0 there; a UTF-8 path of two or more bytes has not. */
static int looks_utf16(const unsigned char *p)
{
    return p[0] != 0 && p[0] < 0x80 && p[1] == 0;
}

static char *utf16_to_utf8(const uint16_t *w)
{
    size_t n = 0;
    while (w[n]) n++;
    char *out = malloc(n * 4 + 1), *o = out;
    if (!out) return NULL;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = w[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && w[i + 1] >= 0xDC00 && w[i + 1] < 0xE000) {
            c = 0x10000 + ((c - 0xD800) << 10) + (w[i + 1] - 0xDC00);
            i++;
        }
        if (c < 0x80) *o++ = (char)c;
        else if (c < 0x800) { *o++ = 0xC0 | (c >> 6); *o++ = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { *o++ = 0xE0 | (c >> 12); *o++ = 0x80 | ((c >> 6) & 0x3F); *o++ = 0x80 | (c & 0x3F); }
        else { *o++ = 0xF0 | (c >> 18); *o++ = 0x80 | ((c >> 12) & 0x3F); *o++ = 0x80 | ((c >> 6) & 0x3F); *o++ = 0x80 | (c & 0x3F); }
    }
    *o = 0;
    return out;
}

/* No sound is played: 1 if the named file exists ('\\' read as '/'), else 0 (TSound then prints its message). */
int PlaySoundW(const void *name, void *hmod, unsigned flags)
{
    (void)hmod; (void)flags;
    if (!name) return 0;
    const unsigned char *p = name;
    char *path = looks_utf16(p) ? utf16_to_utf8(name) : strdup((const char *)p);
    if (!path) return 0;
    for (char *c = path; *c; c++)
        if (*c == '\\') *c = '/';
    struct stat st;
    int ok = stat(path, &st) == 0 && S_ISREG(st.st_mode);
    free(path);
    return ok;
}

/* The tray icon: there is no tray; report success. */
int Shell_NotifyIcon(int message, void *data) { (void)message; (void)data; return 1; }

int SetForegroundWindow(void *hwnd) { (void)hwnd; return 1; }
int ShowWindow(void *hwnd, int cmd) { (void)hwnd; (void)cmd; return 1; }
int EnableWindow(void *hwnd, int enable) { (void)hwnd; (void)enable; return 1; }
void *GetFocus(void) { return NULL; }

/* Harmless non-zero handles; the string arguments are not read. */
void *FindWindow(const void *cls, const void *title) { (void)cls; (void)title; return (void *)1; }
void *LoadIcon(void *module, const void *name) { (void)module; (void)name; return (void *)2; }
void *GetModuleHandle(const void *name) { (void)name; return (void *)3; }
