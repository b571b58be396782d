/*
 * Stand-in for main_v4.dll, the native library of the real-time kernel that the INtime class
 * wraps. Only the functions that INtime.cs calls, each working on objects this library keeps in
 * memory: one local location (its name from MAIN_V4_LOCATION, "NodeA" by default), objects by
 * handle with a type, a size, a location and a memory block, mailboxes of handles, semaphores,
 * queues, name catalogs, RT processes, sponsors and dependencies. Every failing call sets the
 * calling thread's last error. Built with gcc into libmain_v4.so by 003_part/INtime.csproj.
 */
#include <errno.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define E_OK            0x0000
#define E_TIME          0x0001
#define E_MEM           0x0002
#define E_BUSY          0x0003
#define E_LIMIT         0x0004
#define E_CONTEXT       0x0005
#define E_EXIST         0x0006
#define E_STATE         0x0007
#define E_TYPE          ((short)0x8002)
#define E_PARAM         ((short)0x8004)
#define E_BAD_ADDR      ((short)0x800F)
#define E_LOCATION      ((short)0x8F02)

#define NTX_TYPE_RT_PROCESS   0x0001
#define NTX_TYPE_MAILBOX      0x0003
#define NTX_TYPE_RT_SEMAPHORE 0x0004
#define NTX_TYPE_QUEUE        0x0201

#define NTX_CONTINUE_SEARCH 2
#define NTX_INFINITE 0xFFFFFFFFu

#define LOCATION    1        /* the one local location's handle; NTX_LOCAL (0) means it too */
#define FIRST_OBJECT 0x100   /* object handles start here */
#define MAX_OBJECTS 256
#define MAX_NAMES   64
#define MAILBOX_DEPTH 64
#define BLOCK_SIZE  256      /* memory block of every object but a queue, whose block is its size */
#define NAME_SIZE   64

typedef struct {
	int used;
	short type;
	uint32_t size;
	int location;
	unsigned char *block;
	int handles[MAILBOX_DEPTH]; /* mailbox: queued handles */
	int head, count;
	uint32_t units, max_units;  /* semaphore */
	uint32_t fill;              /* queue: bytes in use */
	int terminated;             /* RT process */
} object_t;

typedef struct {
	int used;
	int owner;                  /* process of a handle catalog entry, location of a queue's */
	int handle;
	char name[NAME_SIZE];
} name_t;

static pthread_mutex_t g_lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t g_changed = PTHREAD_COND_INITIALIZER;
static object_t g_objects[MAX_OBJECTS];
static name_t g_catalog[MAX_NAMES];
static name_t g_queue_catalog[MAX_NAMES];
static name_t g_sponsors[MAX_NAMES];
static name_t g_dependencies[MAX_NAMES];
static int g_root = -1;
static int g_node_running = 1;
static __thread short g_last_error;
static __thread char g_last_description[160];

