/* Stand-in for zalvabexCore.dll: StdResourceServer (its texture and shader path lists and the
 * engine's list of resource servers) and Asset (the records of assets and of the internal-format
 * files made from them, per target; no file is converted). */
#include "zalvabex.h"
#include <stdio.h>
#include <stdlib.h>

/* KIND_MATERIAL: a material's kind, as material.c makes it. */
enum { KIND_SERVER = 0x53525652, KIND_MATERIAL = 0x4D41544C, PATH_MAX_BYTES = 512, MAX_SERVERS = 32 };

/* ---- StdResourceServer: list 0 holds texture paths, list 1 shader paths ---- */

typedef struct {
    int count[2];
    char (*path[2])[PATH_MAX_BYTES];
} Server;

static Obj *g_servers[MAX_SERVERS];
static int g_server_count;

API Obj *zalvabexBaseStdResourceServerNewStdRsourceServer(Obj *fs)
{
    if (!obj_live(fs))
        return NULL;
    Obj *o = obj_new(KIND_SERVER);
    o->ext = calloc(1, sizeof(Server));
    obj_setp(o, "fs", fs);
    return o;
}

API void zalvabexBaseStdResouceServerDeleteStdResourceServer(Obj *o)
{
    if (!obj_live(o))
        return;
    Server *s = o->ext;
    free(s->path[0]);
    free(s->path[1]);
    obj_free(o);
}

static void add_path(Obj *o, int list, const char *path)
{
    if (!obj_live(o))
        return;
    Server *s = o->ext;
    s->path[list] = realloc(s->path[list], (s->count[list] + 1) * sizeof *s->path[list]);
    snprintf(s->path[list][s->count[list]++], PATH_MAX_BYTES, "%s", path);
}

API void zalvabexBaseStdResouceServerAddTexturePath(Obj *o, const char *path) { add_path(o, 0, path); }
API void zalvabexBaseStdResouceServerAddShaderPath(Obj *o, const char *path) { add_path(o, 1, path); }

/* Moves the path to the front of whichever list holds it. */
API void zalvabexBaseStdResouceServerBringToFront(Obj *o, const char *path)
{
    Server *s = obj_live(o) ? o->ext : NULL;
    for (int l = 0; s && l < 2; l++)
        for (int i = 0; i < s->count[l]; i++)
            if (!strcmp(s->path[l][i], path)) {
                memmove(s->path[l][1], s->path[l][0], i * sizeof *s->path[l]);
                snprintf(s->path[l][0], PATH_MAX_BYTES, "%s", path);
            }
}

API int zalvabexBaseStdResouceServerGetTextureCount(Obj *o) { return obj_live(o) ? ((Server *)o->ext)->count[0] : 0; }
API int zalvabexBaseStdResouceServerGetShaderCount(Obj *o) { return obj_live(o) ? ((Server *)o->ext)->count[1] : 0; }

/* Copies entry index into buffer (512 bytes, as the managed side gives) and its length into size. */
static RBOOL get_path(Obj *o, int list, int index, char *buffer, int32_t *size)
{
    Server *s = obj_live(o) ? o->ext : NULL;
    if (!s || index < 0 || index >= s->count[list])
        return 0;
    *size = (int32_t)strlen(s->path[list][index]);
    memcpy(buffer, s->path[list][index], *size + 1);
    return 1;
}

API RBOOL zalvabexBaseStdResouceServerGetTexturePath(Obj *o, int index, char *buffer, int32_t *size) { return get_path(o, 0, index, buffer, size); }
API RBOOL zalvabexBaseStdResouceServerGetShaderPath(Obj *o, int index, char *buffer, int32_t *size) { return get_path(o, 1, index, buffer, size); }

/* The engine's resource servers, searched front first. */
static int server_index(Obj *o)
{
    for (int i = 0; i < g_server_count; i++)
        if (g_servers[i] == o)
            return i;
    return -1;
}

API void zalvabexBaseResourceServerAddServer(Obj *o)
{
    if (server_index(o) < 0 && g_server_count < MAX_SERVERS)
        g_servers[g_server_count++] = o;
}

API void zalvabexBaseResourceServerRemoveServer(Obj *o)
{
    int i = server_index(o);
    if (i >= 0)
        memmove(&g_servers[i], &g_servers[i + 1], (--g_server_count - i) * sizeof(Obj *));
}

API void zalvabexBaseResouceServerBringToFront(Obj *o)
{
    int i = server_index(o);
    if (i > 0) {
        memmove(&g_servers[1], &g_servers[0], i * sizeof(Obj *));
        g_servers[0] = o;
    }
}

/* ---- Asset ---- */

/* An asset: an uncataloged texture registered by path and GUID, or a texture or model data
 * known by its pointer once its file is made. made has bit t set once its internal-format file
 * for target t exists. */
typedef struct {
    void *native;
    char path[PATH_MAX_BYTES];
    uint8_t guid[16];
    int premultiplied, u_wrap, v_wrap;
    unsigned made;
} Record;

