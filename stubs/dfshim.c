/* Stand-in for Windows' ClickOnce library dfshim.dll: instead of opening the
   ClickOnce application at url, it prints the call on stdout. */
#include <stdio.h>

void ShOpenVerbApplication(void *hwnd, void *hinstance, const char *url, int flags)
{
    printf("ShOpenVerbApplication %s\n", url);
    fflush(stdout);
}
