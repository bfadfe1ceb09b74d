/* Stand-in for the native engine zalvabexCore.dll: the physics world of SharpZalvabexPhysics
 * (PhysicsBase, RigidBody, Collider, Vehicle, PhysicsNode, PhysicsObject, PhysicsNotifyTarget) and a
 * game view's world. Not a physics engine: a shape is a box core from lo to hi (a point for a
 * sphere, a segment for a capsule) in the body's frame, grown by a radius. A step moves dynamic
 * bodies by gravity, forces and velocity (no rotation, no collision response), then tells the notify
 * targets of overlapping shapes (start, contact, end; the normal points from the other body to
 * this one) and of the world's bodies (update), all inside the step. A ray cast marches along the
 * ray by each shape's distance and gives the nearest hit; a convex sweep casts a sphere of the
 * given radius the same way. Tri-meshes are kept as their bounding box; meshes by GUID are not
 * found (no mesh assets here) and compound shapes (whose box layout is unknown) are never hit. */
#include "zalvabex.h"
#include <math.h>
#include <stdio.h>
#include <stdlib.h>

enum { KIND_WORLD = 0x50574C44, KIND_BODY = 0x50424459, KIND_VEHICLE = 0x50564843, KIND_POBJ = 0x504F424A,
       KIND_TARGET = 0x5054474E, MAX_BODIES = 256, MAX_PAIRS = 256, MAX_NODES = 32, MAX_INACTIVE = 64 };
enum { N_UPDATE, N_START, N_CONTACT, N_END, N_DESTROY };

typedef void (*NotifyCallback)(int type, int id, int other, Vec3 position, Vec3 normal);
typedef struct { int id, mask; NotifyCallback cb; Obj *identity; } Target;
typedef struct { Obj *a, *b; } Pair;
typedef struct { Vec3 gravity; int count, pairs; Obj *body[MAX_BODIES]; Pair pair[MAX_PAIRS]; } World;
typedef struct {
    Obj *world, *owner, *target;
    int rigid, kinematic, enabled, ignore_ray, shapeless, fellow;
    uint16_t group, mask;
    float mass, radius, damping;
    Vec3 lo, hi, vel, grav, force, factor;
    Mat4 mtx;
} Body;
typedef struct { Obj *body; char name[64]; Mat4 m; int control; } Node;
typedef struct { Mat4 local, world; Obj *parent; int enabled, count; Node node[MAX_NODES]; } PObj;

static const Vec3 ZERO;
static uint32_t g_inactive[MAX_INACTIVE];
static int g_ninactive, g_next_id;

static Vec3 add(Vec3 a, Vec3 b) { return (Vec3){ a.x + b.x, a.y + b.y, a.z + b.z }; }
static Vec3 sub(Vec3 a, Vec3 b) { return (Vec3){ a.x - b.x, a.y - b.y, a.z - b.z }; }
static Vec3 mul(Vec3 a, float s) { return (Vec3){ a.x * s, a.y * s, a.z * s }; }
static Vec3 mulv(Vec3 a, Vec3 b) { return (Vec3){ a.x * b.x, a.y * b.y, a.z * b.z }; }
static float dot(Vec3 a, Vec3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }
static float len(Vec3 a) { return sqrtf(dot(a, a)); }
static Vec3 *row(Mat4 *m, int r) { return (Vec3 *)&m->m[r * 4]; }

static void *ext(void *o, int kind) { return obj_live(o) && ((Obj *)o)->kind == kind ? ((Obj *)o)->ext : NULL; }
#define BODY(p, ...) Body *b = ext(p, KIND_BODY); if (!b) return __VA_ARGS__
#define POBJ(p, ...) PObj *P = ext(p, KIND_POBJ); if (!P) return __VA_ARGS__

/* ---- notify targets ---- */

static int target_id(Obj *t) { Target *x = ext(t, KIND_TARGET); return x ? x->id : -1; }
static Obj *identity(Obj *t) { Target *x = ext(t, KIND_TARGET); return !x ? NULL : obj_live(x->identity) ? x->identity : t; }

static void notify(Obj *t, int type, int other, Vec3 pos, Vec3 n)
{
    Target *x = ext(t, KIND_TARGET);
    if (x && x->mask & 1 << type)
        x->cb(type, x->id, other, pos, n);
}