static const struct { short code; const char *name; const char *text; } g_errors[] = {
	{ 0x0000, "E_OK", "no error" },
	{ 0x0001, "E_TIME", "the time limit passed before the call could complete" },
	{ 0x0002, "E_MEM", "not enough memory" },
	{ 0x0003, "E_BUSY", "the object is in use" },
	{ 0x0004, "E_LIMIT", "a count, size or capacity limit would be exceeded" },
	{ 0x0005, "E_CONTEXT", "the call is not allowed in this context" },
	{ 0x0006, "E_EXIST", "the object or name does not exist" },
	{ 0x0007, "E_STATE", "the object is not in a state that allows the call" },
	{ 0x0008, "E_NOT_CONFIGURED", "the function is not configured" },
	{ 0x000C, "E_SLOT", "no free slot" },
	{ 0x00F0, "E_VMEM", "not enough virtual memory" },
	{ 0x00E1, "E_CANCELLED", "the call was cancelled" },
	{ 0x00E3, "E_NO_LOCAL_BUFFER", "no local buffer" },
	{ (short)0x8002, "E_TYPE", "the handle is of the wrong type" },
	{ (short)0x8004, "E_PARAM", "a parameter is not valid" },
	{ (short)0x8005, "E_BAD_CALL", "the call is not valid" },
	{ (short)0x800D, "E_PROTECTION", "protection violation" },
	{ (short)0x800F, "E_BAD_ADDR", "an address is not valid" },
	{ (short)0x8084, "E_STRING", "a string is not valid" },
	{ (short)0x80E0, "E_PROTOCOL", "protocol error" },
	{ (short)0x80E1, "E_PORT_ID_USED", "the port id is in use" },
	{ (short)0x80E2, "E_NUC_BAD_BUF", "a buffer is not valid" },
	{ (short)0x80E3, "E_SEND_NOT_COMPLETE", "the send did not complete" },
	{ (short)0x80F1, "E_ALIGNMENT", "alignment error" },
	{ (short)0x8F02, "E_LOCATION", "the location is not valid" },
	{ 0x1001, "E_NTX_INTERNAL_ERROR", "internal error" },
	{ 0x1002, "E_NTX_COMM_FAILURE", "communication with the location failed" },
	{ 0x1003, "E_NTX_KERNEL_FAILURE", "kernel failure" },
	{ 0x1004, "E_NTX_DSM_INTERNAL_ERROR", "DSM internal error" },
	{ 0x1100, "E_NOT_AN_NTX_ERROR", "not an NTX error" },
};

static const char *error_name(short code, const char **text)
{
	size_t i;
	for (i = 0; i < sizeof(g_errors) / sizeof(g_errors[0]); i++) {
		if (g_errors[i].code == code) {
			if (text)
				*text = g_errors[i].text;
			return g_errors[i].name;
		}
	}
	return NULL;
}

/* Sets the thread's last error and its description; gives the code back. */
static short fail(const char *function, short code)
{
	const char *text = "unknown error";
	const char *name = error_name(code, &text);
	g_last_error = code;
	snprintf(g_last_description, sizeof(g_last_description), "%s: %s (%s)", function, text, name ? name : "?");
	return code;
}

static int is_location(int h)
{
	return h == LOCATION || h == 0;
}

/* 1 for the location, else 0 with E_LOCATION set. */
static int located(const char *function, int h)
{
	if (is_location(h))
		return 1;
	fail(function, E_LOCATION);
	return 0;
}

/* The object of a handle, of the given type unless type is 0; NULL with the error set. */
static object_t *find(const char *function, int h, short type)
{
	object_t *o;
	if (h < FIRST_OBJECT || h >= FIRST_OBJECT + MAX_OBJECTS || !g_objects[h - FIRST_OBJECT].used) {
		fail(function, E_EXIST);
		return NULL;
	}
	o = &g_objects[h - FIRST_OBJECT];
	if (type != 0 && o->type != type) {
		fail(function, E_TYPE);
		return NULL;
	}
	return o;
}

static int create(const char *function, short type, uint32_t size)
{
	int i;
	for (i = 0; i < MAX_OBJECTS; i++) {
		if (!g_objects[i].used) {
			object_t *o = &g_objects[i];
			memset(o, 0, sizeof(*o));
			o->block = calloc(1, size ? size : 1);
			if (!o->block) {
				fail(function, E_MEM);
				return -1;
			}
			o->used = 1;
			o->type = type;
			o->size = size;
			o->location = LOCATION;
			return FIRST_OBJECT + i;
		}
	}
	fail(function, E_LIMIT);
	return -1;
}

static void destroy(int h)
{
	object_t *o = &g_objects[h - FIRST_OBJECT];
	int i;
	free(o->block);
	memset(o, 0, sizeof(*o));
	for (i = 0; i < MAX_NAMES; i++) {
		if (g_catalog[i].used && (g_catalog[i].handle == h || g_catalog[i].owner == h))
			g_catalog[i].used = 0;
		if (g_queue_catalog[i].used && g_queue_catalog[i].handle == h)
			g_queue_catalog[i].used = 0;
	}
	pthread_cond_broadcast(&g_changed);
}

