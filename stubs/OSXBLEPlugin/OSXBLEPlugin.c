#define _GNU_SOURCE
/* Stand-in of the macOS BLE plugin "OSXBLEPlugin" (headless, no radio): the same exported functions as the
 * native plugin BleOsxHwInterface loads, simulating three peripherals instead of CoreBluetooth: a smart
 * trainer (FTMS and cycling power), a heart-rate strap and a speed/cadence sensor. It advertises them to a
 * scan, connects, discovers services and characteristics, answers reads, sends notifications in the
 * Bluetooth SIG formats, and takes FTMS control point writes (a target power or a slope changes the power
 * the trainer reports). Answers are messages "Type~part~part…" handed to the callback set by
 * ConnectUnitySendMessageCallback as (object name, method name, message), UTF-8, one at a time and in order,
 * from the plugin's own thread, as CoreBluetooth's queue would. */
#include <math.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

typedef void (*SendMessageCallback)(const char *objectName, const char *commandName, const char *commandData);

#define OK "BleMessageStatusSuccess"
#define FAIL "BleMessageStatusError"
#define SIG(x) "0000" x "-0000-1000-8000-00805F9B34FB"

enum { P_READ = 0x02, P_WRITE_NR = 0x04, P_WRITE = 0x08, P_NOTIFY = 0x10, P_INDICATE = 0x20 };

typedef struct { const char *uuid; int props; } Chr;
typedef struct { const char *uuid; const Chr *chars; int count; } Svc;

static const Chr devInfoChars[] = {
    { SIG("2A29"), P_READ }, { SIG("2A24"), P_READ }, { SIG("2A25"), P_READ }, { SIG("2A26"), P_READ },
    { SIG("2A27"), P_READ }, { SIG("2A28"), P_READ }, { SIG("2A50"), P_READ } };
static const Chr batteryChars[] = { { SIG("2A19"), P_READ | P_NOTIFY } };
static const Chr ftmsChars[] = {
    { SIG("2ACC"), P_READ }, { SIG("2AD2"), P_NOTIFY }, { SIG("2AD9"), P_WRITE | P_INDICATE },
    { SIG("2ADA"), P_NOTIFY } };
static const Chr powerChars[] = {
    { SIG("2A65"), P_READ }, { SIG("2A63"), P_NOTIFY }, { SIG("2A5D"), P_READ } };
static const Chr hrChars[] = { { SIG("2A37"), P_NOTIFY }, { SIG("2A38"), P_READ } };
static const Chr cscChars[] = { { SIG("2A5C"), P_READ }, { SIG("2A5B"), P_NOTIFY }, { SIG("2A5D"), P_READ } };

#define SVC(u, c) { SIG(u), c, (int)(sizeof(c) / sizeof(c[0])) }
static const Svc trainerSvcs[] = { SVC("180A", devInfoChars), SVC("1826", ftmsChars), SVC("1818", powerChars) };
static const Svc hrmSvcs[] = { SVC("180A", devInfoChars), SVC("180F", batteryChars), SVC("180D", hrChars) };
static const Svc cscSvcs[] = { SVC("180A", devInfoChars), SVC("180F", batteryChars), SVC("1816", cscChars) };

#define MAX_SUBS 8
typedef struct {
    const char *id, *name, *model, *serial;
    const Svc *svcs;
    int svcCount;
    int battery;
    /* state */
    int connected;
    char subscribed[MAX_SUBS][40]; /* characteristic uuids with notifications on */
    int subCount;
    int advertised;                /* matches the current scan's services */
    int reported;                  /* advertised to this scan already */
    double crankRevs, wheelRevs;   /* fractional revolutions done */
    double crankTime, wheelTime;   /* seconds of the last whole revolution */
} Peripheral;

