/* Stand-in for the sonar SDK (libzalvenor4): images of a ping. The image generator resamples the
 * ping's samples at its head's current start and stop range into an XY (fan) image with the
 * sonar's apex at the bottom centre, or an R-Theta image (bearing across, range up), and finds
 * range profiles; colour mappers turn images into Bgr32 pixels with a colour map from a .cmap
 * file. See README. */
#include "zalvenor4.h"
#include <ctype.h>
#include <math.h>
#include <stdlib.h>
#include <string.h>

#define DEG (M_PI / 180)
#define NO_RETURN 999.0f

typedef struct generator {
    void *sonar;
    int head, xy_width, xy_height, rtheta_width, policy, filter, algorithm;
    float resolution, profile_start;
    unsigned short threshold;
} generator_t;

typedef struct magimage {
    int type, width, height, origin_row, origin_col;
    float start, stop, fov_min, fov_max;
    double resolution; /* metres per pixel (R-Theta: per row) */
    unsigned short *pixels;
} magimage_t;

typedef struct profile {
    float range[NBEAMS], bearing[NBEAMS], fov_min, fov_max;
    unsigned short intensity[NBEAMS], threshold;
    double resolution;
} profile_t;

typedef struct colormap {
    int count, top, bottom, automatic, top_minimum;
    float gamma;
    unsigned char rgb[256][3];
} colormap_t;

typedef struct colorimage { int width, height; unsigned int *pixels; } colorimage_t;

API void *OBNOROImageGenerator_Create(void)
{
    generator_t *g = calloc(1, sizeof *g);
    g->head = -1;
    g->xy_width = g->xy_height = g->rtheta_width = -1;
    g->policy = 4;
    g->algorithm = 1;
    g->threshold = 100;
    return g;
}

API void *OBNOROImageGenerator_Destroy(generator_t *g)
{
    if (g && g->sonar)
        sonar_release(g->sonar);
    free(g);
    return NULL;
}

API int OBNOROImageGenerator_SetHead(generator_t *g, void *head)
{
    if (!head)
        return Z_BAD_ARGUMENT;
    if (g->sonar)
        sonar_release(g->sonar);
    g->sonar = head_sonar(head);
    g->head = head_id(head);
    return Z_OK;
}

API int OBNOROImageGenerator_SetXYImageSize(generator_t *g, int width, int height)
{
    if ((width < 1 || height < 1) && (width != -1 || height != -1))
        return Z_BAD_ARGUMENT;
    g->xy_width = width;
    g->xy_height = height;
    return Z_OK;
}

API int OBNOROImageGenerator_SetRThetaImageWidth(generator_t *g, int width)
{
    if (width < 1 && width != -1)
        return Z_BAD_ARGUMENT;
    g->rtheta_width = width;
    return Z_OK;
}

/* A fixed range resolution; the policy then is no longer automatic. */
API int OBNOROImageGenerator_SetRangeResolution(generator_t *g, float metres)
{
    if (!(metres > 0))
        return Z_BAD_ARGUMENT;
    g->resolution = metres;
    g->policy = 0;
    return Z_OK;
}

API int OBNOROImageGenerator_SetImageResolutionPolicy(generator_t *g, int policy)
{
    if (policy < 0 || policy > 4)
        return Z_BAD_ARGUMENT;
    g->policy = policy;
    return Z_OK;
}

API int OBNOROImageGenerator_SetImageFilterFlags(generator_t *g, int flags) { g->filter = flags; return Z_OK; }
API int OBNOROImageGenerator_SetMapAlgorithm(generator_t *g, int a) { g->algorithm = a; return Z_OK; }
API int OBNOROImageGenerator_GetMapAlgorithm(generator_t *g, int *a) { *a = g->algorithm; return Z_OK; }
API int OBNOROImageGenerator_SetRangeProfileIntensityThreshold(generator_t *g, unsigned short t) { g->threshold = t; return Z_OK; }
API int OBNOROImageGenerator_SetRangeProfileStartRange(generator_t *g, float r) { g->profile_start = r; return Z_OK; }

