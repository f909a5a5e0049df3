/*
 * Builds a stepped or star-shaped pyramid mesh with an outline of pooled edge objects, and
 * animates it. BuildPoly stores Sides and Radius, then picks a shape from the config. Plain
 * polygons and polygrams go straight to the mesh builders. Fan-style shapes first have one or more
 * profile builders fill the shared SteppedRatios list with one radius ratio per point, then pass
 * that list to BuildSteppedPolygramPyramid. BuildEdges lays one Edge along each pair of
 * consecutive BaseVertices. Coroutines drive spinning, flipping and edge scaling, and Deactivate
 * stops them all and hands the edges back.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Galbetro.Data.Assets;
using Galbetro.Helpers;
using static Galbetro.Helpers.Enums;
using Scripts.Galbetro.Data;

namespace Galbetro.Components.Poly
{
    /// <summary>
    /// Mesh, Vertices, Triangles, BaseVertices and MeshFilter are inherited members; Awake creates
    /// them, so nothing here can be built before Awake has run.
    /// </summary>
    public class Polyhedron : PolyBuilder
    {
        /// <summary>
        /// Cached from MeshObject in Awake; the light-radius methods write material floats through
        /// it.
        /// </summary>
        public Renderer Renderer { get; protected set; }
        public GameObject MeshObject;
        /// <summary>
        /// Parent of every edge transform; ResetEdgeContainer puts it back under MeshObject with an
        /// identity local transform.
        /// </summary>
        public GameObject EdgeContainer;

        public PolySettings EndlessSettings = default;
        public PolySettings LevelsSettings = default;

        /// <summary>
        /// Each Min/Max pair is a Mathf.Lerp range and each Curve is the divisor that turns a side
        /// count into the lerp factor; Lerp clamps that factor to 0..1, so side counts past the
        /// curve stay at Max.
        /// </summary>
        [Space(5)]
        [Header("Subtype build settings")]
        public float SteppedRatioMin;
        public float SteppedRatioMax;
        public float SteppedRatioCurve;
        public float FanRatioMin;
        public float FanRatioMax;
        public float FanRatioCurve;
        public float FanSidesRatioMin;
        public float FanSidesRatioMax;
        public float FanSidesRatioCurve;
        public float FanDepthMin;
        public float FanDepthMax;
        public float HammerDepthMin;
        public float HammerDepthMax;
        public float PolygramRatioMin;
        public float PolygramRatioMax;
        public float PolygramRatioCurve;

        /// <summary>
        /// FlipDuration is in seconds; the TopHeight and BottomHeight values are multiplied by
        /// Radius for every generated shape but passed unscaled for a custom outline without its
        /// own mesh.
        /// </summary>
        [Space(5)]
        [Header("Animation settings")]
        public float FlipDuration;
        public float TopHeight;
        public float BottomHeight;
        public float LevelStreakRotateSpeed;
        public int PolygramStart;
        public int SteppedPolygramStart;
        public Vector2 DegreePerScreenPercentage;

        [Space(5)]
        [Header("Death shake settings")]
        public float DeathShakeInterval;
        public float DeathShakeIterations;
        public float DeathShakePositionDelta;
        public float DeathShakeScaleDelta;
        public float DeathShakeTimeScale;

        /// <summary>
        /// Degrees per second about local Y; DoRotate reads it every frame, so changing it changes
        /// a running spin at once.
        /// </summary>
        public float RotationSpeed;
        /// <summary>
        /// One pooled Edge per outline segment, in BaseVertices order; reused across builds and
        /// trimmed to the vertex count.
        /// </summary>
        public List<Edge> Edges;

        /// <summary>
        /// Shared scratch list of per-point radius ratios, where 1 is full radius and smaller
        /// values pull a point inward. The first profile of a shape clears it and later profiles
        /// append to it.
        /// </summary>
        private List<float> SteppedRatios = new List<float>(10);
        /// <summary>
        /// Set by BuildPoly and used there to scale the heights passed to the mesh builders.
        /// </summary>
        protected float Radius;
        /// <summary>
        /// Set by BuildPoly before any profile runs; every ratio property and profile builder reads
        /// it, so it must be current.
        /// </summary>
        protected int Sides;
        protected CustomPoly CustomPoly;

        /// <summary>
        /// Handles kept so StopRotate and StopFlip can cancel only their own coroutine; edge
        /// scaling is not tracked here.
        /// </summary>
        protected Coroutine RotateCoroutine = null;
        protected Coroutine FlipCoroutine = null;

        /// <summary>
        /// Inward ratio for polygram points. Exactly 8 sides gives a fixed 0.6; otherwise, for
        /// example, Sides 12 with PolygramStart 4 and curve 16 gives factor 0.5, halfway between
        /// Min and Max.
        /// </summary>
        private float PolygramRatio 
        {
            get
            {
                return Sides == 8 ? 0.6f : Mathf.Lerp(PolygramRatioMin, PolygramRatioMax, (Sides - PolygramStart) / PolygramRatioCurve);
            }
        }

        /// <summary>
        /// Scales the random step depths of RazorBlade, Cog and SteppedPolygram by side count,
        /// using the same factor as PolygramRatio.
        /// </summary>
        private float SteppedRatio
        {
            get
            {
                return Mathf.Lerp(SteppedRatioMin, SteppedRatioMax, (Sides - PolygramStart) / SteppedRatioCurve);
            }
        }

        /// <summary>
        /// Product of two lerps, one set by how many sides a profile segment has and one by the
        /// shape's total sides. For example, with FanRatioMin 0.5, FanRatioMax 1 and FanRatioCurve
        /// 4, fanSides 5 gives 0.75 for the first factor.
        /// </summary>
        private float FanRatio(int fanSides)
        {
            return Mathf.Lerp(FanRatioMin, FanRatioMax, (fanSides - 3) / FanRatioCurve) * Mathf.Lerp(FanSidesRatioMin, FanSidesRatioMax, (Sides - PolygramStart) / FanSidesRatioCurve);
        }

        /// <summary>
        /// Creates the mesh and the lists with capacities sized for large shapes, so most builds
        /// add no allocations.
        /// </summary>
        protected override void Awake()
        {
            Renderer = MeshObject.GetComponent<Renderer>();
            MeshFilter = MeshObject.GetComponent<MeshFilter>();
            Mesh = new Mesh();
            Vertices = new List<Vector3>(1000);
            Triangles = new List<int>(3000);
            BaseVertices = new List<Vector3>(100);
            Edges = new List<Edge>(1000);

            // The new mesh is shown through MeshFilter.mesh until a custom poly swaps in its own
            // mesh.
            MeshFilter.mesh = Mesh;
            transform.localRotation = Quaternion.identity;

            // base.Awake runs last, after every member it may touch has been created.
            base.Awake();
        }

        /// <summary>
        /// Stops every coroutine on this component, including untracked edge scaling, then returns
        /// all edges to the pool before the base deactivation.
        /// </summary>
        public override void Deactivate()
        {
            StopAllCoroutines();
            ClearEdges();

            base.Deactivate();
        }

        /// <summary>
        /// Safe to call when nothing is spinning; clearing the handle lets Rotate restart cleanly.
        /// </summary>
        public void StopRotate()
        {
            if (RotateCoroutine != null)
            {
                StopCoroutine(RotateCoroutine);
                RotateCoroutine = null;
            }
        }

        /// <summary>
        /// Any earlier spin is stopped first, so at most one DoRotate runs through this method.
        /// </summary>
        public void Rotate(float speed)
        {
            RotationSpeed = speed;
            StopRotate();
            RotateCoroutine = StartCoroutine(DoRotate());
        }

        /// <summary>
        /// Runs until stopped; euler angles are rebuilt every frame, adding speed times frame time
        /// about Y.
        /// </summary>
        private IEnumerator DoRotate()
        {
            while (true)
            {
                transform.localRotation = Quaternion.Euler(transform.localRotation.eulerAngles + RotationSpeed * Time.deltaTime * Vector3.up);
                yield return null;
            }
        }

        public void StopFlip()
        {
            if (FlipCoroutine != null)
            {
                StopCoroutine(FlipCoroutine);
                FlipCoroutine = null;
            }
        }

        /// <summary>
        /// Both spin and any earlier flip are stopped, so the flip owns the transform's rotation.
        /// The spin is not restarted afterwards.
        /// </summary>
        public void Flip(float startRotation = 0f)
        {
            StopRotate();
            StopFlip();
            FlipCoroutine = StartCoroutine(DoFlip(startRotation));
        }

        /// <summary>
        /// Over FlipDuration the transform tips about X from startRotation to -360 while MeshObject
        /// turns 400 degrees about Y. With FlipDuration 0 the loop is skipped and only the final
        /// pose is set.
        /// </summary>
        private IEnumerator DoFlip(float startRotation = 0f)
        {
            var time = 0f;
            // The mesh spin starts from MeshObject's current Y angle, so the flip continues from
            // wherever the mesh was facing.
            var startRotateY = MeshObject.transform.localRotation.eulerAngles.y;

            while (time < FlipDuration)
            {
                time += Time.deltaTime;
                // The Y term cancels the parent's Y rotation so the tumble stays aligned in world
                // space; Lerp clamps, so a long last frame cannot overshoot -360.
                transform.localRotation = Quaternion.Euler(Mathf.Lerp(startRotation, -360, time / FlipDuration), -transform.parent.localRotation.eulerAngles.y, 0);
                MeshObject.transform.localRotation = Quaternion.Euler(0, Mathf.Lerp(startRotateY, startRotateY - 400, time / FlipDuration), 0);
                yield return null;
            }

            // Ends upright at X 0, which matches the -360 end of the lerp, still cancelling the
            // parent's Y.
            transform.localRotation = Quaternion.Euler(0, -transform.parent.localRotation.eulerAngles.y, 0);
        }

        /// <summary>
        /// Edges thin as the shape grows: scale 2 gives thickness 0.5, while any scale of 1 or less
        /// keeps thickness 1.
        /// </summary>
        private float EdgeThickness(float polyScale)
        {
            return polyScale > 1 ? 1 / polyScale : 1;
        }

        /// <summary>
        /// Glow width shrinks with more sides and grows with segment length, and height shrinks
        /// slightly with length. For example, Sides 20 and length 0.2 give x = 0.9 × 0.6 = 0.54 and
        /// y = 1.43.
        /// </summary>
        private Vector3 EdgeGlowScale(float polySideLength)
        {
            return new Vector3(Mathf.Lerp(1, 0.5f, Sides / 100f) * Mathf.Lerp(0.3f, 0.9f, polySideLength / 0.4f), Mathf.Lerp(1.45f, 1.25f, polySideLength / 2), 1);
        }

        /// <summary>
        /// Undoes any reparenting, rotation or scale left by DoScaleEdge, so edges are placed
        /// relative to an unscaled MeshObject.
        /// </summary>
        private void ResetEdgeContainer()
        {
            EdgeContainer.transform.SetParent(MeshObject.transform);
            EdgeContainer.transform.localRotation = Quaternion.identity;
            EdgeContainer.transform.localPosition = Vector3.zero;
            EdgeContainer.transform.localScale = Vector3.one;
        }

        /// <summary>
        /// Deactivates every pooled edge before clearing the list, so each one goes back to the
        /// pool.
        /// </summary>
        public void ClearEdges()
        {
            ResetEdgeContainer();

            for (var i = 0; i < Edges.Count; i++)
                Edges[i].Deactivate();

            Edges.Clear();
        }

        /// <summary>
        /// Reuses existing edges in order, takes new ones from the pool only when the outline has
        /// more vertices than the list, then frees the surplus, so Edges.Count ends equal to
        /// BaseVertices.Count.
        /// </summary>
        public void BuildEdges(float scale = 1f)
        {
            ResetEdgeContainer();

            for (var i = 0; i < BaseVertices.Count; i++)
            {
                var a = BaseVertices[i];
                // The modulo closes the loop: with 5 vertices, edge 4 joins vertex 4 back to
                // vertex 0.
                var b = BaseVertices[(i + 1) % BaseVertices.Count];
                var distance = b - a;

                // Indices fill in order, so an index past the end is always exactly Edges.Count
                // and Add lands at index i.
                if (i >= Edges.Count)
                    Edges.Add(ComponentManager.Instance.GetPooledComponent<Edge>(PoolableType.Edge));

                var edge = Edges[i];
                edge.Reset();
                edge.GlowObject.transform.localScale = EdgeGlowScale(distance.magnitude);
                edge.transform.SetParent(EdgeContainer.transform);
                edge.transform.localScale = new Vector3(EdgeThickness(scale), distance.magnitude, 1);
                // LookRotation points local forward along the segment and the 90 degree X turn
                // first maps local up onto forward, so the Y scale set above stretches the edge
                // along the segment.
                edge.transform.localRotation = Quaternion.LookRotation(distance) * Quaternion.Euler(90, 0, 0);
                // Centred at the midpoint so the stretch reaches both vertices.
                edge.transform.localPosition = 0.5f * (a + b);
            }

            // Walks backwards so RemoveAt never shifts an index that is still to be visited.
            for (var i = Edges.Count - 1; i >= BaseVertices.Count; i--)
            {
                Edges[i].Deactivate();
                Edges.RemoveAt(i);
            }
        }

        /// <summary>
        /// Sides and Radius must be set before the switch because the ratio properties and profile
        /// builders read them. A PolyType not listed leaves the mesh as it was.
        /// </summary>
        public void BuildPoly(PolyTypeConfig polyType, int sides, float radius, CustomPoly customPoly = null)
        {
            Sides = sides;
            Radius = radius;

            switch (polyType.PolyType)
            {
                // A custom poly copies its outline into BaseVertices, so BuildEdges follows that
                // outline; it needs a non-null customPoly.
                case PolyType.CustomPoly:
                    BaseVertices.Clear();
                    BaseVertices.AddRange(customPoly.OutlineVertices);

                    // A supplied mesh replaces the one assigned in Awake; otherwise a pyramid is
                    // raised from the outline with unscaled heights.
                    if (customPoly.CustomMesh != null)
                        MeshFilter.mesh = customPoly.CustomMesh;
                    else
                        BuildPyramidFromBase(TopHeight, BottomHeight);
                    break;
                case PolyType.Polygon:
                    // Generated shapes scale both heights by Radius, so the pyramid's proportions
                    // stay the same at any size.
                    BuildPolygonPyramid(Sides, Radius, TopHeight * Radius, BottomHeight * Radius);
                    break;
                case PolyType.Polygram:
                    BuildPolygramPyramid(Sides, Radius, PolygramRatio, TopHeight * Radius, BottomHeight * Radius);
                    break;
                // Fan-family cases fill SteppedRatios through one or more profiles, then share the
                // same stepped pyramid build.
                case PolyType.Fan:
                    BuildProfile(polyType, polyType.PolyProfile, polyType.EdgeCount, true);
                    BuildSteppedPolygramPyramid(Sides, Radius, SteppedRatios, TopHeight * Radius, BottomHeight * Radius);
                    break;
                case PolyType.DuoFan:
                    // The first profile gets at least 5 points. For example, EdgeCount 12 and
                    // ProfileRatio 0.3 give floor(3.6) = 3, raised to 5, leaving 7 for the second
                    // profile.
                    var first = Mathf.Max(5, Mathf.FloorToInt(polyType.EdgeCount * polyType.ProfileRatio));
                    BuildProfile(polyType, polyType.PolyProfile, first, true);
                    // Only the first profile clears; passing false makes the second append after
                    // it.
                    BuildProfile(polyType, polyType.SecondPolyProfile, polyType.EdgeCount - first, false);
                    BuildSteppedPolygramPyramid(Sides, Radius, SteppedRatios, TopHeight * Radius, BottomHeight * Radius);
                    break;
                case PolyType.TrioFan:
                    first = Mathf.Max(5, Mathf.FloorToInt(polyType.EdgeCount * polyType.ProfileRatio));
                    var second = Mathf.Max(5, Mathf.FloorToInt(polyType.EdgeCount * polyType.SecondProfileRatio));
                    BuildProfile(polyType, polyType.PolyProfile, first, true);
                    BuildProfile(polyType, polyType.SecondPolyProfile, second, false);
                    // The third profile gets whatever EdgeCount is left after the first two
                    // minimums have been applied.
                    BuildProfile(polyType, polyType.ThirdPolyProfile, polyType.EdgeCount - first - second, false);
                    BuildSteppedPolygramPyramid(Sides, Radius, SteppedRatios, TopHeight * Radius, BottomHeight * Radius);
                    break;
                // BuildStellar produces EdgeCount minus 2 profile points and then adds 2 more.
                case PolyType.StellarFan:
                    BuildStellar(polyType);
                    BuildSteppedPolygramPyramid(Sides, Radius, SteppedRatios, TopHeight * Radius, BottomHeight * Radius);
                    break;
                // Three ratios: 1, a step in, and a deeper step. With SteppedRatio 1 and draws
                // 0.15 and 0.175, they are 1, 0.85 and 0.675 before the Shuffle extension is
                // applied.
                case PolyType.RazorBlade:
                    SteppedRatios.Clear();
                    var ratio = 1 - Random.Range(0.1f, 0.2f) * SteppedRatio;
                    SteppedRatios.Add(1);
                    SteppedRatios.Add(ratio);
                    SteppedRatios.Add(ratio - Random.Range(0.15f, 0.2f) * SteppedRatio);
                    SteppedRatios.Shuffle(0);
                    BuildSteppedPolygramPyramid(Sides, Radius, SteppedRatios, TopHeight * Radius, BottomHeight * Radius);
                    break;
                // Fixed tooth pattern of low, high, high, low; with SteppedRatio 0.5 the low value
                // is 0.85.
                case PolyType.Cog:
                    SteppedRatios.Clear();
                    ratio = 1 - 0.3f * SteppedRatio;
                    SteppedRatios.Add(ratio);
                    SteppedRatios.Add(1);
                    SteppedRatios.Add(1);
                    SteppedRatios.Add(ratio);
                    BuildSteppedPolygramPyramid(Sides, Radius, SteppedRatios, TopHeight * Radius, BottomHeight * Radius);
                    break;
                // Deepest, full, deepest, middle; the middle step always lies between the deepest
                // step and 1.
                case PolyType.SteppedPolygram:
                    SteppedRatios.Clear();
                    var midRatio = 1 - Random.Range(0.15f, 0.2f) * SteppedRatio;
                    var edgeRatio = midRatio - Random.Range(0.2f, 0.25f) * SteppedRatio;
                    SteppedRatios.Add(edgeRatio);
                    SteppedRatios.Add(1);
                    SteppedRatios.Add(edgeRatio);
                    SteppedRatios.Add(midRatio);
                    BuildSteppedPolygramPyramid(Sides, Radius, SteppedRatios, TopHeight * Radius, BottomHeight * Radius);
                    break;
            }
        }

        /// <summary>
        /// Runs the main profile on two fewer points, then adds a raised pair: after the last ratio
        /// if QLast is not exactly 1, otherwise inserted before the first ratio. Each time the
        /// raised value is followed by the original one.
        /// </summary>
        private void BuildStellar(PolyTypeConfig polyType)
        {
            BuildProfile(polyType, polyType.PolyProfile, polyType.EdgeCount - 2, true);

            float ratio;
            if (SteppedRatios.QLast() != 1)
            {
                ratio = SteppedRatios.QLast();
                SteppedRatios.Add(ratio + Random.Range(0.2f, 0.25f) * PolygramRatio);
                SteppedRatios.Add(ratio);
            }
            else
            {
                ratio = SteppedRatios.QFirst();
                SteppedRatios.Insert(0, ratio + Random.Range(0.1f, 0.15f) * PolygramRatio);
                SteppedRatios.Insert(0, ratio);
            }
        }

        /// <summary>
        /// Peak placed in the upper 70 to 100 percent of the index range; with 10 points it lands
        /// between index 6 and 9.
        /// </summary>
        private void BuildLeftFan(PolyTypeConfig polyType, int points, bool clear = true)
        {
            BuildFan(points, clear, Mathf.RoundToInt((points - 1) * Random.Range(0.7f, 1f)), polyType.Depth);
        }

        /// <summary>
        /// Peak in the lower 0 to 30 percent of the range; with 10 points, index 0 to 3.
        /// </summary>
        private void BuildRightFan(PolyTypeConfig polyType, int points, bool clear = true)
        {
            BuildFan(points, clear, Mathf.RoundToInt((points - 1) * Random.Range(0f, 0.3f)), polyType.Depth);
        }

        /// <summary>
        /// Peak near the middle; with 10 points, index 4 or 5.
        /// </summary>
        private void BuildPetal(PolyTypeConfig polyType, int points, bool clear = true)
        {
            BuildFan(points, clear, Mathf.RoundToInt((points - 1) * Random.Range(0.45f, 0.55f)), polyType.Depth);
        }

        /// <summary>
        /// Hammer heads of 1 or 2 points at each end are set to the same inner value, with
        /// full-radius points between them. For example, 8 points draw a size of 2 and give value,
        /// value, four 1s, value, value.
        /// </summary>
        private void BuildHammer(PolyTypeConfig polyType, int points, bool clear = true)
        {
            var hammerSize = Mathf.Clamp(Mathf.RoundToInt(points * Random.Range(0.2f, 0.3f)), 1, 2);
            // Integer division: the number of whole sides per profile point, which feeds FanRatio.
            var sides = Sides / points;
            var ratio = FanRatio(sides);
            var value = 1 - Random.Range(HammerDepthMin, HammerDepthMax) * ratio;

            if (clear) SteppedRatios.Clear();

            for (var i = 0; i < hammerSize; i++)
                SteppedRatios.Add(value);

            // The count stays equal to points only while points is at least twice hammerSize;
            // otherwise this loop adds nothing.
            for (var i = 0; i < points - 2 * hammerSize; i++)
                SteppedRatios.Add(1);

            for (var i = 0; i < hammerSize; i++)
                SteppedRatios.Add(value);
        }

        /// <summary>
        /// Battlement shape: a deep point at each end, runs of full radius inside them, and a
        /// half-depth middle. The total is 1 + c + (points − 2 − 2c) + c + 1 = points.
        /// </summary>
        private void BuildCastle(PolyTypeConfig polyType, int points, bool clear = true)
        {
            // At least 2 crenellation points; with 12 points the draw is 1 to 2, so the size is 2.
            var castleSize = Mathf.Max(2, Mathf.RoundToInt((points - 2) * UnityEngine.Random.Range(0.1f, 0.2f)));
            var sides = Sides / points;
            var ratio = FanRatio(sides);
            var depth = UnityEngine.Random.Range(FanDepthMin, FanDepthMax) * ratio;

            if (clear) SteppedRatios.Clear();

            SteppedRatios.Add(1 - depth);

            for (var i = 0; i < castleSize; i++)
                SteppedRatios.Add(1);

            // With 12 points and size 2 this middle run has 6 points at half depth.
            for (var i = 0; i < points - 2 - 2 * castleSize; i++)
                SteppedRatios.Add(1 - depth / 2);

            for (var i = 0; i < castleSize; i++)
                SteppedRatios.Add(1);

            SteppedRatios.Add(1 - depth);
        }

        /// <summary>
        /// Fixed opening of dip, full, dip, dip, then full points, then a closing dip, which is
        /// points entries when points is at least 5.
        /// </summary>
        private void BuildTriangleSquare(PolyTypeConfig polyType, int points, bool clear = true)
        {
            var sides = Sides / points;
            var ratio = FanRatio(sides);
            var depth = 0.3f * ratio;

            if (clear) SteppedRatios.Clear();

            SteppedRatios.Add(1 - depth);
            SteppedRatios.Add(1);
            SteppedRatios.Add(1 - depth);
            SteppedRatios.Add(1 - depth);

            // Fills the gap so the total matches points; it adds nothing when points is 5 or
            // fewer.
            for (var i = 0; i < points - 5; i++)
                SteppedRatios.Add(1);

            SteppedRatios.Add(1 - depth);
        }

        /// <summary>
        /// Symmetric bulge: depth eases out over the first half, an odd count adds a centre point
        /// at full radius, and depth eases back in over the second half, giving 2·floor(points/2) +
        /// points%2 = points entries.
        /// </summary>
        private void BuildBulb(PolyTypeConfig polyType, int points, bool clear = true)
        {
            var numSides = Sides / points;
            // Uses only the first factor of FanRatio, without the total-side term, and takes 40
            // percent of it as the maximum depth.
            var numSidesRatio = Mathf.Lerp(FanRatioMin, FanRatioMax, (numSides - 3) / FanRatioCurve);
            var minRatio = 0.4f * numSidesRatio;
            var halfPoints = Mathf.FloorToInt(points * 0.5f);

            if (clear) SteppedRatios.Clear();

            for (var i = 0; i < halfPoints; i++)
                SteppedRatios.Add(1 - minRatio * MathfExtensions.EaseOut(1, 0, (float)i / halfPoints, 2));

            // The centre point keeps an odd count symmetric; an even count has no centre.
            if (points % 2 == 1)
                SteppedRatios.Add(1);

            for (var i = 0; i < halfPoints; i++)
                SteppedRatios.Add(1 - minRatio * MathfExtensions.EaseIn(0, 1, (float)(i + 1) / halfPoints, 2));
        }

        /// <summary>
        /// Three segments of roughly 40, 30 and 30 percent of the points; for example, 10 points
        /// split 4, 3, 3. The depth curves in the first two meet at the shared value z.
        /// </summary>
        private void BuildRipcurl(PolyTypeConfig polyType, int points, bool clear = true)
        {
            var numSides = Sides / points;
            var numSidesRatio = Mathf.Pow(Mathf.Lerp(FanRatioMin, FanRatioMax, (numSides - 3) / FanRatioCurve), 2);
            var maxDepth = FanDepthMax * numSidesRatio;

            if (clear) SteppedRatios.Clear();

            var z = 0.5f;
            // The divisor first − 1 lets the last point of this segment reach the curve's end
            // value z.
            var first = Mathf.FloorToInt(points * 0.4f);
            for (var i = 0; i < first; i++)
                SteppedRatios.Add(1 - maxDepth * MathfExtensions.EaseOut(1, z, (float)i / (first - 1), 2));

            var second = Mathf.FloorToInt(points * 0.3f);
            for (var i = 0; i < second; i++)
                SteppedRatios.Add(1 - maxDepth * MathfExtensions.EaseIn(z, 0, (float)i / (second - 1), 2.2f));

            // The third segment takes the remainder, so the three counts always add up to points.
            var third = points - first - second;
            for (var i = 0; i < third; i++)
                SteppedRatios.Add(1 - maxDepth * MathfExtensions.EaseIn(0, 1, (float)(i + 1) / third, 1.5f));
        }

        /// <summary>
        /// Mirrored arch built with EaseOutIn. For example, 7 points give a first half of 4 with
        /// factors 0, 1/3, 2/3 and 1, then 2/3, 1/3 and 0, without repeating the centre.
        /// </summary>
        private void BuildTaj(PolyTypeConfig polyType, int points, bool clear = true)
        {
            var numSides = Sides / points;
            var numSidesRatio = Mathf.Pow(Mathf.Lerp(FanRatioMin, FanRatioMax, (numSides - 3) / FanRatioCurve), 2);
            var maxDepth = FanDepthMax * numSidesRatio;
            // Ceiling puts the centre in the first half for odd counts.
            var halfPoints = Mathf.CeilToInt(points * 0.5f);

            if (clear) SteppedRatios.Clear();

            for (var i = 0; i < halfPoints; i++)
                SteppedRatios.Add(1 - maxDepth * MathfExtensions.EaseOutIn(1, 0, (float)i / (halfPoints - 1), 0.5f, 2, 3));

            // The points%2 terms shift the mirror index so an odd count skips the centre and an
            // even count does not; with 8 points the factors run 4/3, 1, 2/3, 1/3.
            for (var i = 0; i < points - halfPoints; i++)
                SteppedRatios.Add(1 - maxDepth * MathfExtensions.EaseOutIn(1, 0, (float)(points - halfPoints - (i + points % 2)) / (points - halfPoints - 1 + points % 2), 0.5f, 2, 3));
        }

        /// <summary>
        /// Two-horn shape built from four eased segments: the first half of the points splits into
        /// two parts and the rest into two more. For example, 10 points give parts of 2, 3, 2 and
        /// 3, which always add up to points.
        /// </summary>
        private void BuildBullhorn(PolyTypeConfig polyType, int points, bool clear = true)
        {
            var numSides = Sides / points;
            var numSidesRatio = Mathf.Pow(Mathf.Lerp(FanRatioMin, FanRatioMax, (numSides - 3) / FanRatioCurve), 2);
            var maxDepth = FanDepthMin * numSidesRatio;

            if (clear) SteppedRatios.Clear();

            // The ceiling puts the extra point of an odd count into the first pair of segments.
            var oddPointTotal = Mathf.CeilToInt(points * 0.5f);
            var evenPointTotal = points - oddPointTotal;

            var halfPointTotal = oddPointTotal / 2;
            for (var i = 0; i < halfPointTotal; i++)
                SteppedRatios.Add(1 - maxDepth * MathfExtensions.EaseIn(1, 0, (float)i / (halfPointTotal - 1), 2));

            halfPointTotal = oddPointTotal - halfPointTotal;
            for (var i = 0; i < halfPointTotal; i++)
                SteppedRatios.Add(1 - maxDepth * MathfExtensions.EaseOut(1, 0.5f, (float)i / (halfPointTotal - 1), 2));

            halfPointTotal = evenPointTotal / 2;
            for (var i = 0; i < halfPointTotal; i++)
                SteppedRatios.Add(1 - maxDepth * MathfExtensions.EaseIn(0.5f, 0, (float)i / (halfPointTotal - 1), 2));

            halfPointTotal = evenPointTotal - halfPointTotal;
            for (var i = 0; i < halfPointTotal; i++)
                SteppedRatios.Add(1 - maxDepth * MathfExtensions.EaseOut(0, 1, (float)i / (halfPointTotal - 1), 2));
        }

        /// <summary>
        /// Symmetric four-segment curve meeting at 0.6 of the depth, with an optional full-radius
        /// centre point; 10 points give parts of 2, 3, 3, 2.
        /// </summary>
        private void BuildCactus(PolyTypeConfig polyType, int points, bool clear = true)
        {
            var numSides = Sides / points;
            var numSidesRatio = Mathf.Pow(Mathf.Lerp(FanRatioMin, FanRatioMax, (numSides - 3) / FanRatioCurve), 2);
            var maxDepth = FanDepthMax * numSidesRatio;
            // Mathf.RoundToInt rounds halves to the even integer, so 7 points give 4 and 9 points
            // give 4.
            var oddPointTotal = Mathf.RoundToInt(points * 0.5f);
            var halfPointTotal = oddPointTotal / 2;

            if (clear) SteppedRatios.Clear();

            for (var i = 0; i < halfPointTotal; i++)
                SteppedRatios.Add(1 - maxDepth * MathfExtensions.EaseOut(1, 0.6f, (float)i / (halfPointTotal - 1), 2));

            halfPointTotal = oddPointTotal - halfPointTotal;
            for (var i = 0; i < halfPointTotal; i++)
                SteppedRatios.Add(1 - maxDepth * MathfExtensions.EaseOut(0.6f, 0, (float)i / halfPointTotal, 2));

            // Centre point at full radius, added only for an odd point count.
            if (points % 2 == 1)
                SteppedRatios.Add(1);

            for (var i = 0; i < halfPointTotal; i++)
                SteppedRatios.Add(1 - maxDepth * MathfExtensions.EaseIn(0, 0.6f, (float)(i + 1) / halfPointTotal, 2));

            halfPointTotal = oddPointTotal / 2;
            for (var i = 0; i < halfPointTotal; i++)
                SteppedRatios.Add(1 - maxDepth * MathfExtensions.EaseIn(0.6f, 1, (float)i / (halfPointTotal - 1), 2));
        }

        /// <summary>
        /// Same layout as BuildCactus, but the middle two segments use straight lerps to 0.6, so
        /// the inner flanks are linear while the outer ones are eased.
        /// </summary>
        private void BuildKatar(PolyTypeConfig polyType, int points, bool clear = true)
        {
            var numSides = Sides / points;
            var numSidesRatio = Mathf.Pow(Mathf.Lerp(FanRatioMin, FanRatioMax, (numSides - 3) / FanRatioCurve), 2);
            var maxDepth = FanDepthMax * numSidesRatio;

            if (clear) SteppedRatios.Clear();

            var oddPointTotal = Mathf.RoundToInt(points * 0.5f);
            var halfPointTotal = oddPointTotal / 2;

            for (var i = 0; i < halfPointTotal; i++)
                SteppedRatios.Add(1 - maxDepth * MathfExtensions.EaseIn(1, 0.6f, (float)i / (halfPointTotal - 1), 2));

            halfPointTotal = oddPointTotal - halfPointTotal;
            for (var i = 0; i < halfPointTotal; i++)
                SteppedRatios.Add(1 - maxDepth * Mathf.Lerp(0.6f, 0, (float)i / halfPointTotal));

            if (points % 2 == 1)
                SteppedRatios.Add(1);

            for (var i = 0; i < halfPointTotal; i++)
                SteppedRatios.Add(1 - maxDepth * Mathf.Lerp(0, 0.6f, (float)(i + 1) / halfPointTotal));

            halfPointTotal = oddPointTotal / 2;
            for (var i = 0; i < halfPointTotal; i++)
                SteppedRatios.Add(1 - maxDepth * MathfExtensions.EaseOut(0.6f, 1, (float)i / (halfPointTotal - 1), 2));
        }

        /// <summary>
        /// Two lobes around a central notch: quarters ease down and up, and an odd count adds a
        /// centre point at 0.6 of the depth. For example, 9 points give 2, 2, 1, 2, 2 entries, and
        /// the total is always points.
        /// </summary>
        private void BuildHeart(PolyTypeConfig polyType, int points, bool clear = true)
        {
            var numSides = Sides / points;
            var numSidesRatio = Mathf.Pow(Mathf.Lerp(FanRatioMin, FanRatioMax, (numSides - 3) / FanRatioCurve), 2);
            var maxDepth = 0.4f * numSidesRatio;

            if (clear) SteppedRatios.Clear();

            // Integer halves and quarters; the first and last quarter share the same count, so the
            // two lobes match.
            var halfPoints = points / 2;
            var halfPointTotal = halfPoints / 2;
            for (var i = 0; i < halfPointTotal; i++)
                SteppedRatios.Add(1 - maxDepth * MathfExtensions.EaseOut(1, 0, (float)i / halfPointTotal, 2));

            halfPointTotal = halfPoints - halfPointTotal;
            for (var i = 0; i < halfPointTotal; i++)
                SteppedRatios.Add(1 - maxDepth * MathfExtensions.EaseIn(0, 0.6f, (float)i / halfPointTotal, 2));

            // Odd counts place one point exactly at the notch depth between the two middle
            // segments.
            if (points % 2 == 1)
                SteppedRatios.Add(1 - maxDepth * 0.6f);

            for (var i = 0; i < halfPointTotal; i++)
                SteppedRatios.Add(1 - maxDepth * MathfExtensions.EaseOut(0.6f, 0, (float)(i + 1) / halfPointTotal, 2));

            halfPointTotal = halfPoints / 2;
            for (var i = 0; i < halfPointTotal; i++)
                SteppedRatios.Add(1 - maxDepth * MathfExtensions.EaseIn(0, 1, (float)(i + 1) / halfPointTotal, 2));
        }

        /// <summary>
        /// Four segments: the first half, rounded up, splits into descend and rise, and the rest
        /// splits into a fall and a final rise to full depth. For example, 10 points give 2, 3, 3,
        /// 2.
        /// </summary>
        private void BuildFishtail(PolyTypeConfig polyType, int points, bool clear = true)
        {
            var numSides = Sides / points;
            var numSidesRatio = Mathf.Pow(Mathf.Lerp(FanRatioMin, FanRatioMax, (numSides - 3) / FanRatioCurve), 2);
            var maxDepth = FanDepthMin * numSidesRatio;

            if (clear) SteppedRatios.Clear();

            // The second segment starts at i = 1, so its first point already sits off the value
            // where the first segment ended.
            var halfPoints = Mathf.CeilToInt(points * 0.5f);
            var halfPointTotal = halfPoints / 2;
            var oddPoints = points - halfPoints;

            for (var i = 0; i < halfPointTotal; i++)
                SteppedRatios.Add(1 - maxDepth * MathfExtensions.EaseIn(1, 0, (float)i / (halfPointTotal - 1), 2));

            halfPointTotal = halfPoints - halfPointTotal;
            for (var i = 1; i <= halfPointTotal; i++)
                SteppedRatios.Add(1 - maxDepth * MathfExtensions.EaseOut(0, 0.75f, (float)i / (halfPointTotal), 2));

            halfPointTotal = oddPoints - oddPoints / 2;
            for (var i = 0; i < halfPointTotal; i++)
                SteppedRatios.Add(1 - maxDepth * MathfExtensions.EaseIn(0.75f, 0, (float)i / halfPointTotal, 2));

            halfPointTotal = oddPoints - halfPointTotal;
            for (var i = 0; i < halfPointTotal; i++)
                SteppedRatios.Add(1 - maxDepth * MathfExtensions.EaseOut(0, 1, (float)i / (halfPointTotal - 1), 2));
        }

        /// <summary>
        /// Default fan: a rising ramp of peakIndex points, a full-radius peak, then a falling ramp,
        /// so peakIndex + 1 + (points − peakIndex − 1) = points entries.
        /// </summary>
        private void BuildFan(int points, bool clear = true, int peakIndex = -1, float depth = 0)
        {
            var sides = Sides / points;
            var ratio = FanRatio(sides);

            if (clear) SteppedRatios.Clear();

            // With -1 a random peak is drawn; the integer Random.Range excludes its upper bound,
            // so the index falls between 0 and points − 2.
            if (peakIndex == -1) peakIndex = Random.Range(0, points - 1);
            // A depth of 0 means a random depth in the FanDepth range; each side of the peak draws
            // its own depth, so the fan can be lopsided.
            var depth1 = (depth != 0 ? depth : Random.Range(FanDepthMin, FanDepthMax)) * ratio;
            var minRatio1 = 1 - depth1;

            // The ramp starts at 1 − depth and climbs toward the peak, with 10 percent random
            // jitter per point. For example, depth 0.2 and peak 2 give 0.8, then about 0.9.
            for (var i = 0; i < peakIndex; i++)
                SteppedRatios.Add(minRatio1 + Mathf.Lerp(0, depth1, (float)i / peakIndex) * Random.Range(0.9f, 1.1f));

            SteppedRatios.Add(1);

            var depth2 = (depth != 0 ? depth : Random.Range(FanDepthMin, FanDepthMax)) * ratio;

            // The fall ends at exactly 1 − depth2, apart from jitter; when the peak is the last
            // index this loop adds nothing, so no zero divisor is reached.
            for (var i = 0; i < points - peakIndex - 1; i++)
                SteppedRatios.Add(1 - Mathf.Lerp(0, depth2, (float)(i + 1) / (points - peakIndex - 1)) * Random.Range(0.9f, 1.1f));
        }

        /// <summary>
        /// Sends points and clear to the builder for the profile; clear must be true only for the
        /// first profile of a shape.
        /// </summary>
        private void BuildProfile(PolyTypeConfig polyType, PolyProfile polyProfile, int points, bool clear = true)
        {
            switch (polyProfile)
            {
                case PolyProfile.LeftFan:
                    BuildLeftFan(polyType, points, clear);
                    break;
                case PolyProfile.RightFan:
                    BuildRightFan(polyType, points, clear);
                    break;
                case PolyProfile.Petal:
                    BuildPetal(polyType, points, clear);
                    break;
                case PolyProfile.Hammer:
                    BuildHammer(polyType, points, clear);
                    break;
                case PolyProfile.Castle:
                    BuildCastle(polyType, points, clear);
                    break;
                case PolyProfile.TriangleSquare:
                    BuildTriangleSquare(polyType, points, clear);
                    break;
                case PolyProfile.Bulb:
                    BuildBulb(polyType, points, clear);
                    break;
                case PolyProfile.Ripcurl:
                    BuildRipcurl(polyType, points, clear);
                    break;
                case PolyProfile.Taj:
                    BuildTaj(polyType, points, clear);
                    break;
                case PolyProfile.Fishtail:
                    BuildFishtail(polyType, points, clear);
                    break;
                case PolyProfile.Cactus:
                    BuildCactus(polyType, points, clear);
                    break;
                case PolyProfile.Katar:
                    BuildKatar(polyType, points, clear);
                    break;
                case PolyProfile.Heart:
                    BuildHeart(polyType, points, clear);
                    break;
                // Any unlisted profile falls back to a fan with a random peak and random depths.
                default:
                    BuildFan(points, clear);
                    break;
            }
        }

        /// <summary>
        /// Lines MeshObject's Y angle up with the transform, recentres it, restores both light
        /// radii to 0.15 and rebuilds the edges at scale 1.
        /// </summary>
        public void ResetPoly()
        {
            MeshObject.transform.localRotation = Quaternion.Euler(0, transform.localRotation.eulerAngles.y, 0);
            transform.localPosition = Vector3.zero;
            // Writes to sharedMaterial, so every renderer that uses this material sees the change.
            Renderer.sharedMaterial.SetFloat("_Radius", 0.15f);
            Renderer.sharedMaterial.SetFloat("_RadiusBottom", 0.15f);
            BuildEdges();
        }

        /// <summary>
        /// Like ResetPoly, this changes the shared material, not a per-renderer copy.
        /// </summary>
        public void SetLightRadius(float top, float bottom)
        {
            Renderer.sharedMaterial.SetFloat("_Radius", top);
            Renderer.sharedMaterial.SetFloat("_RadiusBottom", bottom);
        }

        /// <summary>
        /// The coroutine handle is not stored, so StopRotate and StopFlip cannot stop it; only
        /// Deactivate's StopAllCoroutines does.
        /// </summary>
        public void ScaleEdge(float target, bool shouldRotate, float duration, bool spin)
        {
            StartCoroutine(DoScaleEdge(target, shouldRotate, duration, spin));
        }

        /// <summary>
        /// Eases the edge container's uniform scale from its current X scale toward start × target,
        /// capped at 3. For example, start 1 and target 5 end at 3. It can also spin the container
        /// about X at LevelStreakRotateSpeed.
        /// </summary>
        private IEnumerator DoScaleEdge(float target, bool shouldRotate, float duration, bool spin)
        {
            var start = EdgeContainer.transform.localScale.x;
            // The cap of 3 applies to the end value only; the start value is used as found.
            var end = Mathf.Min(3, start * target);
            var time = 0f;
            var rotation = EdgeContainer.transform.localRotation.eulerAngles;

            while (time < duration)
            {
                time += Time.deltaTime;
                if (shouldRotate)
                {
                    rotation += Time.deltaTime * LevelStreakRotateSpeed * Vector3.right;
                    EdgeContainer.transform.localRotation = Quaternion.Euler(rotation);
                }
                EdgeContainer.transform.localScale = MathfExtensions.EaseOut(start, end, time / duration, 2) * Vector3.one;
                yield return null;
            }

            // Once the animation ends the scale snaps back to 1, while any rotation stays until
            // ResetEdgeContainer runs; with duration 0 only this snap happens.
            EdgeContainer.transform.localScale = Vector3.one;
        }
    }
}
