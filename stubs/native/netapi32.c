/* Stands in for netapi32.dll under Mono on Linux, with the functions the library imports
   (NetBrowserHelper: NetServerEnum, NetShareEnum, NetApiBufferFree; MaintenanceHead/ServerInfo:
   DsEnumerateDomainTrusts, NetServerEnum, NetServerGetInfo, NetApiBufferFree). It answers the
   network browse for this machine alone: this host is the one server; its shares are the lines of
   the file $MAINTENANCEPLAN_SHARES (default ~/.config/maintenanceplan/shares), each a share name,
   optionally followed by a tab and a remark ("#" starts a comment; a name ending in '$' is a special
   share, IPC$ the IPC one); its domain is $MAINTENANCEPLAN_DOMAIN (a NetBIOS or DNS name), else none.
   Answers are laid out as the managed side reads them in a 64-bit process: SERVER_INFO_100/101,
   SHARE_INFO_1 and DS_DOMAIN_TRUSTS with UTF-16 strings (CharSet.Unicode / LPWStr), all in one block
   that NetApiBufferFree releases. NetBrowserHelper imports NetServerEnum with CharSet.Auto (UTF-8
   strings) and ServerInfo with CharSet.Unicode, which Mono looks up as NetServerEnumW first: both
   are exported. DsEnumerateDomainTrusts has only its W form, as on Windows. */
#include <sys/utsname.h>
#include <unistd.h>
#include "stub.h"

#define ERROR_BAD_NETPATH 53
#define ERROR_INVALID_LEVEL 124
#define ERROR_INVALID_FLAGS 1004
#define ERROR_NO_BROWSER_SERVERS_FOUND 6118
#define PLATFORM_ID_NT 500
#define SV_TYPE_ALL 0xFFFFFFFFu
#define SV_TYPE_DOMAIN_ENUM 0x80000000u
/* workstation, server, SQL Server (the stand-in runs here), Unix server; domain member when in one */
#define SV_TYPE_HOST 0x807u
#define SV_TYPE_DOMAIN_MEMBER 0x100u
#define STYPE_IPC 3u
#define STYPE_SPECIAL 0x80000000u
/* DS_DOMAIN_IN_FOREST | DS_DOMAIN_TREE_ROOT | DS_DOMAIN_PRIMARY | DS_DOMAIN_NATIVE_MODE */
#define DS_DOMAIN_OWN 0x1Du
#define TRUST_TYPE_UPLEVEL 2u

typedef struct { uint32_t platform_id; uint16_t *name; } SERVER_INFO_100;
typedef struct {
    uint32_t platform_id; uint16_t *name;
    uint32_t version_major, version_minor, type; uint16_t *comment;
} SERVER_INFO_101;
typedef struct { uint16_t *netname; uint32_t type; uint16_t *remark; } SHARE_INFO_1;
typedef struct {
    uint16_t *netbios_name, *dns_name;
    uint32_t flags, parent_index, trust_type, trust_attributes;
    void *domain_sid; unsigned char domain_guid[16];
} DS_DOMAIN_TRUSTS;
_Static_assert(sizeof(SERVER_INFO_100) == 16 && sizeof(SERVER_INFO_101) == 40, "server info");
_Static_assert(sizeof(SHARE_INFO_1) == 24 && sizeof(DS_DOMAIN_TRUSTS) == 56, "share info, trusts");

/* This host's name, without its DNS domain. */
static void host_name(char *name, size_t size)
{
    gethostname(name, size);
    name[size - 1] = 0;
    name[strcspn(name, ".")] = 0;
}

/* The domain setting: its NetBIOS name (upper case) and its DNS name ("" when a NetBIOS name). */
static void domain_names(char *netbios, char *dns, size_t size)
{
    const char *v = getenv("MAINTENANCEPLAN_DOMAIN");
    snprintf(dns, size, "%s", v ? v : "");
    snprintf(netbios, size, "%.*s", (int)strcspn(dns, "."), dns);
    for (char *p = netbios; *p; p++)
        *p = (char)toupper((unsigned char)*p);
    if (!strchr(dns, '.'))
        *dns = 0;
}

