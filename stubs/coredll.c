/*
 * Stand-in for Windows CE's coredll.dll: only the event calls that Symbol.MagStripe2 imports
 * (CreateEvent, EventModify, WaitForSingleObject, CloseHandle), built on a pthread mutex and
 * condition. Built as libCoredll.so and libCOREDLL.so, the two names the library imports.
 * An event handle is the address of its record. CloseHandle keeps the record, so a late
 * EventModify from a thread that has not yet seen the close lands on a live record and cannot
 * crash the process; each closed event costs a few bytes until the process ends.
 */
#include <pthread.h>
#include <stdlib.h>
#include <stdint.h>
#include <time.h>

#define EVENT_PULSE 1
#define EVENT_RESET 2
#define EVENT_SET 3
#define WAIT_OBJECT_0 0x00000000u
#define WAIT_TIMEOUT 0x00000102u
#define INFINITE 0xFFFFFFFFu

typedef struct {
	pthread_mutex_t lock;
	pthread_cond_t changed;
	int manualReset;
	int signalled;
	unsigned pulses; /* counts pulses, so a waiter sees one that was never left signalled */
} Event;

void *CreateEvent(void *attributes, uint32_t manualReset, uint32_t initialState, const char *name)
{
	pthread_condattr_t attr;
	Event *e = calloc(1, sizeof(Event));
	(void)attributes; (void)name;
	if (!e)
		return NULL;
	pthread_mutex_init(&e->lock, NULL);
	pthread_condattr_init(&attr);
	pthread_condattr_setclock(&attr, CLOCK_MONOTONIC);
	pthread_cond_init(&e->changed, &attr);
	pthread_condattr_destroy(&attr);
	e->manualReset = manualReset != 0;
	e->signalled = initialState != 0;
	return e;
}

int32_t EventModify(void *handle, uint32_t action)
{
	Event *e = handle;
	if (!e || action < EVENT_PULSE || action > EVENT_SET)
		return 0;
	pthread_mutex_lock(&e->lock);
	e->signalled = action == EVENT_SET;
	if (action == EVENT_PULSE)
		e->pulses++;
	pthread_cond_broadcast(&e->changed);
	pthread_mutex_unlock(&e->lock);
	return 1;
}

uint32_t WaitForSingleObject(void *handle, uint32_t milliseconds)
{
	Event *e = handle;
	struct timespec deadline;
	unsigned pulses;
	int timedOut = 0;
	clock_gettime(CLOCK_MONOTONIC, &deadline);
	deadline.tv_sec += milliseconds / 1000;
	deadline.tv_nsec += (long)(milliseconds % 1000) * 1000000L;
	if (deadline.tv_nsec >= 1000000000L) {
		deadline.tv_sec++;
		deadline.tv_nsec -= 1000000000L;
	}
	pthread_mutex_lock(&e->lock);
	pulses = e->pulses;
	while (!e->signalled && e->pulses == pulses && !timedOut) {
		if (milliseconds == INFINITE)
			pthread_cond_wait(&e->changed, &e->lock);
		else
			timedOut = pthread_cond_timedwait(&e->changed, &e->lock, &deadline) != 0;
	}
	timedOut = !e->signalled && e->pulses == pulses;
	if (!e->manualReset)
		e->signalled = 0; /* an auto-reset event is taken by the wait that sees it */
	pthread_mutex_unlock(&e->lock);
	return timedOut ? WAIT_TIMEOUT : WAIT_OBJECT_0;
}

uint32_t CloseHandle(void *handle)
{
	return handle != NULL;
}
