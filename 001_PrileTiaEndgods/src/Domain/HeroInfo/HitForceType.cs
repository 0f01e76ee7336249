/*
 * Serializable hit force kinds; Direction shares Force's value, 0.
 */
using System;

namespace PrileTia.Endgods.Domain.HeroInfo
{
    [Serializable]
    public enum HitForceType
    {
        Force,
        Explosion,

        // The client's spelling.
        Direction = Force,
    }
}