API Obj *zalvabexPhysicsPhysicsNotifyTargetAdd(int32_t *id, NotifyCallback cb, int mask)
{
    Obj *o = obj_new(KIND_TARGET);
    Target *t = o->ext = calloc(1, sizeof(Target));
    *t = (Target){ *id = g_next_id++, mask, cb, NULL };
    return o;
}

API void zalvabexPhysicsPhysicsNotifyTargetRemove(Obj *t) { if (ext(t, KIND_TARGET)) obj_free(t); }

/* Targets of one identity are one self: rays cast for it pass them, and they never touch. */
API void zalvabexPhysicsPhysicsNotifyTargetSetSelfIdentity(Obj *t, Obj *identity)
{
    Target *x = ext(t, KIND_TARGET);
    if (x)
        x->identity = identity;
}

/* ---- shapes ---- */

static int active(Body *b);

/* The point of b's core nearest to p. */
static Vec3 closest(Body *b, Vec3 p)
{
    Vec3 o = *row(&b->mtx, 3), d = sub(p, o);
    for (int i = 0; i < 3; i++) {
        Vec3 r = *row(&b->mtx, i);
        float l = dot(r, r), c = l > 0 ? dot(d, r) / l : 0;
        o = add(o, mul(r, fmaxf((&b->lo.x)[i], fminf((&b->hi.x)[i], c))));
    }
    return o;
}

/* Distance from p to b's surface grown by grow (<= 0 inside); n: the way out. */
static float dist(Body *b, Vec3 p, float grow, Vec3 *n)
{
    Vec3 d = sub(p, closest(b, p));
    float l = len(d);
    *n = l > 0 ? mul(d, 1 / l) : (Vec3){ 0, 1, 0 };
    return l - b->radius - grow;
}

/* Marches from 'from' along the unit dir up to max; a ray that starts inside misses. */
static int cast(Body *b, Vec3 from, Vec3 dir, float max, float grow, float *t, Vec3 *n)
{
    float s = 0;
    for (int i = 0; i < 256 && s <= max; i++) {
        float d = dist(b, add(from, mul(dir, s)), grow, n);
        if (d <= 0 && i == 0)
            return 0;
        if (d < 1e-4f) /* the normal just before the surface, where it is well defined */
            return dist(b, add(from, mul(dir, s - 1e-3f)), grow, n), *t = s, 1;
        s += d;
    }
    return 0;
}

/* Whether a and b overlap: nearest points of the two cores by alternate projection. */
static int touch(Body *a, Body *b, Vec3 *pos, Vec3 *n)
{
    Vec3 p = *row(&a->mtx, 3), q = p;
    for (int i = 0; i < 32; i++)
        p = closest(a, q = closest(b, p));
    Vec3 d = sub(closest(b, p), p);
    float l = len(d);
    if (l > a->radius + b->radius + 1e-4f)
        return 0;
    if (l < 1e-6f)
        l = len(d = sub(*row(&b->mtx, 3), *row(&a->mtx, 3)));
    *n = l > 0 ? mul(d, 1 / l) : (Vec3){ 0, 1, 0 };
    *pos = add(p, mul(*n, a->radius));
    return 1;
}

/* ---- world ---- */

static Obj *body_new(Obj *w, int rigid, Vec3 hi, float radius, float mass, BOOL32 kinematic, Mat4 m, uint16_t group, uint16_t mask)
{
    World *W = ext(w, KIND_WORLD);
    if (!W || W->count == MAX_BODIES)
        return NULL;
    Obj *o = obj_new(KIND_BODY);
    Body *b = o->ext = calloc(1, sizeof(Body));
    *b = (Body){ .world = w, .rigid = rigid, .kinematic = kinematic != 0, .enabled = 1, .fellow = -1, .group = group, .mask = mask,
                 .mass = mass, .radius = radius, .lo = mul(hi, -1), .hi = hi, .grav = W->gravity, .factor = { 1, 1, 1 }, .mtx = m };
    W->body[W->count++] = o;
    return o;
}

static Vec3 axis(int axis, float height)
{
    Vec3 v = ZERO;
    (&v.x)[(unsigned)axis % 3] = height / 2;
    return v;
}

static void body_remove(Obj *w, Obj *o)
{
    World *W = ext(w, KIND_WORLD);
    BODY(o);
    for (int i = 0; W && i < W->count; i++)
        if (W->body[i] == o) {
            W->body[i] = W->body[--W->count];
            break;
        }
    notify(b->target, N_DESTROY, -1, ZERO, ZERO);
    obj_free(o);
}

