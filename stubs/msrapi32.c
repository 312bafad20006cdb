/*
 * Stand-in for the card reader driver MSRAPI32.dll (a device: no reader is attached here).
 * Only the calls that Symbol.MagStripe2 makes. Built as libMSRAPI32.so.
 * Input comes from the user through three environment variables:
 *   MSR_READERS  the attached readers, "DEVICE:PORT,DEVICE:PORT" (MSR3000:COM1,DCR7000:COM2);
 *                a reader whose device name begins with DCR is a PIN pad reader.
 *   MSR_SWIPES   a text file, one swipe a line, read in order; a line appended later is a
 *                later swipe.
 *   MSR_PINS     a text file, one PIN typed on the pad a line, read in order.
 * Like a person, the card or the pad never answers within the first 100 ms.
 * The stand-in holds no keys: its PIN block is the plain ISO 9564 format-0 block of the PIN
 * and PAN, not encrypted, behind a key serial number whose counter grows by one each entry.
 */
#include <ctype.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <time.h>

#define MSR_SUCCESS 0
#define MSR_ERR_PARAMETER 0x20000002
#define MSR_ERR_NOTOPEN 0x20000003
#define MSR_ERR_TIMEOUT 0x20000009
#define MSR_ERR_NODATA 0x20000010
#define MSR_ERR_PORTEVENT 0x20000016
#define MSR_ERR_OPENFAILURE 0x20000017

#define MAX_STRING 260
#define MAX_OPENS 256
#define MAX_SWIPE_CHARS 1023 /* the library's largest read buffer is 2048 bytes of UTF-16 */
#define QUIET_MS 100

typedef struct {
	char szDeviceName[MAX_STRING];
	char szPortName[MAX_STRING];
	char szFriendlyName[MAX_STRING];
	char szRegistryBasePath[MAX_STRING];
} MSR_FINDINFO;

typedef struct {
	char szDLLVersion[MAX_STRING];
	char szFWVersion[MAX_STRING];
	char szAPIVersion[MAX_STRING];
} MSR_VERSIONINFO;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
/* Each open gets its own handle, the next free slot after the last one taken, so a stale
 * handle closed twice does not close a later open. */
static struct {
	char device[MAX_STRING];
	int open;
	unsigned flushes;
} slots[MAX_OPENS];
static int lastSlot = MAX_OPENS - 1;
static long swipeOffset, pinOffset;
static uint32_t lastTracks[3];
static uint32_t pinCounter;

/* The index-th attached reader of MSR_READERS; 0 when there is none. */
static int attached(int index, char *device, char *port)
{
	const char *list = getenv("MSR_READERS");
	char entry[2 * MAX_STRING];
	size_t n;
	while (list && *list) {
		n = strcspn(list, ",");
		if (n > 0 && n < sizeof entry && index-- == 0) {
			memcpy(entry, list, n);
			entry[n] = '\0';
			char *colon = strchr(entry, ':');
			if (colon)
				*colon++ = '\0';
			snprintf(device, MAX_STRING, "%s", entry);
			snprintf(port, MAX_STRING, "%s", colon ? colon : "");
			return 1;
		}
		list += n + (list[n] == ',');
	}
	return 0;
}

static uint32_t find(MSR_FINDINFO *info, int index)
{
	char device[MAX_STRING], port[MAX_STRING];
	if (!attached(index, device, port))
		return MSR_ERR_NODATA;
	memset(info, 0, sizeof *info);
	snprintf(info->szDeviceName, MAX_STRING, "%s.dll", device);
	snprintf(info->szPortName, MAX_STRING, "%s:", port);
	snprintf(info->szFriendlyName, MAX_STRING, "%s magnetic stripe reader on %s", device, port);
	return MSR_SUCCESS;
}

uint32_t MSR_FindFirst(MSR_FINDINFO *info, int **findHandle)
{
	uint32_t rc = find(info, 0);
	if (rc == MSR_SUCCESS && (*findHandle = calloc(1, sizeof(int))) == NULL)
		return MSR_ERR_NODATA;
	return rc;
}

uint32_t MSR_FindNext(MSR_FINDINFO *info, int *findHandle)
{
	return findHandle ? find(info, ++*findHandle) : MSR_ERR_NODATA;
}

uint32_t MSR_FindClose(int *findHandle)
{
	free(findHandle);
	return MSR_SUCCESS;
}

/* The slot of an open reader's handle, or -1. The caller holds the lock. */
static int opened(intptr_t handle)
{
	return handle >= 1 && handle <= MAX_OPENS && slots[handle - 1].open ? (int)handle - 1 : -1;
}