static Peripheral peripherals[] = {
    { "5D1E0001-0000-4000-8000-53494D554C41", "Sydenor Sim Trainer", "SIM-T1", "T-0001",
      trainerSvcs, 3, 0 },
    { "5D1E0002-0000-4000-8000-53494D554C41", "Sydenor Sim HRM", "SIM-H1", "H-0002", hrmSvcs, 3, 95 },
    { "5D1E0003-0000-4000-8000-53494D554C41", "Sydenor Sim Speed Cadence", "SIM-C1", "C-0003", cscSvcs, 3, 80 },
};
#define PERIPHERAL_COUNT ((int)(sizeof(peripherals) / sizeof(peripherals[0])))
enum { TRAINER, HRM, CSC };

/* The trainer's simulation: free ride, ERG (target power) or simulation (slope). */
enum { MODE_FREE, MODE_ERG, MODE_SIM };
static int mode = MODE_FREE, controlGranted;
static double targetPower, slope, power = 120, startTime, lastTick;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t wake = PTHREAD_COND_INITIALIZER;
static pthread_mutex_t delivering = PTHREAD_MUTEX_INITIALIZER; /* held while the callback runs */
static pthread_t worker;
static int workerStarted, initialized, scanning, allowDuplicates;
static char scanFilter[1024];
static double lastAdvertise;
static SendMessageCallback callback;

typedef struct Msg { struct Msg *next; int session; char text[]; } Msg;
static int session; /* a release ends a session: its messages not yet delivered are dropped */
static Msg *head, *tail;

static double now(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return ts.tv_sec + ts.tv_nsec / 1e9;
}

/* Queues a message for the callback (lock held). */
static void post(const char *fmt, ...)
{
    va_list ap;
    va_start(ap, fmt);
    int n = vsnprintf(NULL, 0, fmt, ap);
    va_end(ap);
    Msg *m = malloc(sizeof(Msg) + n + 1);
    va_start(ap, fmt);
    vsnprintf(m->text, n + 1, fmt, ap);
    va_end(ap);
    m->next = NULL;
    m->session = session;
    if (tail) tail->next = m; else head = m;
    tail = m;
    pthread_cond_signal(&wake);
}

static void base64(const uint8_t *data, int len, char *out)
{
    static const char t[] = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";
    int o = 0;
    for (int i = 0; i < len; i += 3)
    {
        uint32_t v = data[i] << 16 | (i + 1 < len ? data[i + 1] << 8 : 0) | (i + 2 < len ? data[i + 2] : 0);
        out[o++] = t[v >> 18 & 63];
        out[o++] = t[v >> 12 & 63];
        out[o++] = i + 1 < len ? t[v >> 6 & 63] : '=';
        out[o++] = i + 2 < len ? t[v & 63] : '=';
    }
    out[o] = 0;
}

static Peripheral *findPeripheral(const char *id)
{
    for (int i = 0; id && i < PERIPHERAL_COUNT; i++)
        if (strcasecmp(peripherals[i].id, id) == 0) return &peripherals[i];
    return NULL;
}

static const Svc *findService(const Peripheral *p, const char *uuid)
{
    for (int i = 0; p && uuid && i < p->svcCount; i++)
        if (strcasecmp(p->svcs[i].uuid, uuid) == 0) return &p->svcs[i];
    return NULL;
}

static const Chr *findChar(const Svc *s, const char *uuid)
{
    for (int i = 0; s && uuid && i < s->count; i++)
        if (strcasecmp(s->chars[i].uuid, uuid) == 0) return &s->chars[i];
    return NULL;
}

static int isSubscribed(const Peripheral *p, const char *charUuid)
{
    for (int i = 0; i < p->subCount; i++)
        if (strcasecmp(p->subscribed[i], charUuid) == 0) return 1;
    return 0;
}

/* "properties|characteristic|service|peripheral|name", as BleOsxCharacteristicInfo parses it. */
static void charInfo(char *out, size_t size, const Peripheral *p, const Svc *s, const Chr *c)
{
    snprintf(out, size, "%d|%s|%s|%s|%s", c->props, c->uuid, s->uuid, p->id, p->name);
}

static void notify(Peripheral *p, const char *svcUuid, const char *charUuid, const uint8_t *data, int len)
{
    if (!p->connected || !isSubscribed(p, charUuid)) return;
    const Svc *s = findService(p, svcUuid);
    const Chr *c = findChar(s, charUuid);
    char info[256], b64[128];
    charInfo(info, sizeof info, p, s, c);
    base64(data, len, b64);
    post("CharacteristicUpdated~%s~" OK "~%s", info, b64);
}

