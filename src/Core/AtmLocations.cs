/*
 * Keeps a fixed table of world positions and finds the one closest to a given point. FindNearest
 * does a linear scan over the whole table on every call, comparing straight-line distances, and
 * keeps no state between calls. The field cannot be reassigned, but the array's elements can still
 * be written, and the search reads whatever they hold at call time.
 */
using GTA.Math;

namespace LSNetwork.Core
{
    /// <summary>
    /// Static holder with no instances; every member is reached through the type name.
    /// </summary>
    public static class AtmLocations
    {
        /// <summary>
        /// Each entry is an x, y, z world position. Order only matters for ties: FindNearest keeps
        /// the entry with the lower index when two are the same distance away. Appending or
        /// removing entries needs no other change, because the search walks the array from start to
        /// end.
        /// </summary>
        public static readonly Vector3[] All = new[]
        {
            new Vector3(158.7965f, 234.7452f, 105.6433f),
            new Vector3(228.0324f, 337.8501f, 104.5013f),
            new Vector3(-1044.466f, -2739.641f, 8.1241f),
            new Vector3(-1110.228f, -1691.154f, 3.3785f),
            new Vector3(-1415.48f, -212.3324f, 45.4954f),
            new Vector3(-1430.663f, -211.3587f, 45.4716f),
            new Vector3(-1282.098f, -210.5599f, 41.4303f),
            new Vector3(-1286.704f, -213.7827f, 41.4303f),
            new Vector3(-1285.136f, -223.9422f, 41.4303f),
            new Vector3(-1289.742f, -227.165f, 41.4303f),
            new Vector3(-57.1703f, -92.3792f, 56.7507f),
            new Vector3(357.1285f, 174.0836f, 102.0596f),
            new Vector3(-3040.205f, 593.2969f, 6.9089f),
            new Vector3(-3240.028f, 1008.545f, 11.8306f),
            new Vector3(-3144.887f, 1127.811f, 19.838f),
            new Vector3(-1091.887f, 2709.053f, 17.9194f),
            new Vector3(1172.457f, 2703.139f, 37.1477f),
            new Vector3(1171.523f, 2703.139f, 37.1477f),
            new Vector3(2564f, 2584.553f, 37.0681f),
            new Vector3(1822.971f, 3682.577f, 33.2675f),
            new Vector3(1687.395f, 4815.9f, 41.0065f),
            new Vector3(1700.694f, 6426.762f, 31.633f),
            new Vector3(1735.01f, 6410.01f, 34.0372f),
            new Vector3(238.2678f, 217.1092f, 105.4062f),
            new Vector3(238.6978f, 216.187f, 105.4062f),
            new Vector3(237.8378f, 218.0314f, 105.4062f),
            new Vector3(237.4077f, 218.9536f, 105.4062f),
            new Vector3(236.9777f, 219.8758f, 105.4062f),
            new Vector3(264.8689f, 209.9486f, 105.4062f),
            new Vector3(265.2169f, 210.9048f, 105.4062f),
            new Vector3(265.565f, 211.861f, 105.4062f),
            new Vector3(265.913f, 212.8171f, 105.4062f),
            new Vector3(266.261f, 213.7733f, 105.4062f),
            new Vector3(2558.324f, 350.988f, 107.5975f),
            new Vector3(1137.811f, -468.8625f, 65.6986f),
            new Vector3(1167.06f, -455.6541f, 65.8186f),
            new Vector3(1077.779f, -776.9664f, 57.2565f),
            new Vector3(289.53f, -1256.788f, 28.4406f),
            new Vector3(289.2679f, -1282.32f, 28.6552f),
            new Vector3(296.8775f, -894.3196f, 28.2615f),
            new Vector3(296.1756f, -896.2318f, 28.2902f),
            new Vector3(24.5933f, -945.543f, 28.3331f),
            new Vector3(5.686f, -919.9551f, 28.4809f),
            new Vector3(-594.6144f, -1160.852f, 21.3335f),
            new Vector3(-596.1251f, -1160.85f, 21.3336f),
            new Vector3(-660.6763f, -854.4882f, 23.4566f),
            new Vector3(-712.9357f, -818.4827f, 22.7407f),
            new Vector3(-710.0828f, -818.4756f, 22.7363f),
            new Vector3(-821.8936f, -1081.555f, 10.1366f),
            new Vector3(-1305.708f, -706.6881f, 24.3145f),
            new Vector3(-1569.84f, -547.0309f, 33.9322f),
            new Vector3(-1570.765f, -547.7035f, 33.9322f),
            new Vector3(-1410.183f, -100.6454f, 51.3965f),
            new Vector3(-1410.736f, -98.9279f, 51.397f),
            new Vector3(-847.2039f, -340.4291f, 37.6793f),
            new Vector3(-846.6537f, -341.509f, 37.6685f),
            new Vector3(-720.6288f, -415.5243f, 33.98f),
            new Vector3(527.7776f, -160.6609f, 56.1367f),
            new Vector3(285.3485f, 142.9751f, 103.1623f),
            new Vector3(-2295.853f, 357.9348f, 173.6014f),
            new Vector3(-2295.069f, 356.2556f, 173.6014f),
            new Vector3(-2294.3f, 354.6056f, 173.6014f),
            new Vector3(-2071.928f, -317.2862f, 12.3181f),
            new Vector3(173.8246f, 6638.217f, 30.5937f),
            new Vector3(156.1886f, 6643.2f, 30.5937f),
            new Vector3(-95.8703f, 6457.462f, 30.4739f),
            new Vector3(-97.6372f, 6455.732f, 30.4679f),
            new Vector3(-132.6663f, 6366.877f, 30.4726f),
            new Vector3(-282.7141f, 6226.43f, 30.4965f),
            new Vector3(-386.4596f, 6046.411f, 30.474f),
            new Vector3(89.8134f, 2.8803f, 67.3521f),
            new Vector3(-27.8903f, -724.1089f, 43.2229f),
            new Vector3(-30.0996f, -723.2863f, 43.2229f),
            new Vector3(112.4761f, -819.808f, 30.3396f),
            new Vector3(111.3886f, -774.8401f, 30.4377f),
            new Vector3(114.5474f, -775.9721f, 30.4174f),
            new Vector3(118.6416f, -883.5695f, 30.1395f),
            new Vector3(-301.6573f, -829.5886f, 31.4198f),
            new Vector3(-303.2257f, -829.3121f, 31.4198f),
            new Vector3(-204.0193f, -861.0091f, 29.2713f),
            new Vector3(-254.5219f, -692.8869f, 32.5783f),
            new Vector3(-259.2767f, -723.2652f, 32.7015f),
            new Vector3(-256.6386f, -715.8898f, 32.7883f),
            new Vector3(-526.7791f, -1223.374f, 17.4527f),
            new Vector3(-537.8052f, -854.9357f, 28.2754f),
            new Vector3(-617.8036f, -708.8591f, 29.0432f),
            new Vector3(-614.5187f, -705.598f, 30.224f),
            new Vector3(-617.8036f, -706.8521f, 29.0432f),
            new Vector3(-611.8581f, -705.598f, 30.224f),
            new Vector3(-1315.416f, -834.4311f, 15.9523f),
            new Vector3(-1314.466f, -835.6913f, 15.9523f),
            new Vector3(-867.9745f, -186.3419f, 36.8822f),
            new Vector3(-867.013f, -187.9928f, 36.8822f),
            new Vector3(-165.5844f, 234.7659f, 93.929f),
            new Vector3(-165.5844f, 232.6955f, 93.929f),
            new Vector3(-2974.586f, 380.1269f, 14f),
            new Vector3(-2958.977f, 487.3071f, 14.478f),
            new Vector3(-2956.848f, 487.2158f, 14.478f),
            new Vector3(-3043.835f, 594.1639f, 6.7328f),
            new Vector3(-3241.455f, 997.9085f, 11.5484f),
            new Vector3(-1206.142f, -325.0316f, 36.851f),
            new Vector3(-1205.378f, -326.5286f, 36.851f),
        };

