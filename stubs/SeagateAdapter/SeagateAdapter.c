/* Stands in for the drive vendor's SeagateAdapter.dll (the device behind DriveSettingsManager).
 * A device is a Win32_DiskDrive element of the device inventory XML whose path the
 * System.Management stand-in puts in GARTELIX_DEVICE_INVENTORY; its attributes ProductID,
 * SerialNo, Revision, DriveLetter, PID, VID, Power, Led, CapacityLed, SMART, SAT, Mini, Raid0,
 * Raid01 fill DEVICE_INFO and SpinDown gives the default spin-down seconds. LED, capacity LED,
 * power and diagnostic state is kept per device; the calls without a device act on the one
 * chosen by SetSelDevice. Strings arrive as UTF-8 and DEVICE_INFO has the Ansi layout (Mono). */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <pthread.h>
#include <ctype.h>

typedef struct {
    char cDriveLetter[101], cProductID[17], cSerialNo[21], cRevision[7];
    unsigned char flags[8]; /* Power, Led, CapacityLed, SMART, SAT, Mini, Raid0, Raid01 */
    short PID, VID;
    unsigned char bVSPID;
} DEVICE_INFO;

typedef struct { char dev[128]; int led, capLed, capPct, power, diag; } DEVICE;

static DEVICE devices[64];
static int deviceCount;
static DEVICE *selected;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static const char *flagNames[8] = { "Power", "Led", "CapacityLed", "SMART", "SAT", "Mini", "Raid0", "Raid01" };

/* Value of attribute name in element el, or "" */
static const char *attribute(const char *el, const char *name, char *out, size_t size)
{
    const char *p = el;
    size_t len = strlen(name);
    out[0] = 0;
    while ((p = strstr(p + 1, name))) {
        if (isspace((unsigned char)p[-1]) && p[len] == '=' && (p[len + 1] == '"' || p[len + 1] == '\'')) {
            const char *end = strchr(p + len + 2, p[len + 1]);
            size_t n = end ? (size_t)(end - p - len - 2) : 0;
            if (n > size - 1) n = size - 1;
            memcpy(out, p + len + 2, n);
            out[n] = 0;
            break;
        }
    }
    return out;
}

/* Copies into out the inventory element of dev (from "<" to ">"); 0 when it is not listed. */
static int find_element(const char *dev, char *out, size_t size)
{
    static char text[1 << 20];
    const char *path = getenv("GARTELIX_DEVICE_INVENTORY");
    FILE *f = path ? fopen(path, "rb") : NULL;
    char id[128], *p, *end;
    size_t n;
    if (!f) return 0;
    n = fread(text, 1, sizeof text - 1, f);
    fclose(f);
    text[n] = 0;
    for (p = strstr(text, "<Win32_DiskDrive"); p && (end = strchr(p, '>')); p = strstr(end, "<Win32_DiskDrive")) {
        n = end - p < (long)size - 1 ? (size_t)(end - p) : size - 1;
        memcpy(out, p, n);
        out[n] = 0;
        if (!strcmp(attribute(out, "DeviceID", id, sizeof id), dev)) return 1;
    }
    return 0;
}

/* State of a listed device, NULL for a device the inventory does not hold. */
static DEVICE *device(const char *dev, char *el, size_t size)
{
    int i;
    char value[32];
    if (!dev || !find_element(dev, el, size)) return NULL;
    for (i = 0; i < deviceCount; i++)
        if (!strcmp(devices[i].dev, dev)) return &devices[i];
    if (deviceCount == 64 || strlen(dev) >= sizeof devices[0].dev) return NULL;
    strcpy(devices[deviceCount].dev, dev);
    devices[deviceCount].power = atoi(attribute(el, "SpinDown", value, sizeof value));
    return &devices[deviceCount++];
}

int GetDeviceData(const char *dev, unsigned char *isValid, DEVICE_INFO *info)
{
    char el[4096], value[128];
    int i;
    pthread_mutex_lock(&lock);
    *isValid = device(dev, el, sizeof el) != NULL;
    if (*isValid) {
        memset(info, 0, sizeof *info);
        snprintf(info->cDriveLetter, sizeof info->cDriveLetter, "%s", attribute(el, "DriveLetter", value, sizeof value));
        snprintf(info->cProductID, sizeof info->cProductID, "%s", attribute(el, "ProductID", value, sizeof value));
        snprintf(info->cSerialNo, sizeof info->cSerialNo, "%s", attribute(el, "SerialNo", value, sizeof value));
        snprintf(info->cRevision, sizeof info->cRevision, "%s", attribute(el, "Revision", value, sizeof value));
        for (i = 0; i < 8; i++) info->flags[i] = (unsigned char)atoi(attribute(el, flagNames[i], value, sizeof value));
        info->PID = (short)strtol(attribute(el, "PID", value, sizeof value), NULL, 0);
        info->VID = (short)strtol(attribute(el, "VID", value, sizeof value), NULL, 0);
    }
    pthread_mutex_unlock(&lock);
    return *isValid ? 0 : 1;
}

int SetSelDevice(const char *dev)
{
    char el[4096];
    DEVICE *d;
    pthread_mutex_lock(&lock);
    selected = d = device(dev, el, sizeof el);
    pthread_mutex_unlock(&lock);
    return d ? 0 : 1;
}

int GetPowerByDeviceName(const char *dev, int *seconds, int getDefault)
{
    char el[4096], value[32];
    DEVICE *d;
    pthread_mutex_lock(&lock);
    d = device(dev, el, sizeof el);
    if (d) *seconds = getDefault ? atoi(attribute(el, "SpinDown", value, sizeof value)) : d->power;
    pthread_mutex_unlock(&lock);
    return d ? 0 : 1;
}

int RefreshCapacityLed(const char *dev, int percent)
{
    char el[4096];
    DEVICE *d;
    pthread_mutex_lock(&lock);
    d = device(dev, el, sizeof el);
    if (d) d->capPct = percent;
    pthread_mutex_unlock(&lock);
    return d ? 0 : 1;
}

/* The calls below act on the selected device and fail while none is selected (as after a
 * SetSelDevice of a device that is not there). */
int SetLed(int on) { if (!selected) return 1; selected->led = on; return 0; }
int GetLed(int *on) { if (!selected) return 1; *on = selected->led; return 0; }
int SetPower(int seconds) { if (!selected) return 1; selected->power = seconds; return 0; }
int GetCapacityLed(int *on) { if (!selected) return 1; *on = selected->capLed; return 0; }

int SetCapacityLed(int on, int percent)
{
    if (!selected) return 1;
    selected->capLed = on;
    selected->capPct = percent;
    return 0;
}

int SendDiagnostic(unsigned char sat, unsigned char mini, unsigned char raid0, unsigned char raid01)
{
    if (!selected) return 1;
    selected->diag = 0;
    return 0;
}

/* Each poll advances the diagnostic by half; status 1 = in process, 2 = completed. */
int PullDiagnosticStatus(int *percent, int *status, unsigned char sat, unsigned char raid0, unsigned char raid01)
{
    if (!selected) return 1;
    selected->diag = selected->diag + 50 > 100 ? 100 : selected->diag + 50;
    *percent = selected->diag;
    *status = selected->diag < 100 ? 1 : 2;
    return 0;
}