static int put16(uint8_t *b, int i, int v) { b[i] = v & 0xFF; b[i + 1] = v >> 8 & 0xFF; return i + 2; }
static int put32(uint8_t *b, int i, uint32_t v) { i = put16(b, i, v & 0xFFFF); return put16(b, i, v >> 16); }

static double cadence(double t) { return 85 + 3 * sin(t / 7); }
static double heartRate(double t) { return 120 + 8 * sin(t / 20) + power / 25; }
/* Speed (m/s) the power gives on a flat road or up the slope (rider and bike 80 kg). */
static double speed(void)
{
    double v = 8;
    for (int i = 0; i < 20; i++)
    {
        double resist = 80 * 9.81 * (0.004 + (mode == MODE_SIM ? slope : 0)) + 0.5 * 1.2 * 0.4 * v * v;
        double p = resist * v;
        double dp = 80 * 9.81 * (0.004 + (mode == MODE_SIM ? slope : 0)) + 1.5 * 1.2 * 0.4 * v * v;
        if (dp < 1) dp = 1;
        v -= (p - power) / dp;
        if (v < 0.5) v = 0.5;
    }
    return v;
}

/* Advances revolutions; returns the event time of the last whole one in 1/unit seconds. */
static void advance(double *revs, double *eventTime, double rate, double dt, double t)
{
    double before = *revs;
    *revs += rate * dt;
    if (floor(*revs) > floor(before)) *eventTime = t - (*revs - floor(*revs)) / rate;
}

static void tick(double t)
{
    double dt = t - lastTick;
    lastTick = t;
    double goal = mode == MODE_ERG ? targetPower : mode == MODE_SIM ? 150 + slope * 2500 : 150;
    if (goal < 0) goal = 0;
    if (goal > 2000) goal = 2000;
    power += (goal - power) * (dt > 1 ? 1 : dt);

    Peripheral *tr = &peripherals[TRAINER], *hr = &peripherals[HRM], *cs = &peripherals[CSC];
    double v = speed(), el = t - startTime;
    advance(&tr->crankRevs, &tr->crankTime, cadence(el) / 60, dt, el);
    advance(&cs->crankRevs, &cs->crankTime, (cadence(el) + 4) / 60, dt, el);
    advance(&cs->wheelRevs, &cs->wheelTime, v / 2.096, dt, el);
    tr->wheelRevs = cs->wheelRevs;

    uint8_t b[20];
    /* FTMS Indoor Bike Data: flags (speed present, cadence, power), speed 0.01 km/h, cadence 0.5 rpm, power W */
    int i = put16(b, 0, 0x0044);
    i = put16(b, i, (int)lround(v * 3.6 * 100));
    i = put16(b, i, (int)lround(cadence(el) * 2));
    i = put16(b, i, (int)lround(power));
    notify(tr, SIG("1826"), SIG("2AD2"), b, i);
    /* Cycling Power Measurement: flags (crank revolution data), power, crank revolutions, event time 1/1024 s */
    i = put16(b, 0, 0x0020);
    i = put16(b, i, (int)lround(power));
    i = put16(b, i, (uint16_t)(uint32_t)tr->crankRevs);
    i = put16(b, i, (uint16_t)(uint32_t)llround(tr->crankTime * 1024));
    notify(tr, SIG("1818"), SIG("2A63"), b, i);
    /* Heart Rate Measurement: flags (8-bit value), bpm */
    b[0] = 0;
    b[1] = (uint8_t)lround(heartRate(el));
    notify(hr, SIG("180D"), SIG("2A37"), b, 2);
    /* CSC Measurement: flags (wheel and crank data), wheel revolutions 32-bit, time 1/1024 s, crank 16-bit */
    b[0] = 0x03;
    i = put32(b, 1, (uint32_t)cs->wheelRevs);
    i = put16(b, i, (uint16_t)(uint32_t)llround(cs->wheelTime * 1024));
    i = put16(b, i, (uint16_t)(uint32_t)cs->crankRevs);
    i = put16(b, i, (uint16_t)(uint32_t)llround(cs->crankTime * 1024));
    notify(cs, SIG("1816"), SIG("2A5B"), b, i);
}