/* The ping's sample at a range and bearing; 0 outside what the ping covers. */
static unsigned short sample(const ping_t *p, double range, double bearing)
{
    int beam = (int)floor((bearing - p->fov_min) / (p->fov_max - p->fov_min) * NBEAMS);
    int bin = (int)floor((range - p->start_range) / (p->stop_range - p->start_range) * NBINS);
    if (beam < 0 || beam >= NBEAMS || bin < 0 || bin >= NBINS)
        return 0;
    return p->samples[beam * NBINS + bin];
}

static int begin(generator_t *g, const ping_t *p, magimage_t **out, magimage_t **m, headcfg_t *c)
{
    if (!g->sonar)
        return Z_NOT_OPEN;
    if (!p)
        return Z_BAD_ARGUMENT;
    *c = sonar_head(g->sonar, g->head);
    *m = calloc(1, sizeof **m);
    (*m)->start = c->start_range;
    (*m)->stop = c->stop_range;
    (*m)->fov_min = c->fov_min;
    (*m)->fov_max = c->fov_max;
    *out = *m;
    return Z_OK;
}

/* Range and bearing (degrees) of a pixel; outside the image the same geometry extends. */
static void pixel_polar(const magimage_t *m, double row, double col, double *range, double *bearing)
{
    if (m->type == 0) {
        double x = (col - m->origin_col) * m->resolution, y = (m->origin_row - row) * m->resolution;
        *range = hypot(x, y);
        *bearing = atan2(x, y) / DEG;
    } else {
        *range = m->start + (m->height - row) * m->resolution;
        *bearing = m->fov_min + col * (m->fov_max - m->fov_min) / m->width;
    }
}

API int OBNOROImageGenerator_GetImageXY(generator_t *g, const ping_t *p, magimage_t **out)
{
    magimage_t *m;
    headcfg_t c;
    int rc = begin(g, p, out, &m, &c);
    if (rc)
        return rc;
    double half = sin(fmax(fabs(c.fov_min), fabs(c.fov_max)) * DEG) * c.stop_range;
    if (g->xy_width > 0) {
        m->width = g->xy_width;
        m->height = g->xy_height;
        m->resolution = fmax(c.stop_range / m->height, 2 * half / m->width);
    } else {
        m->resolution = g->policy == 0 ? g->resolution : c.stop_range / (2 * NBINS);
        m->height = (int)ceil(c.stop_range / m->resolution);
        m->width = (int)ceil(2 * half / m->resolution);
    }
    m->origin_row = m->height;
    m->origin_col = m->width / 2;
    m->pixels = calloc((size_t)m->width * m->height, sizeof *m->pixels);
    for (int row = 0; row < m->height; row++)
        for (int col = 0; col < m->width; col++) {
            double r, b;
            pixel_polar(m, row + 0.5, col + 0.5, &r, &b);
            if (r >= c.start_range && r <= c.stop_range && b >= c.fov_min && b <= c.fov_max)
                m->pixels[row * m->width + col] = sample(p, r, b);
        }
    return Z_OK;
}

API int OBNOROImageGenerator_GetImageRTheta(generator_t *g, const ping_t *p, magimage_t **out)
{
    magimage_t *m;
    headcfg_t c;
    int rc = begin(g, p, out, &m, &c);
    if (rc)
        return rc;
    m->type = 1;
    m->width = g->rtheta_width > 0 ? g->rtheta_width : NBEAMS;
    m->resolution = g->policy == 0 ? g->resolution : (c.stop_range - c.start_range) / NBINS;
    m->height = (int)ceil((c.stop_range - c.start_range) / m->resolution);
    m->origin_row = m->height;
    m->origin_col = m->width / 2;
    m->pixels = calloc((size_t)m->width * m->height, sizeof *m->pixels);
    for (int row = 0; row < m->height; row++)
        for (int col = 0; col < m->width; col++) {
            double r, b;
            pixel_polar(m, row + 0.5, col + 0.5, &r, &b);
            m->pixels[row * m->width + col] = sample(p, r, b);
        }
    return Z_OK;
}

