/*
 * Stand-in for the Windows API entry points the suite imports (kernel32, advapi32, gdi32, user32).
 * The suite's host is Windows itself, which this machine lacks; Mono finds this library through the
 * <dllmap> entries of winapi.dll.config, copied beside each assembly that imports them.
 * Console calls succeed and do nothing, RevertToSelf and CloseHandle succeed, a logon is always
 * refused, and every GDI call fails.
 */
#include <stddef.h>

/* kernel32 */
int AllocConsole(void) { return 1; }
int FreeConsole(void) { return 1; }
int CloseHandle(void *handle) { return 1; }

/* advapi32 */
int RevertToSelf(void) { return 1; }
int LogonUserA(const char *user, const char *domain, const char *password, int logonType, int provider, void **token)
{
    *token = NULL;
    return 0;
}
int DuplicateToken(void *token, int level, void **newToken)
{
    *newToken = NULL;
    return 0;
}

/* user32 */
void *GetDC(void *hwnd) { return NULL; }
int ReleaseDC(void *hwnd, void *hdc) { return 0; }

/* gdi32 */
void *CreateCompatibleDC(void *hdc) { return NULL; }
int DeleteDC(void *hdc) { return 0; }
int DeleteObject(void *obj) { return 0; }
void *SelectObject(void *hdc, void *obj) { return NULL; }
int BitBlt(void *dst, int x, int y, int w, int h, void *src, int sx, int sy, int rop) { return 0; }
void *CreateDIBSection(void *hdc, void *bmi, unsigned usage, void **bits, void *section, unsigned offset)
{
    *bits = NULL;
    return NULL;
}