static void advertise(void)
{
    for (int i = 0; i < PERIPHERAL_COUNT; i++)
    {
        Peripheral *p = &peripherals[i];
        if (p->connected || !p->advertised || (p->reported && !allowDuplicates)) continue;
        p->reported = 1;
        char services[512] = "";
        for (int s = 0; s < p->svcCount; s++)
        {
            if (s) strcat(services, "|");
            strcat(services, p->svcs[s].uuid);
        }
        post("PeripheralDiscovered~%s|%s~%d~1~AdvServiceUUIDs-%s", p->id, p->name, -50 - 5 * i - rand() % 4,
             services);
    }
}

static void *run(void *arg)
{
    (void)arg;
    pthread_mutex_lock(&lock);
    for (;;)
    {
        while (head)
        {
            Msg *m = head;
            head = m->next;
            if (!head) tail = NULL;
            SendMessageCallback cb = callback;
            pthread_mutex_unlock(&lock);
            pthread_mutex_lock(&delivering);
            pthread_mutex_lock(&lock);
            int current = m->session == session;
            pthread_mutex_unlock(&lock);
            if (cb && current) cb("BluetoothLEReceiver", "OnBluetoothMessage", m->text);
            pthread_mutex_unlock(&delivering);
            free(m);
            pthread_mutex_lock(&lock);
        }
        double t = now();
        if (initialized && t - lastTick >= 0.25) tick(t);
        if (initialized && scanning && t - lastAdvertise >= 1)
        {
            lastAdvertise = t;
            advertise();
        }
        if (head) continue;
        struct timespec until;
        clock_gettime(CLOCK_REALTIME, &until);
        until.tv_nsec += 100 * 1000 * 1000;
        if (until.tv_nsec >= 1000000000) { until.tv_sec++; until.tv_nsec -= 1000000000; }
        pthread_cond_timedwait(&wake, &lock, &until);
    }
    return NULL;
}

static void disconnect(Peripheral *p, int report)
{
    if (!p->connected) return;
    p->connected = 0;
    p->subCount = 0;
    if (p == &peripherals[TRAINER])
    {
        controlGranted = 0;
        mode = MODE_FREE;
    }
    if (report) post("PeripheralDisconnected~%s|%s~" OK, p->id, p->name);
}

/* ---- the plugin's functions, as BleOsxHwInterface declares them ---- */

void ConnectUnitySendMessageCallback(SendMessageCallback cb)
{
    pthread_mutex_lock(&lock);
    callback = cb;
    pthread_mutex_unlock(&lock);
}

void OSXBluetoothLEInitialize(void)
{
    pthread_mutex_lock(&lock);
    if (!workerStarted)
    {
        startTime = lastTick = now();
        workerStarted = pthread_create(&worker, NULL, run, NULL) == 0;
    }
    /* the machine's Bluetooth as its settings leave it: on, unless OSXBLEPLUGIN_STATE names another CoreBluetooth
     * state (BLEStatePowerOff, BLEStateNotSupported…), in which the plugin neither scans nor connects */
    const char *state = getenv("OSXBLEPLUGIN_STATE");
    if (!state || !*state) state = "BLEStatePowerOn";
    initialized = strcmp(state, "BLEStatePowerOn") == 0;
    post("ManagerStateUpdated~%s", state);
    pthread_mutex_unlock(&lock);
}

/* Drops what the released session still had to say, waits a little for a message being delivered (not for
 * ever: that callback may itself wait for the caller's thread), then answers HwInterfaceReleased on the caller's
 * thread before returning, so that nothing of this session reaches an interface made later. */
