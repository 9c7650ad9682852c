/* Stands in for advapi32.dll's registry functions under Mono on Linux, with the ones the library's
   RegistryHelper imports, in the form it declares them (HKEY as a 32-bit value, CharSet.Auto, so
   names come as UTF-8). The registry is kept in the file $MAINTENANCEPLAN_REGISTRY (default
   ~/.config/maintenanceplan/registry), read and written whole under a file lock by every call, so
   what one process writes another reads back. Keys and value names are compared without regard to
   case; values keep their type and bytes as given. Lines of the file:
     [HKEY_CURRENT_USER\Software\Key]      a key (its full path)
     <type> <hex bytes, or -> <name>        a value of the key above it (name empty: the default)
   with '%', CR and LF in paths and names written as %25, %0D, %0A. */
#include <fcntl.h>
#include <pthread.h>
#include <sys/file.h>
#include <unistd.h>
#include "stub.h"

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_ACCESS_DENIED 5
#define ERROR_INVALID_HANDLE 6
#define ERROR_INVALID_PARAMETER 87
#define ERROR_MORE_DATA 234
#define ERROR_NO_MORE_ITEMS 259
#define ERROR_KEY_DELETED 1018
#define KEY_QUERY_VALUE 0x1u
#define KEY_SET_VALUE 0x2u
#define KEY_ENUMERATE_SUB_KEYS 0x8u

typedef struct { char *name; uint32_t type, size; unsigned char *data; } value_t;
typedef struct { char *path; value_t *values; int count; } regkey_t;

static const char *const roots[] = { "HKEY_CLASSES_ROOT", "HKEY_CURRENT_USER", "HKEY_LOCAL_MACHINE",
    "HKEY_USERS", "HKEY_PERFORMANCE_DATA", "HKEY_CURRENT_CONFIG", "HKEY_DYN_DATA" };
#define ROOT_KEY 0x80000000u
#define FIRST_HANDLE 0x1000u

/* Open handles of this process: the key's path and the access asked for. */
static struct { char *path; uint32_t sam; } *handles;
static uint32_t handle_count;
static pthread_mutex_t mutex = PTHREAD_MUTEX_INITIALIZER;

/* The registry as read from its file by the current call. */
static regkey_t *keys;
static int key_count, dirty, fd = -1;

static int hex(int c)
{
    return c <= '9' ? c - '0' : (c | 0x20) - 'a' + 10;
}

static char *unescape(const char *s)
{
    char *r = malloc(strlen(s) + 1), *o = r;
    for (; *s; s++)
        if (*s == '%' && s[1] && s[2])
            *o++ = (char)(hex(s[1]) << 4 | hex(s[2])), s += 2;
        else
            *o++ = *s;
    *o = 0;
    return r;
}

static void escape(FILE *f, const char *s)
{
    for (; *s; s++)
        if (*s == '%' || *s == '\r' || *s == '\n')
            fprintf(f, "%%%02X", (unsigned char)*s);
        else
            fputc(*s, f);
}

/* Locks the file and reads it into keys. */
static int load(void)
{
    char path[4096], *line = NULL;
    size_t cap = 0;
    pthread_mutex_lock(&mutex);
    stub_file(path, sizeof path, "MAINTENANCEPLAN_REGISTRY", "registry");
    fd = open(path, O_RDWR | O_CREAT, 0600);
    if (fd < 0) {
        pthread_mutex_unlock(&mutex);
        return 0;
    }
    flock(fd, LOCK_EX);
    FILE *f = fdopen(dup(fd), "r");
    while (f && getline(&line, &cap, f) > 0) {
        line[strcspn(line, "\r\n")] = 0;
        if (*line == '[') {
            line[strlen(line) - 1] = 0;
            keys = realloc(keys, (key_count + 1) * sizeof *keys);
            keys[key_count++] = (regkey_t){ unescape(line + 1), NULL, 0 };
        } else if (*line && key_count) {
            regkey_t *k = &keys[key_count - 1];
            char *p = line, *d;
            value_t v = { NULL, (uint32_t)strtoul(p, &p, 10), 0, NULL };
            if (*p != ' ')
                continue;
            d = p + 1;
            p = d + strcspn(d, " ");
            v.data = malloc((size_t)(p - d) / 2 + 1);
            for (; *d != '-' && d + 1 < p; d += 2)
                v.data[v.size++] = (unsigned char)(hex(d[0]) << 4 | hex(d[1]));
            v.name = unescape(*p ? p + 1 : p);
            k->values = realloc(k->values, (k->count + 1) * sizeof v);
            k->values[k->count++] = v;
        }
    }
    if (f)
        fclose(f);
    free(line);
    dirty = 0;
    return 1;
}

