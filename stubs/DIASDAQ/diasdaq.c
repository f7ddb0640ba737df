/* Stand-in for the camera vendor's DDAQ library (DIASDAQ.dll) that the Bel camera plug-in calls;
 * not the vendor's code. Built as DIASDAQ.dll.so, the first name .NET tries on Linux for
 * DllImport("DIASDAQ.dll"). Only the functions the plug-in calls, with its signatures.
 *
 * One stand-in camera is on the network when the environment variable DIASDAQ_CAMERA holds its
 * address or host name (resolved to IPv4); without it no camera answers. The camera makes
 * 384x288 diagonal gradient frames (600..1500 degC, shifting one pixel per frame) at its detector rate of
 * 50 frames/s divided by the frame-rate divider, and signals the message event given to it when
 * a frame is ready. Pixel data are given in the unit chosen with DDAQ_SET_TEMPUNIT; the camera
 * temperature is in degC, warming from 22 towards 38 degC after the camera is opened.
 * Error numbers other than 0 are this stand-in's own. */
#include <arpa/inet.h>
#include <math.h>
#include <netdb.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include "win32event.h"

#define DDAQ_API __attribute__((visibility("default")))

enum
{
	OK, ERROR_DEVICE_NUMBER, ERROR_NOT_OPEN, ERROR_ALREADY_OPEN, ERROR_NO_ANSWER, ERROR_CAMERA_BUSY,
	ERROR_NO_FREE_DEVICE, ERROR_BUFFER_SIZE, ERROR_ARGUMENT, ERROR_NO_DATA
};

enum { UNIT_C, UNIT_F, UNIT_K, UNIT_R };
enum { FOCUS_STOP, FOCUS_NEAR_STEP, FOCUS_FAR_STEP };

#define DEVICE_COUNT 8
#define WIDTH 384
#define HEIGHT 288
#define DETECTOR_FPS 50
#define MIN_C 600
#define MAX_C 1500
#define FOCUS_MAX 16000
#define FOCUS_STEP 100
#define CAMERA_ID "STANDIN-0001"

typedef struct
{
	uint16_t width, height, frame_rate_divider, focus_position;
	uint32_t shutter_trigger, ambient_mode;
	float emissivity, ambient_temperature;
	float *pixels;
} irdx;

typedef struct
{
	int open, running, message_enabled;
	char address[INET_ADDRSTRLEN];
	struct timespec opened;
	unsigned long frames;
	win32_event *event;
	pthread_t acquisition;
	irdx irdx;
} device;

static device devices[DEVICE_COUNT + 1];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t stopped = PTHREAD_COND_INITIALIZER;
static uint32_t temperature_unit = UNIT_C;
static int camera_dhcp;
static char camera_subnet_mask[INET_ADDRSTRLEN] = "255.255.255.0";

/* The IPv4 address of a name or address, 0 when it does not resolve. */
static int resolve(const char *name, char address[INET_ADDRSTRLEN])
{
	struct addrinfo hints = { .ai_family = AF_INET }, *found;
	if (name == NULL || *name == '\0' || getaddrinfo(name, NULL, &hints, &found) != 0)
		return 0;
	inet_ntop(AF_INET, &((struct sockaddr_in *)found->ai_addr)->sin_addr, address, INET_ADDRSTRLEN);
	freeaddrinfo(found);
	return 1;
}

static int camera_address(char address[INET_ADDRSTRLEN])
{
	return resolve(getenv("DIASDAQ_CAMERA"), address);
}

static device *open_device(uint32_t number)
{
	return number >= 1 && number <= DEVICE_COUNT && devices[number].open ? &devices[number] : NULL;
}

static irdx *open_irdx(void *handle)
{
	for (int i = 1; i <= DEVICE_COUNT; i++)
		if (devices[i].open && handle == &devices[i].irdx)
			return handle;
	return NULL;
}

/* Runs a statement on the open device (d) or IRDX (x) under the lock; NOT_OPEN when there is none. */
#define WITH_DEVICE(number, statement) \
	pthread_mutex_lock(&lock); \
	device *d = open_device(number); \
	if (d != NULL) { statement; } \
	pthread_mutex_unlock(&lock); \
	return d != NULL ? OK : ERROR_NOT_OPEN