/* Whether a server name (NULL, "", "name", "\\name", "localhost", ".") means this host. */
static int is_here(const char *server)
{
    char name[256];
    if (!server)
        return 1;
    while (*server == '\\')
        server++;
    host_name(name, sizeof name);
    return !*server || same_text(server, name) || same_text(server, "localhost") || !strcmp(server, ".");
}

/* Places UTF-16 text at *at and moves past it. */
static uint16_t *put16(char **at, const char *s)
{
    uint16_t *w = (uint16_t *)*at;
    *at += (to_utf16(w, s) + 1) * sizeof(uint16_t);
    return w;
}

/* One SERVER_INFO_100 or _101 entry, in a block of its own. */
static void *server_info(uint32_t level, const char *name, uint32_t type)
{
    struct utsname u;
    int major = 0, minor = 0;
    size_t fixed = level == 100 ? sizeof(SERVER_INFO_100) : sizeof(SERVER_INFO_101);
    char *block = calloc(1, fixed + (strlen(name) + 2) * sizeof(uint16_t)), *at = block + fixed;
    if (level == 100) {
        SERVER_INFO_100 *i = (SERVER_INFO_100 *)block;
        i->platform_id = PLATFORM_ID_NT;
        i->name = put16(&at, name);
    } else {
        SERVER_INFO_101 *i = (SERVER_INFO_101 *)block;
        if (uname(&u) == 0)
            sscanf(u.release, "%d.%d", &major, &minor);
        i->platform_id = PLATFORM_ID_NT;
        i->name = put16(&at, name);
        i->version_major = (uint32_t)major;
        i->version_minor = (uint32_t)minor;
        i->type = type;
        i->comment = put16(&at, "");
    }
    return block;
}

/* NetServerEnum with UTF-8 names: this host, or with SV_TYPE_DOMAIN_ENUM its domain. */
static uint32_t server_enum(const char *server, uint32_t level, void **buf, uint32_t *read,
                            uint32_t *total, uint32_t type, const char *domain)
{
    char name[256], netbios[256], dns[256];
    *buf = NULL;
    *read = *total = 0;
    if (level != 100 && level != 101)
        return ERROR_INVALID_LEVEL;
    if (!is_here(server))
        return ERROR_BAD_NETPATH;
    host_name(name, sizeof name);
    domain_names(netbios, dns, sizeof netbios);
    if (domain && *domain && !(*netbios && (same_text(domain, netbios) || same_text(domain, dns))))
        return ERROR_NO_BROWSER_SERVERS_FOUND;
    uint32_t host = SV_TYPE_HOST | (*netbios ? SV_TYPE_DOMAIN_MEMBER : 0);
    if (type != SV_TYPE_ALL && (type & SV_TYPE_DOMAIN_ENUM)) {
        if (*netbios) {
            *buf = server_info(level, netbios, SV_TYPE_DOMAIN_ENUM);
            *read = *total = 1;
        }
    } else if (type == SV_TYPE_ALL || (type & host)) {
        *buf = server_info(level, name, host);
        *read = *total = 1;
    }
    return 0;
}

uint32_t NetServerEnum(const char *server, uint32_t level, void **buf, int32_t prefmaxlen,
                       uint32_t *read, uint32_t *total, uint32_t type, const char *domain, void *resume)
{
    (void)prefmaxlen, (void)resume; /* everything fits in one answer; resume is reserved */
    return server_enum(server, level, buf, read, total, type, domain);
}

uint32_t NetServerEnumW(const uint16_t *server, uint32_t level, void **buf, int32_t prefmaxlen,
                        uint32_t *read, uint32_t *total, uint32_t type, const uint16_t *domain, void *resume)
{
    char *s = from_utf16(server), *d = from_utf16(domain);
    (void)prefmaxlen, (void)resume;
    uint32_t r = server_enum(s, level, buf, read, total, type, d);
    free(s);
    free(d);
    return r;
}