/* Writes keys back when changed, frees them and unlocks. */
static uint32_t done(uint32_t result)
{
    if (dirty) {
        char *text = NULL;
        size_t size = 0;
        FILE *m = open_memstream(&text, &size);
        for (int i = 0; i < key_count; i++) {
            fputc('[', m);
            escape(m, keys[i].path);
            fputs("]\n", m);
            for (int j = 0; j < keys[i].count; j++) {
                value_t *v = &keys[i].values[j];
                fprintf(m, "%u ", v->type);
                for (uint32_t b = 0; b < v->size; b++)
                    fprintf(m, "%02x", v->data[b]);
                fputs(v->size ? " " : "- ", m);
                escape(m, v->name);
                fputc('\n', m);
            }
        }
        fclose(m);
        if (ftruncate(fd, 0) != 0 || pwrite(fd, text, size, 0) != (ssize_t)size)
            result = ERROR_ACCESS_DENIED;
        free(text);
    }
    for (int i = 0; i < key_count; i++) {
        for (int j = 0; j < keys[i].count; j++)
            free(keys[i].values[j].name), free(keys[i].values[j].data);
        free(keys[i].values);
        free(keys[i].path);
    }
    free(keys);
    keys = NULL;
    key_count = 0;
    close(fd);
    pthread_mutex_unlock(&mutex);
    return result;
}

/* The path behind a handle (a root or an open key), with its access; NULL when not valid. */
static const char *handle_path(uint32_t hkey, uint32_t *sam)
{
    *sam = ~0u;
    if (hkey >= ROOT_KEY && hkey - ROOT_KEY < sizeof roots / sizeof *roots)
        return roots[hkey - ROOT_KEY];
    if (hkey < FIRST_HANDLE || hkey - FIRST_HANDLE >= handle_count)
        return NULL;
    *sam = handles[hkey - FIRST_HANDLE].sam;
    return handles[hkey - FIRST_HANDLE].path;
}

/* base\sub, skipping empty parts of sub; NULL for a bad handle. */
static char *join(uint32_t hkey, const char *sub)
{
    uint32_t sam;
    const char *base = handle_path(hkey, &sam);
    if (!base)
        return NULL;
    char *r = malloc(strlen(base) + (sub ? strlen(sub) : 0) + 2), *o = r + strlen(base);
    strcpy(r, base);
    while (sub && *sub) {
        size_t n = strcspn(sub, "\\");
        if (n) {
            *o++ = '\\';
            memcpy(o, sub, n);
            o += n;
        }
        sub += n + (sub[n] != 0);
    }
    *o = 0;
    return r;
}

static int is_root(const char *path)
{
    return !strchr(path, '\\');
}

static regkey_t *find(const char *path)
{
    for (int i = 0; i < key_count; i++)
        if (same_text(keys[i].path, path))
            return &keys[i];
    return NULL;
}

static regkey_t *add_key(const char *path)
{
    keys = realloc(keys, (key_count + 1) * sizeof *keys);
    keys[key_count] = (regkey_t){ strdup(path), NULL, 0 };
    dirty = 1;
    return &keys[key_count++];
}

/* Whether path is a direct subkey of parent. */
static int is_child(const char *path, const char *parent)
{
    const char *p = strrchr(path, '\\');
    if (!p)
        return 0;
    char *head = strndup(path, (size_t)(p - path));
    int r = same_text(head, parent);
    free(head);
    return r;
}

static value_t *find_value(regkey_t *k, const char *name)
{
    for (int j = 0; j < k->count; j++)
        if (same_text(k->values[j].name, name ? name : ""))
            return &k->values[j];
    return NULL;
}

static uint32_t new_handle(const char *path, uint32_t sam)
{
    uint32_t i = 0;
    while (i < handle_count && handles[i].path)
        i++;
    if (i == handle_count)
        handles = realloc(handles, ++handle_count * sizeof *handles);
    handles[i].path = strdup(path);
    handles[i].sam = sam;
    return FIRST_HANDLE + i;
}

/* Loads the registry and finds the key of an open handle (NULL for a root that holds no values),
   checking the access asked for. */