static Record *g_records;
static int g_record_count, g_uncreatable, g_force_raw;

/* The record of a pointer or GUID; a new one is added only when add is set. */
static Record *record(void *native, const uint8_t *guid, int add)
{
    for (int i = 0; i < g_record_count; i++)
        if (native ? g_records[i].native == native : !g_records[i].native && !memcmp(g_records[i].guid, guid, 16))
            return &g_records[i];
    if (!add)
        return NULL;
    g_records = realloc(g_records, (g_record_count + 1) * sizeof(Record));
    Record *r = memset(&g_records[g_record_count++], 0, sizeof(Record));
    r->native = native;
    if (guid)
        memcpy(r->guid, guid, 16);
    return r;
}

API void zalvabexBaseAssetResetInternalFormatUncreatableSection(void) { g_uncreatable = 0; }
API void zalvabexBaseAssetBeginInternalFormatUncreatableSection(void) { g_uncreatable++; }
API void zalvabexBaseAssetEndInternalFormatUncreatableSection(BOOL32 flushPCTarget) { if (g_uncreatable > 0) g_uncreatable--; }
API RBOOL zalvabexBaseAssetIsInternalFormatCreatable(void) { return g_uncreatable == 0; }
API void zalvabexBaseAssetBeginForceRawAssetFileSection(void) { g_force_raw++; }
API void zalvabexBaseAssetEndForceRawAssetFileSection(void) { if (g_force_raw > 0) g_force_raw--; }

API void zalvabexBaseAssetRegisterUncatalogedTexture(const char *path, const uint8_t *guid, int premultiplied, int uWrap, int vWrap)
{
    Record *r = record(NULL, guid, 1);
    snprintf(r->path, sizeof r->path, "%s", path);
    r->premultiplied = premultiplied;
    r->u_wrap = uWrap;
    r->v_wrap = vWrap;
    r->made = 0;
}

/* A new path replaces the old one unless it is empty; either way the files must be made again. */
API void zalvabexBaseAssetReloadUncatalogedTexture(const char *path, const uint8_t *guid)
{
    Record *r = record(NULL, guid, 1);
    if (path[0])
        snprintf(r->path, sizeof r->path, "%s", path);
    r->made = 0;
}

static RBOOL required(void *native, int target) { Record *r = record(native, NULL, 0); return !r || !(r->made >> target & 1); }
API RBOOL zalvabexBaseAssetIsInternalFormatFileCreateRequiredTexture(void *tex, int target) { return required(tex, target); }
API RBOOL zalvabexBaseAssetIsInternalFormatFileCreateRequiredModel(void *mdl, int target) { return required(mdl, target); }
API void zalvabexBaseAssetCreateInternalFormatTexture(void *tex, int target) { record(tex, NULL, 1)->made |= 1u << target; }
API void zalvabexBaseAssetCreateInternalFormatModel(void *mdl, int target) { record(mdl, NULL, 1)->made |= 1u << target; }
API void zalvabexBaseAssetRemoveInternalFormatAssetFiles(void) { for (int i = 0; i < g_record_count; i++) g_records[i].made = 0; }

/* Counted and made by the two calls below: the registered (path) assets. */
API int zalvabexBaseAssetGetCountRequiredInternalFormatCreate(int target)
{
    int n = 0;
    for (int i = 0; i < g_record_count; i++)
        n += !g_records[i].native && !(g_records[i].made >> target & 1);
    return n;
}

/* Makes every file still missing for the target (none while creation is barred), reporting each
 * asset's path. */
typedef void (*AssetCallback)(const char *str, int len, void *param);
API void zalvabexBaseAssetCreateAllAssetsInternalFormatWithCallback(AssetCallback cb, void *param, int target)
{
    for (int i = 0; i < g_record_count && !g_uncreatable; i++)
        if (!g_records[i].native && !(g_records[i].made >> target & 1)) {
            g_records[i].made |= 1u << target;
            cb(g_records[i].path, (int)strlen(g_records[i].path), param);
        }
}

/* Textures bound to a material's normal-map slot, each once: the slots that the project's material
 * definitions name so, NMap and NormalMap (as material.c keeps them, "tex:<slot>"). Returns their
 * count; buffer, unless NULL, takes up to size of them. */
API int zalvabexBaseAssetFindTexturesBoundAsNormal(void **buffer, int size)
{
    void **found = NULL;
    int n = 0;
    zlock();
    for (size_t i = 0; i < obj_count(); i++)
        for (int s = 0; s < 2 && obj_at(i)->kind == KIND_MATERIAL; s++) {
            void *t = obj_getp(obj_at(i), s ? "tex:NormalMap" : "tex:NMap");
            int j = 0;
            while (j < n && found[j] != t)
                j++;
            if (t && j == n) {
                found = realloc(found, (n + 1) * sizeof *found);
                found[n++] = t;
            }
        }
    zunlock();
    if (buffer)
        memcpy(buffer, found, (n < size ? n : size) * sizeof *found);
    free(found);
    return n;
}