static int root_process(void)
{
	if (g_root == -1)
		g_root = create("ntxGetRootRtProcess", NTX_TYPE_RT_PROCESS, BLOCK_SIZE);
	return g_root;
}

static name_t *find_name(name_t *table, int owner, const char *name)
{
	int i;
	for (i = 0; i < MAX_NAMES; i++) {
		if (table[i].used && table[i].owner == owner && strcmp(table[i].name, name) == 0)
			return &table[i];
	}
	return NULL;
}

static short add_name(const char *function, name_t *table, int owner, int handle, const char *name)
{
	int i;
	if (strlen(name) >= NAME_SIZE)
		return fail(function, E_PARAM);
	if (find_name(table, owner, name))
		return fail(function, E_CONTEXT);
	for (i = 0; i < MAX_NAMES; i++) {
		if (!table[i].used) {
			table[i].used = 1;
			table[i].owner = owner;
			table[i].handle = handle;
			strcpy(table[i].name, name);
			pthread_cond_broadcast(&g_changed);
			return E_OK;
		}
	}
	return fail(function, E_LIMIT);
}

static short remove_name(const char *function, name_t *table, int owner, int handle, const char *name)
{
	name_t *entry = find_name(table, owner, name);
	if (!entry || (handle != -1 && entry->handle != handle))
		return fail(function, E_EXIST);
	entry->used = 0;
	return E_OK;
}

/* Waits on the change condition until the deadline; 0 once it has passed. */
static int wait_changed(const struct timespec *deadline, uint32_t ms)
{
	if (ms == NTX_INFINITE) {
		pthread_cond_wait(&g_changed, &g_lock);
		return 1;
	}
	return pthread_cond_timedwait(&g_changed, &g_lock, deadline) != ETIMEDOUT;
}

static struct timespec deadline_of(uint32_t ms)
{
	struct timespec t;
	clock_gettime(CLOCK_REALTIME, &t);
	t.tv_sec += ms / 1000;
	t.tv_nsec += (long)(ms % 1000) * 1000000L;
	if (t.tv_nsec >= 1000000000L) {
		t.tv_sec++;
		t.tv_nsec -= 1000000000L;
	}
	return t;
}

#define LOCK() pthread_mutex_lock(&g_lock)
/* Gives v, worked out while the lock is still held. */
#define UNLOCK_RETURN(v) do { __typeof__(v) result_ = (v); pthread_mutex_unlock(&g_lock); return result_; } while (0)

/* Locations and the node */

int ntxGetFirstLocation(void)
{
	return LOCATION;
}

int ntxGetNextLocation(int hLoc)
{
	if (located("ntxGetNextLocation", hLoc))
		fail("ntxGetNextLocation", E_EXIST);
	return -1;
}

static const char *location_name(void)
{
	const char *name = getenv("MAIN_V4_LOCATION");
	return name && *name ? name : "NodeA";
}

int ntxGetLocationByName(const char *name)
{
	if (!name) {
		fail("ntxGetLocationByName", E_BAD_ADDR);
		return -1;
	}
	if (strcmp(name, location_name()) != 0) {
		fail("ntxGetLocationByName", E_EXIST);
		return -1;
	}
	return LOCATION;
}

const char *ntxGetNameOfLocation(int hLocation)
{
	return located("ntxGetNameOfLocation", hLocation) ? location_name() : NULL;
}

short ntxStartLocalRtNode(int hLoc)
{
	LOCK();
	if (!located("ntxStartLocalRtNode", hLoc))
		UNLOCK_RETURN(g_last_error);
	if (g_node_running)
		UNLOCK_RETURN(fail("ntxStartLocalRtNode", E_STATE));
	g_node_running = 1;
	pthread_cond_broadcast(&g_changed);
	UNLOCK_RETURN(E_OK);
}

short ntxStopLocalRtNode(int hLoc)
{
	LOCK();
	if (!located("ntxStopLocalRtNode", hLoc))
		UNLOCK_RETURN(g_last_error);
	if (!g_node_running)
		UNLOCK_RETURN(fail("ntxStopLocalRtNode", E_STATE));
	g_node_running = 0;
	UNLOCK_RETURN(E_OK);
}

