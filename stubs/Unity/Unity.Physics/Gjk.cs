// Stand-in for the narrowphase of Unity.Physics (com.unity.physics): real distance, penetration and linear cast between two convex shapes (GJK, direction search, conservative advancement).
using Unity.Mathematics;

namespace Unity.Physics
{
    internal static unsafe class Gjk
    {
        internal const float CastTolerance = 1e-4f;

        /// <summary>Signed distance between two shapes. Normal points from B towards A.</summary>
        internal struct Result
        {
            public float Distance;
            public float3 PointA;
            public float3 PointB;
            public float3 Normal;
        }

        internal static Result Distance(in ConvexLeaf a, in ConvexLeaf b)
        {
            if (CoreDistance(a, b, out float3 pa, out float3 pb))
            {
                float3 d = pa - pb;
                float len = math.length(d);
                if (len > 1e-6f)
                {
                    float3 n = d / len;
                    return new Result
                    {
                        Distance = len - a.Radius - b.Radius,
                        PointA = pa - n * a.Radius,
                        PointB = pb + n * b.Radius,
                        Normal = n
                    };
                }
            }
            return Penetration(a, b);
        }

        /// <summary>Closest points of the two cores; false when the cores overlap.</summary>
        static bool CoreDistance(in ConvexLeaf a, in ConvexLeaf b, out float3 pa, out float3 pb)
        {
            float3* w = stackalloc float3[4];
            float3* sa = stackalloc float3[4];
            float3* sb = stackalloc float3[4];
            float* l = stackalloc float[4];
            int n = 1;

            float3 v = a.Centroid() - b.Centroid();
            if (math.lengthsq(v) < 1e-12f) v = new float3(1, 0, 0);
            sa[0] = a.SupportCore(-v);
            sb[0] = b.SupportCore(v);
            w[0] = sa[0] - sb[0];
            l[0] = 1;
            v = w[0];

            for (int iter = 0; iter < 64; iter++)
            {
                float vv = math.dot(v, v);
                if (vv < 1e-12f) break;
                float3 na = a.SupportCore(-v);
                float3 nb = b.SupportCore(v);
                float3 nw = na - nb;
                // No support point gets meaningfully closer: v is the closest point.
                if (vv - math.dot(v, nw) <= 1e-6f * vv + 1e-9f)
                {
                    Witness(sa, sb, l, n, out pa, out pb);
                    return true;
                }
                bool duplicate = false;
                for (int i = 0; i < n; i++)
                    if (math.lengthsq(w[i] - nw) < 1e-14f) duplicate = true;
                if (duplicate)
                {
                    Witness(sa, sb, l, n, out pa, out pb);
                    return true;
                }
                w[n] = nw; sa[n] = na; sb[n] = nb; n++;

                if (!Solve(w, sa, sb, l, ref n, out float3 nv))
                {
                    pa = pb = default;
                    return false;
                }
                if (math.dot(nv, nv) >= vv * (1 - 1e-6f))
                {
                    v = nv;
                    Witness(sa, sb, l, n, out pa, out pb);
                    return true;
                }
                v = nv;
            }
            if (math.dot(v, v) < 1e-12f)
            {
                pa = pb = default;
                return false;
            }
            Witness(sa, sb, l, n, out pa, out pb);
            return true;
        }

        static void Witness(float3* sa, float3* sb, float* l, int n, out float3 pa, out float3 pb)
        {
            pa = pb = float3.zero;
            for (int i = 0; i < n; i++)
            {
                pa += sa[i] * l[i];
                pb += sb[i] * l[i];
            }
        }

