/* Stand-in for the SDK's navigation controller (libzalvenor_navcontroller4). Initialize opens the
 * port name as a readable device file: a serial port (set up with the given line settings), a
 * FIFO or a plain file of NMEA lines, which is followed as it grows. Start runs a reader that
 * parses each enabled sentence into a new NavData (those of libzalvenor4) that holds the whole fix
 * so far, updated by that sentence; getNewMessage hands them out in order and waits while there
 * is none. See README. */
#include "zalvenor4.h"
#include <ctype.h>
#include <errno.h>
#include <fcntl.h>
#include <math.h>
#include <stdlib.h>
#include <string.h>
#include <termios.h>
#include <time.h>
#include <unistd.h>

/* NavData of libzalvenor4, through its public functions. */
void *BVTNavData_Create(void);
void *BVTNavData_Destroy(void *n);
int BVTNavData_CloneFrom(void *n, void *other);
int BVTNavData_Merge(void *n, void *other);
int BVTNavData_SetLatitude(void *n, double v);
int BVTNavData_SetLongitude(void *n, double v);
int BVTNavData_SetHeight(void *n, float v);
int BVTNavData_SetHorizontalPrecisionError(void *n, float v);
int BVTNavData_SetDepth(void *n, float v);
int BVTNavData_SetAltitude(void *n, float v);
int BVTNavData_SetHeading(void *n, float v);
int BVTNavData_SetCourseOverGround(void *n, float v);
int BVTNavData_SetSpeedOverGround(void *n, float v);
int BVTNavData_SetNavTime(void *n, double v);

enum { GGA = 1, RMC, RMC_COG, GLL, ZDA, HDG, HDT, DBS, DBT, HDM, MESSAGE_TYPES };
#define QUEUE 256

typedef struct controller {
    pthread_mutex_t lock;
    pthread_cond_t arrived;
    pthread_t reader;
    int fd, running, checksum, timeout;
    int enabled[MESSAGE_TYPES];
    void *queue[QUEUE];
    int head, count;
    void *latest;
    char line[512];
    int length;
} controller_t;

API void *BVTNavController_Create(void)
{
    controller_t *c = calloc(1, sizeof *c);
    pthread_mutex_init(&c->lock, NULL);
    pthread_cond_init(&c->arrived, NULL);
    c->fd = -1;
    c->latest = BVTNavData_Create();
    return c;
}

API void BVTNavController_Stop(controller_t *c);

API void *BVTNavController_Destroy(controller_t *c)
{
    if (!c)
        return NULL;
    BVTNavController_Stop(c);
    if (c->fd >= 0)
        close(c->fd);
    while (c->count)
        BVTNavData_Destroy(c->queue[c->head]), c->head = (c->head + 1) % QUEUE, c->count--;
    BVTNavData_Destroy(c->latest);
    free(c);
    return NULL;
}

static speed_t baud(unsigned int bps)
{
    static const struct { unsigned int bps; speed_t code; } rates[] = {
        { 1200, B1200 }, { 2400, B2400 }, { 4800, B4800 }, { 9600, B9600 }, { 19200, B19200 },
        { 38400, B38400 }, { 57600, B57600 }, { 115200, B115200 }, { 230400, B230400 } };
    for (size_t i = 0; i < sizeof rates / sizeof rates[0]; i++)
        if (rates[i].bps == bps)
            return rates[i].code;
    return 0;
}

API int BVTNavController_Initialize(controller_t *c, const char *port, unsigned int bps, int databits,
                                    int parity, int stopbits, int flowcontrol)
{
    char path[1024];
    mcopy(path, sizeof path, port);
    if (databits < 5 || databits > 8 || parity < 0 || parity > 2 || stopbits < 1 || stopbits > 2)
        return Z_BAD_ARGUMENT;
    int fd = open(path, O_RDONLY | O_NOCTTY | O_NONBLOCK);
    if (fd < 0)
        return Z_FILE_OPEN_FAILED;
    if (isatty(fd)) {
        struct termios t;
        static const tcflag_t sizes[] = { CS5, CS6, CS7, CS8 };
        if (!baud(bps) || tcgetattr(fd, &t)) {
            close(fd);
            return Z_BAD_ARGUMENT;
        }
        cfmakeraw(&t);
        cfsetispeed(&t, baud(bps));
        cfsetospeed(&t, baud(bps));
        t.c_cflag = (t.c_cflag & ~(CSIZE | PARENB | PARODD | CSTOPB | CRTSCTS)) | CREAD | CLOCAL | sizes[databits - 5];
        t.c_cflag |= (parity ? PARENB : 0) | (parity == 1 ? PARODD : 0) | (stopbits == 2 ? CSTOPB : 0);
        t.c_cflag |= flowcontrol == 2 ? CRTSCTS : 0;
        t.c_iflag = flowcontrol == 1 ? IXON | IXOFF : 0;
        tcsetattr(fd, TCSANOW, &t);
    }
    if (c->fd >= 0)
        close(c->fd);
    c->fd = fd;
    c->length = 0;
    return Z_OK;
}