#define WITH_IRDX(handle, statement) \
	pthread_mutex_lock(&lock); \
	irdx *x = open_irdx(handle); \
	if (x != NULL) { statement; } \
	pthread_mutex_unlock(&lock); \
	return x != NULL ? OK : ERROR_NOT_OPEN

static float in_unit(double celsius)
{
	switch (temperature_unit)
	{
	case UNIT_F: return (float)(celsius * 9 / 5 + 32);
	case UNIT_K: return (float)(celsius + 273.15);
	case UNIT_R: return (float)((celsius + 273.15) * 9 / 5);
	default: return (float)celsius;
	}
}

/* Text written into a caller's buffer; full is set when it does not fit. */
typedef struct { char *text; uint32_t size, length; int full; } writer;

static void put(writer *w, const char *format, ...)
{
	if (w->full)
		return;
	va_list args;
	va_start(args, format);
	int n = vsnprintf(w->text + w->length, w->size - w->length, format, args);
	va_end(args);
	if (n < 0 || (uint32_t)n >= w->size - w->length)
		w->full = 1;
	else
		w->length += (uint32_t)n;
}

static void put_network(writer *w, const char *address)
{
	put(w, "<Network><IPAddr>%s</IPAddr><SubnetMask>%s</SubnetMask><NWConfig>%s</NWConfig>"
		"<MACAddr>00-00-00-00-00-01</MACAddr></Network>", address, camera_subnet_mask, camera_dhcp ? "DHCP" : "StaticIP");
}

static void put_information(writer *w, const device *d)
{
	put(w, "<DIAS_IR_Camera_Information><Information><Camera><ID>" CAMERA_ID "</ID></Camera>");
	put_network(w, d->address);
	put(w, "<Firmware><SPU-SW>1.0</SPU-SW><SPU-HW>1</SPU-HW><ETH-SW>1.0</ETH-SW><ETH-HW>1</ETH-HW></Firmware>"
		"</Information><Settings><MRange><Min>%d</Min><Max>%d</Max><Date>2024-01-02</Date>"
		"<DetectorFpS>%d</DetectorFpS><Coefficients><A>0.5</A><B>0.1</B><C>0.2</C><H>0.3</H></Coefficients>"
		"</MRange></Settings></DIAS_IR_Camera_Information>", MIN_C, MAX_C, DETECTOR_FPS);
}

static uint32_t finish(writer *w)
{
	if (w->full)
	{
		if (w->size > 0)
			w->text[0] = '\0';
		return ERROR_BUFFER_SIZE;
	}
	return OK;
}

/* Makes a frame every divider/50 s while the device runs; signals the event if a message is due. */
static void *acquire(void *argument)
{
	device *d = argument;
	struct timespec next;
	clock_gettime(CLOCK_REALTIME, &next);
	pthread_mutex_lock(&lock);
	while (d->running)
	{
		long period = 1000000000L / DETECTOR_FPS * d->irdx.frame_rate_divider;
		next.tv_sec += period / 1000000000L;
		next.tv_nsec += period % 1000000000L;
		if (next.tv_nsec >= 1000000000L)
		{
			next.tv_sec++;
			next.tv_nsec -= 1000000000L;
		}
		while (d->running && pthread_cond_timedwait(&stopped, &lock, &next) == 0)
			;
		if (!d->running)
			break;
		d->frames++;
		if (d->message_enabled && d->event != NULL)
		{
			d->message_enabled = 0;
			win32_event_set(d->event);
		}
	}
	pthread_mutex_unlock(&lock);
	return NULL;
}

/* Called with the lock held; returns with it held. */
static void stop(device *d)
{
	if (!d->running)
		return;
	d->running = 0;
	pthread_cond_broadcast(&stopped);
	pthread_mutex_unlock(&lock);
	pthread_join(d->acquisition, NULL);
	pthread_mutex_lock(&lock);
}

DDAQ_API uint32_t DDAQ_SET_TEMPUNIT(uint32_t unit)
{
	if (unit > UNIT_R)
		return ERROR_ARGUMENT;
	temperature_unit = unit;
	return OK;
}

