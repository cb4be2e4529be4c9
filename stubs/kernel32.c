/*
 * Stand-in for the Windows kernel32 library, for running CyreNia under Mono on Linux.
 * Only GetNativeSystemInfo is given, the one call the tool makes: it fills
 * wProcessorArchitecture from the machine (x86_64 -> 9, aarch64 -> 12, i386/i686 -> 0)
 * and leaves the rest of SYSTEM_INFO zero. Built into libkernel32.so beside CyreNia.exe
 * by src/CyreNia.csproj.
 */
#include <string.h>
#include <sys/utsname.h>

typedef struct
{
    unsigned short wProcessorArchitecture;
    unsigned short wReserved;
    unsigned int dwPageSize;
    void *lpMinimumApplicationAddress;
    void *lpMaximumApplicationAddress;
    unsigned long dwActiveProcessorMask;
    unsigned int dwNumberOfProcessors;
    unsigned int dwProcessorType;
    unsigned int dwAllocationGranularity;
    unsigned short wProcessorLevel;
    unsigned short wProcessorRevision;
} SYSTEM_INFO;

void GetNativeSystemInfo(SYSTEM_INFO *info)
{
    struct utsname name;

    memset(info, 0, sizeof(*info));
    info->wProcessorArchitecture = 0xFFFF;
    if (uname(&name) != 0)
        return;
    if (strcmp(name.machine, "x86_64") == 0)
        info->wProcessorArchitecture = 9;
    else if (strcmp(name.machine, "aarch64") == 0)
        info->wProcessorArchitecture = 12;
    else if (name.machine[0] == 'i' && strcmp(name.machine + 2, "86") == 0)
        info->wProcessorArchitecture = 0;
}