/* A location: E_OK while its node runs; an object: E_OK while it exists. */
short ntxGetRtStatus(int hObject)
{
	LOCK();
	if (is_location(hObject))
		UNLOCK_RETURN(g_node_running ? E_OK : fail("ntxGetRtStatus", 0x1002));
	UNLOCK_RETURN(find("ntxGetRtStatus", hObject, 0) ? E_OK : g_last_error);
}

/* Waits until the location's node runs and so serves I/O requests. */
short ntxWaitForIoService(int hLoc, uint32_t dwFlags, uint32_t dwMilliseconds)
{
	struct timespec deadline = deadline_of(dwMilliseconds);
	(void)dwFlags;
	LOCK();
	if (!located("ntxWaitForIoService", hLoc))
		UNLOCK_RETURN(g_last_error);
	while (!g_node_running) {
		if (!wait_changed(&deadline, dwMilliseconds))
			UNLOCK_RETURN(fail("ntxWaitForIoService", E_TIME));
	}
	UNLOCK_RETURN(E_OK);
}

int ntxGetLocationOfRtObject(int hObj)
{
	object_t *o;
	LOCK();
	o = find("ntxGetLocationOfRtObject", hObj, 0);
	UNLOCK_RETURN(o ? o->location : -1);
}

/* Objects */

int ntxGetType(int hObj)
{
	object_t *o;
	LOCK();
	o = find("ntxGetType", hObj, 0);
	UNLOCK_RETURN(o ? o->type : -1);
}

uint32_t ntxGetRtSize(int hObject)
{
	object_t *o;
	LOCK();
	o = find("ntxGetRtSize", hObject, 0);
	UNLOCK_RETURN(o ? o->size : 0xFFFFFFFFu);
}

int ntxImportRthandle(short incomingType, int hObjectSource)
{
	object_t *o;
	LOCK();
	o = find("ntxImportRthandle", hObjectSource, incomingType);
	UNLOCK_RETURN(o ? hObjectSource : -1);
}

/* Handle 0 on either side is the caller's own memory; an object's address is an offset in its block. */
short ntxCopyRtData(int hSrc, void *pSrc, int hDst, void *pDst, uint32_t dwBytes)
{
	unsigned char *src = pSrc, *dst = pDst;
	LOCK();
	if (hSrc != 0) {
		object_t *o = find("ntxCopyRtData", hSrc, 0);
		if (!o)
			UNLOCK_RETURN(g_last_error);
		if ((uintptr_t)pSrc + dwBytes > o->size)
			UNLOCK_RETURN(fail("ntxCopyRtData", E_BAD_ADDR));
		src = o->block + (uintptr_t)pSrc;
	}
	if (hDst != 0) {
		object_t *o = find("ntxCopyRtData", hDst, 0);
		if (!o)
			UNLOCK_RETURN(g_last_error);
		if ((uintptr_t)pDst + dwBytes > o->size)
			UNLOCK_RETURN(fail("ntxCopyRtData", E_BAD_ADDR));
		dst = o->block + (uintptr_t)pDst;
	}
	if (!src || !dst)
		UNLOCK_RETURN(fail("ntxCopyRtData", E_BAD_ADDR));
	memmove(dst, src, dwBytes);
	UNLOCK_RETURN(E_OK);
}

/* Mailboxes of handles */

int ntxCreateRtMailbox(int hLoc, uint32_t dwFlags)
{
	(void)dwFlags;
	LOCK();
	if (!located("ntxCreateRtMailbox", hLoc))
		UNLOCK_RETURN(-1);
	UNLOCK_RETURN(create("ntxCreateRtMailbox", NTX_TYPE_MAILBOX, BLOCK_SIZE));
}

short ntxDeleteRtMailbox(int hMailbox)
{
	LOCK();
	if (!find("ntxDeleteRtMailbox", hMailbox, NTX_TYPE_MAILBOX))
		UNLOCK_RETURN(g_last_error);
	destroy(hMailbox);
	UNLOCK_RETURN(E_OK);
}

