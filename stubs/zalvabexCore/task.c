/* Stand-in for the native engine zalvabexCore.dll: the frame loop with its external tasks
 * (SharpZalvabexBase.Task, Entry.run) and the job thread (SharpZalvabexBase.Job).
 * A run gives each added task type 0 once, then every frame types 1-4 (update, start of fixed
 * update, after animation, after simulation) with the real time since the last frame, until a
 * close is requested (or Task.shutdown), then type 5. The environment variable ZALVABEX_FRAMES=N
 * stands for the user closing the window after N frames. */
#define _GNU_SOURCE
#include "zalvabex.h"
#include <pthread.h>
#include <stdlib.h>
#include <time.h>

typedef void (*TaskProc)(int id, int type, float delta);
typedef void (*JobProc)(int id);
enum { KIND_TASK = 0x5441534B, KIND_JOB = 0x4A4F4220, MAX_TASKS = 256, MAX_JOBS = 1024 };

static Obj *g_tasks[MAX_TASKS];
static int g_task_count, g_quit;
static float g_scale = 1;

double znow(void)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return t.tv_sec + t.tv_nsec * 1e-9;
}

API Obj *zalvabexBaseTaskAddExternalTask(int id, TaskProc proc)
{
    Obj *o = obj_new(KIND_TASK);
    obj_seti(o, "id", id);
    obj_setp(o, "proc", (void *)proc);
    zlock();
    if (g_task_count < MAX_TASKS)
        g_tasks[g_task_count++] = o;
    zunlock();
    return o;
}

API void zalvabexBaseTaskRemoveExternalTask(Obj *o)
{
    zlock();
    for (int i = 0; i < g_task_count; i++)
        if (g_tasks[i] == o) {
            memmove(g_tasks + i, g_tasks + i + 1, (--g_task_count - i) * sizeof *g_tasks);
            break;
        }
    zunlock();
}

API RBOOL zalvabexBaseTaskDeleteExternalTask(Obj *o)
{
    if (!obj_live(o))
        return 0;
    zalvabexBaseTaskRemoveExternalTask(o);
    obj_free(o);
    return 1;
}

/* Calls the tasks listed now (a callback may add or remove tasks); only started ones unless
 * type is 0, which starts those not yet started. */
static void call(int type, float delta)
{
    Obj *list[MAX_TASKS];
    zlock();
    int n = g_task_count;
    memcpy(list, g_tasks, n * sizeof *list);
    zunlock();
    for (int i = 0; i < n; i++) {
        if (!obj_live(list[i]) || obj_geti(list[i], "started") != (type != 0))
            continue;
        obj_seti(list[i], "started", type != 5);
        ((TaskProc)obj_getp(list[i], "proc"))(obj_geti(list[i], "id"), type, delta);
    }
}

API void zalvabexBaseTaskRun(BOOL32 flg)
{
    const char *env = getenv("ZALVABEX_FRAMES");
    int limit = env ? atoi(env) : 0, frames = 0;
    Obj *sys = zsys();
    g_quit = 0;
    obj_seti(sys, "closeRequested", 0);
    obj_seti(sys, "runFlag", flg);
    double last = znow();
    while (!g_quit) {
        call(0, 0);
        double t = znow();
        float delta = (float)(t - last);
        last = t;
        obj_setf(sys, "frameElapsed", delta);
        for (int type = 1; type <= 4; type++)
            call(type, delta * g_scale);
        obj_seti(sys, "frames", ++frames);
        if (limit > 0 && frames >= limit)
            obj_seti(sys, "closeRequested", 1);
        /* A hooked close is only reported (getCloseRequested); the game ends the loop itself. */
        if (obj_geti(sys, "closeRequested") && !obj_geti(sys, "hookClose"))
            g_quit = 1;
        int fps = obj_geti(sys, "maxFps");
        double wait = fps > 0 && obj_geti(sys, "limitFps") ? 1.0 / fps - (znow() - t) : 0;
        if (wait > 0)
            nanosleep(&(struct timespec){ (time_t)wait, (long)((wait - (time_t)wait) * 1e9) }, NULL);
    }
    call(5, 0);
}

API void zalvabexNonameEntryRun(BOOL32 flg) { zalvabexBaseTaskRun(flg); }
API void zalvabexBaseTaskShutDown(void) { g_quit = 1; }
API void zalvabexBaseTaskSetTimeScale(float scale) { g_scale = scale; }
API float zalvabexBaseTaskGetFrameElapsed(void) { return obj_getf(zsys(), "frameElapsed"); }

/* Jobs run one after another on the job thread, in the order they were added. Entry.finalize
 * ends the thread once the jobs added before it have run. */
static Obj *g_jobs[MAX_JOBS];
static int g_job_head, g_job_tail, g_job_thread, g_job_end;
static pthread_t g_job_id;
static pthread_mutex_t g_job_lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t g_job_cond = PTHREAD_COND_INITIALIZER;

static void *job_thread(void *arg)
{
    for (;;) {
        pthread_mutex_lock(&g_job_lock);
        while (g_job_head == g_job_tail && !g_job_end)
            pthread_cond_wait(&g_job_cond, &g_job_lock);
        if (g_job_head == g_job_tail) {
            pthread_mutex_unlock(&g_job_lock);
            return arg;
        }
        Obj *o = g_jobs[g_job_head++ % MAX_JOBS];
        pthread_mutex_unlock(&g_job_lock);
        ((JobProc)obj_getp(o, "proc"))(obj_geti(o, "id"));
        obj_seti(o, "done", 1);
    }
    return arg;
}

API Obj *zalvabexBaseJobAddExternalJob(int id, JobProc proc)
{
    Obj *o = obj_new(KIND_JOB);
    obj_seti(o, "id", id);
    obj_setp(o, "proc", (void *)proc);
    pthread_mutex_lock(&g_job_lock);
    g_jobs[g_job_tail++ % MAX_JOBS] = o;
    pthread_cond_signal(&g_job_cond);
    pthread_mutex_unlock(&g_job_lock);
    return o;
}

API RBOOL zalvabexBaseJobIsEndExternalJob(Obj *o) { return obj_geti(o, "done") != 0; }

API void zalvabexBaseJobStartJobThread(void)
{
    if (!g_job_thread++ && pthread_create(&g_job_id, NULL, job_thread, NULL) != 0)
        g_job_thread = 0;
}

void job_thread_end(void)
{
    if (!g_job_thread)
        return;
    pthread_mutex_lock(&g_job_lock);
    g_job_end = 1;
    pthread_cond_signal(&g_job_cond);
    pthread_mutex_unlock(&g_job_lock);
    pthread_join(g_job_id, NULL);
    g_job_end = g_job_thread = 0;
}