/* Per beam, the first sample above the threshold from the profile's start range on. */
API int OBNOROImageGenerator_GetRangeProfile(generator_t *g, const ping_t *p, profile_t **out)
{
    if (!g->sonar)
        return Z_NOT_OPEN;
    if (!p)
        return Z_BAD_ARGUMENT;
    profile_t *f = calloc(1, sizeof *f);
    float step = (p->stop_range - p->start_range) / NBINS;
    f->fov_min = p->fov_min;
    f->fov_max = p->fov_max;
    f->threshold = g->threshold;
    f->resolution = step;
    for (int b = 0; b < NBEAMS; b++) {
        f->bearing[b] = p->fov_min + (b + 0.5f) * (p->fov_max - p->fov_min) / NBEAMS;
        f->range[b] = NO_RETURN;
        for (int i = 0; i < NBINS; i++) {
            float r = p->start_range + (i + 0.5f) * step;
            if (r >= g->profile_start && p->samples[b * NBINS + i] > g->threshold) {
                f->range[b] = r;
                f->intensity[b] = p->samples[b * NBINS + i];
                break;
            }
        }
    }
    *out = f;
    return Z_OK;
}

API void *OBNORORangeProfile_Destroy(profile_t *f) { free(f); return NULL; }
API int OBNORORangeProfile_GetCount(profile_t *f, int *n) { *n = NBEAMS; return Z_OK; }
API int OBNORORangeProfile_GetFOVMinAngle(profile_t *f, float *a) { *a = f->fov_min; return Z_OK; }
API int OBNORORangeProfile_GetFOVMaxAngle(profile_t *f, float *a) { *a = f->fov_max; return Z_OK; }
API int OBNORORangeProfile_GetIntensityThreshold(profile_t *f, unsigned short *t) { *t = f->threshold; return Z_OK; }
API int OBNORORangeProfile_GetRangeResolution(profile_t *f, double *r) { *r = f->resolution; return Z_OK; }

#define PROFILE_COPY(fn, type, field) \
    API int OBNORORangeProfile_Copy##fn(profile_t *f, type *values, int count) \
    { \
        if (!values || count < 0 || count > NBEAMS) return Z_BAD_ARGUMENT; \
        memcpy(values, f->field, count * sizeof *values); \
        return Z_OK; \
    }
PROFILE_COPY(RangeValues, float, range)
PROFILE_COPY(BearingValues, float, bearing)
PROFILE_COPY(IntensityValues, unsigned short, intensity)

API void *OBNOROMagImage_Destroy(magimage_t *m)
{
    if (m)
        free(m->pixels);
    free(m);
    return NULL;
}

API int OBNOROMagImage_GetWidth(magimage_t *m, int *v) { *v = m->width; return Z_OK; }
API int OBNOROMagImage_GetHeight(magimage_t *m, int *v) { *v = m->height; return Z_OK; }
API int OBNOROMagImage_GetOriginRow(magimage_t *m, int *v) { *v = m->origin_row; return Z_OK; }
API int OBNOROMagImage_GetOriginCol(magimage_t *m, int *v) { *v = m->origin_col; return Z_OK; }
API int OBNOROMagImage_GetImageType(magimage_t *m, int *v) { *v = m->type; return Z_OK; }
API int OBNOROMagImage_GetMaxRangeOfPixel(magimage_t *m, float *v) { *v = m->stop; return Z_OK; }
API int OBNOROMagImage_GetRangeResolution(magimage_t *m, double *v) { *v = m->resolution; return Z_OK; }
API int OBNOROMagImage_GetFOVMinAngle(magimage_t *m, float *v) { *v = m->fov_min; return Z_OK; }
API int OBNOROMagImage_GetFOVMaxAngle(magimage_t *m, float *v) { *v = m->fov_max; return Z_OK; }