uint32_t MSR_Open(const char *name, const char *port, intptr_t *handle)
{
	char device[MAX_STRING], dll[MAX_STRING + 5], devicePort[MAX_STRING], portColon[MAX_STRING + 1];
	int i, found = 0, slot = -1;
	for (i = 0; !found && attached(i, device, devicePort); i++) {
		snprintf(dll, sizeof dll, "%s.dll", device);
		snprintf(portColon, sizeof portColon, "%s:", devicePort);
		found = strcasecmp(dll, name) == 0 && strcasecmp(portColon, port) == 0;
	}
	if (!found)
		return MSR_ERR_OPENFAILURE;
	pthread_mutex_lock(&lock);
	for (i = 1; i <= MAX_OPENS && slot < 0; i++)
		if (!slots[(lastSlot + i) % MAX_OPENS].open)
			slot = lastSlot = (lastSlot + i) % MAX_OPENS;
	if (slot >= 0) {
		snprintf(slots[slot].device, MAX_STRING, "%s", device);
		slots[slot].open = 1;
		*handle = slot + 1;
	}
	pthread_mutex_unlock(&lock);
	return slot >= 0 ? MSR_SUCCESS : MSR_ERR_OPENFAILURE;
}

/* Ends a waiting read: closing also ends it, since a read checks that its reader is open. */
static uint32_t interrupt(intptr_t handle, int close)
{
	int slot;
	pthread_mutex_lock(&lock);
	slot = opened(handle);
	if (slot >= 0) {
		slots[slot].flushes++;
		slots[slot].open = !close;
	}
	pthread_mutex_unlock(&lock);
	return slot >= 0 ? MSR_SUCCESS : MSR_ERR_NOTOPEN;
}

uint32_t MSR_Close(intptr_t handle)
{
	return interrupt(handle, 1);
}

uint32_t MSR_Flush(intptr_t handle)
{
	return interrupt(handle, 0);
}

uint32_t MSR_GetVersion(intptr_t handle, MSR_VERSIONINFO *info)
{
	int slot;
	pthread_mutex_lock(&lock);
	slot = opened(handle);
	if (slot >= 0) {
		memset(info, 0, sizeof *info);
		snprintf(info->szDLLVersion, MAX_STRING, "1.00");
		snprintf(info->szFWVersion, MAX_STRING, "%s 1.00", slots[slot].device);
		snprintf(info->szAPIVersion, MAX_STRING, "1.00");
	}
	pthread_mutex_unlock(&lock);
	return slot >= 0 ? MSR_SUCCESS : MSR_ERR_NOTOPEN;
}

/* Takes the next whole line of the file named by variable, from *offset on. */
static char *next_line(const char *variable, long *offset)
{
	const char *path = getenv(variable);
	FILE *file = path ? fopen(path, "rb") : NULL;
	char *line = NULL;
	size_t size = 0;
	ssize_t length = -1;
	if (file && fseek(file, *offset, SEEK_SET) == 0)
		length = getline(&line, &size, file);
	if (file)
		fclose(file);
	if (length <= 0 || line[length - 1] != '\n') {
		free(line);
		return NULL;
	}
	*offset += length;
	line[strcspn(line, "\r\n")] = '\0';
	return line;
}

static long elapsed_ms(const struct timespec *start)
{
	struct timespec now;
	clock_gettime(CLOCK_MONOTONIC, &now);
	return (now.tv_sec - start->tv_sec) * 1000L + (now.tv_nsec - start->tv_nsec) / 1000000L;
}

/*
 * Waits for the next line of the file named by variable: none before QUIET_MS, then until
 * waitMs (for ever when negative). MSR_ERR_PORTEVENT when the reader is flushed or closed.
 */
static uint32_t wait_line(intptr_t handle, const char *variable, long *offset, long waitMs, char **line)
{
	struct timespec start, pause = { 0, 20 * 1000000L };
	unsigned flushes;
	int slot, live;
	clock_gettime(CLOCK_MONOTONIC, &start);
	pthread_mutex_lock(&lock);
	slot = opened(handle);
	flushes = slot >= 0 ? slots[slot].flushes : 0;
	pthread_mutex_unlock(&lock);
	if (slot < 0)
		return MSR_ERR_NOTOPEN;
	for (;;) {
		nanosleep(&pause, NULL);
		pthread_mutex_lock(&lock);
		live = opened(handle) == slot && slots[slot].flushes == flushes;
		pthread_mutex_unlock(&lock);
		if (!live)
			return MSR_ERR_PORTEVENT;
		if (elapsed_ms(&start) >= QUIET_MS && (*line = next_line(variable, offset)) != NULL)
			return MSR_SUCCESS;
		if (waitMs >= 0 && elapsed_ms(&start) >= (waitMs > QUIET_MS ? waitMs : QUIET_MS))
			return MSR_ERR_TIMEOUT;
	}
}

