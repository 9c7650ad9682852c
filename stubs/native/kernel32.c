/* Stands in for kernel32.dll under Mono on Linux, with the two functions the library imports:
   lstrlen (RegistryHelper's probe of the character width: CharSet.Auto gives UTF-8 here, so this is
   the one-byte form) and GetModuleFileNameW (Settings.ApplicationName: the path of the running
   program, which under Mono is its main assembly, written as UTF-16 into the caller's buffer). */
#include <dlfcn.h>
#include <unistd.h>
#include "stub.h"

int lstrlen(const char *s)
{
    return s ? (int)strlen(s) : 0;
}

/* Only the running module (hModule 0) is known; like Windows, a short buffer gets the path cut
   to size - 1 characters and the answer is size. */
int GetModuleFileNameW(int module, uint16_t *buffer, int size)
{
    if (module != 0 || !buffer || size <= 0)
        return 0;
    void *(*get_main)(void) = (void *(*)(void))dlsym(RTLD_DEFAULT, "mono_assembly_get_main");
    void *(*get_image)(void *) = (void *(*)(void *))dlsym(RTLD_DEFAULT, "mono_assembly_get_image");
    const char *(*get_name)(void *) = (const char *(*)(void *))dlsym(RTLD_DEFAULT, "mono_image_get_filename");
    void *assembly = get_main && get_image && get_name ? get_main() : NULL;
    char exe[4096] = "";
    const char *path = assembly ? get_name(get_image(assembly)) : NULL;
    if (!path) {
        ssize_t n = readlink("/proc/self/exe", exe, sizeof exe - 1);
        exe[n > 0 ? n : 0] = 0;
        path = exe;
    }
    if (!*path)
        return 0;
    uint16_t *wide = malloc((strlen(path) + 1) * sizeof(uint16_t));
    int len = (int)to_utf16(wide, path), n = len < size ? len : size - 1;
    memcpy(buffer, wide, n * sizeof(uint16_t));
    buffer[n] = 0;
    free(wide);
    return len < size ? len : size;
}
