/* Stand-in for the native engine zalvabexCore.dll: the object store every part uses, the small
 * helpers they share, and logging (LogPost and the external loggers that Logger registers). */
#define _GNU_SOURCE
#include "zalvabex.h"
#include <pthread.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <sys/stat.h>

struct Prop {
    Prop *next;
    char key[64];
    size_t size;
    unsigned char data[];
};

static pthread_mutex_t g_lock = PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP;
static Obj **g_live;
static size_t g_live_count, g_live_cap;

Obj *obj_new(int kind)
{
    Obj *o = calloc(1, sizeof(Obj));
    o->kind = kind;
    o->refs = 1;
    pthread_mutex_lock(&g_lock);
    if (g_live_count == g_live_cap) {
        g_live_cap = g_live_cap ? g_live_cap * 2 : 64;
        g_live = realloc(g_live, g_live_cap * sizeof(Obj *));
    }
    g_live[g_live_count++] = o;
    pthread_mutex_unlock(&g_lock);
    return o;
}

static long live_index(const void *o)
{
    for (size_t i = g_live_count; i-- > 0;)
        if (g_live[i] == o)
            return (long)i;
    return -1;
}

int obj_live(const void *o)
{
    pthread_mutex_lock(&g_lock);
    int live = o && live_index(o) >= 0;
    pthread_mutex_unlock(&g_lock);
    return live;
}

void obj_free(void *p)
{
    pthread_mutex_lock(&g_lock);
    long i = p ? live_index(p) : -1;
    if (i >= 0) {
        Obj *o = p;
        g_live[i] = g_live[--g_live_count];
        for (Prop *q = o->props, *n; q; q = n) {
            n = q->next;
            free(q);
        }
        free(o->ext);
        free(o);
    }
    pthread_mutex_unlock(&g_lock);
}

int obj_release(void *p)
{
    Obj *o = p;
    if (!obj_live(o))
        return 0;
    int left = --o->refs;
    if (left <= 0)
        obj_free(o);
    return left;
}

void obj_unset(void *p, const char *key)
{
    Obj *o = p;
    pthread_mutex_lock(&g_lock);
    if (o && live_index(o) >= 0)
        for (Prop **q = &o->props; *q; q = &(*q)->next)
            if (strcmp((*q)->key, key) == 0) {
                Prop *gone = *q;
                *q = gone->next;
                free(gone);
                break;
            }
    pthread_mutex_unlock(&g_lock);
}

size_t obj_count(void) { return g_live_count; }
Obj *obj_at(size_t i) { return g_live[i]; }

static Prop **find(const Obj *o, const char *key)
{
    Prop **q = (Prop **)&o->props;
    while (*q && strcmp((*q)->key, key) != 0)
        q = &(*q)->next;
    return q;
}

void obj_set(void *p, const char *key, const void *data, size_t size)
{
    Obj *o = p;
    if (!obj_live(o))
        return;
    pthread_mutex_lock(&g_lock);
    Prop **q = find(o, key), *old = *q;
    Prop *n = malloc(sizeof(Prop) + size);
    n->next = old ? old->next : NULL;
    snprintf(n->key, sizeof n->key, "%s", key);
    n->size = size;
    memcpy(n->data, data, size);
    *q = n;
    free(old);
    pthread_mutex_unlock(&g_lock);
}

int obj_get(const void *p, const char *key, void *out, size_t size)
{
    const Obj *o = p;
    memset(out, 0, size);
    if (!obj_live(o))
        return 0;
    pthread_mutex_lock(&g_lock);
    Prop *q = *find(o, key);
    if (q)
        memcpy(out, q->data, q->size < size ? q->size : size);
    pthread_mutex_unlock(&g_lock);
    return q != NULL;
}

void obj_seti(void *o, const char *key, int v) { obj_set(o, key, &v, sizeof v); }
int obj_geti(const void *o, const char *key) { int v; obj_get(o, key, &v, sizeof v); return v; }
void obj_setf(void *o, const char *key, float v) { obj_set(o, key, &v, sizeof v); }
float obj_getf(const void *o, const char *key) { float v; obj_get(o, key, &v, sizeof v); return v; }
void obj_setp(void *o, const char *key, void *v) { obj_set(o, key, &v, sizeof v); }
void *obj_getp(const void *o, const char *key) { void *v; obj_get(o, key, &v, sizeof v); return v; }

