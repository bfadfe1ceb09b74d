/* Stand-in for zalvabexCore.dll: the native half of SharpZalvabexMath.Matrix4, computed for real.
 * Row vectors (v * M), translation in m30..m32, right-handed as in OpenGL: a camera looks along
 * its -Z, so lookat gives the camera's posture (rows right, up, back, eye; its inverse is the
 * view matrix) and the projections map view z = -znear..-zfar to depth -1..1. Angles in radians,
 * except the perspective's fovy, which is in degrees. */
#include "zalvabex.h"
#include <math.h>

#define M(a, r, c) ((a).m[(r) * 4 + (c)])

const Mat4 IDENTITY = { { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 } };

static Vec3 sub(Vec3 a, Vec3 b) { return (Vec3){ a.x - b.x, a.y - b.y, a.z - b.z }; }
static Vec3 cross(Vec3 a, Vec3 b) { return (Vec3){ a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x }; }
static float len(Vec3 a) { return sqrtf(a.x * a.x + a.y * a.y + a.z * a.z); }
static Vec3 norm(Vec3 a) { float l = len(a); return l > 0 ? (Vec3){ a.x / l, a.y / l, a.z / l } : a; }
static Vec3 row(Mat4 m, int r) { return (Vec3){ M(m, r, 0), M(m, r, 1), M(m, r, 2) }; }

API Mat4 zalvabexMathMatrix4Mul(Mat4 a, Mat4 b)
{
    Mat4 o;
    for (int r = 0; r < 4; r++)
        for (int c = 0; c < 4; c++)
            M(o, r, c) = M(a, r, 0) * M(b, 0, c) + M(a, r, 1) * M(b, 1, c) + M(a, r, 2) * M(b, 2, c) + M(a, r, 3) * M(b, 3, c);
    return o;
}

/* Gauss-Jordan with partial pivoting; a singular matrix gives all zeros. */
API Mat4 zalvabexMathMatrix4Inverse(Mat4 a)
{
    Mat4 o = IDENTITY;
    for (int c = 0; c < 4; c++) {
        int p = c;
        for (int r = c + 1; r < 4; r++)
            if (fabsf(M(a, r, c)) > fabsf(M(a, p, c)))
                p = r;
        if (M(a, p, c) == 0)
            return (Mat4){ { 0 } };
        for (int k = 0; k < 4; k++) {
            float t = M(a, c, k); M(a, c, k) = M(a, p, k); M(a, p, k) = t;
            t = M(o, c, k); M(o, c, k) = M(o, p, k); M(o, p, k) = t;
        }
        float d = M(a, c, c);
        for (int k = 0; k < 4; k++) {
            M(a, c, k) /= d;
            M(o, c, k) /= d;
        }
        for (int r = 0; r < 4; r++) {
            float f = M(a, r, c);
            if (r == c || f == 0)
                continue;
            for (int k = 0; k < 4; k++) {
                M(a, r, k) -= f * M(a, c, k);
                M(o, r, k) -= f * M(o, c, k);
            }
        }
    }
    return o;
}

API Mat4 zalvabexMathMatrix4LookAt(Vec3 eye, Vec3 target, Vec3 up)
{
    Vec3 z = norm(sub(eye, target)), x = norm(cross(up, z)), y = cross(z, x);
    return (Mat4){ { x.x, x.y, x.z, 0, y.x, y.y, y.z, 0, z.x, z.y, z.z, 0, eye.x, eye.y, eye.z, 1 } };
}

API Mat4 zalvabexMathMatrix4PerspectiveFOV(float fovy, float aspect, float znear, float zfar)
{
    float f = 1.0f / tanf(fovy * (float)M_PI / 360.0f), d = znear - zfar;
    return (Mat4){ { f / aspect, 0, 0, 0, 0, f, 0, 0, 0, 0, (zfar + znear) / d, -1, 0, 0, 2 * zfar * znear / d, 0 } };
}

API Mat4 zalvabexMathMatrix4Ortho(float left, float right, float top, float bottom, float znear, float zfar)
{
    float w = right - left, h = top - bottom, d = zfar - znear;
    return (Mat4){ { 2 / w, 0, 0, 0, 0, 2 / h, 0, 0, 0, 0, -2 / d, 0,
                     -(right + left) / w, -(top + bottom) / h, -(zfar + znear) / d, 1 } };
}

/* Lengths of rows 0..2, as Matrix4.scale() reads them. */
API Vec3 zalvabexMathMatrix4GetScale(Mat4 m)
{
    return (Vec3){ len(row(m, 0)), len(row(m, 1)), len(row(m, 2)) };
}

/* Angles (x, y, z) of rotateZ(z) * rotateX(x) * rotateY(y): Z applied first, then X, then Y.
 * Scale is divided out first; at x = +-90 degrees z is taken as 0. */
API Vec3 zalvabexMathMatrix4GetEularZXY(Mat4 m)
{
    Vec3 r0 = norm(row(m, 0)), r1 = norm(row(m, 1)), r2 = norm(row(m, 2));
    float s = fmaxf(-1.0f, fminf(1.0f, -r2.y));
    if (fabsf(s) > 0.99999f)
        return (Vec3){ asinf(s), atan2f(-r0.z, r0.x), 0 };
    return (Vec3){ asinf(s), atan2f(r2.x, r2.z), atan2f(r0.y, r1.y) };
}