        /// <summary>
        /// Closest point of the simplex to the origin; keeps only the vertices that carry it.
        /// False when the origin lies inside a tetrahedron.
        /// </summary>
        static bool Solve(float3* w, float3* sa, float3* sb, float* l, ref int n, out float3 v)
        {
            float* nl = stackalloc float[4];
            switch (n)
            {
                case 2:
                    Segment(w[0], w[1], out nl[0], out nl[1]);
                    break;
                case 3:
                    Triangle(w[0], w[1], w[2], out nl[0], out nl[1], out nl[2]);
                    break;
                case 4:
                {
                    float best = float.MaxValue;
                    bool outsideAny = false;
                    float3 a = w[0], b = w[1], c = w[2], d = w[3];
                    for (int f = 0; f < 4; f++)
                    {
                        // Face f leaves out vertex f.
                        int i0 = f == 0 ? 1 : 0, i1 = f <= 1 ? 2 : 1, i2 = f <= 2 ? 3 : 2;
                        float3 p0 = w[i0], p1 = w[i1], p2 = w[i2];
                        float3 nrm = math.cross(p1 - p0, p2 - p0);
                        float sideOrigin = math.dot(nrm, -p0);
                        float sideOpp = math.dot(nrm, w[f] - p0);
                        if (sideOrigin * sideOpp < 0 || math.abs(sideOpp) < 1e-12f)
                        {
                            outsideAny = true;
                            Triangle(p0, p1, p2, out float l0, out float l1, out float l2);
                            float3 cp = p0 * l0 + p1 * l1 + p2 * l2;
                            float dist = math.lengthsq(cp);
                            if (dist < best)
                            {
                                best = dist;
                                nl[0] = nl[1] = nl[2] = nl[3] = 0;
                                nl[i0] = l0; nl[i1] = l1; nl[i2] = l2;
                            }
                        }
                    }
                    if (!outsideAny)
                    {
                        v = float3.zero;
                        return false;
                    }
                    break;
                }
                default:
                    nl[0] = 1;
                    break;
            }

            int m = 0;
            v = float3.zero;
            for (int i = 0; i < n; i++)
            {
                if (nl[i] <= 0) continue;
                w[m] = w[i]; sa[m] = sa[i]; sb[m] = sb[i]; l[m] = nl[i];
                v += w[m] * l[m];
                m++;
            }
            if (m == 0)
            {
                m = 1;
                l[0] = 1;
                v = w[0];
            }
            n = m;
            return true;
        }

        static void Segment(float3 a, float3 b, out float la, out float lb)
        {
            float3 ab = b - a;
            float len = math.dot(ab, ab);
            float t = len > 1e-20f ? math.clamp(math.dot(-a, ab) / len, 0, 1) : 0;
            la = 1 - t;
            lb = t;
        }

        static void Triangle(float3 a, float3 b, float3 c, out float la, out float lb, out float lc)
        {
            float3 ab = b - a, ac = c - a, ap = -a;
            float d1 = math.dot(ab, ap), d2 = math.dot(ac, ap);
            if (d1 <= 0 && d2 <= 0) { la = 1; lb = 0; lc = 0; return; }
            float3 bp = -b;
            float d3 = math.dot(ab, bp), d4 = math.dot(ac, bp);
            if (d3 >= 0 && d4 <= d3) { la = 0; lb = 1; lc = 0; return; }
            float vc = d1 * d4 - d3 * d2;
            if (vc <= 0 && d1 >= 0 && d3 <= 0) { float t = d1 / (d1 - d3); la = 1 - t; lb = t; lc = 0; return; }
            float3 cp = -c;
            float d5 = math.dot(ab, cp), d6 = math.dot(ac, cp);
            if (d6 >= 0 && d5 <= d6) { la = 0; lb = 0; lc = 1; return; }
            float vb = d5 * d2 - d1 * d6;
            if (vb <= 0 && d2 >= 0 && d6 <= 0) { float t = d2 / (d2 - d6); la = 1 - t; lb = 0; lc = t; return; }
            float va = d3 * d6 - d5 * d4;
            if (va <= 0 && (d4 - d3) >= 0 && (d5 - d6) >= 0) { float t = (d4 - d3) / ((d4 - d3) + (d5 - d6)); la = 0; lb = 1 - t; lc = t; return; }
            float sum = va + vb + vc;
            if (!(sum > 1e-30f))
            {
                // Flat triangle: take the best edge.
                Segment(a, b, out float s0, out float s1);
                Segment(b, c, out float t0, out float t1);
                Segment(a, c, out float u0, out float u1);
                float e0 = math.lengthsq(a * s0 + b * s1), e1 = math.lengthsq(b * t0 + c * t1), e2 = math.lengthsq(a * u0 + c * u1);
                if (e0 <= e1 && e0 <= e2) { la = s0; lb = s1; lc = 0; }
                else if (e1 <= e2) { la = 0; lb = t0; lc = t1; }
                else { la = u0; lb = 0; lc = u1; }
                return;
            }
            float denom = 1 / sum;
            lb = vb * denom;
            lc = vc * denom;
            la = 1 - lb - lc;
        }

