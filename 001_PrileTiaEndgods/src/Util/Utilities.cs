using System;
using System.Text.RegularExpressions;
using PrileTia.Endgods.Domain;

namespace PrileTia.Endgods.Util
{
    /// <summary>
    /// Small maths helpers for the battle code. Angles are in degrees, measured on the XZ plane
    /// (Y up) and turning from +Z towards +X, as an engine's yaw.
    /// </summary>
    public static class Utilities
    {
        public static int Clamp(int value, int min, int max)
        {
            if (value < min)
                return min;

            return value > max ? max : value;
        }

        public static float Clamp(float value, float min, float max)
        {
            if (value < min)
                return min;

            return value > max ? max : value;
        }

        /// <summary>
        /// Signed heading, in degrees within (-180, 180], that turns from's direction into to's on
        /// the XZ plane. With from = +Z this is the yaw of to, so RotateVectorXZ by the result
        /// turns an offset given with +Z forward into to's facing.
        /// </summary>
        public static float AngleBetween(Vector3D from, Vector3D to)
        {
            var angle = (Math.Atan2(to.X, to.Z) - Math.Atan2(from.X, from.Z)) * 180.0 / Math.PI;

            if (angle > 180.0)
                angle -= 360.0;
            else if (angle <= -180.0)
                angle += 360.0;

            return (float)angle;
        }

        /// <summary>
        /// Turns v about the Y axis by angle degrees, in the same sense as AngleBetween: 90
        /// turns +Z into +X. Y is kept.
        /// </summary>
        public static Vector3D RotateVectorXZ(Vector3D v, float angle)
        {
            var radians = angle * Math.PI / 180.0;
            var cos = Math.Cos(radians);
            var sin = Math.Sin(radians);

            return new Vector3D((float)(v.X * cos + v.Z * sin), v.Y, (float)(v.Z * cos - v.X * sin));
        }

        private static readonly Regex EmailPattern = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        private static readonly Regex UsernamePattern = new Regex(@"^[A-Za-z0-9_.\-]{3,30}$");

        /// <summary>
        /// An address of the form name@domain.tld, without spaces.
        /// </summary>
        public static bool IsValidEmail(string email)
        {
            return email != null && EmailPattern.IsMatch(email);
        }

        /// <summary>
        /// 3 to 30 letters, digits, '_', '.' or '-'.
        /// </summary>
        public static bool IsValidUsername(string username)
        {
            return username != null && UsernamePattern.IsMatch(username);
        }
    }
}