API int OBNOROMagImage_GetBearingResolution(magimage_t *m, double *v)
{
    *v = m->type ? (m->fov_max - m->fov_min) / m->width : m->resolution / m->stop / DEG;
    return Z_OK;
}

API int OBNOROMagImage_GetPixel(magimage_t *m, int row, int col, unsigned short *v)
{
    if (row < 0 || row >= m->height || col < 0 || col >= m->width)
        return Z_BAD_ARGUMENT;
    *v = m->pixels[row * m->width + col];
    return Z_OK;
}

API int OBNOROMagImage_CopyBits(magimage_t *m, unsigned short *data, unsigned int len)
{
    size_t n = (size_t)m->width * m->height;
    memcpy(data, m->pixels, (len < n ? len : n) * sizeof *data);
    return Z_OK;
}

API int OBNOROMagImage_GetPixelRange(magimage_t *m, int row, int col, double *range)
{
    double bearing;
    pixel_polar(m, row + 0.5, col + 0.5, range, &bearing);
    return Z_OK;
}

API int OBNOROMagImage_GetPixelRelativeBearing(magimage_t *m, int row, int col, double *bearing)
{
    double range;
    pixel_polar(m, row + 0.5, col + 0.5, &range, bearing);
    return Z_OK;
}

API int OBNOROMagImage_GetPixelCoordinateAtRangeBearing(magimage_t *m, float range, float bearing, int *x, int *y)
{
    if (m->type == 0) {
        *x = (int)floor(m->origin_col + range * sin(bearing * DEG) / m->resolution);
        *y = (int)floor(m->origin_row - range * cos(bearing * DEG) / m->resolution);
    } else {
        *x = (int)floor((bearing - m->fov_min) / (m->fov_max - m->fov_min) * m->width);
        *y = (int)floor(m->height - (range - m->start) / m->resolution);
    }
    return Z_OK;
}

/* Colour maps, in the stand-in's own format: lines of "red green blue" (0..255) from the
 * weakest to the strongest echo, at least two; '#' starts a comment. */
API void *OBNOROColorMapper_Create(void)
{
    colormap_t *c = calloc(1, sizeof *c);
    c->count = 2;
    memset(c->rgb[1], 255, 3);
    c->top = 30000;
    c->bottom = 0;
    c->gamma = 1;
    return c;
}

API void *OBNOROColorMapper_Destroy(colormap_t *c) { free(c); return NULL; }

API int OBNOROColorMapper_Load(colormap_t *c, const char *file)
{
    char path[1024], line[256];
    unsigned char rgb[256][3];
    int count = 0;
    mcopy(path, sizeof path, file);
    FILE *f = fopen(path, "r");
    if (!f)
        return Z_FILE_OPEN_FAILED;
    while (fgets(line, sizeof line, f)) {
        int r, g, b;
        char *s = line;
        while (isspace((unsigned char)*s))
            s++;
        if (!*s || *s == '#')
            continue;
        if (count == 256 || sscanf(s, "%d %d %d", &r, &g, &b) != 3 || (r | g | b) & ~255) {
            count = -1;
            break;
        }
        rgb[count][0] = r, rgb[count][1] = g, rgb[count][2] = b;
        count++;
    }
    fclose(f);
    if (count < 2)
        return Z_COLORMAP_FAILED;
    memcpy(c->rgb, rgb, sizeof rgb);
    c->count = count;
    return Z_OK;
}

API int OBNOROColorMapper_SetGamma(colormap_t *c, float gamma)
{
    if (!(gamma > 0))
        return Z_BAD_ARGUMENT;
    c->gamma = gamma;
    return Z_OK;
}

API int OBNOROColorMapper_SetThresholds(colormap_t *c, int top, int bottom)
{
    if (top < bottom)
        return Z_BAD_ARGUMENT;
    c->top = top;
    c->bottom = bottom;
    return Z_OK;
}