uint32_t NetServerGetInfo(const uint16_t *server, uint32_t level, void **buf)
{
    char name[256], netbios[256], dns[256], *s = from_utf16(server);
    int here = is_here(s);
    free(s);
    *buf = NULL;
    if (level != 100 && level != 101)
        return ERROR_INVALID_LEVEL;
    if (!here)
        return ERROR_BAD_NETPATH;
    host_name(name, sizeof name);
    domain_names(netbios, dns, sizeof netbios);
    *buf = server_info(level, name, SV_TYPE_HOST | (*netbios ? SV_TYPE_DOMAIN_MEMBER : 0));
    return 0;
}

uint32_t NetShareEnum(const uint16_t *server, uint32_t level, void **buf, int32_t prefmaxlen,
                      uint32_t *read, uint32_t *total, uint32_t *resume)
{
    char path[4096], *line = NULL, **names = NULL, *s = from_utf16(server);
    size_t cap = 0, text = 0, n = 0;
    int here = is_here(s);
    (void)prefmaxlen;
    free(s);
    *buf = NULL;
    *read = *total = 0;
    if (level != 1)
        return ERROR_INVALID_LEVEL;
    if (!here)
        return ERROR_BAD_NETPATH;
    stub_file(path, sizeof path, "MAINTENANCEPLAN_SHARES", "shares");
    FILE *f = fopen(path, "r");
    while (f && getline(&line, &cap, f) > 0) {
        line[strcspn(line, "\r\n")] = 0;
        if (!*line || *line == '#')
            continue;
        names = realloc(names, (n + 1) * sizeof *names);
        names[n++] = strdup(line);
        text += (strlen(line) + 2) * sizeof(uint16_t);
    }
    if (f)
        fclose(f);
    free(line);
    if (n) {
        char *block = calloc(1, n * sizeof(SHARE_INFO_1) + text), *at = block + n * sizeof(SHARE_INFO_1);
        for (size_t i = 0; i < n; i++) {
            SHARE_INFO_1 *e = (SHARE_INFO_1 *)block + i;
            char *tab = strchr(names[i], '\t');
            if (tab)
                *tab = 0;
            size_t len = strlen(names[i]);
            e->netname = put16(&at, names[i]);
            e->type = len && names[i][len - 1] == '$'
                          ? STYPE_SPECIAL | (same_text(names[i], "IPC$") ? STYPE_IPC : 0) : 0;
            e->remark = put16(&at, tab ? tab + 1 : "");
            free(names[i]);
        }
        *buf = block;
    }
    free(names);
    *read = *total = (uint32_t)n;
    if (resume)
        *resume = 0;
    return 0;
}

uint32_t DsEnumerateDomainTrustsW(void *server, uint32_t flags, void **domains, uint32_t *count)
{
    char netbios[256], dns[256];
    (void)server;
    *domains = NULL;
    *count = 0;
    if (!(flags & 0x3F))
        return ERROR_INVALID_FLAGS;
    domain_names(netbios, dns, sizeof netbios);
    if (!*netbios || !(flags & DS_DOMAIN_OWN))
        return 0;
    DS_DOMAIN_TRUSTS *t = calloc(1, sizeof *t + (strlen(netbios) + strlen(dns) + 2) * sizeof(uint16_t));
    char *at = (char *)(t + 1);
    t->netbios_name = put16(&at, netbios);
    t->dns_name = *dns ? put16(&at, dns) : NULL;
    t->flags = DS_DOMAIN_OWN;
    t->trust_type = TRUST_TYPE_UPLEVEL;
    *domains = t;
    *count = 1;
    return 0;
}

uint32_t NetApiBufferFree(void *buffer)
{
    free(buffer);
    return 0;
}
