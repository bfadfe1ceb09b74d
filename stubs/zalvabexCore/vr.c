/* Stand-in for zalvabexCore.dll: the VR runtime of SharpZalvabexVr.Func. There is no headset:
 * Init fails and the runtime never reports ready, so the managed fallbacks run; the pose getters
 * answer a headset at rest at the origin. */
#include "zalvabex.h"

API RBOOL zalvabexVrInit(void) { return 0; }
API void zalvabexVrExit(void) { }
API RBOOL zalvabexVrIsReady(void) { return 0; }
API float zalvabexVrGetHmdRotateY(void) { return 0; }
API Vec3 zalvabexVrGetHmdPosePos(void) { return (Vec3){ 0, 0, 0 }; }
API Vec3 zalvabexVrGetHmdPoseDirection(void) { return (Vec3){ 0, 0, -1 }; }
API Mat4 zalvabexVrGetHmdPoseMatrix(void) { return IDENTITY; }
API Mat4 zalvabexVrGetProjectionMatrix(int eyetype) { return IDENTITY; }
API Mat4 zalvabexVrGetEyePosMatrix(int eyetype) { return IDENTITY; }
