/*
 * Stand-in for advapi32.dll's Audit API (not the real thing), built into libadvapi32.so, where
 * Mono looks for advapi32.dll. The audit policy is a text file named by PELNOMEX_AUDIT_FILE, one
 * line per subcategory: category name,subcategory name,setting (0-7: 1 success, 2 failure,
 * 4 none). Each distinct name gets its own GUID; names come back as UTF-16. No file means no
 * categories.
 */
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct { uint32_t data1; uint16_t data2, data3; uint8_t data4[8]; } GUID;

typedef struct {
    GUID subcategory;
    uint32_t auditing_information;
    GUID category;
} AUDIT_POLICY_INFORMATION;

enum { MAX_NAMES = 256, MAX_NAME = 128 };

typedef struct {
    int count;
    char names[MAX_NAMES][MAX_NAME];
    int category[MAX_NAMES]; /* subcategories: their category's index */
    uint32_t setting[MAX_NAMES];
} NAMES;

static NAMES categories, subcategories;

static int find_name(NAMES *list, const char *name) {
    for (int i = 0; i < list->count; i++)
        if (strcmp(list->names[i], name) == 0)
            return i;
    return -1;
}

static int add_name(NAMES *list, const char *name) {
    int i = find_name(list, name);
    if (i < 0 && list->count < MAX_NAMES) {
        i = list->count++;
        snprintf(list->names[i], MAX_NAME, "%s", name);
    }
    return i;
}

static char *trim(char *text) {
    while (*text == ' ' || *text == '\t')
        text++;
    char *end = text + strlen(text);
    while (end > text && strchr(" \t\r\n", end[-1]))
        *--end = '\0';
    return text;
}

/* Reads the file anew on each call, so the policy is what the file says now. */
static void load(void) {
    categories.count = subcategories.count = 0;
    const char *path = getenv("PELNOMEX_AUDIT_FILE");
    FILE *file = path ? fopen(path, "r") : NULL;
    if (!file)
        return;
    char line[3 * MAX_NAME];
    while (fgets(line, sizeof line, file)) {
        char *subcategory = strchr(line, ','), *setting = subcategory ? strchr(subcategory + 1, ',') : NULL;
        if (!setting)
            continue;
        *subcategory++ = '\0';
        *setting++ = '\0';
        int c = add_name(&categories, trim(line));
        int s = add_name(&subcategories, trim(subcategory));
        if (c >= 0 && s >= 0) {
            subcategories.category[s] = c;
            subcategories.setting[s] = (uint32_t)strtoul(setting, NULL, 10) & 7;
        }
    }
    fclose(file);
}

/* Categories are {index-0000-...}, subcategories {index-0001-...}. */
static GUID make_guid(int index, uint16_t kind) {
    GUID guid = { (uint32_t)index + 1, kind, 0x11d9, { 0xbe, 0xd3, 0x50, 0x50, 0x54, 0x50, 0x30, 0x30 } };
    return guid;
}

static int guid_index(const GUID *guid, uint16_t kind, const NAMES *list) {
    GUID expected = make_guid((int)guid->data1 - 1, kind);
    if (guid->data1 < 1 || (int)guid->data1 > list->count || memcmp(guid, &expected, sizeof expected) != 0)
        return -1;
    return (int)guid->data1 - 1;
}

static uint8_t fail(void) {
    errno = EINVAL;
    return 0;
}

static uint8_t enumerate(int all, int category, uint16_t kind, const NAMES *list, GUID **array, uint32_t *count) {
    *array = malloc(sizeof(GUID) * (list->count ? list->count : 1));
    *count = 0;
    for (int i = 0; i < list->count; i++)
        if (all || list->category[i] == category)
            (*array)[(*count)++] = make_guid(i, kind);
    return 1;
}

uint8_t AuditEnumerateCategories(GUID **categories_array, uint32_t *count) {
    load();
    return enumerate(1, 0, 0, &categories, categories_array, count);
}

uint8_t AuditEnumerateSubCategories(const GUID *category, uint8_t all, GUID **subcategories_array, uint32_t *count) {
    load();
    int c = all ? 0 : guid_index(category, 0, &categories);
    if (c < 0)
        return fail();
    return enumerate(all, c, 1, &subcategories, subcategories_array, count);
}

/* UTF-8 to NUL-terminated UTF-16. */
static uint16_t *utf16(const char *text) {
    uint16_t *out = malloc(sizeof(uint16_t) * (2 * strlen(text) + 1)), *o = out;
    for (const unsigned char *p = (const unsigned char *)text; *p;) {
        uint32_t c = *p++;
        int more = c >= 0xf0 ? 3 : c >= 0xe0 ? 2 : c >= 0xc0 ? 1 : 0;
        c &= more ? 0x3f >> more : 0x7f;
        for (; more && (*p & 0xc0) == 0x80; more--)
            c = (c << 6) | (*p++ & 0x3f);
        if (c >= 0x10000) {
            *o++ = (uint16_t)(0xd800 + ((c - 0x10000) >> 10));
            c = 0xdc00 + ((c - 0x10000) & 0x3ff);
        }
        *o++ = (uint16_t)c;
    }
    *o = 0;
    return out;
}

static uint8_t lookup_name(const GUID *guid, uint16_t kind, const NAMES *list, uint16_t **name) {
    load();
    int i = guid_index(guid, kind, list);
    if (i < 0)
        return fail();
    *name = utf16(list->names[i]);
    return 1;
}

uint8_t AuditLookupCategoryNameW(const GUID *category, uint16_t **name) {
    return lookup_name(category, 0, &categories, name);
}

uint8_t AuditLookupSubCategoryNameW(const GUID *subcategory, uint16_t **name) {
    return lookup_name(subcategory, 1, &subcategories, name);
}

uint8_t AuditQuerySystemPolicy(const GUID *subcategory_guids, uint32_t policy_count, AUDIT_POLICY_INFORMATION **policy) {
    load();
    AUDIT_POLICY_INFORMATION *result = malloc(sizeof(AUDIT_POLICY_INFORMATION) * (policy_count ? policy_count : 1));
    for (uint32_t i = 0; i < policy_count; i++) {
        int s = guid_index(&subcategory_guids[i], 1, &subcategories);
        if (s < 0) {
            free(result);
            return fail();
        }
        result[i].subcategory = subcategory_guids[i];
        result[i].auditing_information = subcategories.setting[s];
        result[i].category = make_guid(subcategories.category[s], 0);
    }
    *policy = result;
    return 1;
}

void AuditFree(void *buffer) {
    free(buffer);
}
