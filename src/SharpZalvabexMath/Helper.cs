/*
 * Float helpers that convert between degrees and radians with the class's own PI constant, and
 * that interpolate linearly between two values.
 */
namespace SharpZalvabexMath
{
    public class Helper
    {
        public const float PI = 3.1415f;

        public static float ToDeg(float d)
        {
            return d * 180.0f / PI;
        }
        public static float ToRad(float d)
        {
            return d * PI / 180.0f;
        }
        public static float lerp(float start, float end, float rate)
        {
            return start * (1.0f - rate) + end * rate;
        }
    }
}
