/* Stand-in for the Windows desktop (user32) with only the functions CommonHelper.WinAPI imports. The desktop is
   the plain-text file named by USER32_DESKTOP, read again on each call, one window a line, fields separated by tabs:
   handle  parent  class  left,top,right,bottom  text        (parent 0: a top-level window) */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct { long handle, parent; char cls[256]; int rect[4]; char text[512]; } Window;

enum { MAX_WINDOWS = 1024 };

/* Reads the desktop file into a new array (free it) and sets *count. */
static Window *read_desktop(int *count)
{
    const char *path = getenv("USER32_DESKTOP");
    FILE *file = path ? fopen(path, "r") : 0;
    Window *windows = calloc(MAX_WINDOWS, sizeof(Window));
    char line[1024];
    *count = 0;
    while (file && *count < MAX_WINDOWS && fgets(line, sizeof line, file)) {
        Window *w = &windows[*count];
        line[strcspn(line, "\r\n")] = 0;
        if (sscanf(line, "%li\t%li\t%255[^\t]\t%d,%d,%d,%d\t%511[^\n]", &w->handle, &w->parent, w->cls,
                   &w->rect[0], &w->rect[1], &w->rect[2], &w->rect[3], w->text) >= 7)
            (*count)++;
        else
            memset(w, 0, sizeof *w);
    }
    if (file)
        fclose(file);
    return windows;
}

static Window *find(Window *windows, int count, long handle)
{
    for (int i = 0; i < count; i++)
        if (windows[i].handle == handle)
            return &windows[i];
    return 0;
}

long FindWindow(const char *cls, const char *title)
{
    int count;
    long found = 0;
    Window *windows = read_desktop(&count);
    for (int i = 0; i < count && !found; i++)
        if (windows[i].parent == 0 && (!cls || !strcmp(cls, windows[i].cls)) && (!title || !strcmp(title, windows[i].text)))
            found = windows[i].handle;
    free(windows);
    return found;
}

/* Calls back for every descendant of parent, depth first, until the callback returns 0. */
static int enum_children(Window *windows, int count, long parent, int (*callback)(long, long), long param)
{
    for (int i = 0; i < count; i++)
        if (windows[i].parent == parent &&
            (!callback(windows[i].handle, param) || !enum_children(windows, count, windows[i].handle, callback, param)))
            return 0;
    return 1;
}

int EnumChildWindows(long parent, int (*callback)(long, long), long param)
{
    int count;
    Window *windows = read_desktop(&count);
    enum_children(windows, count, parent, callback, param);
    free(windows);
    return 1;
}

/* Copies the text or the class name of a window into buffer; returns its length, 0 for an unknown window. */
static int copy_field(long handle, int class_name, char *buffer, int max)
{
    int count;
    Window *windows = read_desktop(&count);
    Window *w = find(windows, count, handle);
    if (max > 0)
        snprintf(buffer, max, "%s", w ? (class_name ? w->cls : w->text) : "");
    free(windows);
    return max > 0 ? (int)strlen(buffer) : 0;
}

enum { WM_GETTEXT = 0x000D };

/* Answers WM_GETTEXT alone: the window's text into buffer (at most max bytes), returning its length; 0 otherwise. */
long SendMessage(long handle, int message, long max, char *buffer)
{
    return message == WM_GETTEXT ? copy_field(handle, 0, buffer, (int)max) : 0;
}

int GetClassName(long handle, char *buffer, int max) { return copy_field(handle, 1, buffer, max); }

int GetWindowRect(long handle, int *rect)
{
    int count;
    Window *windows = read_desktop(&count);
    Window *w = find(windows, count, handle);
    if (w)
        memcpy(rect, w->rect, sizeof w->rect);
    free(windows);
    return w != 0;
}
