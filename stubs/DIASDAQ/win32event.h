/* Stand-in for the Win32 event object behind a kernel32 event HANDLE (CreateEvent / SetEvent);
 * not Microsoft's code. kernel32.c hands these out as handles, and the DDAQ stand-in (diasdaq.c),
 * living in the same process, signals one through win32_event_set when a frame is ready. */
#ifndef WIN32EVENT_H
#define WIN32EVENT_H

#include <pthread.h>

typedef struct win32_event
{
	pthread_mutex_t lock;
	pthread_cond_t changed;
	int manual_reset;
	int signalled;
} win32_event;

/* SetEvent: signalled until a wait takes it (auto-reset) or for good (manual reset). */
static inline void win32_event_set(win32_event *event)
{
	pthread_mutex_lock(&event->lock);
	event->signalled = 1;
	pthread_cond_broadcast(&event->changed);
	pthread_mutex_unlock(&event->lock);
}

#endif