short ntxSendRtHandle(int hMbx, int hObject, int hResponse)
{
	object_t *m;
	(void)hResponse;
	LOCK();
	if (!(m = find("ntxSendRtHandle", hMbx, NTX_TYPE_MAILBOX)))
		UNLOCK_RETURN(g_last_error);
	if (!find("ntxSendRtHandle", hObject, 0))
		UNLOCK_RETURN(g_last_error);
	if (m->count == MAILBOX_DEPTH)
		UNLOCK_RETURN(fail("ntxSendRtHandle", E_LIMIT));
	m->handles[(m->head + m->count++) % MAILBOX_DEPTH] = hObject;
	pthread_cond_broadcast(&g_changed);
	UNLOCK_RETURN(E_OK);
}

int ntxReceiveRtHandle(int hMailbox, uint32_t dwMilliseconds, uint32_t dwFlags)
{
	struct timespec deadline = deadline_of(dwMilliseconds);
	object_t *m;
	int h;
	(void)dwFlags;
	LOCK();
	for (;;) {
		if (!(m = find("ntxReceiveRtHandle", hMailbox, NTX_TYPE_MAILBOX)))
			UNLOCK_RETURN(-1);
		if (m->count > 0)
			break;
		if (dwMilliseconds == 0 || !wait_changed(&deadline, dwMilliseconds)) {
			fail("ntxReceiveRtHandle", E_TIME);
			UNLOCK_RETURN(-1);
		}
	}
	h = m->handles[m->head];
	m->head = (m->head + 1) % MAILBOX_DEPTH;
	m->count--;
	UNLOCK_RETURN(h);
}

/* Semaphores */

int ntxCreateRtSemaphore(int hLoc, uint32_t InitialCount, uint32_t MaximumCount, uint32_t Flags)
{
	int h;
	(void)Flags;
	LOCK();
	if (!located("ntxCreateRtSemaphore", hLoc))
		UNLOCK_RETURN(-1);
	if (MaximumCount == 0 || InitialCount > MaximumCount) {
		fail("ntxCreateRtSemaphore", E_PARAM);
		UNLOCK_RETURN(-1);
	}
	h = create("ntxCreateRtSemaphore", NTX_TYPE_RT_SEMAPHORE, BLOCK_SIZE);
	if (h != -1) {
		g_objects[h - FIRST_OBJECT].units = InitialCount;
		g_objects[h - FIRST_OBJECT].max_units = MaximumCount;
	}
	UNLOCK_RETURN(h);
}

short ntxDeleteRtSemaphore(int hSema)
{
	LOCK();
	if (!find("ntxDeleteRtSemaphore", hSema, NTX_TYPE_RT_SEMAPHORE))
		UNLOCK_RETURN(g_last_error);
	destroy(hSema);
	UNLOCK_RETURN(E_OK);
}

short ntxReleaseRtSemaphore(int hSemaphore, unsigned short wUnits)
{
	object_t *s;
	LOCK();
	if (!(s = find("ntxReleaseRtSemaphore", hSemaphore, NTX_TYPE_RT_SEMAPHORE)))
		UNLOCK_RETURN(g_last_error);
	if ((uint64_t)s->units + wUnits > s->max_units)
		UNLOCK_RETURN(fail("ntxReleaseRtSemaphore", E_LIMIT));
	s->units += wUnits;
	pthread_cond_broadcast(&g_changed);
	UNLOCK_RETURN(E_OK);
}

