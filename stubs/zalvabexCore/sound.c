/* Stand-in for zalvabexCore.dll: the sound system of SharpZalvabexAudio.Sound. Nothing is heard:
 * a wave sound is the real header and samples of a WAV file, and each SE player keeps its
 * settings and a clock, so it knows where it is, and ends when its passes are played. */
#include "zalvabex.h"
#include <stdlib.h>
#include <math.h>

typedef struct {
    int channels;
    uint32_t rate, frames;
    int loop_start, loop_end;
    int16_t samples[];
} Wave;

/* loops: passes to play, 0 = until stopped. A player is free while wave is NULL. */
typedef struct {
    Obj *wave;
    int type, surround, rolloff, loops, is3d, playing, id;
    float min_dist, max_dist, volume, pan, speed;
    Vec3 pos;
    double t0, seek;
} Player;

enum { KIND_WAVE = 0x57415645, MAX_PLAYERS = 64, MAX_TYPES = 32 };
static Player g_players[MAX_PLAYERS];
static int g_type_max[MAX_TYPES], g_type_count, g_given;
static Mat4 g_listener;
static float g_max_distance;

static uint32_t le(const unsigned char *p, int n)
{
    uint32_t v = 0;
    while (n--)
        v = v << 8 | p[n];
    return v;
}

API Obj *zalvabexSoundWaveSoundLoadSound(const char *path)
{
    size_t got;
    unsigned char *b = read_file(path, &got);
    if (!b)
        return NULL;
    long size = (long)got;
    unsigned char *fmt = NULL, *data = NULL;
    uint32_t data_len = 0;
    if (size >= 12 && !memcmp(b, "RIFF", 4) && !memcmp(b + 8, "WAVE", 4))
        for (long at = 12; at + 8 <= size;) {
            uint32_t n = le(b + at + 4, 4);
            if (n > (uint64_t)(size - at - 8))
                n = size - at - 8;
            if (!memcmp(b + at, "fmt ", 4) && n >= 16)
                fmt = b + at + 8;
            else if (!memcmp(b + at, "data", 4))
                data = b + at + 8, data_len = n;
            at += 8 + n + (n & 1);
        }
    Obj *o = NULL;
    int format = fmt ? le(fmt, 2) : 0, channels = fmt ? le(fmt + 2, 2) : 0, bits = fmt ? le(fmt + 14, 2) : 0;
    if (format == 0xFFFE && le(fmt - 4, 4) >= 26)
        format = le(fmt + 24, 2); /* WAVE_FORMAT_EXTENSIBLE: the sub-format */
    int bytes = bits / 8;
    if (data && channels > 0 && (format == 1 ? bits >= 8 && bits <= 32 : format == 3 && bits == 32)) {
        uint32_t frames = data_len / (bytes * channels), count = frames * channels;
        Wave *w = calloc(1, sizeof(Wave) + count * sizeof(int16_t));
        w->channels = channels;
        w->rate = le(fmt + 4, 4);
        w->frames = frames;
        for (uint32_t i = 0; i < count; i++) {
            unsigned char *s = data + (size_t)i * bytes;
            if (format == 3) {
                float v;
                memcpy(&v, s, 4);
                w->samples[i] = (int16_t)(v >= 1 ? 32767 : v <= -1 ? -32767 : v * 32767);
            } else
                w->samples[i] = (int16_t)(bytes == 1 ? (s[0] - 128) << 8 : (int)le(s + bytes - 2, 2));
        }
        o = obj_new(KIND_WAVE);
        o->ext = w;
        o->refs = 0; /* the Sound that loads it takes the first reference */
    }
    free(b);
    return o;
}

API void zalvabexSoundWaveSoundRef(Obj *o) { if (obj_live(o)) o->refs++; }
API void zalvabexSoundWaveSoundUnref(Obj *o) { obj_release(o); }
static Wave *wave(Obj *o) { return obj_live(o) ? o->ext : NULL; }
API uint32_t zalvabexSoundWaveSoundGetFrameCount(Obj *o) { return wave(o) ? wave(o)->frames : 0; }
API uint32_t zalvabexSoundWaveSoundGetSamplingRate(Obj *o) { return wave(o) ? wave(o)->rate : 0; }
API int zalvabexSoundWaveSoundGetChannelCount(Obj *o) { return wave(o) ? wave(o)->channels : 0; }

API void zalvabexSoundWaveSoundGetWaveform(Obj *o, int16_t *buffer)
{
    Wave *w = wave(o);
    if (w)
        memcpy(buffer, w->samples, (size_t)w->frames * w->channels * sizeof(int16_t));
}

API void zalvabexSoundWaveSoundSetLoopPosition(Obj *o, int start, int end)
{
    Wave *w = wave(o);
    if (w)
        w->loop_start = start, w->loop_end = end;
}

