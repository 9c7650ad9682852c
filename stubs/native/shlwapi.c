/* Stands in for shlwapi.dll's PathMatchSpecW under Mono on Linux: the wildcard match of a name
   against a file spec, as the library's BrowserHelper and CorePlanTask import it (CharSet.Auto, so the
   strings come as UTF-8). '*' matches any run of characters, '?' any one character, case is ignored,
   a spec may hold several masks separated by ';' (leading spaces skipped), and "*.*" matches all. */
#include "stub.h"

/* Matches name against the mask at spec, which ends at NUL or ';'. */
static int match(const char *name, const char *spec)
{
    while (*spec && *spec != ';') {
        if (*spec == '*') {
            while (*spec == '*')
                spec++;
            for (;;) {
                if (match(name, spec))
                    return 1;
                if (!*name)
                    return 0;
                utf8_next(&name);
            }
        }
        if (!*name)
            return 0;
        uint32_t s = utf8_next(&spec), n = utf8_next(&name);
        if (s != '?' && fold(s) != fold(n))
            return 0;
    }
    return !*name;
}

int PathMatchSpecW(const char *file, const char *spec)
{
    if (!file || !spec)
        return 0;
    while (*spec) {
        while (*spec == ' ')
            spec++;
        if (!strncmp(spec, "*.*", 3) && (!spec[3] || spec[3] == ';'))
            return 1;
        if (*spec && match(file, spec))
            return 1;
        while (*spec && *spec != ';')
            spec++;
        if (*spec)
            spec++;
    }
    return 0;
}
