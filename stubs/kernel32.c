/* Stand-in for kernel32's GetVersionEx on other systems than Windows: fills OSVERSIONINFOEX (ANSI
 * form, as Mono passes it) from uname(). The version numbers come from the kernel release
 * ("6.1.0-28-amd64" gives 6, 1, 0), the platform id is Unix as System.PlatformID numbers it, the
 * CSD version is the kernel's version text, and the product type is workstation. */
#include <stdio.h>
#include <string.h>
#include <sys/utsname.h>

typedef struct {
    unsigned int dwOSVersionInfoSize;
    unsigned int dwMajorVersion;
    unsigned int dwMinorVersion;
    unsigned int dwBuildNumber;
    unsigned int dwPlatformId;
    char szCSDVersion[128];
    unsigned short wServicePackMajor;
    unsigned short wServicePackMinor;
    unsigned short wSuiteMask;
    unsigned char wProductType;
    unsigned char wReserved;
} OSVERSIONINFOEXA;

#define PLATFORM_UNIX 4
#define VER_NT_WORKSTATION 1

int GetVersionExA(OSVERSIONINFOEXA *info)
{
    struct utsname name;
    unsigned int major = 0, minor = 0, build = 0;

    if (info == NULL || info->dwOSVersionInfoSize != sizeof(OSVERSIONINFOEXA) || uname(&name) != 0)
        return 0;
    sscanf(name.release, "%u.%u.%u", &major, &minor, &build);
    memset(info, 0, sizeof(*info));
    info->dwOSVersionInfoSize = sizeof(OSVERSIONINFOEXA);
    info->dwMajorVersion = major;
    info->dwMinorVersion = minor;
    info->dwBuildNumber = build;
    info->dwPlatformId = PLATFORM_UNIX;
    snprintf(info->szCSDVersion, sizeof(info->szCSDVersion), "%s", name.version);
    info->wProductType = VER_NT_WORKSTATION;
    return 1;
}