API void zalvabexSoundSoundSystemInitializeSETypeCount(const int *list, int count)
{
    g_type_count = count < MAX_TYPES ? count : MAX_TYPES;
    memcpy(g_type_max, list, g_type_count * sizeof(int));
}

API void zalvabexSoundSoundSystemSetListenerMatrix(Mat4 m) { g_listener = m; }
API void zalvabexSoundSoundSystemSetDistanceScaleMaxDistance(float d) { g_max_distance = d; }
API BOOL32 zalvabexSoundCheckAndRecoverSoundDeviceIfNeeded(void) { return 1; }

static void release(Player *p)
{
    obj_release(p->wave);
    memset(p, 0, sizeof *p);
}

/* The player in a slot; one that has played all its passes is released here. */
static Player *slot(int i)
{
    Player *p = g_players[i].wave ? &g_players[i] : NULL;
    Wave *w = p ? wave(p->wave) : NULL;
    if (w && p->playing && p->loops && p->seek + (znow() - p->t0) * w->rate * p->speed >= (double)w->frames * p->loops)
        release(p), p = NULL;
    return p;
}

/* An id is its slot plus MAX_PLAYERS times the count (modulo 2^24) of players given out before it,
 * so once its player is gone it names no other. */
static Player *player(int id)
{
    Player *p = id >= 0 ? slot(id % MAX_PLAYERS) : NULL;
    return p && p->id == id ? p : NULL;
}

/* Frames played since the start; past the end it wraps into the loop range. */
static uint32_t position(Player *p)
{
    Wave *w = wave(p->wave);
    double f = p->seek + (p->playing ? (znow() - p->t0) * w->rate * p->speed : 0);
    double end = w->loop_end > 0 ? (double)w->loop_end : w->frames, start = w->loop_start < end ? w->loop_start : 0;
    return (uint32_t)(f >= end && end > start ? start + fmod(f - end, end - start) : f);
}

API int zalvabexSoundGetSEId(Obj *o, int type, int surround, int rolloff, float min_dist, float max_dist)
{
    int busy = 0, at = -1, id = -1;
    zlock();
    for (int i = 0; i < MAX_PLAYERS; i++)
        if (!slot(i))
            at = at < 0 ? i : at;
        else
            busy += g_players[i].type == type;
    if (wave(o) && at >= 0 && !(type < g_type_count && busy >= g_type_max[type])) {
        o->refs++;
        id = at + MAX_PLAYERS * (g_given++ & 0xFFFFFF);
        g_players[at] = (Player){ o, type, surround, rolloff, 1, 0, 0, id, min_dist, max_dist, 1, 0, 1 };
    }
    zunlock();
    return id;
}

static void start(int id, int is3d, Vec3 pos)
{
    Player *p = player(id);
    if (!p)
        return;
    p->playing = 1;
    p->t0 = znow();
    p->seek = 0;
    if (is3d)
        p->is3d = 1, p->pos = pos;
}

API void zalvabexSoundPlaySE(int id) { start(id, 0, (Vec3){ 0 }); }
API void zalvabexSoundPlaySE3D(int id, Vec3 pos) { start(id, 1, pos); }

API void zalvabexSoundStopSE(int id, float fadeout)
{
    Player *p = player(id);
    if (p)
        release(p);
}

/* Returns the frame reached; the player is given up, and a later play seeks back to it. */
API uint32_t zalvabexSoundPauseSE(int id)
{
    Player *p = player(id);
    if (!p)
        return 0;
    uint32_t at = position(p);
    release(p);
    return at;
}

API void zalvabexSoundSoundSystemSeekPosition(int id, uint32_t pos)
{
    Player *p = player(id);
    if (p)
        p->seek = pos, p->t0 = znow();
}

API void zalvabexSoundSoundSystemSetLoopCount(int id, int count)
{
    Player *p = player(id);
    if (p)
        p->loops = count;
}

/* 0 while the player sounds; -1 when there is no such player (stopped, paused or played out). */
API int zalvabexSoundSoundSystemGetLoopCount(int id)
{
    Player *p = player(id);
    return p && p->playing ? 0 : -1;
}

API void zalvabexSoundSoundSystemSetSEPosition(int id, Vec3 pos)
{
    Player *p = player(id);
    if (p)
        p->pos = pos;
}

API void zalvabexSoundSetSEBalance(int id, float v) { Player *p = player(id); if (p) p->pan = v; }
API void zalvabexSoundSetSEVolume(int id, float v) { Player *p = player(id); if (p) p->volume = v; }

/* The frames played so far are kept, so the new speed counts from here. */
API void zalvabexSoundSetSESpeed(int id, float v)
{
    Player *p = player(id);
    if (p) {
        p->seek = position(p);
        p->t0 = znow();
        p->speed = v;
    }
}
