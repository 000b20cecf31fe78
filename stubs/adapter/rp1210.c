/*
 * Stand-in for an adapter vendor's RP1210 DLL and the device behind it, for running DLATest
 * without hardware. It exports only the RP1210 functions DLATest calls and answers from VEHICLE.INI
 * in the Windows folder (see the sample in stubs/windows), the vehicle the adapter is plugged into.
 * The file is read at each connect, so an edit shows in the next test run. It reads the file with
 * GetPrivateProfileString from the kernel32 stand-in, which must be loaded (LD_PRELOAD) first.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define ERR_INVALID_CLIENT_ID 129
#define ERR_INVALID_PROTOCOL 136
#define ERR_HARDWARE_NOT_RESPONDING 142
#define ERR_INVALID_COMMAND 144

#define SET_ALL_FILTERS_STATES_TO_PASS 3
#define SET_ALL_FILTERS_STATES_TO_DISCARD 17
#define GET_PROTOCOL_CONNECTION_SPEED 45

#define MAX_CLIENTS 128

int GetPrivateProfileString(const char *section, const char *key, const char *defaultValue,
                            char *returned, int size, const char *fileName);

static struct client {
    int connected;
    short deviceId;
    char speed[17];
    long long interval; /* milliseconds between messages on the bus; 0 for none */
    long long next;     /* when the next message arrives, while filters pass */
    int passing;
    unsigned count;
} clients[MAX_CLIENTS];

static long long now(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return ts.tv_sec * 1000LL + ts.tv_nsec / 1000000;
}

static int device_value(short deviceId, const char *key, char *value, int size)
{
    char section[16];
    snprintf(section, sizeof section, "Device%d", deviceId);
    return GetPrivateProfileString(section, key, "", value, size, "VEHICLE.INI");
}

static struct client *client(short clientId)
{
    if (clientId < 0 || clientId >= MAX_CLIENTS || !clients[clientId].connected)
        return NULL;
    return &clients[clientId];
}

short RP1210_ClientConnect(void *hwnd, short deviceId, const char *protocol,
                           int txBufferSize, int rxBufferSize, short isAppPacketizing)
{
    char link[32], value[64], firmware[17];
    const char *channel = strstr(protocol, "Channel=");
    int id, interval = 0;

    /* A device that answers reports its firmware. */
    if (!device_value(deviceId, "FirmwareVersion", firmware, sizeof firmware))
        return ERR_HARDWARE_NOT_RESPONDING;
    if (strncmp(protocol, "CAN", 3) == 0)
        snprintf(link, sizeof link, "CAN%d", channel ? atoi(channel + 8) : 1);
    else
        snprintf(link, sizeof link, "%s", protocol);
    if (!device_value(deviceId, link, value, sizeof value))
        return ERR_INVALID_PROTOCOL;

    for (id = 0; id < MAX_CLIENTS && clients[id].connected; id++)
        ;
    if (id == MAX_CLIENTS)
        return ERR_HARDWARE_NOT_RESPONDING;
    memset(&clients[id], 0, sizeof clients[id]);
    sscanf(value, "%16[^,],%d", clients[id].speed, &interval);
    clients[id].connected = 1;
    clients[id].deviceId = deviceId;
    clients[id].interval = interval;
    return id;
}

short RP1210_ClientDisconnect(short clientId)
{
    struct client *c = client(clientId);
    if (!c)
        return ERR_INVALID_CLIENT_ID;
    c->connected = 0;
    return 0;
}

/* Each message is a 4-byte timestamp (milliseconds, big-endian) and a 4-byte count. */
short RP1210_ReadMessage(short clientId, unsigned char *buffer, short bufferSize,
                         short blockOnRead)
{
    struct client *c = client(clientId);
    long long t = now();
    int i;
    if (!c)
        return -ERR_INVALID_CLIENT_ID;
    if (!c->passing || !c->interval || t < c->next || bufferSize < 8)
        return 0;
    c->next += c->interval;
    c->count++;
    for (i = 0; i < 4; i++) {
        buffer[i] = (unsigned char)(t >> (24 - 8 * i));
        buffer[4 + i] = (unsigned char)(c->count >> (24 - 8 * i));
    }
    return 8;
}

short RP1210_SendCommand(short command, short clientId, char *data, short dataSize)
{
    struct client *c = client(clientId);
    if (!c)
        return ERR_INVALID_CLIENT_ID;
    switch (command) {
    case SET_ALL_FILTERS_STATES_TO_PASS:
        if (!c->passing)
            c->next = now() + c->interval;
        c->passing = 1;
        return 0;
    case SET_ALL_FILTERS_STATES_TO_DISCARD:
        c->passing = 0;
        return 0;
    case GET_PROTOCOL_CONNECTION_SPEED:
        snprintf(data, dataSize, "%s", c->speed);
        return 0;
    }
    return ERR_INVALID_COMMAND;
}

short RP1210_ReadDetailedVersion(short clientId, char *apiVersion, char *dllVersion,
                                 char *firmwareVersion)
{
    struct client *c = client(clientId);
    if (!c)
        return ERR_INVALID_CLIENT_ID;
    device_value(c->deviceId, "ApiVersion", apiVersion, 17);
    device_value(c->deviceId, "DllVersion", dllVersion, 17);
    device_value(c->deviceId, "FirmwareVersion", firmwareVersion, 17);
    return 0;
}

short RP1210_GetErrorMsg(short errorCode, char *text)
{
    static const struct { short code; const char *text; } messages[] = {
        { ERR_INVALID_CLIENT_ID, "Invalid client ID" },
        { ERR_INVALID_PROTOCOL, "Protocol not supported by this device" },
        { ERR_HARDWARE_NOT_RESPONDING, "Device hardware not responding" },
        { ERR_INVALID_COMMAND, "Command not supported" },
    };
    size_t i;
    for (i = 0; i < sizeof messages / sizeof messages[0]; i++) {
        if (messages[i].code == errorCode) {
            snprintf(text, 80, "%s", messages[i].text);
            return 0;
        }
    }
    snprintf(text, 80, "Unknown error %d", errorCode);
    return 1;
}
