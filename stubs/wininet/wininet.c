/* Stand-in for the connection check of Windows' WinINet (wininet.dll), InternetGetConnectedState, which the cloud
   authentication service (023, through 043's HttpUtilities) asks before it refreshes a sign-in: a host these machines
   lack. As on Windows, the machine counts as connected (through a LAN) while a network interface other than loopback
   is up and running. */
#include <ifaddrs.h>
#include <net/if.h>
#include <stddef.h>

#define INTERNET_CONNECTION_LAN 0x02

int InternetGetConnectedState(int *flags, int reserved)
{
    struct ifaddrs *interfaces, *each;
    int connected = 0;
    (void)reserved;
    if (getifaddrs(&interfaces) == 0)
    {
        for (each = interfaces; each != NULL && !connected; each = each->ifa_next)
            connected = (each->ifa_flags & (IFF_UP | IFF_RUNNING | IFF_LOOPBACK)) == (IFF_UP | IFF_RUNNING);
        freeifaddrs(interfaces);
    }
    *flags = connected ? INTERNET_CONNECTION_LAN : 0;
    return connected;
}
