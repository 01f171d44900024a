/*
 * JalviRel.Core.Native: reads the header of a native library file and reports its architecture,
 * for IO.DllHelper.Is64Bit. Built as libJalviRel.Core.Native.so on Linux and as
 * JalviRel.Core.Native.dll on Windows.
 */
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#ifdef _WIN32
#define EXPORT __declspec(dllexport)
#else
#define EXPORT __attribute__((visibility("default")))
#endif

typedef struct LibraryHelper
{
    /* ELF: the EI_CLASS byte; PE: the COFF header's Machine field */
    int archType;
} LibraryHelper;

EXPORT LibraryHelper *LibraryHelper_Create(void)
{
    return (LibraryHelper *)calloc(1, sizeof(LibraryHelper));
}

EXPORT void LibraryHelper_Destory(LibraryHelper *helper)
{
    free(helper);
}

static unsigned char LibraryHelper_Fail(int err, int *errorNo, char *errorMsg, int errMsgSize)
{
    *errorNo = err;
    if (errorMsg != NULL && errMsgSize > 0)
    {
        snprintf(errorMsg, (size_t)errMsgSize, "%s", strerror(err));
    }
    return 0;
}

EXPORT unsigned char LibraryHelper_Load(LibraryHelper *helper, const char *filePath, int *errorNo, char *errorMsg, int errMsgSize)
{
    unsigned char header[64];
    unsigned char peHeader[6];
    size_t readLen;
    long peOffset;
    int err = ENOEXEC;
    int loaded = 0;
    FILE *file = fopen(filePath, "rb");

    helper->archType = 0;
    if (file == NULL)
    {
        return LibraryHelper_Fail(errno, errorNo, errorMsg, errMsgSize);
    }

    readLen = fread(header, 1, sizeof(header), file);
    if (ferror(file))
    {
        err = errno;
    }
    else if (readLen > 4 && memcmp(header, "\177ELF", 4) == 0)
    {
        helper->archType = header[4];
        loaded = 1;
    }
    else if (readLen == sizeof(header) && header[0] == 'M' && header[1] == 'Z')
    {
        /* e_lfanew: where the "PE\0\0" signature and the COFF header start */
        peOffset = (long)header[0x3c] | ((long)header[0x3d] << 8) | ((long)header[0x3e] << 16) | ((long)header[0x3f] << 24);
        if (fseek(file, peOffset, SEEK_SET) == 0 && fread(peHeader, 1, sizeof(peHeader), file) == sizeof(peHeader)
            && memcmp(peHeader, "PE\0\0", 4) == 0)
        {
            helper->archType = peHeader[4] | (peHeader[5] << 8);
            loaded = 1;
        }
    }
    fclose(file);

    if (!loaded)
    {
        return LibraryHelper_Fail(err, errorNo, errorMsg, errMsgSize);
    }
    return 1;
}

EXPORT int LibraryHelper_GetArchType(LibraryHelper *helper)
{
    return helper->archType;
}