void obj_sets(void *o, const char *key, const char *s)
{
    if (!s)
        s = "";
    obj_set(o, key, s, strlen(s) + 1);
}

const char *obj_gets(const void *p, const char *key)
{
    const Obj *o = p;
    if (!obj_live(o))
        return "";
    pthread_mutex_lock(&g_lock);
    Prop *q = *find(o, key);
    pthread_mutex_unlock(&g_lock);
    return q ? (const char *)q->data : "";
}

void zlock(void) { pthread_mutex_lock(&g_lock); }
void zunlock(void) { pthread_mutex_unlock(&g_lock); }

const char *keyf(const char *fmt, ...)
{
    static __thread char s[4][64];
    static __thread unsigned next;
    char *k = s[next++ % 4];
    va_list ap;
    va_start(ap, fmt);
    vsnprintf(k, sizeof s[0], fmt, ap);
    va_end(ap);
    return k;
}

int obj_push(void *o, const char *count, const char *fmt, const void *v, size_t size)
{
    int n = obj_geti(o, count);
    obj_set(o, keyf(fmt, n), v, size);
    obj_seti(o, count, n + 1);
    return n;
}

void obj_appendf(void *o, const char *key, const char *fmt, ...)
{
    char *add, *all;
    va_list ap;
    va_start(ap, fmt);
    if (vasprintf(&add, fmt, ap) < 0)
        add = NULL;
    va_end(ap);
    pthread_mutex_lock(&g_lock);
    if (add && asprintf(&all, "%s%s", obj_gets(o, key), add) >= 0) {
        obj_sets(o, key, all);
        free(all);
    }
    pthread_mutex_unlock(&g_lock);
    free(add);
}

void out_str(const char *s, const char **str, int *len)
{
    *str = s;
    *len = (int)strlen(s);
}

void *read_file(const char *path, size_t *size)
{
    FILE *f = path ? fopen(path, "rb") : NULL;
    if (!f)
        return NULL;
    fseek(f, 0, SEEK_END);
    long n = ftell(f);
    rewind(f);
    char *b = n >= 0 ? malloc((size_t)n + 1) : NULL;
    size_t got = b ? fread(b, 1, (size_t)n, f) : 0;
    fclose(f);
    if (b)
        b[got] = 0;
    if (b && size)
        *size = got;
    return b;
}

int64_t file_mtime(const char *path)
{
    struct stat st;
    return stat(path, &st) ? -1 : (int64_t)st.st_mtim.tv_sec * 1000000000 + st.st_mtim.tv_nsec;
}

/* ---- logging ---- */

typedef void (*LogCallback)(int id, unsigned type, const char *msg, int length);
typedef struct Logger {
    struct Logger *next;
    int id;
    LogCallback proc;
} Logger;
static Logger *g_loggers;

static void post(unsigned type, const char *msg)
{
    /* The callbacks run outside the lock: Logger's constructor takes its own lock, then this one. */
    Logger copy[64];
    int n = 0;
    printf("%s\n", msg);
    fflush(stdout);
    pthread_mutex_lock(&g_lock);
    for (Logger *l = g_loggers; l && n < 64; l = l->next)
        copy[n++] = *l;
    pthread_mutex_unlock(&g_lock);
    for (int i = 0; i < n; i++)
        copy[i].proc(copy[i].id, type, msg, (int)strlen(msg));
}

void zlog(unsigned type, const char *fmt, ...)
{
    char buf[4096];
    va_list ap;
    va_start(ap, fmt);
    vsnprintf(buf, sizeof buf, fmt, ap);
    va_end(ap);
    post(type, buf);
}

API void zalvabexBaseLogPostOutput(const char *str) { post(0, str ? str : ""); }
API void zalvabexBaseLogPostSuspend(void) { fflush(stdout); }

API void *zalvabexBaseLoggerAddExternalLogger(int id, LogCallback proc)
{
    Logger *l = calloc(1, sizeof(Logger));
    l->id = id;
    l->proc = proc;
    pthread_mutex_lock(&g_lock);
    l->next = g_loggers;
    g_loggers = l;
    pthread_mutex_unlock(&g_lock);
    return l;
}

API void zalvabexBaseLoggerRemoveExternalLogger(void *p)
{
    pthread_mutex_lock(&g_lock);
    for (Logger **q = &g_loggers; *q; q = &(*q)->next)
        if (*q == p) {
            *q = (*q)->next;
            free(p);
            break;
        }
    pthread_mutex_unlock(&g_lock);
}
