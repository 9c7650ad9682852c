/* Shared by the stand-ins of the Windows DLLs in this folder (not a Windows part itself): text
   helpers, since Mono hands CharSet.Auto strings over as UTF-8 and CharSet.Unicode ones as UTF-16,
   and the place of the stand-ins' files. */
#ifndef STUB_H
#define STUB_H

#include <ctype.h>
#include <locale.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <wctype.h>

/* Next code point of UTF-8 text, advancing *s (a malformed byte counts as itself). */
static inline uint32_t utf8_next(const char **s)
{
    const unsigned char *p = (const unsigned char *)*s;
    uint32_t c = *p++;
    int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
    if (more)
        c &= 0x3F >> more;
    for (; more && (*p & 0xC0) == 0x80; more--)
        c = (c << 6) | (*p++ & 0x3F);
    *s = (const char *)p;
    return c;
}

/* Upper case of a code point, as Windows compares names without regard to case. */
static inline uint32_t fold(uint32_t c)
{
    static locale_t loc;
    if (!loc)
        loc = newlocale(LC_CTYPE_MASK, "C.UTF-8", (locale_t)0);
    return loc ? (uint32_t)towupper_l((wint_t)c, loc) : (c < 128 ? (uint32_t)toupper((int)c) : c);
}

/* Writes UTF-8 text as NUL-terminated UTF-16 at out; returns the units written, NUL excluded.
   Needs at most strlen(s) + 1 units. */
static inline size_t to_utf16(uint16_t *out, const char *s)
{
    size_t n = 0;
    while (*s) {
        uint32_t c = utf8_next(&s);
        if (c >= 0x10000) {
            out[n++] = (uint16_t)(0xD800 + ((c - 0x10000) >> 10));
            c = 0xDC00 + (c & 0x3FF);
        }
        out[n++] = (uint16_t)c;
    }
    out[n] = 0;
    return n;
}

/* UTF-16 text as UTF-8 in a new buffer (NULL for NULL). */
static inline char *from_utf16(const uint16_t *w)
{
    if (!w)
        return NULL;
    size_t n = 0;
    while (w[n])
        n++;
    char *r = malloc(n * 3 + 1), *o = r;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = w[i];
        if (c >= 0xD800 && c < 0xDC00 && w[i + 1] >= 0xDC00 && w[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (w[++i] - 0xDC00);
        if (c < 0x80)
            *o++ = (char)c;
        else if (c < 0x800)
            *o++ = (char)(0xC0 | c >> 6), *o++ = (char)(0x80 | (c & 0x3F));
        else if (c < 0x10000)
            *o++ = (char)(0xE0 | c >> 12), *o++ = (char)(0x80 | ((c >> 6) & 0x3F)), *o++ = (char)(0x80 | (c & 0x3F));
        else
            *o++ = (char)(0xF0 | c >> 18), *o++ = (char)(0x80 | ((c >> 12) & 0x3F)),
            *o++ = (char)(0x80 | ((c >> 6) & 0x3F)), *o++ = (char)(0x80 | (c & 0x3F));
    }
    *o = 0;
    return r;
}

/* Case-insensitive equality of two UTF-8 strings. */
static inline int same_text(const char *a, const char *b)
{
    while (*a && *b)
        if (fold(utf8_next(&a)) != fold(utf8_next(&b)))
            return 0;
    return !*a && !*b;
}

/* Path of a stand-in's file: the environment variable env when set, else
   ${XDG_CONFIG_HOME:-~/.config}/maintenanceplan/name, whose folders are made when missing. */
static inline void stub_file(char *path, size_t size, const char *env, const char *name)
{
    const char *v = getenv(env), *cfg = getenv("XDG_CONFIG_HOME"), *home = getenv("HOME");
    if (v && *v) {
        snprintf(path, size, "%s", v);
        return;
    }
    if (cfg && *cfg)
        snprintf(path, size, "%s/maintenanceplan", cfg);
    else
        snprintf(path, size, "%s/.config/maintenanceplan", home ? home : ".");
    for (char *p = path + 1; *p; p++)
        if (*p == '/') {
            *p = 0;
            mkdir(path, 0700);
            *p = '/';
        }
    mkdir(path, 0700);
    snprintf(path + strlen(path), size - strlen(path), "/%s", name);
}

#endif