API Obj *zalvabexPhysicsPhysicsBaseCreateBoxCollider(Obj *w, float hx, float hy, float hz, Mat4 m, uint16_t group, uint16_t mask)
{
    return body_new(w, 0, (Vec3){ hx, hy, hz }, 0, 0, 0, m, group, mask);
}

API Obj *zalvabexPhysicsPhysicsBaseCreateSphereCollider(Obj *w, float radius, Mat4 m, uint16_t group, uint16_t mask)
{
    return body_new(w, 0, ZERO, radius, 0, 0, m, group, mask);
}

API Obj *zalvabexPhysicsPhysicsBaseCreateCapsuleCollider(Obj *w, float radius, float height, Mat4 m, uint16_t group, uint16_t mask, int ax)
{
    return body_new(w, 0, axis(ax, height), radius, 0, 0, m, group, mask);
}

/* The mesh is kept as the bounding box of its vertices (x, y, z each), scaled by scl. */
API Obj *zalvabexPhysicsPhysicsBaseCreateTriMeshCollider(Obj *w, const float *v, const uint16_t *idx, Mat4 m, Vec3 scl, uint16_t group,
                                                         uint16_t mask, int nverts, int nidx)
{
    Obj *o = body_new(w, 0, ZERO, 0, 0, 0, m, group, mask);
    Body *b = ext(o, KIND_BODY);
    for (int i = 0; b && i < nverts; i++) {
        Vec3 p = mulv(*(const Vec3 *)&v[i * 3], scl);
        b->lo = i ? (Vec3){ fminf(b->lo.x, p.x), fminf(b->lo.y, p.y), fminf(b->lo.z, p.z) } : p;
        b->hi = i ? (Vec3){ fmaxf(b->hi.x, p.x), fmaxf(b->hi.y, p.y), fmaxf(b->hi.z, p.z) } : p;
    }
    return o;
}

API Obj *zalvabexPhysicsPhysicsBaseCreateTriMeshColliderByGUID(Obj *w, const uint8_t *guid, Mat4 m, Vec3 scl, uint16_t group, uint16_t mask)
{
    return NULL;
}

API Obj *zalvabexPhysicsPhysicsBaseCreateCompoundCollider(Obj *w, const float *boxes, int n, Mat4 m, Vec3 scl, uint16_t group, uint16_t mask)
{
    Obj *o = body_new(w, 0, ZERO, 0, 0, 0, m, group, mask);
    BODY(o, o);
    b->shapeless = 1;
    return o;
}

API Obj *zalvabexPhysicsPhysicsBaseCreateBoxRigidBody(Obj *w, float hx, float hy, float hz, float mass, BOOL32 kinematic, Mat4 m,
                                                      uint16_t group, uint16_t mask)
{
    return body_new(w, 1, (Vec3){ hx, hy, hz }, 0, mass, kinematic, m, group, mask);
}

API Obj *zalvabexPhysicsPhysicsBaseCreateSphereRigidBody(Obj *w, float radius, float mass, BOOL32 kinematic, Mat4 m, uint16_t group, uint16_t mask)
{
    return body_new(w, 1, ZERO, radius, mass, kinematic, m, group, mask);
}

API Obj *zalvabexPhysicsPhysicsBaseCreateCapsuleRigidBody(Obj *w, float radius, float height, float mass, BOOL32 kinematic, Mat4 m,
                                                          uint16_t group, uint16_t mask, int ax)
{
    return body_new(w, 1, axis(ax, height), radius, mass, kinematic, m, group, mask);
}

API Obj *zalvabexPhysicsPhysicsBaseCreateCompoundRigidBody(Obj *w, const float *boxes, int n, float mass, BOOL32 kinematic, Mat4 m,
                                                           Vec3 scl, uint16_t group, uint16_t mask)
{
    Obj *o = body_new(w, 1, ZERO, 0, mass, kinematic, m, group, mask);
    BODY(o, o);
    b->shapeless = 1;
    return o;
}

API Obj *zalvabexPhysicsPhysicsBaseCreateTriMeshRigidBody(Obj *w, const uint8_t *guid, Vec3 center, float mass, BOOL32 kinematic, Mat4 m,
                                                          Vec3 scl, uint16_t group, uint16_t mask)
{
    return NULL;
}

