/* Stand-in for the Windows kernel32 entry points the library calls, for Mono on Linux:
   RtlMoveMemory, QueryPerformanceCounter/Frequency (a monotonic clock in nanoseconds),
   GetCurrentThread and SetThreadAffinityMask (acting on the calling thread). */
#define _GNU_SOURCE
#include <sched.h>
#include <stdint.h>
#include <string.h>
#include <time.h>

void RtlMoveMemory(void *destination, const void *source, int length)
{
    memmove(destination, source, (size_t)length);
}

int QueryPerformanceCounter(int64_t *count)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    *count = (int64_t)ts.tv_sec * 1000000000 + ts.tv_nsec;
    return 1;
}

int QueryPerformanceFrequency(int64_t *frequency)
{
    *frequency = 1000000000;
    return 1;
}

/* Like Windows, a pseudo handle that always means the calling thread. */
void *GetCurrentThread(void)
{
    return (void *)(intptr_t)-2;
}

/* Returns the previous mask, or 0 when the new one cannot be set. */
uintptr_t SetThreadAffinityMask(void *thread, uintptr_t mask)
{
    cpu_set_t old, set;
    uintptr_t previous = 0;
    (void)thread;
    if (sched_getaffinity(0, sizeof old, &old) != 0)
        return 0;
    CPU_ZERO(&set);
    for (int cpu = 0; cpu < (int)(8 * sizeof mask); cpu++) {
        if (CPU_ISSET(cpu, &old))
            previous |= (uintptr_t)1 << cpu;
        if (mask & ((uintptr_t)1 << cpu))
            CPU_SET(cpu, &set);
    }
    return sched_setaffinity(0, sizeof set, &set) == 0 ? previous : 0;
}
