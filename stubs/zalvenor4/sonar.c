/* Stand-in for the sonar SDK (libzalvenor4): sonars, heads, pings and their recordings.
 * "File" opens a recording in the stand-in's own format (below); "NET" (also SIS, SIS2,
 * Clarity_UDP_250) opens a simulated sonar with two heads that answers on this machine's
 * loopback address only. See README. */
#include "zalvenor4.h"
#include <arpa/inet.h>
#include <math.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>

/* File format: MAGIC, a file_header, then records of a record_header and its payload:
 * "PING" a ping_t, "NAV " a navdata_t, "MARK" an event_mark. */
#define MAGIC "ZALVENOR-SON\n1\n"
typedef struct file_header {
    char serial[64], firmware[64], model[64], name[64];
    int head_count;
    headcfg_t heads[MAX_HEADS];
} file_header;
typedef struct record_header { char tag[4]; int length; } record_header;
typedef struct event_mark { double timestamp; char key[80], text[512]; } event_mark;

typedef struct netsettings {
    int address_mode, dhcp_server;
    char address[64], mask[64], gateway[64], multicast[64];
} netsettings_t;

enum { K_NONE, K_FILE, K_RECORD, K_NET };

typedef struct sonar {
    pthread_mutex_t lock;
    int refs, kind;
    file_header info;
    FILE *file;
    long *offsets[MAX_HEADS];
    int counts[MAX_HEADS], capacity[MAX_HEADS];
    int next_number[MAX_HEADS];
    double next_due[MAX_HEADS];
    float source_level;
    int auto_source_level, trigger_delay, local_clock;
    netsettings_t net;
} sonar_t;

typedef struct head { sonar_t *sonar; int id; } head_t;

static const headcfg_t simulated_heads[2] = {
    { "Head 1", 1, 100, 1, 40, 1500, 900000, 100, 1, 0, 0, 0, 0, -65, 65 },
    { "Head 2", 0.5f, 60, 0.5f, 20, 1500, 2250000, 100, 0, 0, 0, 0, 0, -45, 45 },
};
static const netsettings_t factory_net = { 2, 0, "127.0.0.1", "255.0.0.0", "0.0.0.0", "239.255.0.1" };

static void release(sonar_t *s)
{
    pthread_mutex_lock(&s->lock);
    int last = --s->refs == 0;
    pthread_mutex_unlock(&s->lock);
    if (!last)
        return;
    if (s->file)
        fclose(s->file);
    for (int h = 0; h < MAX_HEADS; h++)
        free(s->offsets[h]);
    pthread_mutex_destroy(&s->lock);
    free(s);
}

API void *BVTSonar_Create(void)
{
    sonar_t *s = calloc(1, sizeof *s);
    pthread_mutex_init(&s->lock, NULL);
    s->refs = 1;
    s->source_level = 1;
    s->net = factory_net;
    return s;
}

API void *BVTSonar_Destroy(sonar_t *s)
{
    if (s)
        release(s);
    return NULL;
}

static void add_offset(sonar_t *s, int h, long offset)
{
    if (s->counts[h] == s->capacity[h]) {
        s->capacity[h] = s->capacity[h] ? 2 * s->capacity[h] : 64;
        s->offsets[h] = realloc(s->offsets[h], s->capacity[h] * sizeof(long));
    }
    s->offsets[h][s->counts[h]++] = offset;
}

static int open_file(sonar_t *s, const char *path)
{
    char magic[sizeof MAGIC];
    record_header r;
    FILE *f = fopen(path, "rb");
    if (!f)
        return Z_FILE_OPEN_FAILED;
    if (fread(magic, 1, sizeof MAGIC - 1, f) != sizeof MAGIC - 1 || memcmp(magic, MAGIC, sizeof MAGIC - 1)
        || fread(&s->info, sizeof s->info, 1, f) != 1
        || s->info.head_count < 1 || s->info.head_count > MAX_HEADS) {
        fclose(f);
        return Z_BAD_FILE;
    }
    while (fread(&r, sizeof r, 1, f) == 1) {
        long at = ftell(f);
        int h;
        if (!memcmp(r.tag, "PING", 4) && fread(&h, sizeof h, 1, f) == 1 && h >= 0 && h < s->info.head_count)
            add_offset(s, h, at);
        if (fseek(f, at + r.length, SEEK_SET))
            break;
    }
    s->file = f;
    s->kind = K_FILE;
    return Z_OK;
}

