/* Stand-in for Windows' WinINet (wininet.dll) URL cache functions that IECookie calls,
 * built into libwininet.so for Mono. There is no IE cache here: the cache is always empty. */
#include <errno.h>
#include <stddef.h>

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_NO_MORE_ITEMS 259

void *FindFirstUrlCacheEntryA(const char *pattern, void *entryInfo, int *entryInfoSize)
{
    errno = ERROR_NO_MORE_ITEMS;
    return NULL;
}

int FindNextUrlCacheEntryA(void *find, void *entryInfo, int *entryInfoSize)
{
    errno = ERROR_NO_MORE_ITEMS;
    return 0;
}

int DeleteUrlCacheEntryA(const char *url)
{
    errno = ERROR_FILE_NOT_FOUND;
    return 0;
}

int InternetSetOption(void *internet, int option, void *buffer, int bufferLength)
{
    return 1;
}
