/* Stand-in for zalvabexCore.dll: files (FSEx, the file systems of StdResourceServer) and
 * compression. Files are read from disk: a relative path is taken from the folder given to
 * zalvabexIOInitializeResourceFileInfo, else from the working folder. Compression is zlib's.
 * The stand-in holds no scramble key: it decodes nothing, Unscramble leaves the data as it is. */
#include "zalvabex.h"
#include <stdio.h>
#include <sys/stat.h>
#include <zlib.h>

enum { KIND_FS = 0x46530000 };
static char g_root[4096];
static int g_data_version;

static const char *resolve(const char *path, char *buf, size_t size)
{
    if (!g_root[0] || path[0] == '/')
        return path;
    snprintf(buf, size, "%s/%s", g_root, path);
    return buf;
}

static int64_t file_size(const char *path)
{
    char buf[8192];
    struct stat st;
    return stat(resolve(path, buf, sizeof buf), &st) == 0 && S_ISREG(st.st_mode) ? (int64_t)st.st_size : 0;
}

API RBOOL zalvabexIOInitializeResourceFileInfo(const char *path)
{
    struct stat st;
    if (stat(path, &st) != 0 || !S_ISDIR(st.st_mode))
        return 0;
    snprintf(g_root, sizeof g_root, "%s", path);
    return 1;
}

API RBOOL zalvabexIOExistsResourceFile(const char *path)
{
    char buf[8192];
    struct stat st;
    return stat(resolve(path, buf, sizeof buf), &st) == 0 && S_ISREG(st.st_mode);
}

API int64_t zalvabexIOGetResourceFileSize(const char *path) { return file_size(path); }
API Obj *zalvabexIOFSNewFS(void) { return obj_new(KIND_FS); }
API void zalvabexIOFSDeleteFS(Obj *fs) { obj_free(fs); }

/* Reads the whole file into output, which holds its size. */
API void zalvabexIOFSReadFile(Obj *fs, const char *path, unsigned char *output)
{
    char buf[8192];
    int64_t size = file_size(path);
    FILE *f = obj_live(fs) && size > 0 ? fopen(resolve(path, buf, sizeof buf), "rb") : NULL;
    if (f) {
        size_t n = fread(output, 1, (size_t)size, f);
        fclose(f);
        if (n < (size_t)size)
            zlog(1, "FSReadFile: %s: %zu of %lld bytes", path, n, (long long)size);
    }
}

/* One zlib deflate pass into dst: Z_STREAM_END when all fits, Z_OK when dst filled first
 * (dstLength then equals its capacity), or a zlib error. dstLength gets the bytes written. */
API int zalvabexBaseCompressUtilCompress(const unsigned char *src, int64_t srcLength, unsigned char *dst, int64_t *dstLength)
{
    z_stream z = { 0 };
    int ret = deflateInit(&z, Z_DEFAULT_COMPRESSION);
    if (ret != Z_OK)
        return ret;
    z.next_in = (unsigned char *)src;
    z.avail_in = (uInt)srcLength;
    z.next_out = dst;
    z.avail_out = (uInt)*dstLength;
    ret = deflate(&z, Z_FINISH);
    *dstLength = (int64_t)z.total_out;
    deflateEnd(&z);
    return ret;
}

/* The key codes of the scrambled resource files: none here. */
API const unsigned char *zalvabexIOGetCodes(BOOL32 flg, int32_t *length)
{
    static const unsigned char none[1];
    *length = 0;
    return none;
}

API void zalvabexIOUnscramble(unsigned char *buffer, int32_t length) { }
API int zalvabexIOGetDataVersion(void) { return g_data_version; }
API void zalvabexIOSetDataVersion(int version) { g_data_version = version; }