static int is_loopback(const char *address)
{
    struct in_addr a;
    if (!strcasecmp(address, "localhost"))
        return 1;
    return inet_pton(AF_INET, address, &a) == 1 && (ntohl(a.s_addr) >> 24) == 127;
}

API int BVTSonar_Open(sonar_t *s, const char *type, const char *params)
{
    char t[64], p[1024];
    mcopy(t, sizeof t, type);
    mcopy(p, sizeof p, params);
    if (!s)
        return Z_BAD_ARGUMENT;
    if (s->kind != K_NONE)
        return Z_ALREADY_OPEN;
    if (!strcasecmp(t, "FILE"))
        return open_file(s, p);
    if (strcasecmp(t, "NET") && strcasecmp(t, "SIS") && strcasecmp(t, "SIS2") && strcasecmp(t, "Clarity_UDP_250"))
        return Z_UNKNOWN_TYPE;
    if (!is_loopback(p))
        return Z_CONNECTION_TIMEOUT;
    strcpy(s->info.serial, "SIM-0001");
    strcpy(s->info.firmware, "stand-in 4.0");
    strcpy(s->info.model, "Simulated Sonar");
    strcpy(s->info.name, "Simulated");
    s->info.head_count = 2;
    memcpy(s->info.heads, simulated_heads, sizeof simulated_heads);
    s->kind = K_NET;
    log_status("simulated sonar opened");
    return Z_OK;
}

static int write_record(sonar_t *s, const char *tag, const void *data, int length)
{
    record_header r;
    memcpy(r.tag, tag, 4);
    r.length = length;
    if (s->kind != K_RECORD)
        return Z_NOT_SUPPORTED;
    if (fwrite(&r, sizeof r, 1, s->file) != 1 || fwrite(data, length, 1, s->file) != 1 || fflush(s->file))
        return Z_WRITE_FAILED;
    return Z_OK;
}

API int BVTSonar_CreateFile(sonar_t *s, const char *file_name, sonar_t *src, const char *create_params)
{
    char path[1024];
    mcopy(path, sizeof path, file_name);
    if (!s || !src || src->kind == K_NONE)
        return Z_BAD_ARGUMENT;
    if (s->kind != K_NONE)
        return Z_ALREADY_OPEN;
    FILE *f = fopen(path, "wb");
    if (!f)
        return Z_FILE_OPEN_FAILED;
    pthread_mutex_lock(&src->lock);
    s->info = src->info;
    pthread_mutex_unlock(&src->lock);
    if (fwrite(MAGIC, 1, sizeof MAGIC - 1, f) != sizeof MAGIC - 1 || fwrite(&s->info, sizeof s->info, 1, f) != 1 || fflush(f)) {
        fclose(f);
        return Z_WRITE_FAILED;
    }
    s->file = f;
    s->kind = K_RECORD;
    return Z_OK;
}

#define SONAR_TEXT(fn, field) \
    API int BVTSonar_Get##fn(sonar_t *s, char *buffer, int size) \
    { return s->kind == K_NONE ? Z_NOT_OPEN : put_text(buffer, size, s->info.field); }
SONAR_TEXT(SerialNumber, serial)
SONAR_TEXT(FirmwareRevision, firmware)
SONAR_TEXT(SonarModelName, model)
SONAR_TEXT(SonarName, name)

API int BVTSonar_SetSonarName(sonar_t *s, const char *name)
{
    if (s->kind == K_NONE)
        return Z_NOT_OPEN;
    pthread_mutex_lock(&s->lock);
    mcopy(s->info.name, sizeof s->info.name, name);
    pthread_mutex_unlock(&s->lock);
    return Z_OK;
}

API int BVTSonar_IsFile(sonar_t *s, int *v) { *v = s->kind == K_FILE || s->kind == K_RECORD; return Z_OK; }
API int BVTSonar_IsConnected(sonar_t *s, int *v) { *v = s->kind == K_NET; return Z_OK; }
API int BVTSonar_SupportsMulticast(sonar_t *s, int *v) { *v = 0; return Z_OK; }
API int BVTSonar_SupportsTargetTracking(sonar_t *s, int *v) { *v = 0; return Z_OK; }
API int BVTSonar_SupportsSourceLevelControl(sonar_t *s, int *v) { *v = s->kind == K_NET; return Z_OK; }
API int BVTSonar_SupportsExternalHardwareTrigger(sonar_t *s, int *v) { *v = s->kind == K_NET; return Z_OK; }