/* The chassis is a box rigid body at the position plus the body offset; the forces are kept. */
API Obj *zalvabexPhysicsPhysicsBaseCreateVehicle(Obj *w, float width, float height, float depth, float wheelRadius, float wheelWidth,
                                                 float wheelFriction, float restLength, float connectionHeight, float stiffness,
                                                 float damping, float compression, float ox, float oy, float oz, float px, float py,
                                                 float pz, float mass)
{
    Mat4 m = IDENTITY;
    *row(&m, 3) = (Vec3){ px + ox, py + oy, pz + oz };
    Obj *body = body_new(w, 1, (Vec3){ width / 2, height / 2, depth / 2 }, 0, mass, 0, m, 1, 0xffff);
    if (!body)
        return NULL;
    Obj *v = obj_new(KIND_VEHICLE);
    obj_setp(v, "body", body);
    return v;
}

API void zalvabexPhysicsPhysicsBaseRemoveRigidBody(Obj *w, Obj *b) { body_remove(w, b); }
API void zalvabexPhysicsPhysicsBaseRemoveCollider(Obj *w, Obj *c) { body_remove(w, c); }

API void zalvabexPhysicsPhysicsBaseRemoveVehicle(Obj *w, Obj *v)
{
    if (obj_live(v) && v->kind == KIND_VEHICLE) {
        body_remove(w, obj_getp(v, "body"));
        obj_free(v);
    }
}

API Obj *zalvabexPhysicsVehicleGetRigidBody(Obj *v) { return obj_getp(v, "body"); }

API void zalvabexPhysicsVehicleSetForce(Obj *v, float engine, float brake, float steering)
{
    obj_setf(v, "engineForce", engine);
    obj_setf(v, "breakForce", brake);
    obj_setf(v, "steering", steering);
}

API void zalvabexPhysicsPhysicsBaseSetGravity(Obj *w, Vec3 g)
{
    World *W = ext(w, KIND_WORLD);
    for (int i = 0; W && i < W->count; i++)
        ((Body *)W->body[i]->ext)->grav = g;
    if (W)
        W->gravity = g;
}

static int moving(Body *b) { return b->rigid && (b->kinematic || b->mass > 0); }

static int was(const Pair *p, int n, Pair q)
{
    while (n-- > 0)
        if (p[n].a == q.a && p[n].b == q.b)
            return 1;
    return 0;
}

static void contact(Pair p, int type, Vec3 pos, Vec3 n)
{
    Body *a = ext(p.a, KIND_BODY), *b = ext(p.b, KIND_BODY);
    Obj *ta = a ? a->target : NULL, *tb = b ? b->target : NULL;
    notify(ta, type, target_id(tb), pos, mul(n, -1));
    notify(tb, type, target_id(ta), pos, n);
}

API void zalvabexPhysicsPhysicsBaseUpdate(Obj *w, float dt)
{
    World *W = ext(w, KIND_WORLD);
    if (!W)
        return;
    for (int i = 0; i < W->count; i++) {
        Body *b = W->body[i]->ext;
        if (!b->rigid || b->kinematic || b->mass <= 0 || !active(b))
            continue;
        b->vel = add(b->vel, mul(mulv(add(b->grav, mul(b->force, 1 / b->mass)), b->factor), dt));
        b->vel = mul(b->vel, powf(1 - b->damping, dt));
        *row(&b->mtx, 3) = add(*row(&b->mtx, 3), mul(b->vel, dt));
        b->force = ZERO;
    }
    /* Callbacks may change the world: they run after it is worked out, on copies. */
    Pair now[MAX_PAIRS], old[MAX_PAIRS];
    Vec3 at[MAX_PAIRS][2];
    Obj *tgt[MAX_BODIES];
    int n = 0, m = W->pairs, nt = 0;
    memcpy(old, W->pair, sizeof old);
    for (int i = 0; i < W->count; i++) {
        Body *a = W->body[i]->ext;
        if (!active(a))
            continue;
        int k = 0;
        while (k < nt && tgt[k] != a->target)
            k++;
        if (k == nt && a->target)
            tgt[nt++] = a->target;
        Obj *me = identity(a->target);
        for (int j = i + 1; j < W->count && n < MAX_PAIRS; j++) {
            Body *b = W->body[j]->ext;
            if (!active(b) || a->shapeless || b->shapeless || !(moving(a) || moving(b)) || !(a->group & b->mask) ||
                !(b->group & a->mask) || (me && identity(b->target) == me))
                continue;
            if (touch(a, b, &at[n][0], &at[n][1]))
                now[n++] = (Pair){ W->body[i], W->body[j] };
        }
    }
    memcpy(W->pair, now, n * sizeof *now);
    W->pairs = n;
    for (int k = 0; k < n; k++)
        contact(now[k], was(old, m, now[k]) ? N_CONTACT : N_START, at[k][0], at[k][1]);
    for (int k = 0; k < m; k++)
        if (!was(now, n, old[k]))
            contact(old[k], N_END, ZERO, ZERO);
    for (int k = 0; k < nt; k++)
        notify(tgt[k], N_UPDATE, -1, ZERO, ZERO);
}