static uint32_t open_key(uint32_t hkey, uint32_t need, regkey_t **k, const char **path)
{
    uint32_t sam;
    if (!load())
        return ERROR_ACCESS_DENIED;
    *path = handle_path(hkey, &sam);
    if (!*path)
        return done(ERROR_INVALID_HANDLE);
    if ((sam & need) != need)
        return done(ERROR_ACCESS_DENIED);
    *k = find(*path);
    if (!*k && !is_root(*path))
        return done(ERROR_KEY_DELETED);
    return 0;
}

/* Loads the registry and joins a handle's path with a subkey; NULL with the error in *r. */
static char *open_path(uint32_t hkey, const char *subkey, uint32_t *r)
{
    char *path = NULL;
    if (!load())
        *r = ERROR_ACCESS_DENIED;
    else if (!(path = join(hkey, subkey)))
        *r = done(ERROR_INVALID_HANDLE);
    return path;
}

uint32_t RegCreateKeyEx(uint32_t hkey, const char *subkey, uint32_t reserved, const char *cls,
                        uint32_t options, uint32_t sam, void *security, uint32_t *result, uint32_t disposition)
{
    (void)reserved, (void)cls, (void)options, (void)security, (void)disposition;
    uint32_t r = 0;
    char *path = open_path(hkey, subkey, &r);
    *result = 0;
    if (!path)
        return r;
    /* the key and each missing key above it */
    for (char *p = strchr(path, '\\'); p; p = strchr(p + 1, '\\')) {
        char *next = strchr(p + 1, '\\');
        if (next)
            *next = 0;
        if (!find(path))
            add_key(path);
        if (next)
            *next = '\\';
    }
    regkey_t *k = find(path);
    *result = new_handle(k ? k->path : path, sam);
    free(path);
    return done(0);
}

uint32_t RegOpenKeyEx(uint32_t hkey, const char *subkey, uint32_t options, uint32_t sam, uint32_t *result)
{
    (void)options;
    uint32_t r = 0;
    char *path = open_path(hkey, subkey, &r);
    *result = 0;
    if (!path)
        return r;
    regkey_t *k = find(path);
    if (k || is_root(path))
        *result = new_handle(k ? k->path : path, sam);
    else
        r = ERROR_FILE_NOT_FOUND;
    free(path);
    return done(r);
}

uint32_t RegCloseKey(uint32_t hkey)
{
    uint32_t sam, r = 0;
    pthread_mutex_lock(&mutex);
    if (!handle_path(hkey, &sam))
        r = ERROR_INVALID_HANDLE;
    else if (hkey < ROOT_KEY) {
        free(handles[hkey - FIRST_HANDLE].path);
        handles[hkey - FIRST_HANDLE].path = NULL;
    }
    pthread_mutex_unlock(&mutex);
    return r;
}

/* Every call writes through to the file, so flushing only syncs it. */
uint32_t RegFlushKey(uint32_t hkey)
{
    regkey_t *k;
    const char *path;
    uint32_t r = open_key(hkey, 0, &k, &path);
    if (r)
        return r;
    fsync(fd);
    return done(0);
}

uint32_t RegDeleteKeyEx(uint32_t hkey, const char *subkey, uint32_t sam, uint32_t reserved)
{
    (void)sam, (void)reserved;
    uint32_t r = 0;
    char *path = open_path(hkey, subkey, &r);
    if (!path)
        return r;
    regkey_t *k = is_root(path) ? NULL : find(path);
    if (!k)
        r = is_root(path) ? ERROR_ACCESS_DENIED : ERROR_FILE_NOT_FOUND;
    for (int i = 0; !r && i < key_count; i++)
        if (is_child(keys[i].path, k->path))
            r = ERROR_ACCESS_DENIED; /* a key with subkeys stays */
    if (!r) {
        for (int j = 0; j < k->count; j++)
            free(k->values[j].name), free(k->values[j].data);
        free(k->values);
        free(k->path);
        memmove(k, k + 1, (size_t)(keys + --key_count - k) * sizeof *k);
        dirty = 1;
    }
    free(path);
    return done(r);
}

uint32_t RegDeleteKey(uint32_t hkey, const char *subkey)
{
    return RegDeleteKeyEx(hkey, subkey, 0, 0);
}

uint32_t RegDeleteValue(uint32_t hkey, const char *name)
{
    regkey_t *k;
    const char *path;
    uint32_t r = open_key(hkey, KEY_SET_VALUE, &k, &path);
    if (r)
        return r;
    value_t *v = k ? find_value(k, name) : NULL;
    if (!v)
        return done(ERROR_FILE_NOT_FOUND);
    free(v->name);
    free(v->data);
    memmove(v, v + 1, (size_t)(k->values + --k->count - v) * sizeof *v);
    dirty = 1;
    return done(0);
}