void OSXBluetoothLERelease(void)
{
    pthread_mutex_lock(&lock);
    scanning = 0;
    for (int i = 0; i < PERIPHERAL_COUNT; i++) disconnect(&peripherals[i], 0);
    initialized = 0;
    session++;
    while (head)
    {
        Msg *m = head;
        head = m->next;
        free(m);
    }
    tail = NULL;
    SendMessageCallback cb = callback;
    pthread_mutex_unlock(&lock);
    int waited = 0;
    if (!(workerStarted && pthread_equal(pthread_self(), worker)))
    {
        struct timespec until;
        clock_gettime(CLOCK_REALTIME, &until);
        until.tv_nsec += 250 * 1000 * 1000;
        if (until.tv_nsec >= 1000000000) { until.tv_sec++; until.tv_nsec -= 1000000000; }
        waited = pthread_mutex_timedlock(&delivering, &until) == 0;
    }
    if (cb) cb("BluetoothLEReceiver", "OnBluetoothMessage", "HwInterfaceReleased");
    if (waited) pthread_mutex_unlock(&delivering);
}

void OSXBluetoothLEScanForPeripheralsWithServices(const char *serviceUuids, int duplicates)
{
    pthread_mutex_lock(&lock);
    snprintf(scanFilter, sizeof scanFilter, "%s", serviceUuids ? serviceUuids : "");
    for (int i = 0; i < PERIPHERAL_COUNT; i++)
    {
        Peripheral *p = &peripherals[i];
        p->advertised = scanFilter[0] == 0;
        p->reported = 0;
        for (int s = 0; !p->advertised && s < p->svcCount; s++)
            p->advertised = strcasestr(scanFilter, p->svcs[s].uuid) != NULL;
    }
    scanning = initialized;
    allowDuplicates = duplicates;
    lastAdvertise = 0;
    pthread_cond_signal(&wake);
    pthread_mutex_unlock(&lock);
}

void OSXBluetoothLEStopScan(void)
{
    pthread_mutex_lock(&lock);
    scanning = 0;
    pthread_mutex_unlock(&lock);
}

/* "identifier|name" of a known peripheral, or NULL; the string stays valid. */
const char *OSXBluetoothLERetrievePeripheral(const char *identifier)
{
    static char infos[PERIPHERAL_COUNT][128];
    pthread_mutex_lock(&lock);
    Peripheral *p = findPeripheral(identifier);
    const char *result = NULL;
    if (p)
    {
        int i = (int)(p - peripherals);
        snprintf(infos[i], sizeof infos[i], "%s|%s", p->id, p->name);
        result = infos[i];
    }
    pthread_mutex_unlock(&lock);
    return result;
}

void OSXBluetoothLEConnectToPeripheral(const char *identifier)
{
    pthread_mutex_lock(&lock);
    Peripheral *p = findPeripheral(identifier);
    if (!p)
        post("PeripheralConnected~%s|~" FAIL "~CBErrorDomain|6|The peripheral is unknown", identifier);
    else if (!initialized)
        post("PeripheralConnected~%s|%s~" FAIL "~CBErrorDomain|0|Bluetooth is not on", p->id, p->name);
    else
    {
        p->connected = 1;
        post("PeripheralConnected~%s|%s~" OK, p->id, p->name);
    }
    pthread_mutex_unlock(&lock);
}

void OSXBluetoothLEDisconnectPeripheral(const char *identifier)
{
    pthread_mutex_lock(&lock);
    Peripheral *p = findPeripheral(identifier);
    if (p && p->connected) disconnect(p, 1);
    else if (p) post("PeripheralDisconnected~%s|%s~" OK, p->id, p->name);
    pthread_mutex_unlock(&lock);
}

void OSXBluetoothLEDisconnectAll(void)
{
    pthread_mutex_lock(&lock);
    for (int i = 0; i < PERIPHERAL_COUNT; i++) disconnect(&peripherals[i], 1);
    pthread_mutex_unlock(&lock);
}

void OSXBluetoothLEReleasePeripheral(const char *identifier)
{
    pthread_mutex_lock(&lock);
    Peripheral *p = findPeripheral(identifier);
    if (p) disconnect(p, 0);
    pthread_mutex_unlock(&lock);
}