/* The nearest body hit by a sphere of radius grow (0: a ray) from 'from' to 'to'. type selects
 * engine-side categories the stand-in does not have; fellow >= 0 passes the bodies of that fellow. */
static RBOOL hit(Obj *w, float grow, Vec3 from, Vec3 to, uint16_t mask, Obj *self, int fellow, Obj **node, Vec3 *pos, Vec3 *normal,
                 float *distance, int32_t *tri, BOOL32 *rigid)
{
    World *W = ext(w, KIND_WORLD);
    Vec3 dir = sub(to, from), n;
    float best = len(dir), s;
    Obj *found = NULL, *me = identity(self);
    dir = mul(dir, best > 0 ? 1 / best : 0);
    for (int i = 0; W && best > 0 && i < W->count; i++) {
        Body *b = W->body[i]->ext;
        if (!active(b) || b->shapeless || b->ignore_ray || !(b->group & mask) || (me && identity(b->target) == me) ||
            (fellow >= 0 && b->fellow == fellow) || !cast(b, from, dir, best, grow, &s, &n))
            continue;
        found = W->body[i], best = s;
        *normal = n;
        *pos = sub(add(from, mul(dir, s)), mul(n, grow));
        *distance = s;
        *tri = -1;
        *rigid = b->rigid;
    }
    *node = found;
    return found != NULL;
}

API RBOOL zalvabexPhysicsPhysicsBaseRayCast(Obj *w, Vec3 from, Vec3 to, uint16_t mask, Obj *self, uint16_t type, int32_t fellow, Obj **node,
                                            Vec3 *pos, Vec3 *normal, float *distance, int32_t *tri, BOOL32 *rigid)
{
    return hit(w, 0, from, to, mask, self, fellow, node, pos, normal, distance, tri, rigid);
}

/* The capsule's height is not swept: a sphere of its radius is. */
API RBOOL zalvabexPhysicsPhysicsBaseConvexSweepTest(Obj *w, float radius, float height, Vec3 from, Vec3 to, uint16_t mask, Obj *self,
                                                    uint16_t type, int32_t fellow, Obj **node, Vec3 *pos, Vec3 *normal, float *distance,
                                                    int32_t *tri, BOOL32 *rigid)
{
    return hit(w, radius, from, to, mask, self, fellow, node, pos, normal, distance, tri, rigid);
}

API int zalvabexPhysicsPhysicsBaseGetDebugDrawError(Obj *w) { return 0; }

static Obj *world_new(void)
{
    Obj *o = obj_new(KIND_WORLD);
    World *W = o->ext = calloc(1, sizeof(World));
    W->gravity = (Vec3){ 0, -9.8f, 0 };
    return o;
}

API void zalvabexGfxGameVIewAddPhysics(Obj *view)
{
    if (obj_live(view) && !obj_getp(view, "physics"))
        obj_setp(view, "physics", world_new());
}

API Obj *zalvabexGfxGameViewGetPhysics(Obj *view) { return obj_getp(view, "physics"); }

/* ---- nodes (rigid bodies and colliders) ---- */

API void zalvabexPhysicsPhysicsNodeSetRstitution(Obj *o, float v) { obj_setf(o, "restitution", v); }
API void zalvabexPhysicsPhysicsNodeSetFriction(Obj *o, float v) { obj_setf(o, "friction", v); }
API void zalvabexPhysicsPhysicsNodeSetName(Obj *o, const char *name) { obj_sets(o, "name", name); }

API void zalvabexPhysicsPhysicsNodeGetName(Obj *o, const char **name, int32_t *length) { out_str(obj_gets(o, "name"), name, length); }