DDAQ_API uint32_t DDAQ_DEVICE_DO_LIST_XML(int all, int detailed, char *buffer, uint32_t bufferSize)
{
	writer w = { buffer, bufferSize, 0, bufferSize == 0 };
	char address[INET_ADDRSTRLEN] = "";
	pthread_mutex_lock(&lock);
	int present = camera_address(address), connected = 0, in_use = 0;
	for (int i = 1; i <= DEVICE_COUNT; i++)
		if (devices[i].open)
		{
			connected++;
			in_use |= strcmp(devices[i].address, address) == 0;
		}

	int found = present && (all || !in_use);
	put(&w, "<DeviceList><FoundCameras><Number>%d</Number>", found);
	if (found)
	{
		put(&w, "<Camera1><CanConnect>%d</CanConnect>", !in_use);
		put_network(&w, address);
		put(&w, "</Camera1>");
	}
	put(&w, "</FoundCameras><ConnectedCameras><Number>%d</Number>", connected);
	for (int i = 1, n = 1; i <= DEVICE_COUNT; i++)
		if (devices[i].open)
		{
			put(&w, "<Camera%d><DAQDeviceNo>%d</DAQDeviceNo>", n, i);
			if (detailed)
				put_information(&w, &devices[i]);
			put(&w, "</Camera%d>", n++);
		}
	put(&w, "</ConnectedCameras></DeviceList>");
	pthread_mutex_unlock(&lock);
	return finish(&w);
}

DDAQ_API uint32_t DDAQ_DEVICE_DO_FIND_FREE_DEVICENO(int ethernet, uint32_t *deviceNumber)
{
	(void)ethernet;
	pthread_mutex_lock(&lock);
	*deviceNumber = 0;
	for (uint32_t i = 1; i <= DEVICE_COUNT && *deviceNumber == 0; i++)
		if (!devices[i].open)
			*deviceNumber = i;
	pthread_mutex_unlock(&lock);
	return *deviceNumber != 0 ? OK : ERROR_NO_FREE_DEVICE;
}

DDAQ_API uint32_t DDAQ_DEVICE_DO_OPEN_INTERFACE(uint32_t deviceNumber, const char *address, const char *options)
{
	(void)options;
	char wanted[INET_ADDRSTRLEN], camera[INET_ADDRSTRLEN];
	if (deviceNumber < 1 || deviceNumber > DEVICE_COUNT)
		return ERROR_DEVICE_NUMBER;
	if (!resolve(address, wanted))
		return ERROR_ARGUMENT;

	uint32_t result = OK;
	pthread_mutex_lock(&lock);
	device *d = &devices[deviceNumber];
	if (d->open)
		result = ERROR_ALREADY_OPEN;
	else if (!camera_address(camera) || strcmp(camera, wanted) != 0)
		result = ERROR_NO_ANSWER;
	for (int i = 1; i <= DEVICE_COUNT && result == OK; i++)
		if (devices[i].open && strcmp(devices[i].address, camera) == 0)
			result = ERROR_CAMERA_BUSY;
	if (result == OK)
	{
		memset(d, 0, sizeof *d);
		d->open = 1;
		strcpy(d->address, camera);
		clock_gettime(CLOCK_MONOTONIC, &d->opened);
		d->irdx = (irdx){ WIDTH, HEIGHT, 1, FOCUS_MAX / 2, 0, 0, 1.0f, 0.0f,
			calloc((size_t)WIDTH * HEIGHT, sizeof(float)) };
	}
	pthread_mutex_unlock(&lock);
	return result;
}

DDAQ_API uint32_t DDAQ_DEVICE_DO_CLOSE(uint32_t deviceNumber)
{
	pthread_mutex_lock(&lock);
	device *d = open_device(deviceNumber);
	if (d != NULL)
	{
		stop(d);
		free(d->irdx.pixels);
		d->open = 0;
		d->event = NULL;
	}
	pthread_mutex_unlock(&lock);
	return d != NULL ? OK : ERROR_NOT_OPEN;
}

DDAQ_API uint32_t DDAQ_DEVICE_GET_INFORMATIONSTRING(uint32_t deviceNumber, char *buffer, uint32_t bufferSize)
{
	writer w = { buffer, bufferSize, 0, bufferSize == 0 };
	pthread_mutex_lock(&lock);
	device *d = open_device(deviceNumber);
	if (d != NULL)
		put_information(&w, d);
	pthread_mutex_unlock(&lock);
	return d != NULL ? finish(&w) : ERROR_NOT_OPEN;
}

