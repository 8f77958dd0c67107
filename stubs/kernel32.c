/*
 * Stand-in for kernel32's WaitForSingleObject on Linux, for VectorComm's NativeMethods.
 * The handle is an eventfd (the receive event of the vxlapi_NET20 stand-in).
 */
#include <poll.h>
#include <stdint.h>
#include <unistd.h>

#define WAIT_OBJECT_0 0
#define WAIT_TIMEOUT 0x102

/* Waits at most ms for the eventfd to be signalled and consumes its count. */
int WaitForSingleObject(intptr_t hHandle, int dwMilliseconds)
{
	struct pollfd pfd = { (int)hHandle, POLLIN, 0 };
	uint64_t count;

	if (poll(&pfd, 1, dwMilliseconds) > 0 && read((int)hHandle, &count, sizeof count) == sizeof count)
	{
		return WAIT_OBJECT_0;
	}
	return WAIT_TIMEOUT;
}
