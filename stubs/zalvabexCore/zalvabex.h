/* Stand-in for the native engine zalvabexCore.dll (a renderer and platform layer that is not
 * rebuilt here). It draws nothing: it keeps what the managed code gives it, gives it back, calls
 * back where the managed code waits for a callback, and computes the maths it is asked for.
 * This header holds what every part of the stand-in shares. */
#ifndef ZALVABEX_STANDIN_H
#define ZALVABEX_STANDIN_H

#include <stddef.h>
#include <stdint.h>
#include <string.h>

#define API __attribute__((visibility("default")))

/* Marshalling under Mono x86_64: a C# bool parameter arrives as 4 bytes, a
 * [return: MarshalAs(UnmanagedType.I1)] bool is returned as 1 byte. */
typedef int32_t BOOL32;
typedef uint8_t RBOOL;

typedef struct { float x, y; } Vec2;
typedef struct { float x, y, z; } Vec3;
typedef struct { float x, y, z, w; } Vec4;
typedef struct { float r, g, b, a; } Color;
/* SharpZalvabexMath.Matrix4: rows m00..m03, m10..m13, ...; translation in m30..m32. */
typedef struct { float m[16]; } Mat4;

/* An engine object: a reference count and a store of named values, so a setter keeps what it is
 * given and the matching getter gives it back. kind tells what it stands for; ext may point at
 * data of its own kind, freed with the object. */
typedef struct Prop Prop;
typedef struct Obj {
    int kind;
    int refs;
    Prop *props;
    void *ext;
} Obj;

Obj *obj_new(int kind);
/* Frees a live object once; a pointer that is not (or no longer) live is ignored. */
void obj_free(void *o);
int obj_live(const void *o);
/* Drops one reference; frees the object at zero. Returns the count left. */
int obj_release(void *o);
void obj_set(void *o, const char *key, const void *data, size_t size);
/* Copies the stored value into out and returns 1; returns 0 and zeroes out when there is none. */
int obj_get(const void *o, const char *key, void *out, size_t size);
void obj_seti(void *o, const char *key, int v);
int obj_geti(const void *o, const char *key);
void obj_setf(void *o, const char *key, float v);
float obj_getf(const void *o, const char *key);
void obj_setp(void *o, const char *key, void *v);
void *obj_getp(const void *o, const char *key);
/* Strings are stored with their terminating zero; a missing one reads as "". */
void obj_sets(void *o, const char *key, const char *s);
const char *obj_gets(const void *o, const char *key);

/* A UTF-16 string from C# (wchar_t is 4 bytes on Linux, so UTF-16 arrives as uint16_t). */
size_t u16len(const uint16_t *s);

/* Writes a line to the log: stdout and every registered external logger. */
void zlog(unsigned type, const char *fmt, ...);

#endif