void OSXBluetoothLEDiscoverServices(const char *identifier)
{
    pthread_mutex_lock(&lock);
    Peripheral *p = findPeripheral(identifier);
    if (!p || !p->connected)
        post("ServicesDiscovered~%s|~" FAIL "~CBErrorDomain|3|The peripheral is not connected", identifier);
    else
    {
        char list[1024] = "";
        for (int s = 0; s < p->svcCount; s++)
        {
            char one[160];
            snprintf(one, sizeof one, "~%s|%s|%s", p->svcs[s].uuid, p->id, p->name);
            strcat(list, one);
        }
        post("ServicesDiscovered~%s|%s~" OK "%s", p->id, p->name, list);
    }
    pthread_mutex_unlock(&lock);
}

void OSXBluetoothLEDiscoverCharacteristics(const char *identifier, const char *serviceId)
{
    pthread_mutex_lock(&lock);
    Peripheral *p = findPeripheral(identifier);
    const Svc *s = p && p->connected ? findService(p, serviceId) : NULL;
    if (!s)
        post("CharacteristicsDiscovered~%s|%s|~" FAIL "~CBErrorDomain|3|The service is not available", serviceId,
             identifier);
    else
    {
        char list[2048] = "", one[256];
        for (int c = 0; c < s->count; c++)
        {
            strcat(list, "~");
            charInfo(one, sizeof one, p, s, &s->chars[c]);
            strcat(list, one);
        }
        post("CharacteristicsDiscovered~%s|%s|%s~" OK "%s", s->uuid, p->id, p->name, list);
    }
    pthread_mutex_unlock(&lock);
}

/* The value a read gives; returns its length. */
static int readValue(Peripheral *p, const char *uuid, uint8_t *b)
{
    const char *text = NULL;
    if (strcasecmp(uuid, SIG("2A29")) == 0) text = "Sydenor";
    else if (strcasecmp(uuid, SIG("2A24")) == 0) text = p->model;
    else if (strcasecmp(uuid, SIG("2A25")) == 0) text = p->serial;
    else if (strcasecmp(uuid, SIG("2A26")) == 0) text = "1.2.0";
    else if (strcasecmp(uuid, SIG("2A27")) == 0) text = "A1";
    else if (strcasecmp(uuid, SIG("2A28")) == 0) text = "1.2";
    if (text)
    {
        memcpy(b, text, strlen(text));
        return (int)strlen(text);
    }
    if (strcasecmp(uuid, SIG("2A50")) == 0) /* PnP ID: Bluetooth SIG source, vendor, product, version */
    {
        b[0] = 1;
        put16(b, 1, 0x0D1E);
        put16(b, 3, (int)(p - peripherals) + 1);
        put16(b, 5, 0x0102);
        return 7;
    }
    if (strcasecmp(uuid, SIG("2A19")) == 0) { b[0] = (uint8_t)p->battery; return 1; }
    /* FTMS Feature: cadence and power data; target power and simulation parameters */
    if (strcasecmp(uuid, SIG("2ACC")) == 0) { put32(b, 0, 1u << 1 | 1u << 14); put32(b, 4, 1u << 3 | 1u << 13); return 8; }
    if (strcasecmp(uuid, SIG("2A65")) == 0) { put32(b, 0, 1u << 3); return 4; } /* CP Feature: crank data */
    if (strcasecmp(uuid, SIG("2A5C")) == 0) { put16(b, 0, 0x0003); return 2; } /* CSC Feature: wheel and crank */
    if (strcasecmp(uuid, SIG("2A5D")) == 0) { b[0] = p == &peripherals[CSC] ? 12 : 13; return 1; } /* rear wheel/hub */
    if (strcasecmp(uuid, SIG("2A38")) == 0) { b[0] = 1; return 1; } /* chest */
    return 0;
}

void OSXBluetoothLEReadCharacteristic(const char *identifier, const char *serviceId, const char *characteristicId)
{
    pthread_mutex_lock(&lock);
    Peripheral *p = findPeripheral(identifier);
    const Svc *s = p && p->connected ? findService(p, serviceId) : NULL;
    const Chr *c = findChar(s, characteristicId);
    if (c)
    {
        char info[256], b64[128];
        uint8_t b[32];
        charInfo(info, sizeof info, p, s, c);
        if (c->props & P_READ)
        {
            base64(b, readValue(p, c->uuid, b), b64);
            post("CharacteristicUpdated~%s~" OK "~%s", info, b64);
        }
        else
            post("CharacteristicUpdated~%s~" FAIL "~CBATTErrorDomain|2|Reading is not permitted.", info);
    }
    pthread_mutex_unlock(&lock);
}