uint32_t RegSetValueEx(uint32_t hkey, const char *name, uint32_t reserved, uint32_t type,
                       const unsigned char *data, uint32_t size)
{
    (void)reserved;
    regkey_t *k;
    const char *path;
    uint32_t r = open_key(hkey, KEY_SET_VALUE, &k, &path);
    if (r)
        return r;
    if (!k)
        k = add_key(path);
    value_t *v = find_value(k, name);
    if (!v) {
        k->values = realloc(k->values, (k->count + 1) * sizeof *v);
        v = &k->values[k->count++];
        *v = (value_t){ strdup(name ? name : ""), 0, 0, NULL };
    } else
        free(v->data);
    v->type = type;
    v->size = data ? size : 0;
    v->data = malloc(v->size + 1);
    if (v->size)
        memcpy(v->data, data, v->size);
    dirty = 1;
    return done(0);
}

uint32_t RegQueryValueEx(uint32_t hkey, const char *name, void *reserved, uint32_t *type,
                         unsigned char *data, uint32_t *size)
{
    (void)reserved;
    regkey_t *k;
    const char *path;
    uint32_t r = open_key(hkey, KEY_QUERY_VALUE, &k, &path);
    if (r)
        return r;
    value_t *v = k ? find_value(k, name) : NULL;
    if (!v)
        return done(ERROR_FILE_NOT_FOUND);
    if (data && !size)
        return done(ERROR_INVALID_PARAMETER);
    if (type)
        *type = v->type;
    if (data && *size < v->size)
        r = ERROR_MORE_DATA;
    else if (data)
        memcpy(data, v->data, v->size);
    if (size)
        *size = v->size;
    return done(r);
}

uint32_t RegEnumKeyEx(uint32_t hkey, uint32_t index, char *name, uint32_t *chars, void *reserved,
                      char *cls, uint32_t *cls_chars, uint64_t *last_write)
{
    (void)reserved;
    regkey_t *k;
    const char *path;
    uint32_t r = open_key(hkey, KEY_ENUMERATE_SUB_KEYS, &k, &path);
    if (r)
        return r;
    r = ERROR_NO_MORE_ITEMS;
    for (int i = 0; i < key_count; i++)
        if (is_child(keys[i].path, path) && index-- == 0) {
            const char *leaf = strrchr(keys[i].path, '\\') + 1;
            size_t len = strlen(leaf);
            r = *chars <= len ? ERROR_MORE_DATA : 0;
            if (!r) {
                memcpy(name, leaf, len + 1);
                *chars = (uint32_t)len;
                if (cls && cls_chars && *cls_chars)
                    *cls = 0;
                if (cls_chars)
                    *cls_chars = 0;
                if (last_write)
                    *last_write = 0;
            }
            break;
        }
    return done(r);
}

uint32_t RegQueryInfoKey(uint32_t hkey, char *cls, uint32_t *cls_chars, void *reserved,
                         uint32_t *subkeys, uint32_t *max_subkey, uint32_t *max_class, uint32_t *values,
                         uint32_t *max_value_name, uint32_t *max_value, uint32_t *security, uint64_t *last_write)
{
    (void)reserved;
    regkey_t *k;
    const char *path;
    uint32_t r = open_key(hkey, KEY_QUERY_VALUE, &k, &path), n = 0, longest = 0, vname = 0, vsize = 0;
    if (r)
        return r;
    for (int i = 0; i < key_count; i++)
        if (is_child(keys[i].path, path)) {
            size_t len = strlen(strrchr(keys[i].path, '\\') + 1);
            n++;
            longest = len > longest ? (uint32_t)len : longest;
        }
    for (int j = 0; k && j < k->count; j++) {
        size_t len = strlen(k->values[j].name);
        vname = len > vname ? (uint32_t)len : vname;
        vsize = k->values[j].size > vsize ? k->values[j].size : vsize;
    }
    if (cls && cls_chars && *cls_chars)
        *cls = 0;
    if (cls_chars)
        *cls_chars = 0;
    if (subkeys)
        *subkeys = n;
    if (max_subkey)
        *max_subkey = longest;
    if (max_class)
        *max_class = 0;
    if (values)
        *values = k ? (uint32_t)k->count : 0;
    if (max_value_name)
        *max_value_name = vname;
    if (max_value)
        *max_value = vsize;
    if (security)
        *security = 0;
    if (last_write)
        *last_write = 0;
    return done(0);
}