API void zalvabexPhysicsPhysicsNodeSetWorldMatrix(Obj *o, Mat4 m) { BODY(o); b->mtx = m; }
API Mat4 zalvabexPhysicsPhysicsNodeGetWorldMatrix(Obj *o) { BODY(o, IDENTITY); return b->mtx; }
API void zalvabexPhysicsPhysicsNodeSetNotifyTarget(Obj *o, Obj *t) { BODY(o); b->target = t; }
API int zalvabexPhysicsPhysicsNodeGetNotifyTarget(Obj *o) { BODY(o, -1); return target_id(b->target); }
API void zalvabexPhysicsPhysicsNodeSetFollowID(Obj *o, int id) { BODY(o); b->fellow = id; }
API void zalvabexPhysicsPhysicsNodeSetIgnoreFromRaycast(Obj *o, BOOL32 f) { BODY(o); b->ignore_ray = f != 0; }
API void zalvabexPhysicsPhysicsNodeSetFilterMask(Obj *o, uint16_t m) { BODY(o); b->mask = m; }
API Obj *zalvabexPhysicsPhysicsNodeGetPhysicsBase(Obj *o) { BODY(o, NULL); return b->world; }
API void zalvabexPhysicsPhysicsNodeEnable(Obj *o) { BODY(o); b->enabled = 1; }
API void zalvabexPhysicsPhysicsNodeDisable(Obj *o) { BODY(o); b->enabled = 0; }
API RBOOL zalvabexPhysicsPhysicsNodeIsEnabled(Obj *o) { BODY(o, 0); return b->enabled; }
API void zalvabexPhysicsPhysicsNodeSetCustomDebugColor(Obj *o, float r, float g, float b) { obj_set(o, "debugColor", &(Color){ r, g, b, 1 }, sizeof(Color)); }
API void zalvabexPhysicsPhysicsNodeSetDebugVisiblityMask(Obj *o, uint32_t m) { obj_seti(o, "debugVisibilityMask", (int)m); }
API void zalvabexPhysicsColliderSetAsTrigger(Obj *o, BOOL32 f) { obj_seti(o, "trigger", f != 0); }

/* ---- rigid bodies ---- */

static float inv_mass(Body *b) { return b->mass > 0 ? 1 / b->mass : 0; }

API void zalvabexPhysicsRigidBodyActivate(Obj *o, BOOL32 f) { obj_seti(o, "active", f != 0); }
API void zalvabexPhysicsRigidBodyDisableDeactivate(Obj *o) { obj_seti(o, "noDeactivation", 1); }
API Vec3 zalvabexPhysicsRigidBodyGetLinearVelocity(Obj *o) { BODY(o, ZERO); return b->vel; }
API void zalvabexPhysicsRigidBodySetLinearVelocity(Obj *o, Vec3 v) { BODY(o); b->vel = v; }
API void zalvabexPhysicsRigidBodySetLinearFactor(Obj *o, Vec3 v) { BODY(o); b->factor = v; }
API void zalvabexPhysicsRigidBodySetToUseCCD(Obj *o, float radius) { obj_setf(o, "ccdRadius", radius); }
API void zalvabexPhysicsRigidBodySetPositionDamping(Obj *o, float d) { BODY(o); b->damping = d; }
API void zalvabexPhysicsRigidBodySetAngularVelocity(Obj *o, Vec3 v) { obj_set(o, "angularVelocity", &v, sizeof v); }
API void zalvabexPhysicsRigidBodySetAngularFactor(Obj *o, Vec3 v) { obj_set(o, "angularFactor", &v, sizeof v); }
API void zalvabexPhysicsRigidBodySetAngularDamping(Obj *o, float d) { obj_setf(o, "angularDamping", d); }
/* Rotation is not simulated: a force at a point acts as at the centre, torque is kept. */
API void zalvabexPhysicsRigidBodyApplyForce(Obj *o, Vec3 v, Vec3 pos) { BODY(o); b->force = add(b->force, v); }
API void zalvabexPhysicsRigidBodyApplyCentralForce(Obj *o, Vec3 v) { BODY(o); b->force = add(b->force, v); }
API void zalvabexPhysicsRigidBodyApplyTorque(Obj *o, Vec3 v) { obj_set(o, "torque", &v, sizeof v); }
API void zalvabexPhysicsRigidBodyApplyImpluse(Obj *o, Vec3 v, Vec3 pos) { BODY(o); b->vel = add(b->vel, mul(mulv(v, b->factor), inv_mass(b))); }
API void zalvabexPhysicsRigidBodyApplyCentralImpulse(Obj *o, Vec3 v) { BODY(o); b->vel = add(b->vel, mul(mulv(v, b->factor), inv_mass(b))); }
API void zalvabexPhysicsRigidBodyClearForces(Obj *o) { BODY(o); b->force = ZERO; }
API Vec3 zalvabexPhysicsRigidBodyGetGravity(Obj *o) { BODY(o, ZERO); return b->grav; }
API void zalvabexPhysicsRigidBodySetGravity(Obj *o, Vec3 g) { BODY(o); b->grav = g; }