API int BVTSonar_GetHeadCount(sonar_t *s, int *count)
{
    if (s->kind == K_NONE)
        return Z_NOT_OPEN;
    *count = s->info.head_count;
    return Z_OK;
}

API int BVTSonar_GetHead(sonar_t *s, int n, head_t **head)
{
    if (s->kind == K_NONE)
        return Z_NOT_OPEN;
    if (n < 0 || n >= s->info.head_count)
        return Z_NO_SUCH_HEAD;
    head_t *h = malloc(sizeof *h);
    h->sonar = s;
    h->id = n;
    pthread_mutex_lock(&s->lock);
    s->refs++;
    pthread_mutex_unlock(&s->lock);
    *head = h;
    return Z_OK;
}

API int BVTSonar_GetFileSize(sonar_t *s, int *size)
{
    if (!s->file)
        return Z_NOT_SUPPORTED;
    pthread_mutex_lock(&s->lock);
    long at = ftell(s->file);
    fseek(s->file, 0, SEEK_END);
    *size = (int)(ftell(s->file) / 1000);
    fseek(s->file, at, SEEK_SET);
    pthread_mutex_unlock(&s->lock);
    return Z_OK;
}

API int BVTSonar_GetTemperature(sonar_t *s, float *t)
{
    if (s->kind != K_NET)
        return Z_NOT_SUPPORTED;
    *t = 12.0f + 0.5f * (float)sin(now_seconds() / 60);
    return Z_OK;
}

static int locked_record(sonar_t *s, const char *tag, const void *data, int length)
{
    pthread_mutex_lock(&s->lock);
    int rc = write_record(s, tag, data, length);
    pthread_mutex_unlock(&s->lock);
    return rc;
}

API int BVTSonar_PutNavData(sonar_t *s, const navdata_t *nav)
{
    return nav ? locked_record(s, "NAV ", nav, sizeof *nav) : Z_BAD_ARGUMENT;
}

API int BVTSonar_PutEventMark(sonar_t *s, const char *key, const char *text)
{
    event_mark m = { now_seconds() };
    mcopy(m.key, sizeof m.key, key);
    mcopy(m.text, sizeof m.text, text);
    return locked_record(s, "MARK", &m, sizeof m);
}

API int BVTSonar_SetTimestampsUseLocalClock(sonar_t *s, int enable) { s->local_clock = enable; return Z_OK; }
API int BVTSonar_GetTimestampsUseLocalClock(sonar_t *s, int *v) { *v = s->local_clock; return Z_OK; }
API int BVTSonar_SetSourceLevel(sonar_t *s, float level) { s->source_level = level; return Z_OK; }
API int BVTSonar_GetSourceLevel(sonar_t *s, float *level) { *level = s->source_level; return Z_OK; }
API int BVTSonar_EnableAutoSourceLevel(sonar_t *s, int enable) { s->auto_source_level = enable; return Z_OK; }
API int BVTSonar_IsAutoSourceLevelEnabled(sonar_t *s, int *v) { *v = s->auto_source_level; return Z_OK; }

API int BVTSonar_EnableExternalHardwareTrigger(sonar_t *s, int delay)
{
    if (s->kind != K_NET || delay < 0)
        return s->kind != K_NET ? Z_NOT_SUPPORTED : Z_BAD_ARGUMENT;
    s->trigger_delay = delay + 1;
    return Z_OK;
}

API int BVTSonar_DisableExternalHardwareTrigger(sonar_t *s)
{
    s->trigger_delay = 0;
    return Z_OK;
}

API int BVTSonar_RevertFactorySettings(sonar_t *s)
{
    if (s->kind != K_NET)
        return Z_NOT_SUPPORTED;
    pthread_mutex_lock(&s->lock);
    memcpy(s->info.heads, simulated_heads, sizeof simulated_heads);
    s->net = factory_net;
    s->source_level = 1;
    s->auto_source_level = 0;
    s->trigger_delay = 0;
    pthread_mutex_unlock(&s->lock);
    return Z_OK;
}

