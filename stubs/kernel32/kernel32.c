/*
 * Stand-in for the Windows console calls (kernel32/user32) that Program and Common make.
 * Windows is the host of this program; here there is no console window, no console modes and
 * no close event, so each call only answers as Windows would when nothing changes.
 * Built by src/AdapterSvrS0.csproj with cc on non-Windows systems.
 */
#include <stdint.h>

typedef int (*ConsoleCtrlHandler)(int ctrlType);

static ConsoleCtrlHandler s_handler;

/* Keeps the handler; no console close event ever reaches it here. */
int SetConsoleCtrlHandler(ConsoleCtrlHandler handler, int add)
{
    s_handler = add ? handler : 0;
    return 1;
}

/* STD_INPUT_HANDLE (-10) and the others map to descriptors 0, 1 and 2. */
intptr_t GetStdHandle(int stdHandle)
{
    return -10 - stdHandle;
}

int GetConsoleMode(intptr_t console, uint32_t *mode)
{
    *mode = 0;
    return 1;
}

int SetConsoleMode(intptr_t console, uint32_t mode)
{
    return 1;
}

/* No console window exists: NULL, as Windows answers for a process without one. */
intptr_t GetConsoleWindow(void)
{
    return 0;
}

/* The window was not visible before the call. */
int ShowWindow(intptr_t window, int cmdShow)
{
    return 0;
}
