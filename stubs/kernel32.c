/* Stands in for Windows' kernel32 where there is none: only DeleteFile, which the plug-in imports. */
#include <iconv.h>
#include <stdio.h>

/* Deletes the file of a UTF-16 path; nonzero when it deleted one, 0 when there was none. */
int DeleteFile(const unsigned short *name)
{
    char path[4096];
    char *in = (char *)name;
    char *out = path;
    size_t inLeft = 0;
    size_t outLeft = sizeof path - 1;
    while (name[inLeft / 2] != 0)
    {
        inLeft += 2;
    }
    iconv_t converter = iconv_open("UTF-8", "UTF-16LE");
    size_t result = iconv(converter, &in, &inLeft, &out, &outLeft);
    iconv_close(converter);
    *out = 0;
    return result != (size_t)-1 && remove(path) == 0;
}