        /// <summary>
        /// Returns the ATM location closest to the given position. If no ATMs
        /// are defined, returns the input point unchanged.
        /// </summary>
        public static Vector3 FindNearest(Vector3 from)
        {
            // An empty table returns the input point, so callers always get a Vector3 back and
            // All[0] is never read out of range. The result alone does not tell callers whether
            // the table was empty or an entry sits exactly at the input point.
            if (All.Length == 0) return from;

            // The first entry seeds the best match, so the loop below starts at index 1 and never
            // compares against an unset distance.
            Vector3 best = All[0];
            float bestDist = from.DistanceTo(best);

            // One pass over every remaining entry, so the cost grows linearly with the table size
            // on each call.
            for (int i = 1; i < All.Length; i++)
            {
                // DistanceTo is the full 3D Euclidean distance, so height counts. For example,
                // from (0,0,0) the entry (3,4,0) is at 5 and (0,0,6) is at 6, so the first one
                // wins even though the second sits directly overhead.
                float d = from.DistanceTo(All[i]);
                // The comparison is strict, so an equal distance does not replace the current
                // best. Two entries both 5 units away resolve to whichever comes first in the
                // array.
                if (d < bestDist)
                {
                    bestDist = d;
                    best = All[i];
                }
            }

            return best;
        }
    }
}