/* Takes the units, waiting up to the timeout; gives the units left. */
uint32_t ntxWaitForRtSemaphore(int hSemaphore, unsigned short wUnits, uint32_t dwMilliseconds)
{
	struct timespec deadline = deadline_of(dwMilliseconds);
	object_t *s;
	LOCK();
	for (;;) {
		if (!(s = find("ntxWaitForRtSemaphore", hSemaphore, NTX_TYPE_RT_SEMAPHORE)))
			UNLOCK_RETURN(0xFFFFFFFFu);
		if (wUnits > s->max_units) {
			fail("ntxWaitForRtSemaphore", E_LIMIT);
			UNLOCK_RETURN(0xFFFFFFFFu);
		}
		if (s->units >= wUnits)
			break;
		if (dwMilliseconds == 0 || !wait_changed(&deadline, dwMilliseconds)) {
			fail("ntxWaitForRtSemaphore", E_TIME);
			UNLOCK_RETURN(0xFFFFFFFFu);
		}
	}
	s->units -= wUnits;
	UNLOCK_RETURN(s->units);
}

/* Queues: the block holds the messages sent, up to the queue's size. */

int ntxCreateRtQueue(int location, uint32_t QueueSize, uint32_t MsgThreshold, uint32_t flags)
{
	(void)MsgThreshold;
	(void)flags;
	LOCK();
	if (!located("ntxCreateRtQueue", location))
		UNLOCK_RETURN(-1);
	if (QueueSize == 0) {
		fail("ntxCreateRtQueue", E_PARAM);
		UNLOCK_RETURN(-1);
	}
	UNLOCK_RETURN(create("ntxCreateRtQueue", NTX_TYPE_QUEUE, QueueSize));
}

int ntxDeleteRtQueue(int hQueue)
{
	LOCK();
	if (!find("ntxDeleteRtQueue", hQueue, NTX_TYPE_QUEUE))
		UNLOCK_RETURN(0);
	destroy(hQueue);
	UNLOCK_RETURN(1);
}

static int send_message(const char *function, int hQueue, const void *pMessage, uint32_t size)
{
	object_t *q;
	LOCK();
	if (!(q = find(function, hQueue, NTX_TYPE_QUEUE)))
		UNLOCK_RETURN(0);
	if (!pMessage) {
		fail(function, E_BAD_ADDR);
		UNLOCK_RETURN(0);
	}
	if ((uint64_t)q->fill + size > q->size) {
		fail(function, E_LIMIT);
		UNLOCK_RETURN(0);
	}
	memcpy(q->block + q->fill, pMessage, size);
	q->fill += size;
	UNLOCK_RETURN(1);
}

int ntxSendRtShortDataMessage(int hQueue, void *pShortMessage, uint32_t munSize)
{
	return send_message("ntxSendRtShortDataMessage", hQueue, pShortMessage, munSize);
}

int ntxSendRtLongDataMessage(int hQueue, void *pLongMessage, uint32_t munSize, uint32_t msWait)
{
	(void)msWait;
	return send_message("ntxSendRtLongDataMessage", hQueue, pLongMessage, munSize);
}

int ntxFlushRtQueue(int hQueue)
{
	object_t *q;
	LOCK();
	if (!(q = find("ntxFlushRtQueue", hQueue, NTX_TYPE_QUEUE)))
		UNLOCK_RETURN(0);
	q->fill = 0;
	UNLOCK_RETURN(1);
}

int ntxCatalogRtQueueHandle(int hQueue, const char *queueName)
{
	object_t *q;
	LOCK();
	if (!(q = find("ntxCatalogRtQueueHandle", hQueue, NTX_TYPE_QUEUE)))
		UNLOCK_RETURN(0);
	UNLOCK_RETURN(add_name("ntxCatalogRtQueueHandle", g_queue_catalog, q->location, hQueue, queueName) == E_OK);
}

int ntxUncatalogRtQueueHandle(int hQueue, const char *queueName)
{
	object_t *q;
	LOCK();
	if (!(q = find("ntxUncatalogRtQueueHandle", hQueue, NTX_TYPE_QUEUE)))
		UNLOCK_RETURN(0);
	UNLOCK_RETURN(remove_name("ntxUncatalogRtQueueHandle", g_queue_catalog, q->location, hQueue, queueName) == E_OK);
}

/* Name lookups wait up to the timeout for the name to be cataloged. */
static int lookup(const char *function, name_t *table, int owner, const char *name, uint32_t ms)
{
	struct timespec deadline = deadline_of(ms);
	name_t *entry;
	while (!(entry = find_name(table, owner, name))) {
		if (ms == 0 || !wait_changed(&deadline, ms)) {
			fail(function, E_TIME);
			return -1;
		}
	}
	return entry->handle;
}