static int checksum_ok(const char *s)
{
    const char *star = strchr(s, '*');
    unsigned sum = 0, given;
    if (!star || sscanf(star + 1, "%2x", &given) != 1)
        return 0;
    for (const char *p = s + 1; p < star; p++)
        sum ^= (unsigned char)*p;
    return sum == given;
}

/* Splits a sentence at its commas (up to the checksum) into at most 'max' fields. */
static int split(char *s, char **fields, int max)
{
    int n = 0;
    char *star = strchr(s, '*');
    if (star)
        *star = 0;
    while (n < max) {
        fields[n++] = s;
        s = strchr(s, ',');
        if (!s)
            break;
        *s++ = 0;
    }
    return n;
}

static int angle(const char *value, const char *hemisphere, int degree_digits, double *out)
{
    if (strlen(value) < (size_t)degree_digits + 2 || !*hemisphere)
        return 0;
    char degrees[4] = { 0 };
    memcpy(degrees, value, degree_digits);
    *out = atof(degrees) + atof(value + degree_digits) / 60;
    if (*hemisphere == 'S' || *hemisphere == 'W')
        *out = -*out;
    return 1;
}

static double seconds_of_day(const char *hhmmss)
{
    if (strlen(hhmmss) < 6)
        return NAN;
    return ((hhmmss[0] - '0') * 10 + hhmmss[1] - '0') * 3600.0 + ((hhmmss[2] - '0') * 10 + hhmmss[3] - '0') * 60.0 + atof(hhmmss + 4);
}

static double utc_days(int year, int month, int day)
{
    struct tm t = { 0 };
    t.tm_year = year - 1900, t.tm_mon = month - 1, t.tm_mday = day;
    return (double)timegm(&t);
}

static void set_position(void *n, char **f, int at)
{
    double lat, lon;
    if (angle(f[at], f[at + 1], 2, &lat) && angle(f[at + 2], f[at + 3], 3, &lon)) {
        BVTNavData_SetLatitude(n, lat);
        BVTNavData_SetLongitude(n, lon);
    }
}

/* Parses one sentence into a new NavData; NULL when it is not one of the enabled sentences. */
static void *parse(controller_t *c, const char *sentence)
{
    char s[512], *f[24];
    const char *type = sentence + 3;
    int kind = 0;
    if (sentence[0] != '$' || strlen(sentence) < 6 || (c->checksum && !checksum_ok(sentence)))
        return NULL;
    static const char *names[] = { "", "GGA", "RMC", "RMC", "GLL", "ZDA", "HDG", "HDT", "DBS", "DBT", "HDM" };
    for (int k = 1; k < MESSAGE_TYPES; k++)
        if (!strncmp(type, names[k], 3) && (c->enabled[k] || (k == RMC && c->enabled[RMC_COG])))
            kind = k;
    if (!kind)
        return NULL;
    strncpy(s, sentence, sizeof s - 1);
    s[sizeof s - 1] = 0;
    int n = split(s, f, 24);
    void *nav = BVTNavData_Create();
    switch (kind) {
    case GGA:
        if (n < 10)
            break;
        set_position(nav, f, 2);
        if (*f[8]) BVTNavData_SetHorizontalPrecisionError(nav, (float)atof(f[8]));
        if (*f[9]) BVTNavData_SetHeight(nav, (float)atof(f[9]));
        break;
    case RMC_COG:
    case RMC:
        if (n < 10 || *f[2] != 'A')
            break;
        if (c->enabled[RMC]) {
            set_position(nav, f, 3);
            if (*f[7]) BVTNavData_SetSpeedOverGround(nav, (float)(atof(f[7]) * 1852 / 3600));
            if (strlen(f[9]) == 6 && strlen(f[1]) >= 6) {
                int d = atoi(f[9]);
                BVTNavData_SetNavTime(nav, utc_days(2000 + d % 100, d / 100 % 100, d / 10000) + seconds_of_day(f[1]));
            }
        }
        if (c->enabled[RMC_COG] && *f[8])
            BVTNavData_SetCourseOverGround(nav, (float)atof(f[8]));
        break;
    case GLL:
        if (n >= 5)
            set_position(nav, f, 1);
        break;
    case ZDA:
        if (n >= 5 && *f[2] && *f[3] && *f[4])
            BVTNavData_SetNavTime(nav, utc_days(atoi(f[4]), atoi(f[3]), atoi(f[2])) + seconds_of_day(f[1]));
        break;
    case HDG:
        if (n >= 2 && *f[1]) {
            double heading = atof(f[1]);
            if (n >= 4 && *f[2]) heading += (*f[3] == 'W' ? -1 : 1) * atof(f[2]);
            if (n >= 6 && *f[4]) heading += (*f[5] == 'W' ? -1 : 1) * atof(f[4]);
            BVTNavData_SetHeading(nav, (float)fmod(heading + 360, 360));
        }
        break;
    case HDT:
    case HDM:
        if (n >= 2 && *f[1])
            BVTNavData_SetHeading(nav, (float)atof(f[1]));
        break;
    case DBS:
    case DBT:
        if (n >= 4 && *f[3])
            (kind == DBS ? BVTNavData_SetDepth : BVTNavData_SetAltitude)(nav, (float)atof(f[3]));
        break;
    }
    return nav;
}