API int BVTSonar_DumpToFile(sonar_t *s, const char *file)
{
    char path[1024];
    mcopy(path, sizeof path, file);
    FILE *f = fopen(path, "w");
    if (!f)
        return Z_FILE_OPEN_FAILED;
    pthread_mutex_lock(&s->lock);
    fprintf(f, "serial %s\nfirmware %s\nmodel %s\nname %s\nheads %d\n", s->info.serial,
            s->info.firmware, s->info.model, s->info.name, s->info.head_count);
    for (int h = 0; h < s->info.head_count; h++) {
        headcfg_t *c = &s->info.heads[h];
        fprintf(f, "head %d %s: range %g..%g m, sound speed %d m/s, gain %g, tvg %g, interval %d ms, frequency %d Hz\n",
                h, c->name, c->start_range, c->stop_range, c->sound_speed, c->gain, c->tvg_slope,
                c->ping_interval, c->center_freq);
    }
    fprintf(f, "address %s mask %s gateway %s\n", s->net.address, s->net.mask, s->net.gateway);
    pthread_mutex_unlock(&s->lock);
    return fclose(f) ? Z_WRITE_FAILED : Z_OK;
}

/* Network settings: a copy per read, written back by SetNetworkSettings. */
API int BVTSonar_GetNetworkSettings(sonar_t *s, netsettings_t **out)
{
    if (s->kind != K_NET)
        return Z_NOT_SUPPORTED;
    *out = malloc(sizeof **out);
    pthread_mutex_lock(&s->lock);
    **out = s->net;
    pthread_mutex_unlock(&s->lock);
    return Z_OK;
}

API int BVTSonar_SetNetworkSettings(sonar_t *s, const netsettings_t *n)
{
    if (s->kind != K_NET || !n)
        return s->kind != K_NET ? Z_NOT_SUPPORTED : Z_BAD_ARGUMENT;
    pthread_mutex_lock(&s->lock);
    s->net = *n;
    pthread_mutex_unlock(&s->lock);
    return Z_OK;
}

API void *BVTNetworkSettings_Destroy(netsettings_t *n) { free(n); return NULL; }
API int BVTNetworkSettings_GetAddressMode(netsettings_t *n, int *v) { *v = n->address_mode; return Z_OK; }
API int BVTNetworkSettings_GetDHCPServerEnabled(netsettings_t *n, int *v) { *v = n->dhcp_server; return Z_OK; }
API int BVTNetworkSettings_SetDHCPServerEnabled(netsettings_t *n, int v) { n->dhcp_server = v != 0; return Z_OK; }

API int BVTNetworkSettings_SetAddressMode(netsettings_t *n, int mode)
{
    if (mode != 1 && mode != 2)
        return Z_BAD_ARGUMENT;
    n->address_mode = mode;
    return Z_OK;
}

#define NET_TEXT(fn, field) \
    API int BVTNetworkSettings_Get##fn(netsettings_t *n, char *buffer, int size) { return put_text(buffer, size, n->field); } \
    API int BVTNetworkSettings_Set##fn(netsettings_t *n, const char *text) \
    { \
        char t[64]; struct in_addr a; \
        mcopy(t, sizeof t, text); \
        if (inet_pton(AF_INET, t, &a) != 1) return Z_BAD_ARGUMENT; \
        strcpy(n->field, t); \
        return Z_OK; \
    }
NET_TEXT(IPv4Address, address)
NET_TEXT(SubnetMask, mask)
NET_TEXT(Gateway, gateway)
NET_TEXT(IPv4MulticastAddress, multicast)

/* Heads: each GetHead gives a handle of its own, which keeps its sonar alive. */
API void *BVTHead_Destroy(head_t *h)
{
    if (h) {
        release(h->sonar);
        free(h);
    }
    return NULL;
}

/* For the image generators: a head's sonar, kept alive until sonar_release. */
void *head_sonar(void *head)
{
    sonar_t *s = ((head_t *)head)->sonar;
    pthread_mutex_lock(&s->lock);
    s->refs++;
    pthread_mutex_unlock(&s->lock);
    return s;
}

void sonar_release(void *sonar) { release(sonar); }

headcfg_t sonar_head(void *sonar, int id)
{
    sonar_t *s = sonar;
    pthread_mutex_lock(&s->lock);
    headcfg_t c = s->info.heads[id];
    pthread_mutex_unlock(&s->lock);
    return c;
}

headcfg_t *head_config(void *head) { head_t *h = head; return &h->sonar->info.heads[h->id]; }
int head_id(void *head) { return ((head_t *)head)->id; }

API int BVTHead_GetHeadID(head_t *h, int *id) { *id = h->id; return Z_OK; }
API int BVTHead_GetHeadName(head_t *h, char *buffer, int size) { return put_text(buffer, size, head_config(h)->name); }