int ntxLookupRtQueueHandle(int hLoc, const char *QueueName, uint32_t dwMilliseconds)
{
	LOCK();
	if (!located("ntxLookupRtQueueHandle", hLoc))
		UNLOCK_RETURN(-1);
	UNLOCK_RETURN(lookup("ntxLookupRtQueueHandle", g_queue_catalog, LOCATION, QueueName, dwMilliseconds));
}

/* The handle catalog of an RT process */

short ntxCatalogNtxHandle(int hProcess, int hObject, const char *name)
{
	LOCK();
	if (!find("ntxCatalogNtxHandle", hProcess, NTX_TYPE_RT_PROCESS) || !find("ntxCatalogNtxHandle", hObject, 0))
		UNLOCK_RETURN(g_last_error);
	UNLOCK_RETURN(add_name("ntxCatalogNtxHandle", g_catalog, hProcess, hObject, name));
}

short ntxUncatalogNtxHandle(int hProcess, int hObject, const char *name)
{
	LOCK();
	if (!find("ntxUncatalogNtxHandle", hProcess, NTX_TYPE_RT_PROCESS))
		UNLOCK_RETURN(g_last_error);
	UNLOCK_RETURN(remove_name("ntxUncatalogNtxHandle", g_catalog, hProcess, hObject, name));
}

int ntxLookupNtxhandle(int hProcess, const char *name, uint32_t dwMilliseconds)
{
	LOCK();
	if (!find("ntxLookupNtxhandle", hProcess, NTX_TYPE_RT_PROCESS))
		UNLOCK_RETURN(-1);
	UNLOCK_RETURN(lookup("ntxLookupNtxhandle", g_catalog, hProcess, name, dwMilliseconds));
}

/* RT processes */

int ntxGetRootRtProcess(int hLoc)
{
	LOCK();
	if (!located("ntxGetRootRtProcess", hLoc))
		UNLOCK_RETURN(-1);
	UNLOCK_RETURN(root_process());
}

int ntxCreateRtProcess(int hLoc, const char *szName, const char *pszArgs, int pRtAttribs, uint32_t dwFlags)
{
	int h;
	(void)pszArgs;
	(void)pRtAttribs;
	(void)dwFlags;
	LOCK();
	if (!located("ntxCreateRtProcess", hLoc))
		UNLOCK_RETURN(-1);
	if (!szName || !*szName) {
		fail("ntxCreateRtProcess", E_PARAM);
		UNLOCK_RETURN(-1);
	}
	h = create("ntxCreateRtProcess", NTX_TYPE_RT_PROCESS, BLOCK_SIZE);
	if (h != -1)
		strncpy((char *)g_objects[h - FIRST_OBJECT].block, szName, BLOCK_SIZE - 1);
	UNLOCK_RETURN(h);
}

short ntxTerminateRtProcess(int hProcess)
{
	object_t *p;
	LOCK();
	if (!(p = find("ntxTerminateRtProcess", hProcess, NTX_TYPE_RT_PROCESS)))
		UNLOCK_RETURN(g_last_error);
	if (hProcess == g_root)
		UNLOCK_RETURN(fail("ntxTerminateRtProcess", E_CONTEXT));
	if (p->terminated)
		UNLOCK_RETURN(fail("ntxTerminateRtProcess", E_STATE));
	p->terminated = 1;
	UNLOCK_RETURN(E_OK);
}

short ntxDeleteRtProcess(int hProcess)
{
	LOCK();
	if (!find("ntxDeleteRtProcess", hProcess, NTX_TYPE_RT_PROCESS))
		UNLOCK_RETURN(g_last_error);
	if (hProcess == g_root)
		UNLOCK_RETURN(fail("ntxDeleteRtProcess", E_CONTEXT));
	destroy(hProcess);
	UNLOCK_RETURN(E_OK);
}

