// Replacement for NuclearWinter (the maker's engine) written from stenciL's calls: enum listing and segment intersection.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace NuclearWinter
{
    public static class Utils
    {
        public static List<T> GetValues<T>() where T : struct, Enum
        {
            return new List<T>(Enum.GetValues<T>());
        }

        // true when segment AB crosses segment CD; _vHit is then the crossing point
        public static bool SegmentIntersect(ref Vector2 _vA, ref Vector2 _vB, ref Vector2 _vC, ref Vector2 _vD, out Vector2 _vHit)
        {
            _vHit = Vector2.Zero;

            Vector2 vAB = _vB - _vA;
            Vector2 vCD = _vD - _vC;
            float fDenominator = vAB.X * vCD.Y - vAB.Y * vCD.X;
            if (fDenominator == 0f)
                return false;

            Vector2 vAC = _vC - _vA;
            float fT = (vAC.X * vCD.Y - vAC.Y * vCD.X) / fDenominator;
            float fU = (vAC.X * vAB.Y - vAC.Y * vAB.X) / fDenominator;
            if (fT < 0f || fT > 1f || fU < 0f || fU > 1f)
                return false;

            _vHit = _vA + vAB * fT;
            return true;
        }
    }
}
