/* Stand-in for the sonar SDK (libzalvenor4): version, error texts, logging, and the helpers that
 * the stand-in's other files share. See README. */
#include "zalvenor4.h"
#include <stdint.h>
#include <string.h>
#include <sys/time.h>

static FILE *log_target;
static int log_level = 2;

double now_seconds(void)
{
    struct timeval tv;
    gettimeofday(&tv, NULL);
    return tv.tv_sec + tv.tv_usec / 1e6;
}

/* Strings from managed code are the data of a pinned byte[] with no terminating zero
 * (ZALVENOR InteropHelpers.StringToUtf8Ptr). The runtime keeps an array's length in the word
 * just before its data; the length is read from there. */
API size_t mlen(const char *s)
{
    uint64_t n;
    if (!s)
        return 0;
    memcpy(&n, s - sizeof n, sizeof n);
    n &= 0xffffffffu;
    return n > (1u << 20) ? strlen(s) : strnlen(s, (size_t)n);
}

API void mcopy(char *dst, size_t size, const char *s)
{
    size_t n = mlen(s);
    if (n >= size)
        n = size - 1;
    memcpy(dst, s ? s : "", n);
    dst[n] = 0;
}

int put_text(char *buffer, int size, const char *text)
{
    if (!buffer || size <= 0)
        return Z_BAD_ARGUMENT;
    strncpy(buffer, text, size - 1);
    buffer[size - 1] = 0;
    return Z_OK;
}

API void ZALVENOR_Init(void) {}
API void ZALVENOR_Shutdown(void) {}
API int ZALVENOR_MajorVersion(void) { return 4; }
API int ZALVENOR_MinorVersion(void) { return 0; }
API int ZALVENOR_BuildNumber(void) { return 1; }

static const struct { int code; const char *name, *text; } errors[] = {
    { Z_OK, "SUCCESS", "The operation succeeded." },
    { Z_BAD_ARGUMENT, "BAD_ARGUMENT", "An argument is out of range or missing." },
    { Z_NOT_OPEN, "NOT_OPEN", "The sonar is not open." },
    { Z_FILE_OPEN_FAILED, "FILE_OPEN_FAILED", "The file could not be opened or created." },
    { Z_BAD_FILE, "BAD_FILE", "The file is not a sonar file of this format." },
    { Z_NO_SUCH_PING, "NO_SUCH_PING", "There is no ping with this number." },
    { Z_NOT_SUPPORTED, "NOT_SUPPORTED", "This sonar does not support the operation." },
    { Z_ALREADY_OPEN, "ALREADY_OPEN", "The sonar is already open." },
    { Z_WRITE_FAILED, "WRITE_FAILED", "Writing to the file failed." },
    { Z_NO_SUCH_HEAD, "NO_SUCH_HEAD", "There is no head with this number." },
    { Z_UNKNOWN_TYPE, "UNKNOWN_TYPE", "The sonar type is not known." },
    { Z_NOT_SET, "NOT_SET", "The value has not been set." },
    { Z_COLORMAP_FAILED, "COLORMAP_FAILED", "The colour map file could not be read." },
    { Z_NOT_FOUND, "NOT_FOUND", "Nothing was found at this index." },
    { Z_NO_DEVICE, "NO_DEVICE", "No pan-and-tilt unit answers on this port." },
    { Z_TIMEOUT, "TIMEOUT", "No ping arrived in time." },
    { Z_CONNECTION_TIMEOUT, "CONNECTION_TIMEOUT", "The connection to the sonar timed out." },
};

static int error_index(int code)
{
    for (size_t i = 0; i < sizeof errors / sizeof errors[0]; i++)
        if (errors[i].code == code)
            return (int)i;
    return -1;
}

API const char *OBNOROError_GetName(int code)
{
    int i = error_index(code);
    return i < 0 ? "UNKNOWN_ERROR" : errors[i].name;
}

API const char *OBNOROError_GetString(int code)
{
    int i = error_index(code);
    return i < 0 ? "An unknown error occurred." : errors[i].text;
}

API int OBNOROLogger_SetTarget(const char *target)
{
    char name[1024];
    mcopy(name, sizeof name, target);
    if (log_target && log_target != stdout && log_target != stderr)
        fclose(log_target);
    log_target = !strcmp(name, "stdout") ? stdout : !strcmp(name, "stderr") ? stderr : fopen(name, "a");
    return log_target ? Z_OK : Z_FILE_OPEN_FAILED;
}

API int OBNOROLogger_SetLevel(int level)
{
    log_level = level;
    return Z_OK;
}

void log_status(const char *text)
{
    if (log_target && log_level >= 2)
        fprintf(log_target, "zalvenor4: %s\n", text), fflush(log_target);
}
