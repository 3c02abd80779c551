/*
 * Stand-in for the native adapter AdaptMechUnit.dll of the robot controller: it is not rebuilt
 * here. It connects to the units of the stand-in controller and answers which units are
 * coordinated or integrated with one another, reading the same StandInController.txt (found
 * beside this library) as the managed stand-in. It has no jog or path supervision calls: those
 * answer E_NOINTERFACE, and the SDK then uses the controller's configuration itself.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define E_NOINTERFACE ((int)0x80004002)
#define NOT_FOUND ((int)0xC0040408)
#define INVALID_CONTROLLER ((int)0xC0040401)
#define MAX_LINES 1024
#define MAX_CLIENTS 256

struct line { char *url, *property, *args, *value; };

static struct line lines[MAX_LINES];
static int line_count = -1;
static char *clients[MAX_CLIENTS];
static char last_error[512];

static void load(void)
{
    Dl_info info;
    char path[4096], text[4096];
    FILE *file;

    if (line_count >= 0)
        return;
    line_count = 0;
    if (!dladdr((void *)load, &info) || !strrchr(info.dli_fname, '/'))
        return;
    snprintf(path, sizeof path, "%.*s/StandInController.txt",
             (int)(strrchr(info.dli_fname, '/') - info.dli_fname), info.dli_fname);
    file = fopen(path, "r");
    if (!file)
        return;
    while (line_count < MAX_LINES && fgets(text, sizeof text, file)) {
        char *fields[4], *cursor = text;
        int i;
        text[strcspn(text, "\r\n")] = '\0';
        if (text[0] == '#' || text[0] == '\0')
            continue;
        for (i = 0; i < 3 && cursor; i++) {
            fields[i] = cursor;
            cursor = strchr(cursor, '|');
            if (cursor)
                *cursor++ = '\0';
        }
        if (!cursor)
            continue;
        fields[3] = cursor;
        lines[line_count].url = strdup(fields[0]);
        lines[line_count].property = strdup(fields[1]);
        lines[line_count].args = strdup(fields[2]);
        lines[line_count].value = strdup(fields[3]);
        line_count++;
    }
    fclose(file);
}

/* The value of (url, property) with empty args, or NULL. */
static const char *find(const char *url, const char *property)
{
    int i;
    for (i = 0; i < line_count; i++)
        if (!strcmp(lines[i].url, url) && !strcmp(lines[i].property, property) && !lines[i].args[0])
            return lines[i].value;
    return NULL;
}

static uint16_t *to_utf16(const char *text, size_t length)
{
    uint16_t *wide = malloc((length + 1) * sizeof(uint16_t));
    size_t i;
    for (i = 0; i < length; i++)
        wide[i] = (unsigned char)text[i];
    wide[length] = 0;
    return wide;
}

static const char *client_url(int client)
{
    if (client < 0 || client >= MAX_CLIENTS || !clients[client]) {
        snprintf(last_error, sizeof last_error, "Client %d is not connected", client);
        return NULL;
    }
    return clients[client];
}

int Connect(const uint16_t *url, unsigned int clientID, int *client)
{
    char narrow[1024];
    int i, known = 0;

    (void)clientID;
    load();
    for (i = 0; url[i] && i < (int)sizeof narrow - 1; i++)
        narrow[i] = (char)url[i];
    narrow[i] = '\0';
    for (i = 0; i < line_count && !known; i++)
        known = !strcmp(lines[i].url, narrow);
    if (!known) {
        snprintf(last_error, sizeof last_error, "No mechanical unit at %s", narrow);
        return NOT_FOUND;
    }
    for (i = 0; i < MAX_CLIENTS; i++) {
        if (!clients[i]) {
            clients[i] = strdup(narrow);
            *client = i;
            return 0;
        }
    }
    snprintf(last_error, sizeof last_error, "Too many clients connected to %s", narrow);
    return INVALID_CONTROLLER;
}

void Disconnect(int client)
{
    if (client >= 0 && client < MAX_CLIENTS) {
        free(clients[client]);
        clients[client] = NULL;
    }
}

/* The names of the units coordinated with this one, itself included. */
int GetCoordinatedMechUnits(int client, uint16_t ***units, int *count, int *size)
{
    const char *url = client_url(client), *names, *start;
    int n = 0;

    if (!url)
        return INVALID_CONTROLLER;
    names = find(url, "CoordinatedMechUnits");
    *units = NULL;
    *count = 0;
    *size = sizeof(uint16_t *);
    if (!names || !names[0])
        return 0;
    *units = malloc((strlen(names) + 1) * sizeof(uint16_t *));
    for (start = names; ; start++) {
        size_t length = strcspn(start, ",");
        (*units)[n++] = to_utf16(start, length);
        start += length;
        if (!*start)
            break;
    }
    *count = n;
    return 0;
}

void FreeCoordinatedMechUnits(uint16_t **units, int count)
{
    int i;
    for (i = 0; i < count; i++)
        free(units[i]);
    free(units);
}

static int unit_name(int client, const char *property, uint16_t **name)
{
    const char *url = client_url(client), *value;

    if (!url)
        return INVALID_CONTROLLER;
    value = find(url, property);
    *name = (value && value[0]) ? to_utf16(value, strlen(value)) : NULL;
    return 0;
}

/* The unit this one is integrated in, or NULL. */
int IsIntegratedUnit(int client, uint16_t **name)
{
    return unit_name(client, "IsIntegratedUnit", name);
}

/* The unit integrated in this one, or NULL. */
int HasIntegratedUnit(int client, uint16_t **name)
{
    return unit_name(client, "HasIntegratedUnit", name);
}

void FreeString(void *text)
{
    free(text);
}

int GetJogSupervision(int client, int *mode, int *level) { return E_NOINTERFACE; }
int SetJogSupervisionMode(int client, int mode) { return E_NOINTERFACE; }
int SetJogSupervisionLevel(int client, int level) { return E_NOINTERFACE; }
int GetPathSupervision(int client, int *mode, int *level) { return E_NOINTERFACE; }
int SetPathSupervisionMode(int client, int mode) { return E_NOINTERFACE; }
int SetPathSupervisionLevel(int client, int level) { return E_NOINTERFACE; }

static int error_text(uint16_t **text)
{
    if (!last_error[0])
        return NOT_FOUND;
    *text = to_utf16(last_error, strlen(last_error));
    return 0;
}

int GetLastErrorInfo(int client, uint16_t **text)
{
    (void)client;
    return error_text(text);
}

int GetLastErrorInfoGeneral(uint16_t **text)
{
    return error_text(text);
}