API void zalvabexPhysicsRigidBodySetMass(Obj *o, float mass, Vec3 inertia)
{
    BODY(o);
    b->mass = mass;
    obj_set(o, "inertia", &inertia, sizeof inertia);
}

/* ---- physics objects: a node tree whose world matrix places its bodies, or follows its
 * controlling body; no skeleton, so every node name stands for the root ---- */

static int hierarchy(Obj *o)
{
    PObj *P = ext(o, KIND_POBJ);
    if (!P)
        return 1;
    uint32_t id = (uint32_t)obj_geti(o, "displayID");
    for (int i = 0; id && i < g_ninactive; i++)
        if (g_inactive[i] == id)
            return 0;
    return P->enabled && hierarchy(P->parent);
}

static int active(Body *b) { return b->enabled && hierarchy(b->owner); }

API Obj *zalvabexPhysicsPhysicsObjectCreateEmpty(const char *name)
{
    Obj *o = obj_new(KIND_POBJ);
    PObj *P = o->ext = calloc(1, sizeof(PObj));
    P->local = P->world = IDENTITY;
    P->enabled = 1;
    obj_sets(o, "name", name);
    return o;
}

/* Also drops the graphics objects that stand in their wrappers for physics objects. */
API void zalvabexPhysicsPhysicsObjectRemoveRef(void *o) { obj_release(o); }
API void zalvabexPhysicsPhysicsObjectClearPhysics(Obj *o) { POBJ(o); P->count = 0; }

API void zalvabexPhysicsPhysicsObjectSetFellowId(Obj *o, int32_t id)
{
    POBJ(o);
    obj_seti(o, "fellowId", id);
    for (int i = 0; i < P->count; i++)
        zalvabexPhysicsPhysicsNodeSetFollowID(P->node[i].body, id);
}

API void zalvabexPhysicsPhysicsObjectSetLocalMatrix(Obj *o, Mat4 m) { POBJ(o); P->local = m; }
API void zalvabexPhysicsPhysicsObjectSetTranslate(Obj *o, Vec3 t) { POBJ(o); *row(&P->local, 3) = t; }

API void zalvabexPhysicsPhysicsObjectSetScale(Obj *o, Vec3 s)
{
    POBJ(o);
    for (int i = 0; i < 3; i++) {
        Vec3 *r = row(&P->local, i);
        float l = len(*r);
        *r = mul(*r, l > 0 ? (&s.x)[i] / l : 0);
    }
}

/* The rotation rows of q, keeping the scale of each row. */
API void zalvabexPhysicsPhysicsObjectSetRotate(Obj *o, Vec4 q)
{
    POBJ(o);
    float x = q.x, y = q.y, z = q.z, w = q.w;
    Vec3 r[3] = { { 1 - 2 * (y * y + z * z), 2 * (x * y + z * w), 2 * (x * z - y * w) },
                  { 2 * (x * y - z * w), 1 - 2 * (x * x + z * z), 2 * (y * z + x * w) },
                  { 2 * (x * z + y * w), 2 * (y * z - x * w), 1 - 2 * (x * x + y * y) } };
    for (int i = 0; i < 3; i++)
        *row(&P->local, i) = mul(r[i], len(*row(&P->local, i)));
}

static void add_node(Obj *o, Obj *body, Mat4 m, const char *name, int control)
{
    POBJ(o);
    BODY(body);
    if (P->count == MAX_NODES)
        return;
    Node *n = &P->node[P->count++];
    *n = (Node){ body, "", m, control };
    snprintf(n->name, sizeof n->name, "%s", name);
    b->owner = o;
}

/* m places the body on the object (body = m * object); for a controlling body the object
 * follows it (object = m * body). */
API void zalvabexPhysicsPhysicsObjectAddRigidBody(Obj *o, Obj *body, const char *nodename, Mat4 m, const char *name, BOOL32 control)
{
    add_node(o, body, m, name, control != 0);
}

API void zalvabexPhysicsPhysicsObjectAddCollider(Obj *o, Obj *collider, const char *nodename, Mat4 m, const char *name)
{
    add_node(o, collider, m, name, 0);
}