API int BVTHead_SetHeadName(head_t *h, const char *name)
{
    mcopy(head_config(h)->name, sizeof head_config(h)->name, name);
    return Z_OK;
}

#define HEAD_GET(fn, type, field) \
    API int BVTHead_Get##fn(head_t *h, type *v) { *v = head_config(h)->field; return Z_OK; }
HEAD_GET(StartRange, float, start_range)
HEAD_GET(StopRange, float, stop_range)
HEAD_GET(MinimumRange, float, min_range)
HEAD_GET(MaximumRange, float, max_range)
HEAD_GET(SoundSpeed, int, sound_speed)
HEAD_GET(GainAdjustment, float, gain)
HEAD_GET(TVGSlope, float, tvg_slope)
HEAD_GET(AlternatePingModeEnabled, int, alternate_enabled)
HEAD_GET(CenterFreq, int, center_freq)
HEAD_GET(PingInterval, int, ping_interval)
HEAD_GET(HeadingOffset, float, heading_offset)

API int BVTHead_SupportsAlternatePingMode(head_t *h, int *v) { *v = head_config(h)->alternate_supported; return Z_OK; }

static int set_range(head_t *h, float *field, float value)
{
    headcfg_t *c = head_config(h);
    if (!(value >= c->min_range && value <= c->max_range))
        return Z_BAD_ARGUMENT;
    *field = value;
    return Z_OK;
}

API int BVTHead_SetStartRange(head_t *h, float v) { return set_range(h, &head_config(h)->start_range, v); }
API int BVTHead_SetStopRange(head_t *h, float v) { return set_range(h, &head_config(h)->stop_range, v); }
API int BVTHead_SetGainAdjustment(head_t *h, float v) { head_config(h)->gain = v; return Z_OK; }
API int BVTHead_SetTVGSlope(head_t *h, float v) { head_config(h)->tvg_slope = v; return Z_OK; }

API int BVTHead_SetSoundSpeed(head_t *h, int v)
{
    if (v < 1300 || v > 1700)
        return Z_BAD_ARGUMENT;
    head_config(h)->sound_speed = v;
    return Z_OK;
}

API int BVTHead_SetPingInterval(head_t *h, int v)
{
    if (v <= 0)
        return Z_BAD_ARGUMENT;
    head_config(h)->ping_interval = v;
    return Z_OK;
}

API int BVTHead_SetAlternatePingModeEnabled(head_t *h, int v)
{
    if (!head_config(h)->alternate_supported)
        return Z_NOT_SUPPORTED;
    head_config(h)->alternate_enabled = v != 0;
    return Z_OK;
}

API int BVTHead_GetPingCount(head_t *h, int *count)
{
    sonar_t *s = h->sonar;
    pthread_mutex_lock(&s->lock);
    /* A live head counts the pings it has sent, and the one it is making. */
    *count = s->kind == K_NET ? s->next_number[h->id] + 1 : s->counts[h->id];
    pthread_mutex_unlock(&s->lock);
    return Z_OK;
}

/* The simulated seabed: a wall across the fan at a distance that moves with the ping number.
 * Beam b sees it at distance / cos(bearing); beyond the stop range it sees nothing. */
float seabed_range(const headcfg_t *c, int number, float bearing_degrees)
{
    float distance = c->start_range + (c->stop_range - c->start_range) * (0.45f + 0.1f * sinf(0.2f * number));
    return distance / cosf(bearing_degrees * (float)M_PI / 180);
}

static void simulate_ping(ping_t *p, const headcfg_t *c, int id, int number)
{
    memset(p, 0, offsetof(ping_t, samples));
    p->head_id = id;
    p->number = number;
    p->timestamp = now_seconds();
    p->sound_speed = c->sound_speed;
    p->start_range = c->start_range;
    p->stop_range = c->stop_range;
    p->fov_min = c->fov_min;
    p->fov_max = c->fov_max;
    unsigned seed = number * 7919u + id;
    float step = (c->stop_range - c->start_range) / NBINS;
    for (int b = 0; b < NBEAMS; b++) {
        float bearing = c->fov_min + (b + 0.5f) * (c->fov_max - c->fov_min) / NBEAMS;
        float bottom = seabed_range(c, number, bearing);
        for (int i = 0; i < NBINS; i++) {
            float r = c->start_range + (i + 0.5f) * step, d = (r - bottom) / step;
            seed = seed * 1103515245u + 12345u;
            float v = 20 + (seed >> 16) % 60;
            if (d >= -1 && d <= 1)
                v = 30000;
            else if (d > 1)
                v += 3000 * expf(-d / 20);
            p->samples[b * NBINS + i] = (unsigned short)v;
        }
    }
}