/* The tracks of a swipe by their sentinels: %...? track 1, the first ;...? track 2, a further
 * ;...? or a +...? track 3. */
static void find_tracks(const char *swipe)
{
	const char *end;
	memset(lastTracks, 0, sizeof lastTracks);
	for (; *swipe; swipe++) {
		if (!strchr("%;+", *swipe) || (end = strchr(swipe, '?')) == NULL)
			continue;
		if (*swipe == '%')
			lastTracks[0] = 1;
		else if (*swipe == ';' && !lastTracks[1])
			lastTracks[1] = 1;
		else
			lastTracks[2] = 1;
		swipe = end;
	}
}

uint32_t MSR_ReadUnbuffer(intptr_t handle, uint16_t *data, uint32_t timeout)
{
	char *line = NULL;
	size_t i;
	uint32_t rc = wait_line(handle, "MSR_SWIPES", &swipeOffset, timeout ? (long)timeout : -1, &line);
	if (rc != MSR_SUCCESS)
		return rc;
	for (i = 0; line[i] && i < MAX_SWIPE_CHARS; i++)
		data[i] = (unsigned char)line[i];
	data[i] = 0;
	find_tracks(line);
	free(line);
	return MSR_SUCCESS;
}

uint32_t MSR_GetStatus(intptr_t handle, uint32_t *track1Sampled, uint32_t *track2Sampled,
	uint32_t *track3Sampled, uint32_t *track1Decode, uint32_t *track2Decode, uint32_t *track3Decode)
{
	int slot;
	pthread_mutex_lock(&lock);
	slot = opened(handle);
	pthread_mutex_unlock(&lock);
	if (slot < 0)
		return MSR_ERR_NOTOPEN;
	*track1Sampled = *track1Decode = lastTracks[0];
	*track2Sampled = *track2Decode = lastTracks[1];
	*track3Sampled = *track3Decode = lastTracks[2];
	return MSR_SUCCESS;
}

static int nibble(char digit)
{
	return isdigit((unsigned char)digit) ? digit - '0' : 0;
}

uint32_t MSR_GetPINBlock(intptr_t handle, const char *pan, uint8_t format, uint16_t waitSeconds,
	uint8_t *output)
{
	static const uint8_t keySerial[7] = { 0xFF, 0xFF, 0x98, 0x76, 0x54, 0x32, 0x10 };
	char *pin = NULL;
	uint8_t pinField[16], panField[16];
	size_t i, pinLength, panLength = strlen(pan);
	uint32_t rc;
	if (format != 0)
		return MSR_ERR_PARAMETER;
	rc = wait_line(handle, "MSR_PINS", &pinOffset, waitSeconds * 1000L, &pin);
	if (rc != MSR_SUCCESS)
		return rc;
	/* Key serial number: a fixed device part and a 21-bit counter of entries. */
	pinCounter++;
	memcpy(output, keySerial, sizeof keySerial);
	output[7] = 0xE0 | ((pinCounter >> 16) & 0x1F);
	output[8] = (uint8_t)(pinCounter >> 8);
	output[9] = (uint8_t)pinCounter;
	/* ISO 9564 format 0: 0, PIN length, PIN, F padding, XOR 0000 and the 12 rightmost PAN
	 * digits less the check digit. */
	pinLength = strlen(pin) > 12 ? 12 : strlen(pin);
	memset(pinField, 0xF, sizeof pinField);
	memset(panField, 0, sizeof panField);
	pinField[0] = 0;
	pinField[1] = (uint8_t)pinLength;
	for (i = 0; i < pinLength; i++)
		pinField[2 + i] = (uint8_t)nibble(pin[i]);
	for (i = 0; i < 12 && i + 1 < panLength; i++)
		panField[15 - i] = (uint8_t)nibble(pan[panLength - 2 - i]);
	for (i = 0; i < 8; i++)
		output[10 + i] = (uint8_t)(((pinField[2 * i] ^ panField[2 * i]) << 4) | (pinField[2 * i + 1] ^ panField[2 * i + 1]));
	free(pin);
	return MSR_SUCCESS;
}