DDAQ_API uint32_t DDAQ_DEVICE_GET_IRDX(uint32_t deviceNumber, void **handle)
{
	*handle = NULL;
	WITH_DEVICE(deviceNumber, *handle = &d->irdx);
}

DDAQ_API uint32_t DDAQ_DEVICE_GET_CAMERATEMP(uint32_t deviceNumber, float *temperature, int *valid)
{
	struct timespec now;
	clock_gettime(CLOCK_MONOTONIC, &now);
	*valid = 0;
	WITH_DEVICE(deviceNumber,
		double seconds = (double)(now.tv_sec - d->opened.tv_sec) + (now.tv_nsec - d->opened.tv_nsec) / 1e9;
		*temperature = (float)(22 + 16 * (1 - exp(-seconds / 300)));
		*valid = 1);
}

/* The event is signalled once a frame is ready, and again for a later frame after
 * DDAQ_DEVICE_DO_ENABLE_NEXTMSG. A null or -1 handle detaches it. */
DDAQ_API uint32_t DDAQ_DEVICE_SET_MSGHEVENT(uint32_t deviceNumber, void *eventHandle)
{
	WITH_DEVICE(deviceNumber, d->event = eventHandle == (void *)(intptr_t)-1 ? NULL : eventHandle);
}

DDAQ_API uint32_t DDAQ_DEVICE_DO_START(uint32_t deviceNumber)
{
	WITH_DEVICE(deviceNumber,
		if (!d->running)
		{
			d->running = 1;
			d->message_enabled = 1;
			pthread_create(&d->acquisition, NULL, acquire, d);
		});
}

DDAQ_API uint32_t DDAQ_DEVICE_DO_STOP(uint32_t deviceNumber)
{
	WITH_DEVICE(deviceNumber, stop(d));
}

/* Fills the device's IRDX with the camera's latest frame. */
DDAQ_API uint32_t DDAQ_DEVICE_DO_UPDATEDATA(uint32_t deviceNumber)
{
	pthread_mutex_lock(&lock);
	device *d = open_device(deviceNumber);
	uint32_t result = d == NULL ? ERROR_NOT_OPEN : d->frames == 0 ? ERROR_NO_DATA : OK;
	if (result == OK)
	{
		irdx *x = &d->irdx;
		unsigned span = x->width + x->height - 2;
		for (unsigned y = 0; y < x->height; y++)
			for (unsigned c = 0; c < x->width; c++)
				x->pixels[y * x->width + c] = in_unit(MIN_C + (MAX_C - MIN_C) * (double)((c + y + d->frames) % (span + 1)) / span);
	}
	pthread_mutex_unlock(&lock);
	return result;
}

DDAQ_API uint32_t DDAQ_DEVICE_DO_ENABLE_NEXTMSG(uint32_t deviceNumber)
{
	WITH_DEVICE(deviceNumber, d->message_enabled = 1);
}

/* Runs the shutter once (a non-uniformity correction); the stand-in's frames have no non-uniformity. */
DDAQ_API uint32_t DDAQ_DEVICE_DO_SHUTTERPROC(uint32_t deviceNumber)
{
	WITH_DEVICE(deviceNumber, (void)d);
}

/* A near step moves the focus motor up by one step, a far step down, within 0..16000. */
DDAQ_API uint32_t DDAQ_DEVICE_DO_MOTORFOCUS(uint32_t deviceNumber, uint32_t motorFocus)
{
	if (motorFocus > FOCUS_FAR_STEP)
		return ERROR_ARGUMENT;
	int step = motorFocus == FOCUS_NEAR_STEP ? FOCUS_STEP : motorFocus == FOCUS_FAR_STEP ? -FOCUS_STEP : 0;
	WITH_DEVICE(deviceNumber,
		int position = d->irdx.focus_position + step;
		d->irdx.focus_position = position < 0 ? 0 : position > FOCUS_MAX ? FOCUS_MAX : position);
}

