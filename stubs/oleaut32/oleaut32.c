/* Stand-in for Windows' oleaut32 type library registration, which this machine lacks.
 * LoadTypeLibEx returns S_OK with no type library object when the file (backslashes read as '/')
 * can be opened, else TYPE_E_CANTLOADLIBRARY. The name arrives as UTF-16, as on Windows. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>

#define S_OK 0
#define TYPE_E_CANTLOADLIBRARY ((int32_t)0x80029C4A)

int32_t LoadTypeLibEx(const uint16_t *file, int32_t regKind, void **typeLib)
{
    size_t length = 0, i, out = 0;
    char *path;
    FILE *opened;

    (void)regKind;
    *typeLib = NULL;
    while (file[length])
        length++;
    path = malloc(length * 3 + 1);
    for (i = 0; i < length; i++) {
        uint16_t c = file[i] == '\\' ? '/' : file[i];
        if (c < 0x80) {
            path[out++] = (char)c;
        } else if (c < 0x800) {
            path[out++] = (char)(0xC0 | (c >> 6));
            path[out++] = (char)(0x80 | (c & 0x3F));
        } else {
            path[out++] = (char)(0xE0 | (c >> 12));
            path[out++] = (char)(0x80 | ((c >> 6) & 0x3F));
            path[out++] = (char)(0x80 | (c & 0x3F));
        }
    }
    path[out] = '\0';
    opened = fopen(path, "rb");
    free(path);
    if (opened == NULL)
        return TYPE_E_CANTLOADLIBRARY;
    fclose(opened);
    return S_OK;
}
