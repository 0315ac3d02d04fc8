/*
 * Stand-in for Windows Terminal Services: the three functions the driver calls from wtsapi32.dll
 * (WTSQuerySessionInformationA, WTSFreeMemory) and Kernel32.dll (WTSGetActiveConsoleSessionId).
 * Built by stubs/wtsapi32.targets into one shared library, beside the program under both names.
 * The console session is 1. The current session is 1 when SESSIONNAME is unset or "Console", else 2,
 * and its client name is CLIENTNAME (empty when unset): the variables Windows sets in a session.
 */
#include <stdlib.h>
#include <string.h>

enum { WTSSessionId = 4, WTSClientName = 10 };

int WTSGetActiveConsoleSessionId(void)
{
    return 1;
}

int WTSQuerySessionInformationA(void *server, int session, int info_class, char **buffer, unsigned int *count)
{
    if (info_class == WTSSessionId) {
        const char *name = getenv("SESSIONNAME");
        int *id = malloc(sizeof *id);
        *id = name == NULL || strcmp(name, "Console") == 0 ? 1 : 2;
        *buffer = (char *)id;
        *count = sizeof *id;
        return 1;
    }
    if (info_class == WTSClientName) {
        const char *name = getenv("CLIENTNAME");
        *buffer = strdup(name != NULL ? name : "");
        *count = strlen(*buffer) + 1;
        return 1;
    }
    return 0;
}

void WTSFreeMemory(void *memory)
{
    free(memory);
}
