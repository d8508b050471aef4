/*
 * Stand-in for the Windows Installer engine (msi.dll), which Linux does not have.
 * It holds only what the DTF assembly calls on the custom actions' paths: a property
 * table, records with one string (field 0), and MsiProcessMessage, which writes that
 * field as a line to standard output: that is the install log.
 * Strings are UTF-16, as the Unicode entry points take them.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define ERROR_SUCCESS 0u
#define ERROR_INVALID_HANDLE 6u
#define ERROR_MORE_DATA 234u
#define ERROR_FUNCTION_FAILED 1627u
#define MAX_ITEMS 64
#define FIRST_RECORD 1000

static uint16_t *property_names[MAX_ITEMS];
static uint16_t *property_values[MAX_ITEMS];
static uint16_t *records[MAX_ITEMS];
static int record_used[MAX_ITEMS];
static uint32_t record_fields[MAX_ITEMS];

static size_t length_of(const uint16_t *s)
{
    size_t n = 0;
    while (s && s[n])
        n++;
    return n;
}

static uint16_t *copy_of(const uint16_t *s)
{
    size_t n = length_of(s);
    uint16_t *copy = calloc(n + 1, sizeof(uint16_t));
    if (n)
        memcpy(copy, s, n * sizeof(uint16_t));
    return copy;
}

static int find_property(const uint16_t *name)
{
    size_t n = length_of(name);
    for (int i = 0; i < MAX_ITEMS && property_names[i]; i++)
        if (length_of(property_names[i]) == n && memcmp(property_names[i], name, n * sizeof(uint16_t)) == 0)
            return i;
    return -1;
}

static int record_index(int32_t handle)
{
    int i = handle - FIRST_RECORD;
    return i >= 0 && i < MAX_ITEMS && record_used[i] ? i : -1;
}

int32_t MsiGetMode(int32_t install, uint32_t run_mode)
{
    return 0;
}

uint32_t MsiSetProperty(int32_t install, const uint16_t *name, const uint16_t *value)
{
    int i = find_property(name);
    if (i < 0) {
        for (i = 0; i < MAX_ITEMS && property_names[i]; i++)
            ;
        if (i == MAX_ITEMS)
            return ERROR_FUNCTION_FAILED;
        property_names[i] = copy_of(name);
    }
    free(property_values[i]);
    property_values[i] = copy_of(value);
    return ERROR_SUCCESS;
}

uint32_t MsiGetProperty(int32_t install, const uint16_t *name, uint16_t *buffer, uint32_t *pcch)
{
    int i = find_property(name);
    const uint16_t *value = i < 0 ? NULL : property_values[i];
    uint32_t n = (uint32_t)length_of(value);
    if (*pcch <= n) {
        *pcch = n;
        return ERROR_MORE_DATA;
    }
    if (n)
        memcpy(buffer, value, n * sizeof(uint16_t));
    buffer[n] = 0;
    *pcch = n;
    return ERROR_SUCCESS;
}

int32_t MsiCreateRecord(uint32_t params)
{
    for (int i = 0; i < MAX_ITEMS; i++)
        if (!record_used[i]) {
            record_used[i] = 1;
            record_fields[i] = params;
            records[i] = NULL;
            return FIRST_RECORD + i;
        }
    return 0;
}

uint32_t MsiRecordGetFieldCount(int32_t record)
{
    int i = record_index(record);
    return i < 0 ? (uint32_t)-1 : record_fields[i];
}

uint32_t MsiRecordSetString(int32_t record, uint32_t field, const uint16_t *value)
{
    int i = record_index(record);
    if (i < 0)
        return ERROR_INVALID_HANDLE;
    if (field == 0) {
        free(records[i]);
        records[i] = copy_of(value);
    }
    return ERROR_SUCCESS;
}

uint32_t MsiCloseHandle(int32_t handle)
{
    int i = record_index(handle);
    if (i >= 0) {
        free(records[i]);
        records[i] = NULL;
        record_used[i] = 0;
    }
    return ERROR_SUCCESS;
}

/* Writes field 0 of the record as one UTF-8 line. */
int32_t MsiProcessMessage(int32_t install, uint32_t message_type, int32_t record)
{
    int i = record_index(record);
    if (i < 0)
        return -1;
    for (const uint16_t *p = records[i]; p && *p; p++) {
        uint32_t c = *p;
        if (c >= 0xD800 && c < 0xDC00 && p[1] >= 0xDC00 && p[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++p - 0xDC00);
        if (c < 0x80)
            putchar(c);
        else if (c < 0x800)
            printf("%c%c", 0xC0 | c >> 6, 0x80 | (c & 0x3F));
        else if (c < 0x10000)
            printf("%c%c%c", 0xE0 | c >> 12, 0x80 | (c >> 6 & 0x3F), 0x80 | (c & 0x3F));
        else
            printf("%c%c%c%c", 0xF0 | c >> 18, 0x80 | (c >> 12 & 0x3F), 0x80 | (c >> 6 & 0x3F), 0x80 | (c & 0x3F));
    }
    putchar('\n');
    fflush(stdout);
    return 1;
}