static uint32_t set_camera_network(const char *cameraId, const char *address, const char *subnetMask)
{
	char current[INET_ADDRSTRLEN];
	struct in_addr parsed;
	if (cameraId == NULL || strcmp(cameraId, CAMERA_ID) != 0 || !camera_address(current))
		return ERROR_NO_ANSWER;
	if (address != NULL && (inet_pton(AF_INET, address, &parsed) != 1 || inet_pton(AF_INET, subnetMask, &parsed) != 1))
		return ERROR_ARGUMENT;

	pthread_mutex_lock(&lock);
	camera_dhcp = address == NULL;
	if (address != NULL)
	{
		setenv("DIASDAQ_CAMERA", address, 1);
		snprintf(camera_subnet_mask, sizeof camera_subnet_mask, "%s", subnetMask);
	}
	pthread_mutex_unlock(&lock);
	return OK;
}

/* DHCP keeps the address the camera has (no DHCP server is asked). */
DDAQ_API uint32_t DDAQ_SET_DEVICE_IP_AUTO(const char *cameraId)
{
	return set_camera_network(cameraId, NULL, NULL);
}

DDAQ_API uint32_t DDAQ_SET_DEVICE_IP_STATIC(const char *cameraId, const char *address, const char *subnetMask, const char *gateway)
{
	(void)gateway;
	return set_camera_network(cameraId, address, subnetMask);
}

DDAQ_API uint32_t DDAQ_IRDX_IMAGE_GET_SIZE(void *handle, uint16_t *width, uint16_t *height)
{
	WITH_IRDX(handle, *width = x->width; *height = x->height);
}

DDAQ_API uint32_t DDAQ_IRDX_PIXEL_GET_DATA(void *handle, float *data, uint32_t bufferSize)
{
	pthread_mutex_lock(&lock);
	irdx *x = open_irdx(handle);
	size_t size = x != NULL ? (size_t)x->width * x->height * sizeof(float) : 0;
	uint32_t result = x == NULL ? ERROR_NOT_OPEN : bufferSize < size ? ERROR_BUFFER_SIZE : OK;
	if (result == OK)
		memcpy(data, x->pixels, size);
	pthread_mutex_unlock(&lock);
	return result;
}

DDAQ_API uint32_t DDAQ_IRDX_ACQUISITION_GET_FRDIVIDER(void *handle, uint16_t *divider)
{
	WITH_IRDX(handle, *divider = x->frame_rate_divider);
}

DDAQ_API uint32_t DDAQ_IRDX_ACQUISITION_SET_FRDIVIDER(void *handle, uint16_t divider)
{
	if (divider == 0)
		return ERROR_ARGUMENT;
	WITH_IRDX(handle, x->frame_rate_divider = divider);
}

/* The second value's meaning is not known to the plug-in; the stand-in gives 0. */
DDAQ_API uint32_t DDAQ_IRDX_ACQUISITION_GET_MOTOR_FOCUS_POSITION(void *handle, uint16_t *position, uint16_t *unknown)
{
	WITH_IRDX(handle, *position = x->focus_position; *unknown = 0);
}

DDAQ_API uint32_t DDAQ_IRDX_ACQUISITION_GET_SHUTTERTRIGGER(void *handle, uint32_t *trigger)
{
	WITH_IRDX(handle, *trigger = x->shutter_trigger);
}

DDAQ_API uint32_t DDAQ_IRDX_ACQUISITION_SET_SHUTTERTRIGGER(void *handle, uint32_t trigger)
{
	if (trigger > 1)
		return ERROR_ARGUMENT;
	WITH_IRDX(handle, x->shutter_trigger = trigger);
}

DDAQ_API uint32_t DDAQ_IRDX_OBJECT_SET_EMISSIVITY(void *handle, float emissivity)
{
	if (!(emissivity > 0 && emissivity <= 1))
		return ERROR_ARGUMENT;
	WITH_IRDX(handle, x->emissivity = emissivity);
}

DDAQ_API uint32_t DDAQ_IRDX_OBJECT_SET_AMBIENTTEMP_CORR(void *handle, uint32_t mode, float temperature)
{
	if (mode > 1)
		return ERROR_ARGUMENT;
	WITH_IRDX(handle, x->ambient_mode = mode; x->ambient_temperature = temperature);
}