/* Sponsors and dependencies */

static short check_name(const char *function, const char *name)
{
	return name ? E_OK : fail(function, E_BAD_ADDR);
}

short ntxRegisterSponsor(const char *name)
{
	LOCK();
	if (check_name("ntxRegisterSponsor", name) != E_OK)
		UNLOCK_RETURN(g_last_error);
	UNLOCK_RETURN(add_name("ntxRegisterSponsor", g_sponsors, LOCATION, 0, name));
}

short ntxUnregisterSponsor(const char *name)
{
	LOCK();
	if (check_name("ntxUnregisterSponsor", name) != E_OK)
		UNLOCK_RETURN(g_last_error);
	UNLOCK_RETURN(remove_name("ntxUnregisterSponsor", g_sponsors, LOCATION, -1, name));
}

short ntxRegisterDependencyEx(const char *szSponsor, uint32_t dwMilliseconds, int hLoc)
{
	LOCK();
	if (!located("ntxRegisterDependencyEx", hLoc))
		UNLOCK_RETURN(g_last_error);
	if (check_name("ntxRegisterDependency", szSponsor) != E_OK)
		UNLOCK_RETURN(g_last_error);
	if (lookup("ntxRegisterDependency", g_sponsors, LOCATION, szSponsor, dwMilliseconds) == -1)
		UNLOCK_RETURN(g_last_error);
	UNLOCK_RETURN(add_name("ntxRegisterDependency", g_dependencies, LOCATION, 0, szSponsor));
}

short ntxRegisterDependency(const char *szSponsor, uint32_t dwMilliseconds)
{
	return ntxRegisterDependencyEx(szSponsor, dwMilliseconds, LOCATION);
}

short ntxUnregisterDependencyEx(const char *szSponsor, int hLoc)
{
	LOCK();
	if (!located("ntxUnregisterDependencyEx", hLoc))
		UNLOCK_RETURN(g_last_error);
	if (check_name("ntxUnregisterDependency", szSponsor) != E_OK)
		UNLOCK_RETURN(g_last_error);
	UNLOCK_RETURN(remove_name("ntxUnregisterDependency", g_dependencies, LOCATION, -1, szSponsor));
}

short ntxUnregisterDependency(const char *szSponsor)
{
	return ntxUnregisterDependencyEx(szSponsor, LOCATION);
}

/* Gives the location at which the sponsor is registered; there is no location past the one. */
int ntxFindSponsor(int hLoc, const char *szSponsor, uint32_t flags)
{
	LOCK();
	if (!located("ntxFindSponsor", hLoc))
		UNLOCK_RETURN(-1);
	if (check_name("ntxFindSponsor", szSponsor) != E_OK)
		UNLOCK_RETURN(-1);
	if (flags == NTX_CONTINUE_SEARCH || !find_name(g_sponsors, LOCATION, szSponsor)) {
		fail("ntxFindSponsor", E_EXIST);
		UNLOCK_RETURN(-1);
	}
	UNLOCK_RETURN(LOCATION);
}

/* Version and errors */

int ntxGetINtimeVersionNumber(void)
{
	return 0x0400;
}

int ntxGetINtimeVersion(char *pProductVersion, uint32_t bufProductVer, char *pUpdateVersion, uint32_t bufUpdateVer)
{
	if (!pProductVersion || !pUpdateVersion || bufProductVer == 0 || bufUpdateVer == 0)
		return fail("ntxGetINtimeVersion", E_BAD_ADDR);
	snprintf(pProductVersion, bufProductVer, "4.0 main_v4 stand-in");
	snprintf(pUpdateVersion, bufUpdateVer, "0");
	return E_OK;
}

short ntxGetLastRtError(void)
{
	return g_last_error;
}

const char *ntxGetRtErrorName(short Status)
{
	const char *name = error_name(Status, NULL);
	if (!name)
		fail("ntxGetRtErrorName", E_PARAM);
	return name;
}

const char *ntxGetLastRtErrorDescription(void)
{
	return g_last_error == E_OK ? "no error" : g_last_description;
}
