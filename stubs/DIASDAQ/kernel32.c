/* Stand-in for the three event calls of Windows' kernel32.dll that the Bel camera code makes
 * (CreateEvent, WaitForSingleObject, CloseHandle); not Microsoft's code. Built as kernel32.dll.so,
 * the first name .NET tries on Linux for DllImport("kernel32.dll"). Events are pthread mutex and
 * condition pairs; names are ignored (no event is shared between processes). */
#include <errno.h>
#include <stdint.h>
#include <stdlib.h>
#include <time.h>
#include "win32event.h"

#define KERNEL32_API __attribute__((visibility("default")))

#define WAIT_OBJECT_0 0x00000000u
#define WAIT_TIMEOUT 0x00000102u
#define WAIT_FAILED 0xFFFFFFFFu
#define INFINITE 0xFFFFFFFFu
#define INVALID_HANDLE_VALUE ((void *)(intptr_t)-1)

static int is_event(void *handle)
{
	return handle != NULL && handle != INVALID_HANDLE_VALUE;
}

KERNEL32_API void *CreateEvent(void *attributes, int manualReset, int initialState, const uint16_t *name)
{
	(void)attributes;
	(void)name;
	win32_event *event = calloc(1, sizeof *event);
	if (event == NULL)
		return NULL;

	pthread_condattr_t attr;
	pthread_condattr_init(&attr);
	pthread_condattr_setclock(&attr, CLOCK_MONOTONIC);
	pthread_mutex_init(&event->lock, NULL);
	pthread_cond_init(&event->changed, &attr);
	pthread_condattr_destroy(&attr);
	event->manual_reset = manualReset != 0;
	event->signalled = initialState != 0;
	return event;
}

/* 0 when the event is (or becomes) signalled within the time, 0x102 when the time runs out. */
KERNEL32_API uint32_t WaitForSingleObject(void *handle, uint32_t milliseconds)
{
	if (!is_event(handle))
		return WAIT_FAILED;

	win32_event *event = handle;
	struct timespec until;
	clock_gettime(CLOCK_MONOTONIC, &until);
	until.tv_sec += milliseconds / 1000;
	until.tv_nsec += (long)(milliseconds % 1000) * 1000000L;
	if (until.tv_nsec >= 1000000000L)
	{
		until.tv_sec++;
		until.tv_nsec -= 1000000000L;
	}

	uint32_t result = WAIT_OBJECT_0;
	pthread_mutex_lock(&event->lock);
	while (!event->signalled)
	{
		int error = milliseconds == INFINITE
			? pthread_cond_wait(&event->changed, &event->lock)
			: pthread_cond_timedwait(&event->changed, &event->lock, &until);
		if (error == ETIMEDOUT && !event->signalled)
		{
			result = WAIT_TIMEOUT;
			break;
		}
	}
	if (result == WAIT_OBJECT_0 && !event->manual_reset)
		event->signalled = 0;
	pthread_mutex_unlock(&event->lock);
	return result;
}

KERNEL32_API int CloseHandle(void *handle)
{
	if (!is_event(handle))
		return 0;

	win32_event *event = handle;
	pthread_cond_destroy(&event->changed);
	pthread_mutex_destroy(&event->lock);
	free(event);
	return 1;
}
