/* Stand-in for the sonar SDK (libzalvenor4): sonar discovery. The simulated sonar (sonar.c)
 * answers the agent's query on this machine's loopback address a moment after Start; the list
 * stays as it was at Stop. See README. */
#include "zalvenor4.h"
#include <stdlib.h>

#define ANSWER_DELAY 0.05 /* seconds until the simulated sonar answers */

typedef struct agent { double started, stopped; } agent_t;

API void *OBNOROSonarDiscoveryAgent_Create(void) { return calloc(1, sizeof(agent_t)); }
API void *OBNOROSonarDiscoveryAgent_Destroy(agent_t *a) { free(a); return NULL; }

API int OBNOROSonarDiscoveryAgent_Start(agent_t *a)
{
    a->started = now_seconds();
    a->stopped = 0;
    return Z_OK;
}

API int OBNOROSonarDiscoveryAgent_Stop(agent_t *a)
{
    if (!a->started)
        return Z_NOT_OPEN;
    if (!a->stopped)
        a->stopped = now_seconds();
    return Z_OK;
}

API int OBNOROSonarDiscoveryAgent_GetSonarCount(agent_t *a, int *count)
{
    double until = a->stopped ? a->stopped : now_seconds();
    *count = a->started && until - a->started >= ANSWER_DELAY;
    return Z_OK;
}

API int OBNOROSonarDiscoveryAgent_GetSonarInfo(agent_t *a, int index, char *buffer, int size)
{
    int count;
    OBNOROSonarDiscoveryAgent_GetSonarCount(a, &count);
    return index < 0 || index >= count ? Z_NOT_FOUND : put_text(buffer, size, "127.0.0.1");
}