        static float Depth(in ConvexLeaf a, in ConvexLeaf b, float3 n)
            => math.dot(a.Support(n), n) - math.dot(b.Support(-n), n);

        /// <summary>
        /// Overlapping shapes: the direction of least overlap is searched over the shapes' own axes,
        /// a spread of directions, then refined by a shrinking local search.
        /// </summary>
        static Result Penetration(in ConvexLeaf a, in ConvexLeaf b)
        {
            // The penetration depth and normal here come from sampled candidate directions refined
            // by a local search, whereas Unity Physics expands a polytope over the shapes'
            // difference. Results for deeply overlapping shapes may therefore differ slightly from
            // Unity's.
            float3* cand = stackalloc float3[64];
            int c = 0;
            float3 diff = a.Centroid() - b.Centroid();
            if (math.lengthsq(diff) > 1e-12f)
            {
                cand[c++] = -math.normalize(diff);
            }
            float3* hints = stackalloc float3[3];
            int h = a.AxisHints(hints);
            for (int i = 0; i < h; i++) { cand[c++] = hints[i]; cand[c++] = -hints[i]; }
            h = b.AxisHints(hints);
            for (int i = 0; i < h; i++) { cand[c++] = hints[i]; cand[c++] = -hints[i]; }
            for (int x = -1; x <= 1; x++)
            for (int y = -1; y <= 1; y++)
            for (int z = -1; z <= 1; z++)
            {
                if (x == 0 && y == 0 && z == 0) continue;
                cand[c++] = math.normalize(new float3(x, y, z));
            }

            float3 best = cand[0];
            float bestDepth = float.MaxValue;
            for (int i = 0; i < c; i++)
            {
                float d = Depth(a, b, cand[i]);
                if (d < bestDepth)
                {
                    bestDepth = d;
                    best = cand[i];
                }
            }

            float step = 0.25f;
            while (step > 1e-4f)
            {
                float3 t1 = math.normalize(math.abs(best.x) < 0.9f ? math.cross(best, new float3(1, 0, 0)) : math.cross(best, new float3(0, 1, 0)));
                float3 t2 = math.cross(best, t1);
                bool improved = false;
                for (int k = 0; k < 4; k++)
                {
                    float3 t = k == 0 ? t1 : k == 1 ? -t1 : k == 2 ? t2 : -t2;
                    float3 tryDir = math.normalize(best + t * step);
                    float d = Depth(a, b, tryDir);
                    if (d < bestDepth - 1e-7f)
                    {
                        bestDepth = d;
                        best = tryDir;
                        improved = true;
                    }
                }
                if (!improved) step *= 0.5f;
            }

            return new Result
            {
                Distance = -bestDepth,
                PointA = a.Support(best),
                PointB = b.Support(-best),
                Normal = -best
            };
        }

        /// <summary>
        /// Moves <paramref name="caster"/> along <paramref name="displacement"/> until it touches the
        /// target (conservative advancement). The fraction is of the displacement.
        /// </summary>
        internal static bool Cast(ConvexLeaf caster, float3 displacement, in ConvexLeaf target, float maxFraction,
            out float fraction, out float3 position, out float3 normal)
        {
            float t = 0, lastT = 0;
            float3 start = caster.World.pos;
            Result last = default;
            for (int iter = 0; iter < 64; iter++)
            {
                caster.World.pos = start + displacement * t;
                Result r = Distance(caster, target);
                if (r.Distance <= CastTolerance)
                {
                    fraction = t;
                    // Touching, the closest points are lost in rounding (a face's normal tips, a hair's overlap gives
                    // a corner): the normal and contact come from the last step taken at a distance, moved to the contact.
                    position = iter == 0 ? r.PointB : last.PointA + displacement * (t - lastT);
                    normal = iter == 0 ? r.Normal : last.Normal;
                    return true;
                }
                last = r;
                lastT = t;
                float approach = -math.dot(displacement, r.Normal);
                if (approach <= 1e-9f) break;
                t += r.Distance / approach;
                if (t > maxFraction) break;
            }
            fraction = 0;
            position = normal = default;
            return false;
        }
    }
}
