/* Stand-in for the two high-resolution timer calls of Windows' Kernel32.dll that the SpeedPort SDK's
   logging timer makes (QueryPerformanceCounter, QueryPerformanceFrequency), a host these machines
   lack. The counter is the monotonic clock in nanoseconds, so the frequency is 1e9 per second. */
#include <stdint.h>
#include <time.h>

int QueryPerformanceCounter(int64_t *count)
{
    struct timespec now;
    if (clock_gettime(CLOCK_MONOTONIC, &now) != 0)
        return 0;
    *count = (int64_t)now.tv_sec * 1000000000 + now.tv_nsec;
    return 1;
}

int QueryPerformanceFrequency(int64_t *frequency)
{
    *frequency = 1000000000;
    return 1;
}