/* Constraints are counted, not solved. */
API void zalvabexPhysicsPhysicsObjectAddSixDofConstraint(Obj *o, const char *a, const char *b, Vec3 pivot, Vec3 lowerSlide, Vec3 upperSlide,
                                                         Vec3 lowerAngular, Vec3 upperAngular, const int32_t *spring,
                                                         const float *stiffness, const float *damping)
{
    obj_seti(o, "constraints", obj_geti(o, "constraints") + 1);
}

API Mat4 zalvabexPhysicsPhysicsObjectGetNodeWorldMatrix(Obj *o, const char *name) { POBJ(o, IDENTITY); return P->world; }

static Obj *find_node(Obj *o, const char *name, int rigid)
{
    POBJ(o, NULL);
    for (int i = 0; i < P->count; i++) {
        Body *b = ext(P->node[i].body, KIND_BODY);
        if (b && b->rigid == rigid && strcmp(P->node[i].name, name) == 0)
            return P->node[i].body;
    }
    return NULL;
}

API Obj *zalvabexPhysicsPhysicsObjectGetRigidBody(Obj *o, const char *name) { return find_node(o, name, 1); }
API Obj *zalvabexPhysicsPhysicsObjectGetCollider(Obj *o, const char *name) { return find_node(o, name, 0); }
API void zalvabexPhysicsPhysicsObjectSetDisplayID(void *o, uint32_t id) { obj_seti(o, "displayID", (int)id); }
API uint32_t zalvabexPhysicsPhysicsObjectGetDisplayID(void *o) { return (uint32_t)obj_geti(o, "displayID"); }

API void zalvabexPhysicsPhysicsObjectSetPickupID(void *o, uint16_t id) { pickup(o, id, obj_geti(o, "stopPickup")); }
API void zalvabexPhysicsPhysicsObjectStopPickup(void *o, BOOL32 stop) { pickup(o, -1, stop); }

API void zalvabexPhysicsPhysicsObjectSetParent(Obj *o, Obj *parent, const char *nodename) { POBJ(o); P->parent = parent; }

/* The parent is updated first by the caller; its world is used as it stands. */
API void zalvabexPhysicsPhysicsObjectUpdateMatrix(Obj *o)
{
    POBJ(o);
    PObj *up = ext(P->parent, KIND_POBJ);
    P->world = up ? zalvabexMathMatrix4Mul(P->local, up->world) : P->local;
    for (int i = 0; i < P->count; i++) {
        Body *b = ext(P->node[i].body, KIND_BODY);
        if (b && P->node[i].control)
            P->world = zalvabexMathMatrix4Mul(P->node[i].m, b->mtx);
    }
    for (int i = 0; i < P->count; i++) {
        Body *b = ext(P->node[i].body, KIND_BODY);
        if (b && !P->node[i].control)
            b->mtx = zalvabexMathMatrix4Mul(P->node[i].m, P->world);
    }
}

API Mat4 zalvabexPhysicsPhysicsObjectGetWorldMatrix(Obj *o) { POBJ(o, IDENTITY); return P->world; }
API void zalvabexPhysicsPhysicsObjectEnable(Obj *o) { POBJ(o); P->enabled = 1; }
API void zalvabexPhysicsPhysicsObjectDisable(Obj *o) { POBJ(o); P->enabled = 0; }

API void zalvabexPhysicsPhysicsObjectActivate(Obj *o)
{
    POBJ(o);
    for (int i = 0; i < P->count; i++)
        obj_seti(P->node[i].body, "active", 1);
}

API RBOOL zalvabexPhysicsPhysicsObjectIsEnableSelf(Obj *o) { POBJ(o, 0); return P->enabled; }
API RBOOL zalvabexPhysicsPhysicsObjectIsEnableInHierarchy(Obj *o) { return ext(o, KIND_POBJ) && hierarchy(o); }

/* Bodies of physics objects with an inactive display ID take no part in the world. */
API void zalvabexPhysicsPhysicsObjectAddInactiveDispayID(uint32_t id)
{
    if (g_ninactive < MAX_INACTIVE)
        g_inactive[g_ninactive++] = id;
}

API void zalvabexPhysicsPhysicsObjectRemoveInactiveDispayID(uint32_t id)
{
    for (int i = 0; i < g_ninactive; i++)
        if (g_inactive[i] == id)
            g_inactive[i--] = g_inactive[--g_ninactive];
}

API void zalvabexPhysicsPhysicsObjectClearInactiveDispayID(void) { g_ninactive = 0; }