API int OBNOROColorMapper_GetGamma(colormap_t *c, float *v) { *v = c->gamma; return Z_OK; }
API int OBNOROColorMapper_GetTopThreshold(colormap_t *c, int *v) { *v = c->top; return Z_OK; }
API int OBNOROColorMapper_GetBottomThreshold(colormap_t *c, int *v) { *v = c->bottom; return Z_OK; }
API int OBNOROColorMapper_GetAutoMode(colormap_t *c, int *v) { *v = c->automatic; return Z_OK; }
API int OBNOROColorMapper_SetAutoMode(colormap_t *c, int v) { c->automatic = v != 0; return Z_OK; }
API int OBNOROColorMapper_GetAutoModeTopThresholdMinimum(colormap_t *c, int *v) { *v = c->top_minimum; return Z_OK; }
API int OBNOROColorMapper_SetAutoModeTopThresholdMinimum(colormap_t *c, int v) { c->top_minimum = v; return Z_OK; }

static int get_color(colormap_t *c, int index, unsigned int *r, unsigned int *g, unsigned int *b)
{
    *r = c->rgb[index][0], *g = c->rgb[index][1], *b = c->rgb[index][2];
    return Z_OK;
}

API int OBNOROColorMapper_GetTopColor(colormap_t *c, unsigned int *r, unsigned int *g, unsigned int *b) { return get_color(c, c->count - 1, r, g, b); }
API int OBNOROColorMapper_GetBottomColor(colormap_t *c, unsigned int *r, unsigned int *g, unsigned int *b) { return get_color(c, 0, r, g, b); }

/* Intensities at or below the bottom threshold take the first colour, at or above the top the
 * last; between them the colour follows (intensity - bottom) / (top - bottom) raised to 1/gamma,
 * blended between the two nearest colours of the map.
 * In auto mode the thresholds follow the image: the top is its strongest pixel, but never below
 * the top-threshold minimum, and the bottom its weakest. */
API int OBNOROColorMapper_MapImage(colormap_t *c, const magimage_t *m, colorimage_t **out)
{
    if (!m)
        return Z_BAD_ARGUMENT;
    size_t n = (size_t)m->width * m->height;
    if (c->automatic && n) {
        int top = 0, bottom = 65535;
        for (size_t i = 0; i < n; i++) {
            if (m->pixels[i] > top) top = m->pixels[i];
            if (m->pixels[i] < bottom) bottom = m->pixels[i];
        }
        c->top = top > c->top_minimum ? top : c->top_minimum;
        c->bottom = bottom < c->top ? bottom : c->top;
    }
    colorimage_t *img = malloc(sizeof *img);
    img->width = m->width;
    img->height = m->height;
    img->pixels = malloc(n * sizeof *img->pixels + 1);
    for (size_t i = 0; i < n; i++) {
        double t = c->top > c->bottom ? ((double)m->pixels[i] - c->bottom) / (c->top - c->bottom) : m->pixels[i] > c->bottom;
        t = t <= 0 ? 0 : t >= 1 ? 1 : pow(t, 1 / c->gamma);
        double at = t * (c->count - 1);
        int k = at >= c->count - 1 ? c->count - 2 : (int)at;
        unsigned int rgb = 0;
        for (int j = 0; j < 3; j++)
            rgb = rgb << 8 | (unsigned)lround(c->rgb[k][j] + (at - k) * (c->rgb[k + 1][j] - c->rgb[k][j]));
        img->pixels[i] = rgb;
    }
    *out = img;
    return Z_OK;
}

API void *BVTColorImage_Destroy(colorimage_t *img)
{
    if (img)
        free(img->pixels);
    free(img);
    return NULL;
}

API int BVTColorImage_GetWidth(colorimage_t *img, int *v) { *v = img->width; return Z_OK; }
API int BVTColorImage_GetHeight(colorimage_t *img, int *v) { *v = img->height; return Z_OK; }

API int BVTColorImage_CopyBits(colorimage_t *img, unsigned int *data, unsigned int len)
{
    size_t n = (size_t)img->width * img->height;
    if (!data)
        return Z_BAD_ARGUMENT;
    memcpy(data, img->pixels, (len < n ? len : n) * sizeof *data);
    return Z_OK;
}
