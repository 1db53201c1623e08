/* Stand-in for the two kernel32 functions the project calls (QueryPerformanceFrequency and
   QueryPerformanceCounter), built as libkernel32.so: a nanosecond counter over the monotonic clock. */
#include <stdint.h>
#include <time.h>

int QueryPerformanceFrequency(int64_t *frequency)
{
	*frequency = 1000000000;
	return 1;
}

int QueryPerformanceCounter(int64_t *counter)
{
	struct timespec t;
	clock_gettime(CLOCK_MONOTONIC, &t);
	*counter = (int64_t)t.tv_sec * 1000000000 + t.tv_nsec;
	return 1;
}
