/* Stand-in for the C functions of the Apple frameworks that the program imports by path (IOKit, SystemConfiguration,
   Foundation and libSystem's sysctl). Built as libMacSystem.so beside the program, which loads it in their place on a
   host other than macOS (Controls/HostLibraries.cs). Plain: there is no IOKit registry entry, no user or computer name,
   and every sysctl value is zero (a number 0, an empty text). It links nothing, so the frameworks' other functions are
   not found, as before. */
#include <stddef.h>

void *IOServiceMatching(const char *name) { return NULL; }
unsigned int IOServiceGetMatchingService(unsigned int port, void *matching) { return 0; }
void *IORegistryEntryCreateCFProperty(unsigned int entry, void *key, void *allocator, unsigned int options) { return NULL; }
int IOObjectRelease(unsigned int object) { return 0; }
void *SCDynamicStoreCopyComputerName(void *store, void *encoding) { return NULL; }
void *NSFullUserName(void) { return NULL; }
void *NSUserName(void) { return NULL; }

/* Every name has a value of 16 zero bytes (the size of the largest one read, kern.boottime). */
int sysctlbyname(const char *name, void *oldp, size_t *oldlenp, void *newp, size_t newlen)
{
    if (oldp == NULL)
        *oldlenp = 16;
    else
        for (size_t i = 0; i < *oldlenp; i++)
            ((volatile char *)oldp)[i] = 0;
    return 0;
}
