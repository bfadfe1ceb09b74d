/* Stand-in for zalvabexCore.dll: Controller and Peripheral of SharpZalvabexIO. There is no input
 * device here: a device's raw values change only through zalvabexStandInSetInput (a test-only
 * export that the real library lacks) and the Peripheral's mouse setters. Each name of a controller keeps a current and a
 * previous value; zalvabexIOControllerUpdate copies current to previous and reads the current
 * value anew from the inputs bound to the name. Device 0 is the keyboard and mouse; gamepads
 * count from 1. */
#include "zalvabex.h"
#include <math.h>
#include <stdio.h>
#include <stdlib.h>

enum { KIND_CONTROLLER = 0x43545250, DEVICES = 8, INPUTS = 359, BINDS = 8, MAX_CONTROLLERS = 64,
       MOUSE_POS_X = 20, MOUSE_BUTTON_L = 22 };

typedef struct { int device, input; float threshold; } Bind;
typedef struct {
    char name[64];
    int binds;
    Bind bind[BINDS];
    float cur, old;
} Name;
typedef struct {
    int count, gamepad, force;
    Name names[];
} Inputs;

static float g_raw[DEVICES][INPUTS];
static Obj *g_controllers[MAX_CONTROLLERS];
static int g_check_active;
static float g_vibration;

API void zalvabexStandInSetInput(int device, int input, float value)
{
    if (device >= 0 && device < DEVICES && input >= 0 && input < INPUTS)
        g_raw[device][input] = value;
}

API Obj *zalvabexIOControllerNewController(void)
{
    Obj *o = obj_new(KIND_CONTROLLER);
    o->ext = calloc(1, sizeof(Inputs));
    zlock();
    for (int i = 0; i < MAX_CONTROLLERS; i++)
        if (!g_controllers[i]) {
            g_controllers[i] = o;
            break;
        }
    zunlock();
    return o;
}

API void zalvabexIOControllerDeleteController(Obj *o)
{
    zlock();
    for (int i = 0; i < MAX_CONTROLLERS; i++)
        if (g_controllers[i] == o)
            g_controllers[i] = NULL;
    obj_free(o);
    zunlock();
}

static Name *find(Obj *o, const char *name)
{
    Inputs *in = obj_live(o) ? o->ext : NULL;
    for (int i = 0; in && i < in->count; i++)
        if (!strcmp(in->names[i].name, name))
            return &in->names[i];
    return NULL;
}

API void zalvabexIOControllerAddInput(Obj *o, const char *name, int device, int input, float threshold)
{
    Name *n = find(o, name);
    if (!n && obj_live(o)) {
        Inputs *in = o->ext = realloc(o->ext, sizeof(Inputs) + (((Inputs *)o->ext)->count + 1) * sizeof(Name));
        n = memset(&in->names[in->count++], 0, sizeof(Name));
        snprintf(n->name, sizeof n->name, "%s", name);
    }
    if (n && n->binds < BINDS && device >= 0 && device < DEVICES && input >= 0 && input < INPUTS)
        n->bind[n->binds++] = (Bind){ device, input, threshold };
}

/* The value of a name is that of its strongest input past its threshold, else 0. */
API void zalvabexIOControllerUpdate(float delta)
{
    zlock();
    for (int c = 0; c < MAX_CONTROLLERS; c++) {
        Inputs *in = g_controllers[c] ? g_controllers[c]->ext : NULL;
        for (int i = 0; in && i < in->count; i++) {
            Name *n = &in->names[i];
            n->old = n->cur;
            n->cur = 0;
            for (int b = 0; b < n->binds; b++) {
                float v = g_raw[n->bind[b].device][n->bind[b].input];
                if (fabsf(v) > n->bind[b].threshold && fabsf(v) > fabsf(n->cur))
                    n->cur = v;
            }
        }
    }
    zunlock();
}

static Name none;
static Name *get(Obj *o, const char *name) { Name *n = find(o, name); return n ? n : &none; }
API float zalvabexIOControllerGetValue(Obj *o, const char *name) { return get(o, name)->cur; }
API float zalvabexIOControllerGetOldValue(Obj *o, const char *name) { return get(o, name)->old; }
API RBOOL zalvabexIOControllerIsDown(Obj *o, const char *name) { Name *n = get(o, name); return n->cur != 0 && n->old == 0; }
API RBOOL zalvabexIOControllerIsUp(Obj *o, const char *name) { Name *n = get(o, name); return n->cur == 0 && n->old != 0; }
API RBOOL zalvabexIOControllerIsHold(Obj *o, const char *name) { return get(o, name)->cur != 0; }
API RBOOL zalvabexIOControllerIsRelease(Obj *o, const char *name) { return get(o, name)->cur == 0; }

/* True when a name of this controller bound to the device has just been pressed. */
API RBOOL zalvabexIOControllerIsDownAny(Obj *o, int device)
{
    Inputs *in = obj_live(o) ? o->ext : NULL;
    for (int i = 0; in && i < in->count; i++)
        for (int b = 0; b < in->names[i].binds; b++)
            if (in->names[i].bind[b].device == device && in->names[i].cur != 0 && in->names[i].old == 0)
                return 1;
    return 0;
}

API void zalvabexIOControllerSetGamePadID(Obj *o, int id, BOOL32 force)
{
    if (obj_live(o))
        ((Inputs *)o->ext)->gamepad = id, ((Inputs *)o->ext)->force = force;
}

API int zalvabexIOPeripheralGetMInimumGamepadID(void) { return 1; }

API void zalvabexIOPeripheralSetMousePos(int x, int y)
{
    g_raw[0][MOUSE_POS_X] = (float)x;
    g_raw[0][MOUSE_POS_X + 1] = (float)y;
}

/* state: the button (0 left, 1 right, 2 middle); flag: its value. */
API void zalvabexIOPeripheralSetMouseButtonState(int state, int flag) { zalvabexStandInSetInput(0, MOUSE_BUTTON_L + state, (float)flag); }
API float zalvabexIOPeripheralGetMouseButtonState(int state) { return state >= 0 && state < 3 ? g_raw[0][MOUSE_BUTTON_L + state] : 0; }
API void zalvabexIOPeripheralSetCheckActive(BOOL32 check) { g_check_active = check; }
API void zalvabexIOPeripheralSetVibrationForce(float force) { g_vibration = force; }