void OSXBluetoothLESubscribeCharacteristic(const char *identifier, const char *serviceId, const char *characteristicId)
{
    pthread_mutex_lock(&lock);
    Peripheral *p = findPeripheral(identifier);
    const Svc *s = p && p->connected ? findService(p, serviceId) : NULL;
    const Chr *c = findChar(s, characteristicId);
    if (c)
    {
        char info[256];
        charInfo(info, sizeof info, p, s, c);
        if (!(c->props & (P_NOTIFY | P_INDICATE)))
            post("CharacteristicNotificationEnabled~%s~" FAIL "~CBATTErrorDomain|6|The request is not supported.",
                 info);
        else
        {
            if (!isSubscribed(p, c->uuid) && p->subCount < MAX_SUBS) strcpy(p->subscribed[p->subCount++], c->uuid);
            post("CharacteristicNotificationEnabled~%s~" OK, info);
        }
    }
    pthread_mutex_unlock(&lock);
}

/* FTMS control point: the response indication (0x80, request op code, result) and the status it changes. */
static void ftmsControlPoint(Peripheral *p, const uint8_t *data, int length)
{
    uint8_t op = data[0], result = 0x01, status[8];
    int statusLength = 0;
    switch (op)
    {
    case 0x00: /* request control */
        controlGranted = 1;
        break;
    case 0x01: /* reset */
        controlGranted = 0;
        mode = MODE_FREE;
        status[0] = 0x01;
        statusLength = 1;
        break;
    case 0x05: /* target power, sint16 W */
        if (!controlGranted) result = 0x05;
        else if (length < 3) result = 0x03;
        else
        {
            targetPower = (int16_t)(data[1] | data[2] << 8);
            mode = MODE_ERG;
            memcpy(status + 1, data + 1, 2);
            status[0] = 0x08;
            statusLength = 3;
        }
        break;
    case 0x07: /* start or resume */
        if (!controlGranted) result = 0x05;
        break;
    case 0x11: /* indoor bike simulation: wind 0.001 m/s, grade 0.01 %, crr 0.0001, cw 0.01 */
        if (!controlGranted) result = 0x05;
        else if (length < 7) result = 0x03;
        else
        {
            slope = (int16_t)(data[3] | data[4] << 8) * 0.0001;
            mode = MODE_SIM;
            memcpy(status + 1, data + 1, 6);
            status[0] = 0x12;
            statusLength = 7;
        }
        break;
    default:
        result = 0x02;
    }
    uint8_t response[3] = { 0x80, op, result };
    notify(p, SIG("1826"), SIG("2AD9"), response, 3);
    if (statusLength) notify(p, SIG("1826"), SIG("2ADA"), status, statusLength);
}

void OSXBluetoothLEWriteCharacteristic(const char *identifier, const char *serviceId, const char *characteristicId,
                                       const uint8_t *data, int length, int withResponse)
{
    pthread_mutex_lock(&lock);
    Peripheral *p = findPeripheral(identifier);
    const Svc *s = p && p->connected ? findService(p, serviceId) : NULL;
    const Chr *c = findChar(s, characteristicId);
    if (c)
    {
        char info[256];
        int type = withResponse ? 0 : 1;
        charInfo(info, sizeof info, p, s, c);
        if (!(c->props & (P_WRITE | P_WRITE_NR)) || length < 1)
            post("CharacteristicWrote~%s~" FAIL "~CBATTErrorDomain|3|Writing is not permitted.~%d", info, type);
        else
        {
            post("CharacteristicWrote~%s~" OK "~%d", info, type);
            if (strcasecmp(c->uuid, SIG("2AD9")) == 0) ftmsControlPoint(p, data, length);
        }
    }
    pthread_mutex_unlock(&lock);
}