static int take_sentence(controller_t *c, const char *sentence)
{
    void *nav = parse(c, sentence);
    if (!nav)
        return 0;
    pthread_mutex_lock(&c->lock);
    BVTNavData_Merge(c->latest, nav);
    BVTNavData_CloneFrom(nav, c->latest);
    if (c->count == QUEUE) {
        BVTNavData_Destroy(c->queue[c->head]);
        c->head = (c->head + 1) % QUEUE;
        c->count--;
    }
    c->queue[(c->head + c->count++) % QUEUE] = nav;
    pthread_cond_broadcast(&c->arrived);
    pthread_mutex_unlock(&c->lock);
    return 1;
}

static void *read_port(void *arg)
{
    controller_t *c = arg;
    while (c->running) {
        char ch;
        ssize_t got = read(c->fd, &ch, 1);
        if (got < 1) {
            if (got < 0 && errno != EAGAIN && errno != EINTR)
                break;
            usleep(20000); /* no data yet, or the end of a file that may still grow */
            continue;
        }
        if (ch == '\n' || ch == '\r') {
            c->line[c->length] = 0;
            if (c->length)
                take_sentence(c, c->line);
            c->length = 0;
        } else if (c->length < (int)sizeof c->line - 1) {
            c->line[c->length++] = ch;
        }
    }
    return NULL;
}

API void BVTNavController_Start(controller_t *c)
{
    if (c->running || c->fd < 0)
        return;
    c->running = 1;
    pthread_create(&c->reader, NULL, read_port, c);
}

API void BVTNavController_Stop(controller_t *c)
{
    if (!c->running)
        return;
    c->running = 0;
    pthread_join(c->reader, NULL);
}

API int BVTNavController_getNewMessage(controller_t *c, void **nav)
{
    struct timespec until;
    clock_gettime(CLOCK_REALTIME, &until);
    until.tv_sec += c->timeout;
    pthread_mutex_lock(&c->lock);
    while (!c->count) {
        if (c->timeout > 0 ? pthread_cond_timedwait(&c->arrived, &c->lock, &until) : pthread_cond_wait(&c->arrived, &c->lock)) {
            pthread_mutex_unlock(&c->lock);
            return Z_TIMEOUT;
        }
    }
    *nav = c->queue[c->head];
    c->head = (c->head + 1) % QUEUE;
    c->count--;
    pthread_mutex_unlock(&c->lock);
    return Z_OK;
}

API int BVTNavController_getNavData(controller_t *c, void **nav)
{
    *nav = BVTNavData_Create();
    pthread_mutex_lock(&c->lock);
    BVTNavData_CloneFrom(*nav, c->latest);
    pthread_mutex_unlock(&c->lock);
    return Z_OK;
}

API unsigned int BVTNavController_newMessageCount(controller_t *c) { return (unsigned int)c->count; }

API int BVTNavController_enableMessage(controller_t *c, int type)
{
    if (type < 1 || type >= MESSAGE_TYPES)
        return Z_BAD_ARGUMENT;
    c->enabled[type] = 1;
    return Z_OK;
}

API int BVTNavController_isMessageEnabled(controller_t *c, int type) { return type > 0 && type < MESSAGE_TYPES && c->enabled[type]; }
API void BVTNavController_disableAllMessages(controller_t *c) { memset(c->enabled, 0, sizeof c->enabled); }
API void BVTNavController_enableAllMessages(controller_t *c) { for (int k = 1; k < MESSAGE_TYPES; k++) c->enabled[k] = 1; }
API void BVTNavController_enableChecksumTest(controller_t *c, int enable) { c->checksum = enable != 0; }
API int BVTNavController_isChecksumTestEnabled(controller_t *c) { return c->checksum; }
API void BVTNavController_setWaitTimeout(controller_t *c, int seconds) { c->timeout = seconds; }
API int BVTNavController_getWaitTimeout(controller_t *c) { return c->timeout; }

API int BVTNavController_parseNMEA(controller_t *c, const char *sentence, int *success)
{
    char s[512];
    mcopy(s, sizeof s, sentence);
    s[strcspn(s, "\r\n")] = 0;
    *success = take_sentence(c, s);
    return Z_OK;
}
