/* Stand-in for the sonar SDK (libzalvenor4): navigation data. Every field keeps the time it was
 * set; a field set to NaN, or never set, has INVALID_TIME and its getter fails. See README. */
#include "zalvenor4.h"
#include <math.h>
#include <stdlib.h>
#include <string.h>

void nav_clear(navdata_t *n)
{
    memset(n, 0, sizeof *n);
    for (int f = 0; f < NF_COUNT; f++)
        n->stamp[f] = INVALID_TIME;
    for (int f = 0; f < NS_COUNT; f++)
        n->text_stamp[f] = INVALID_TIME;
}

void nav_set(navdata_t *n, int field, double value)
{
    n->value[field] = value;
    n->stamp[field] = isnan(value) || value < INVALID_TIME ? INVALID_TIME : now_seconds();
}

void nav_set_text(navdata_t *n, int field, const char *text)
{
    snprintf(n->text[field], sizeof n->text[field], "%s", text);
    n->text_stamp[field] = now_seconds();
}

API void *BVTNavData_Create(void)
{
    navdata_t *n = malloc(sizeof *n);
    nav_clear(n);
    return n;
}

API void *BVTNavData_Destroy(navdata_t *n) { free(n); return NULL; }

API int BVTNavData_CloneFrom(navdata_t *n, const navdata_t *other)
{
    if (!other)
        return Z_BAD_ARGUMENT;
    *n = *other;
    return Z_OK;
}

API int BVTNavData_IsEmpty(navdata_t *n, int *empty)
{
    *empty = 1;
    for (int f = 0; f < NF_COUNT; f++)
        if (n->stamp[f] != INVALID_TIME)
            *empty = 0;
    return Z_OK;
}

/* Takes every field of 'other' that is newer than this object's own. */
API int BVTNavData_Merge(navdata_t *n, const navdata_t *other)
{
    if (!other)
        return Z_BAD_ARGUMENT;
    for (int f = 0; f < NF_COUNT; f++)
        if (other->stamp[f] != INVALID_TIME && other->stamp[f] >= n->stamp[f])
            n->value[f] = other->value[f], n->stamp[f] = other->stamp[f];
    for (int f = 0; f < NS_COUNT; f++)
        if (other->text_stamp[f] != INVALID_TIME && other->text_stamp[f] >= n->text_stamp[f])
            memcpy(n->text[f], other->text[f], sizeof n->text[f]), n->text_stamp[f] = other->text_stamp[f];
    return Z_OK;
}

/* Clears the fields that are older than 'max_age' seconds, as the callers pass it
 * (FileManager.NavStaleTimeout), and counts the fields that remain. */
API int BVTNavData_ClearStaleFields(navdata_t *n, double max_age, int *remaining)
{
    double oldest = now_seconds() - max_age;
    *remaining = 0;
    for (int f = 0; f < NF_COUNT; f++) {
        if (n->stamp[f] != INVALID_TIME && n->stamp[f] < oldest)
            n->stamp[f] = INVALID_TIME;
        *remaining += n->stamp[f] != INVALID_TIME;
    }
    return Z_OK;
}

#define NAV_FIELD(name, type, field) \
    API int BVTNavData_Get##name(navdata_t *n, type *v) \
    { \
        if (n->stamp[field] == INVALID_TIME) return Z_NOT_SET; \
        *v = (type)n->value[field]; \
        return Z_OK; \
    } \
    API int BVTNavData_Get##name##Timestamp(navdata_t *n, double *t) { *t = n->stamp[field]; return Z_OK; } \
    API int BVTNavData_Set##name(navdata_t *n, type v) { nav_set(n, field, v); return Z_OK; }
NAV_FIELD(Latitude, double, NF_LATITUDE)
NAV_FIELD(Longitude, double, NF_LONGITUDE)
NAV_FIELD(HorizontalPrecisionError, float, NF_HPE)
NAV_FIELD(Height, float, NF_HEIGHT)
NAV_FIELD(VerticalPrecisionError, float, NF_VPE)
NAV_FIELD(Depth, float, NF_DEPTH)
NAV_FIELD(Altitude, float, NF_ALTITUDE)
NAV_FIELD(Heading, float, NF_HEADING)
NAV_FIELD(HeadingVelocity, float, NF_HEADING_VELOCITY)
NAV_FIELD(CourseOverGround, float, NF_COG)
NAV_FIELD(SpeedOverGround, float, NF_SOG)
NAV_FIELD(PitchAngle, float, NF_PITCH)
NAV_FIELD(RollAngle, float, NF_ROLL)
NAV_FIELD(YawAngle, float, NF_YAW)
NAV_FIELD(PitchRate, float, NF_PITCH_RATE)
NAV_FIELD(RollRate, float, NF_ROLL_RATE)
NAV_FIELD(YawRate, float, NF_YAW_RATE)
NAV_FIELD(AccelerationX, float, NF_ACCEL_X)
NAV_FIELD(AccelerationY, float, NF_ACCEL_Y)
NAV_FIELD(AccelerationZ, float, NF_ACCEL_Z)
NAV_FIELD(OffsetNorth, double, NF_OFFSET_NORTH)
NAV_FIELD(OffsetEast, double, NF_OFFSET_EAST)
NAV_FIELD(OffsetIsFromLatLongFlag, int, NF_OFFSET_FROM_LATLONG)
NAV_FIELD(Heave, float, NF_HEAVE)
NAV_FIELD(NavTime, double, NF_NAVTIME)

#define NAV_TEXT(name, field) \
    API int BVTNavData_Get##name(navdata_t *n, char *buffer, int size) \
    { return n->text_stamp[field] == INVALID_TIME ? Z_NOT_SET : put_text(buffer, size, n->text[field]); } \
    API int BVTNavData_Get##name##Timestamp(navdata_t *n, double *t) { *t = n->text_stamp[field]; return Z_OK; } \
    API int BVTNavData_Set##name(navdata_t *n, const char *text) \
    { \
        char t[256]; \
        mcopy(t, sizeof t, text); \
        nav_set_text(n, field, t); \
        return Z_OK; \
    }
NAV_TEXT(UserNavString, NS_USER)
NAV_TEXT(Source, NS_SOURCE)
NAV_TEXT(UTMLongitudeZone, NS_UTM_ZONE)
