/*
 * Stand-in for the few kernel32.dll functions DLATest imports, for running under Mono on Linux.
 * Load it with LD_PRELOAD: Mono maps kernel32.dll to the process itself, so these exports are
 * found there. As Windows looks in its Windows folder, a file name without a folder is looked up
 * in the folder that the WINDIR environment variable names.
 */
#include <ctype.h>
#include <dlfcn.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

static const char *windows_path(const char *name, char *path, size_t size)
{
    const char *windir = getenv("WINDIR");
    if (strchr(name, '/') || !windir)
        return name;
    snprintf(path, size, "%s/%s", windir, name);
    return path;
}

static char *trim(char *text)
{
    char *end = text + strlen(text);
    while (isspace((unsigned char)*text))
        text++;
    while (end > text && isspace((unsigned char)end[-1]))
        *--end = '\0';
    return text;
}

/* Section and key match case-insensitively; the default is used when either is missing. Returns
   the characters copied; a value that does not fit is cut and size minus one is returned. */
int GetPrivateProfileString(const char *section, const char *key, const char *defaultValue,
                            char *returned, int size, const char *fileName)
{
    char path[4096], line[4096];
    const char *value = defaultValue ? defaultValue : "";
    int inSection = 0, length;
    FILE *file = fopen(windows_path(fileName, path, sizeof path), "r");

    while (file && fgets(line, sizeof line, file)) {
        char *text = trim(line), *equals;
        if (*text == '[') {
            char *close = strchr(text, ']');
            if (close)
                *close = '\0';
            inSection = strcasecmp(trim(text + 1), section) == 0;
        } else if (inSection && *text != ';' && (equals = strchr(text, '='))) {
            *equals = '\0';
            if (strcasecmp(trim(text), key) == 0) {
                value = trim(equals + 1);
                break;
            }
        }
    }

    length = (int)strlen(value);
    if (size <= 0)
        length = 0;
    else if (length > size - 1)
        length = size - 1;
    if (size > 0) {
        memcpy(returned, value, length);
        returned[length] = '\0';
    }
    if (file)
        fclose(file);
    return length;
}

void *LoadLibrary(const char *fileName)
{
    char path[4096];
    return dlopen(windows_path(fileName, path, sizeof path), RTLD_NOW);
}

void *GetProcAddress(void *module, const char *procName)
{
    return dlsym(module, procName);
}

int FreeLibrary(void *module)
{
    return dlclose(module) == 0;
}
