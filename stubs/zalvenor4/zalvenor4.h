/* Stand-in for the sonar device and its SDK (libzalvenor4): the shared declarations of the
 * stand-in's own objects. Written from the callers in ZALVENOR and GalveTia.Sonar; see README. */
#ifndef ZALVENOR4_H
#define ZALVENOR4_H

#include <pthread.h>
#include <stdio.h>
#include <stddef.h>

#define API __attribute__((visibility("default")))

/* Status codes. 18 and 1015 are the codes that GalveTia.Sonar's SdkWrapper already names. */
enum {
    Z_OK = 0,
    Z_BAD_ARGUMENT = 2,
    Z_NOT_OPEN = 3,
    Z_FILE_OPEN_FAILED = 4,
    Z_BAD_FILE = 5,
    Z_NO_SUCH_PING = 6,
    Z_NOT_SUPPORTED = 7,
    Z_ALREADY_OPEN = 8,
    Z_WRITE_FAILED = 9,
    Z_NO_SUCH_HEAD = 10,
    Z_UNKNOWN_TYPE = 11,
    Z_NOT_SET = 12,
    Z_COLORMAP_FAILED = 13,
    Z_NOT_FOUND = 14,
    Z_NO_DEVICE = 15, /* the pan-and-tilt stand-in's too */
    Z_TIMEOUT = 18,
    Z_CONNECTION_TIMEOUT = 1015,
};

#define MAX_HEADS 4
#define NBEAMS 64   /* beams of a ping */
#define NBINS 256   /* samples per beam from start to stop range */

/* Navigation: every field keeps its own timestamp; INVALID_TIME marks a field never set. */
#define INVALID_TIME (-9999.0)
enum {
    NF_LATITUDE, NF_LONGITUDE, NF_HPE, NF_HEIGHT, NF_VPE, NF_DEPTH, NF_ALTITUDE, NF_HEADING,
    NF_HEADING_VELOCITY, NF_COG, NF_SOG, NF_PITCH, NF_ROLL, NF_YAW, NF_PITCH_RATE, NF_ROLL_RATE,
    NF_YAW_RATE, NF_ACCEL_X, NF_ACCEL_Y, NF_ACCEL_Z, NF_OFFSET_NORTH, NF_OFFSET_EAST,
    NF_OFFSET_FROM_LATLONG, NF_HEAVE, NF_NAVTIME, NF_COUNT
};
enum { NS_USER, NS_SOURCE, NS_UTM_ZONE, NS_COUNT };
typedef struct navdata {
    double value[NF_COUNT];
    double stamp[NF_COUNT];
    char text[NS_COUNT][256];
    double text_stamp[NS_COUNT];
} navdata_t;

typedef struct headcfg {
    char name[64];
    float min_range, max_range, start_range, stop_range;
    int sound_speed, center_freq, ping_interval, alternate_supported, alternate_enabled;
    float gain, tvg_slope, heading_offset, fov_min, fov_max;
} headcfg_t;

typedef struct ping {
    int head_id, number, sound_speed, has_nav;
    double timestamp, rotations[3];
    float start_range, stop_range, fov_min, fov_max;
    navdata_t nav;
    unsigned short samples[NBEAMS * NBINS]; /* beam-major: samples[beam * NBINS + bin] */
} ping_t;

double now_seconds(void);
/* A string from managed code: the data of a byte[] without a terminating zero. */
size_t mlen(const char *s);
void mcopy(char *dst, size_t size, const char *s);
int put_text(char *buffer, int size, const char *text);
headcfg_t *head_config(void *head);
int head_id(void *head);
void log_status(const char *text);
float seabed_range(const headcfg_t *c, int number, float bearing_degrees);
void nav_set(navdata_t *n, int field, double value);
void nav_set_text(navdata_t *n, int field, const char *text);
void nav_clear(navdata_t *n);
void *head_sonar(void *head);
void sonar_release(void *sonar);
headcfg_t sonar_head(void *sonar, int id);

#endif
