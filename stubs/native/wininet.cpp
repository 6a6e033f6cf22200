// Stand-in for Windows' wininet.dll: InternetGetConnectedState, which reports a LAN connection
// when a network interface other than loopback is up and running.
#include <ifaddrs.h>
#include <net/if.h>
#include <cstdint>

#define INTERNET_CONNECTION_LAN 0x02

extern "C" int32_t InternetGetConnectedState(uint32_t *flags, uint32_t) {
    bool connected = false;
    struct ifaddrs *list = nullptr;
    if (getifaddrs(&list) == 0) {
        for (struct ifaddrs *i = list; i; i = i->ifa_next) {
            unsigned int f = i->ifa_flags;
            if ((f & IFF_UP) && (f & IFF_RUNNING) && !(f & IFF_LOOPBACK)) connected = true;
        }
        freeifaddrs(list);
    }
    if (flags) *flags = connected ? INTERNET_CONNECTION_LAN : 0;
    return connected ? 1 : 0;
}
