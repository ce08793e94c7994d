/* Stand-in for the pan-and-tilt unit and its SDK library (libzalvenor_pantilt4): a simulated unit
 * that answers only on the port named by the environment variable ZALVENOR_PANTILT_PORT (unset:
 * no unit answers anywhere). Each axis turns at its set speed; angles are the unit's raw degrees,
 * 180 straight ahead. Status codes are those of libzalvenor4. See README. */
#include <math.h>
#include <pthread.h>
#include <stdlib.h>
#include <string.h>
#include <sys/time.h>

#define API __attribute__((visibility("default")))

enum { Z_OK = 0, Z_BAD_ARGUMENT = 2, Z_NOT_OPEN = 3, Z_NO_DEVICE = 15 };
enum { PAN = 1, TILT = 2 };
enum { STILL, TURNING, MOVING_TO };

typedef struct axis {
    float angle, target, speed, low, high;
    int mode, direction;
} axis_t;

typedef struct pantilt {
    pthread_mutex_t lock;
    int open;
    double updated;
    axis_t axes[3];
} pantilt_t;

size_t mlen(const char *s);

static double now(void)
{
    struct timeval tv;
    gettimeofday(&tv, NULL);
    return tv.tv_sec + tv.tv_usec / 1e6;
}

/* Moves both axes on by the time that has passed since the last call. */
static void advance(pantilt_t *p)
{
    double t = now(), dt = t - p->updated;
    p->updated = t;
    for (int i = PAN; i <= TILT; i++) {
        axis_t *a = &p->axes[i];
        float step = (float)(a->speed * dt);
        if (a->mode == TURNING) {
            a->angle += a->direction * step;
        } else if (a->mode == MOVING_TO) {
            float left = a->target - a->angle;
            if (fabsf(left) <= step)
                a->angle = a->target, a->mode = STILL;
            else
                a->angle += left > 0 ? step : -step;
        }
        if (a->angle <= a->low || a->angle >= a->high) {
            a->angle = a->angle < a->low ? a->low : a->angle > a->high ? a->high : a->angle;
            if (a->mode == TURNING)
                a->mode = STILL;
        }
    }
}

API int OBNOROPanTilt_Create(pantilt_t **out)
{
    pantilt_t *p = calloc(1, sizeof *p);
    pthread_mutex_init(&p->lock, NULL);
    p->axes[PAN] = (axis_t){ 180, 180, 10, 0, 360, STILL, 0 };
    p->axes[TILT] = (axis_t){ 180, 180, 10, 110, 245, STILL, 0 };
    p->updated = now();
    *out = p;
    return Z_OK;
}

API void *OBNOROPanTilt_Destroy(pantilt_t *p)
{
    if (p)
        pthread_mutex_destroy(&p->lock);
    free(p);
    return NULL;
}

API int OBNOROPanTilt_OpenFast(pantilt_t *p, const char *port)
{
    const char *unit = getenv("ZALVENOR_PANTILT_PORT");
    size_t n = mlen(port);
    if (!unit || strlen(unit) != n || strncmp(unit, port, n))
        return Z_NO_DEVICE;
    pthread_mutex_lock(&p->lock);
    advance(p);
    p->open = 1;
    pthread_mutex_unlock(&p->lock);
    return Z_OK;
}

API int OBNOROPanTilt_Open(pantilt_t *p, const char *port) { return OBNOROPanTilt_OpenFast(p, port); }

/* Runs 'command' on an axis of an open unit, with the angles brought up to date. */
#define WITH_AXIS(p, axis_number, command) \
    do { \
        if (axis_number != PAN && axis_number != TILT) return Z_BAD_ARGUMENT; \
        pthread_mutex_lock(&p->lock); \
        if (!p->open) { pthread_mutex_unlock(&p->lock); return Z_NOT_OPEN; } \
        advance(p); \
        axis_t *a = &p->axes[axis_number]; \
        command; \
        pthread_mutex_unlock(&p->lock); \
        return Z_OK; \
    } while (0)

API int OBNOROPanTilt_Close(pantilt_t *p)
{
    pthread_mutex_lock(&p->lock);
    advance(p);
    p->axes[PAN].mode = p->axes[TILT].mode = STILL;
    p->open = 0;
    pthread_mutex_unlock(&p->lock);
    return Z_OK;
}

API int OBNOROPanTilt_GetAngle(pantilt_t *p, int axis, float *angle) { WITH_AXIS(p, axis, *angle = a->angle); }
API int OBNOROPanTilt_Stop(pantilt_t *p, int axis) { WITH_AXIS(p, axis, a->mode = STILL); }

API int OBNOROPanTilt_EmergencyStop(pantilt_t *p)
{
    OBNOROPanTilt_Stop(p, TILT);
    return OBNOROPanTilt_Stop(p, PAN);
}

API int OBNOROPanTilt_SetSpeed(pantilt_t *p, int axis, float speed)
{
    if (!(speed >= 1 && speed <= 30))
        return Z_BAD_ARGUMENT;
    WITH_AXIS(p, axis, a->speed = speed);
}

API int OBNOROPanTilt_BeginMoving(pantilt_t *p, int axis, float speed, int direction)
{
    if (!(speed >= 1 && speed <= 30) || (direction != 1 && direction != -1))
        return Z_BAD_ARGUMENT;
    WITH_AXIS(p, axis, (a->speed = speed, a->direction = direction, a->mode = TURNING));
}

API int OBNOROPanTilt_MoveToAngle(pantilt_t *p, int axis, float degrees)
{
    WITH_AXIS(p, axis, (a->target = degrees < a->low ? a->low : degrees > a->high ? a->high : degrees, a->mode = MOVING_TO));
}

API int OBNOROPanTilt_IsAsyncCommandInProgress(pantilt_t *p, int *busy)
{
    pthread_mutex_lock(&p->lock);
    advance(p);
    *busy = p->axes[PAN].mode == MOVING_TO || p->axes[TILT].mode == MOVING_TO;
    pthread_mutex_unlock(&p->lock);
    return Z_OK;
}

API int OBNOROPanTilt_GetHardwareCommDelayMilliseconds(pantilt_t *p, int *ms)
{
    if (!p->open)
        return Z_NOT_OPEN;
    *ms = 20;
    return Z_OK;
}