static int read_ping(sonar_t *s, int h, int n, ping_t *p)
{
    if (n < 0 || n >= s->counts[h])
        return Z_NO_SUCH_PING;
    if (fseek(s->file, s->offsets[h][n], SEEK_SET) || fread(p, sizeof *p, 1, s->file) != 1)
        return Z_BAD_FILE;
    p->number = n;
    return Z_OK;
}

API int BVTHead_GetPing(head_t *h, int n, ping_t **out)
{
    sonar_t *s = h->sonar;
    ping_t *p = malloc(sizeof *p);
    int rc = Z_OK;
    pthread_mutex_lock(&s->lock);
    if (s->kind == K_FILE) {
        rc = read_ping(s, h->id, n, p);
    } else if (s->kind == K_NET) {
        headcfg_t c = s->info.heads[h->id];
        double now = now_seconds(), due = now;
        if (n < 0) {
            /* The next ping is due one ping interval after the last, and stamped then. */
            due = s->next_due[h->id] > now ? s->next_due[h->id] : now;
            n = s->next_number[h->id]++;
            s->next_due[h->id] = due + c.ping_interval / 1000.0;
            pthread_mutex_unlock(&s->lock);
            if (due > now)
                usleep((useconds_t)((due - now) * 1e6));
            pthread_mutex_lock(&s->lock);
        }
        simulate_ping(p, &c, h->id, n);
        p->timestamp = due;
    } else {
        rc = s->kind == K_RECORD ? Z_NOT_SUPPORTED : Z_NOT_OPEN;
    }
    pthread_mutex_unlock(&s->lock);
    if (rc != Z_OK)
        free(p);
    else
        *out = p;
    return rc;
}

API int BVTHead_GetPingMulticast(head_t *h, int n, ping_t **out) { return BVTHead_GetPing(h, n, out); }
API int BVTHead_ListenForPingMulticast(head_t *h, ping_t **out) { return BVTHead_GetPing(h, -1, out); }

API int BVTHead_PutPing(head_t *h, const ping_t *src)
{
    sonar_t *s = h->sonar;
    if (!src)
        return Z_BAD_ARGUMENT;
    ping_t *p = malloc(sizeof *p);
    *p = *src;
    p->head_id = h->id;
    pthread_mutex_lock(&s->lock);
    p->number = s->counts[h->id];
    long at = s->file ? ftell(s->file) + (long)sizeof(record_header) : 0;
    int rc = write_record(s, "PING", p, sizeof *p);
    if (rc == Z_OK)
        add_offset(s, h->id, at);
    pthread_mutex_unlock(&s->lock);
    free(p);
    return rc;
}

/* Pings: self-contained copies; they outlive the sonar they came from. */
API void *OBNOROPing_Destroy(ping_t *p) { free(p); return NULL; }
API int OBNOROPing_GetPingNumber(ping_t *p, int *v) { *v = p->number; return Z_OK; }
API int OBNOROPing_GetTimestamp(ping_t *p, double *v) { *v = p->timestamp; return Z_OK; }
API int OBNOROPing_HasNavData(ping_t *p, int *v) { *v = p->has_nav; return Z_OK; }

API int OBNOROPing_Copy(ping_t *p, ping_t **copy)
{
    *copy = malloc(sizeof **copy);
    **copy = *p;
    return Z_OK;
}

API int OBNOROPing_GetNavDataCopy(ping_t *p, navdata_t **nav)
{
    if (!p->has_nav)
        return Z_NOT_SET;
    *nav = malloc(sizeof **nav);
    **nav = p->nav;
    return Z_OK;
}

API int OBNOROPing_SetNavData(ping_t *p, const navdata_t *nav)
{
    if (!nav)
        return Z_BAD_ARGUMENT;
    p->nav = *nav;
    p->has_nav = 1;
    return Z_OK;
}

API int OBNOROPing_GetPositionerRotations(ping_t *p, double *x, double *y, double *z)
{
    *x = p->rotations[0];
    *y = p->rotations[1];
    *z = p->rotations[2];
    return Z_OK;
}
