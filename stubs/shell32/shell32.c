/* Stand-in for the Windows shell32.dll, which Mono can't load: built into libshell32.so,
   which Mono finds beside the exe for "shell32.dll". Holds only SHGetKnownFolderPath,
   and knows only the Downloads folder: $HOME/Downloads, made if missing. */
#include <iconv.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

/* FOLDERID_Downloads, 374DE290-123F-4565-9164-39C4925E467B, as a GUID lies in memory */
static const unsigned char downloads[16] = {
    0x90, 0xE2, 0x4D, 0x37, 0x3F, 0x12, 0x65, 0x45,
    0x91, 0x64, 0x39, 0xC4, 0x92, 0x5E, 0x46, 0x7B
};

int SHGetKnownFolderPath(const void *rfid, uint32_t flags, void *token, uint16_t **path)
{
    *path = NULL;
    const char *home = getenv("HOME");
    if (memcmp(rfid, downloads, sizeof downloads) != 0 || home == NULL)
        return (int)0x80070002; /* HRESULT_FROM_WIN32(ERROR_FILE_NOT_FOUND) */

    size_t length = strlen(home) + sizeof "/Downloads";
    char *utf8 = malloc(length);
    strcpy(utf8, home);
    strcat(utf8, "/Downloads");
    mkdir(utf8, 0755);

    /* the caller frees the UTF-16 string as the marshaller frees CoTaskMem, with free() here */
    size_t in_left = length, out_left = length * 2;
    char *in = utf8, *out = malloc(out_left);
    *path = (uint16_t *)out;
    iconv_t cd = iconv_open("UTF-16LE", "UTF-8");
    iconv(cd, &in, &in_left, &out, &out_left);
    iconv_close(cd);
    free(utf8);
    return 0;
}
