/* Stand-in for advapi32's ConvertStringSidToSid and GetLengthSid on other systems than Windows.
 * "S-1-<authority>-<sub>-..." becomes the binary SID: revision, count of sub-authorities, the
 * authority in 6 big-endian bytes, then each sub-authority as a 32-bit number in the machine's
 * order. The SID is allocated with malloc, which is what Marshal.FreeHGlobal frees on Mono. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define MAX_SUB_AUTHORITIES 15

int ConvertStringSidToSidA(const char *text, unsigned char **sid)
{
    unsigned long long authority;
    uint32_t subs[MAX_SUB_AUTHORITIES];
    int count = 0, i;
    char *end;
    unsigned char *bytes;

    if (text == NULL || sid == NULL || strncmp(text, "S-1-", 4) != 0)
        return 0;
    authority = strtoull(text + 4, &end, 10);
    if (end == text + 4 || authority > 0xFFFFFFFFFFFFULL)
        return 0;
    while (*end == '-') {
        const char *start = end + 1;
        unsigned long long value = strtoull(start, &end, 10);
        if (end == start || value > 0xFFFFFFFFULL || count == MAX_SUB_AUTHORITIES)
            return 0;
        subs[count++] = (uint32_t)value;
    }
    if (*end != '\0' || count == 0)
        return 0;

    bytes = malloc(8 + 4 * count);
    if (bytes == NULL)
        return 0;
    bytes[0] = 1;
    bytes[1] = (unsigned char)count;
    for (i = 0; i < 6; i++)
        bytes[2 + i] = (unsigned char)(authority >> (8 * (5 - i)));
    memcpy(bytes + 8, subs, 4 * count);
    *sid = bytes;
    return 1;
}

int GetLengthSid(const unsigned char *sid)
{
    return 8 + 4 * sid[1];
}
