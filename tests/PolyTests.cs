/*
 * Drives whole rounds through the game harness and checks Polymaster and its parts. The tests
 * cover how a level's shape is built and spun, what completing a level, hitting a lit edge or
 * missing in endless mode leads to, and the prompts that follow. They also cover the showcase
 * after Home, the component pool and the import of custom outlines. AtLevel and Endless put saved
 * data in place in the before hook so the first round already starts from it, and the service
 * tests share DefeatUntilRetryOffered.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Galbetro.Components;
using Galbetro.Components.Managers;
using Galbetro.Components.Poly;
using Galbetro.Components.UI;
using Galbetro.Data.Assets;
using Galbetro.Example;
using Scripts.Galbetro.Data;
using UnityEngine;
using Xunit;
using static Galbetro.Tests.Game;
using static Galbetro.Helpers.Enums;

namespace Galbetro.Tests
{
    public class PolyTests
    {
        /// <summary>
        /// Setting TopLevel ahead of Start makes Ready wait for a round of that level.
        /// </summary>
        private static Game AtLevel(int level, Action<Game> more = null) => new Game(before: g =>
        {
            LocalDataHelper.TopLevel = level;
            more?.Invoke(g);
        }).Ready();

        [Fact]
        public void RoundStartBuildsTheLevelPolyAndShowsTheMenu()
        {
            var game = new Game().Ready();
            Assert.Equal(PolyType.Polygon, Master.CurrentPolyType.PolyType);
            Assert.Equal(3, Game.Edges.Count);
            var yaw = Master.transform.localRotation.eulerAngles.y;
            game.Frames(40);
            // Forty frames later the yaw has moved, so the shape turns on its own once the round
            // starts.
            Assert.NotEqual(yaw, Master.transform.localRotation.eulerAngles.y);
            Assert.Equal(1f, Game.Group<MenuOverlay>().alpha);

            // A second Restart keeps one spin going, not two.
            float Spin()
            {
                var from = Master.transform.localRotation.eulerAngles.y;
                game.Frames(1);
                // Wraps the per-frame change into -180 to 180 degrees: going from 350 to 5 gives
                // (5 - 350 + 540) % 360 - 180 = 15. The added 540 keeps the left side of %
                // positive, since eulerAngles lie in 0 to 360.
                return (Master.transform.localRotation.eulerAngles.y - from + 540) % 360 - 180;
            }
            var spin = Spin();
            game.Run("fire Restart").Frames(60);
            // A spin stacked on the old one would turn about twice as fast, which falls outside
            // the half to one and a half range around the first measure.
            Assert.InRange(Math.Abs(Spin()), 0.5f * Math.Abs(spin), 1.5f * Math.Abs(spin));
        }

        [Fact]
        public void HittingEveryEdgeCompletesTheLevelAndBuildsTheNext()
        {
            var game = new Game().Ready().HitAll();
            // Completing the level moves StartLevel to 2 at once and saves it as TopLevel, before
            // the next round has started.
            Assert.Equal(2, Master.StartLevel);
            Assert.Equal(2, PlayerPrefs.GetInt("TopLevel"));
            game.Until(() => Master.GameState == GameState.Started);
            Assert.Equal(4, Game.Edges.Count);
            Assert.All(Game.Edges, e => Assert.False(e.Lit));
            Assert.Equal("Level 2", Host.FindAll<ScoreOverlay>()[0].ScoreText.text);
            // The first level of a run has no streak to keep; the second one, hit at once, is perfect.
            game.HitAll().Frames(20);
            // The last argument is a precision: both sides are rounded to 2 decimals before they
            // are compared.
            Assert.Equal(0f, Host.FindAll<ScoreOverlay>()[0].PerfectText.GetComponent<RectTransform>().anchorMin.x, 2);
        }

        [Fact]
        public void ReviewPromptShowsOnceAtThirtyPlays()
        {
            // With PlayCount preset to 30, the first completed level brings up the review prompt
            // within 40 frames.
            var game = new Game(before: g => LocalDataHelper.PlayCount = 30).Ready().HitAll().Frames(40);
            Assert.True(PromptOverlay.Instance.IsShowing);
            Assert.Equal("Enjoying the game? Rate it!", PromptOverlay.Instance.PromptText.text);
            // Showing the prompt clears OfferReview; after a reject and a finished level 2, the
            // prompt does not show again.
            Assert.False(LocalDataHelper.OfferReview);
            game.Run("click PromptOverlay OnReject").Frames(40).Ready().HitAll().Frames(40);
            Assert.Equal(3, Master.StartLevel);
            Assert.False(PromptOverlay.Instance.IsShowing);
        }

        [Fact]
        public void LevelSequencePlacesCustomAndMultiPolysAndGrowsOnDemand()
        {
            AtLevel(10);
            // Level 10 is a custom outline with seven edges, as many as the arrow outline checked
            // at the end of this file has points.
            Assert.Equal(PolyType.CustomPoly, Master.CurrentPolyType.PolyType);
            Assert.Equal(7, Game.Edges.Count);

            AtLevel(15);
            Assert.Equal(PolyType.MultiPoly, Master.CurrentPolyType.PolyType);
            Assert.Equal(3, Master.Polyhedrons.Count);
            // Level 15 holds three shapes whose edges add up to 3 + 3 + 6 = 12.
            Assert.Equal(3 + 3 + 6, Game.Edges.Count);

            AtLevel(640);
            // LevelsPolyTypes is private, so it is read by reflection; asking for level 640 leaves
            // at least 740 configs in the list, and that level uses index 639.
            var levels = (List<PolyTypeConfig>)typeof(Polymaster).GetField("LevelsPolyTypes", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Master);
            Assert.True(levels.Count >= 740);
            Assert.Same(levels[639], Master.CurrentPolyType);
        }

        [Fact]
        public void EveryShapeOfTheSequenceHasOneOutlineVertexPerSide()
        {
            new Game().Ready();
            var levels = (List<PolyTypeConfig>)typeof(Polymaster).GetField("LevelsPolyTypes", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Master);
            var poly = Master.Polyhedrons[0];
            var seen = new HashSet<string>();
            // Only the generated kinds, those before CustomPoly in the enum, are rebuilt here.
            foreach (var config in levels.Where(c => c.PolyType < PolyType.CustomPoly))
            {
                poly.BuildPoly(config, config.Sides, 1f);
                seen.Add(config.PolyType + " " + config.PolyProfile);
                // Each generated shape has one outline vertex per side and a mesh with two more
                // vertices; for example, 5 sides give 7 mesh vertices.
                Assert.Equal(config.Sides, poly.BaseVertices.Count);
                Assert.Equal(config.Sides + 2, poly.Mesh.vertices.Length);
                Assert.All(poly.BaseVertices, v => Assert.False(float.IsNaN(v.x) || float.IsNaN(v.z)));
            }
            Assert.Contains(seen, s => s.StartsWith("TrioFan"));
            Assert.Contains(seen, s => s.StartsWith("Cog"));

            // A custom outline without its own mesh gets the top and the bottom apex heights.
            poly.BottomHeight = 0.2f;
            poly.BuildPoly(new PolyTypeConfig { PolyType = PolyType.CustomPoly }, 7, 1f, Master.CustomPolys[0]);
            Assert.Equal(-0.2f, poly.Mesh.vertices.Last().y);
        }

        [Fact]
        public void TrioFanBuildsItsSecondAndThirdProfiles()
        {
            new Game().Ready();
            var poly = Master.Polyhedrons[0];
            var config = new PolyTypeConfig { Sides = 20, PolyType = PolyType.TrioFan, EdgeCount = 20, PolyProfile = PolyProfile.LeftFan, SecondPolyProfile = PolyProfile.Petal, ThirdPolyProfile = PolyProfile.RightFan, ProfileRatio = 0.33f, SecondProfileRatio = 0.33f, Depth = 0.5f };
            for (var seed = 0; seed < 5; seed++)
            {
                UnityEngine.Random.InitState(seed);
                poly.BuildPoly(config, 20, 1f);
                // The vertices from index 12 onward are taken as the right fan, and the largest
                // radius among them must lie within their first three; five seeds are tried
                // because the build draws random numbers.
                var third = poly.BaseVertices.Skip(12).Select(v => v.magnitude).ToList();
                Assert.True(third.IndexOf(third.Max()) <= 2, "the right fan peaks at its start");
            }
        }

        [Fact]
        public void FlipStartsFromTheMeshYaw()
        {
            var game = new Game().Ready();
            var poly = Master.Polyhedrons[0];
            poly.MeshObject.transform.localRotation = Quaternion.Euler(0, 90, 0);
            poly.Flip();
            game.Frames(1);
            // The mesh was turned to 90 degrees, and one frame after Flip the yaw lies between 60
            // and 90, so the flip starts from where the mesh stands, not from zero.
            Assert.InRange(poly.MeshObject.transform.localRotation.eulerAngles.y, 60f, 90f);
        }

        [Fact]
        public void HittingALitEdgeDefeatsAndRestartsTheLevel()
        {
            // A second hit on edge 0, which is already lit, stops the round, marks that edge as
            // the Killer and counts one loss.
            var game = new Game().Ready().Run("hit 0", "hit 0");
            Assert.Equal(GameState.Stopped, Master.GameState);
            Assert.True(Game.Edges[0].Killer);
            Assert.Equal(1, LocalDataHelper.LosingStreak);
            // Ready waits for the restarted round: the level-1 score has gone to the levels
            // leaderboard, and level 1 comes back with every edge unlit.
            game.Ready();
            Assert.True(Game.Printed("score 1 reported to LEADERBOARD_ID_LEVELS"));
            Assert.Equal(1, Master.StartLevel);
            Assert.All(Game.Edges, e => Assert.False(e.Lit));
        }

        internal static Game DefeatUntilRetryOffered(Game game = null)
        {
            game = (game ?? new Game()).Ready();
            // Each pass lights edges 0 and 1, loses by hitting edge 0 again and waits 60 frames;
            // at most four losses are played before the prompt must show.
            for (var i = 0; i < 4 && !PromptOverlay.Instance.IsShowing; i++)
                game.Ready().Run("hit 0", "hit 1", "hit 0").Frames(60);
            Assert.True(PromptOverlay.Instance.IsShowing);
            return game;
        }

        [Fact]
        public void AcceptedRetryPlaysTheAdAndTheLevelGoesOn()
        {
            var game = DefeatUntilRetryOffered();
            Assert.Equal("Watch an ad for a second chance?", PromptOverlay.Instance.PromptText.text);
            game.Run("click PromptOverlay OnAccept").Frames(60);
            Assert.True(Game.Printed("ads: rewarded video shown"));
            Assert.Equal(GameState.Started, Master.GameState);
            // Accepting the ad resumes the same round with edges 0 and 1 still lit and edge 0 no
            // longer the Killer, so a hit on edge 2 finishes the three-edge level.
            Assert.Equal(2, Game.Edges.Count(e => e.Lit));
            Assert.False(Game.Edges[0].Killer);
            game.Run("hit 2");
            Assert.Equal(2, Master.StartLevel);
        }

        [Fact]
        public void RejectedRetryRestartsTheLevel()
        {
            var game = DefeatUntilRetryOffered().Run("click PromptOverlay OnReject").Ready();
            Assert.Equal(0, Game.Edges.Count(e => e.Lit));
            Assert.False(PromptOverlay.Instance.IsShowing);
        }

        /// <summary>
        /// TopLevel 12 with Endless mode gives a first round with six edges.
        /// </summary>
        private static Game Endless() => new Game(before: g =>
        {
            LocalDataHelper.TopLevel = 12;
            LocalDataHelper.GameMode = GameMode.Endless;
        }).Ready();

        [Fact]
        public void EndlessHitsScoreAndStreaksGrowThePoly()
        {
            var game = Endless();
            Assert.Equal(6, Game.Edges.Count);
            game.Run("hit 0", "hit 1", "hit 2", "hit 3", "hit 4").Frames(20);
            Assert.Equal(5, Master.Score);
            Assert.Equal(5, Master.Streak);
            // Five hits in a row bring score and streak to 5 and scale the shape above 1; the
            // score text shows the points alone, not Level N.
            Assert.True(Master.transform.localScale.x > 1f);
            Assert.Equal("5", Host.FindAll<ScoreOverlay>()[0].ScoreText.text);
        }

        [Fact]
        public void EndlessMissesShrinkThePolyUntilItDies()
        {
            var game = Endless().Run("hit 0", "hit 0").Frames(20);
            Assert.Equal(0, Master.Streak);
            // A repeated hit resets the streak and shrinks the shape to between 0.7 and 0.8 of its
            // scale.
            Assert.InRange(Master.transform.localScale.x, 0.7f, 0.8f);
            // Up to three more misses are played while the round is still on; then the test waits
            // for the defeat plus 70 frames, by which time the summary is fully shown.
            for (var i = 0; i < 3 && Master.GameState == GameState.Started; i++) game.Run("hit 0", "hit 0").Frames(20);
            game.Until(() => Master.GameState == GameState.Defeated).Frames(70);
            Assert.Equal(1f, Game.Group<SummaryOverlay>().alpha);
        }

        [Fact]
        public void CriticalEdgeDeathMode()
        {
            var game = Endless();
            Master.EndlessSettings.Deathmode = Deathmode.CriticalEdge;
            game.Run("hit 0", "hit 0");
            // In this mode the first repeat hit marks the edge Critical and unlights it instead of
            // ending the round; a repeat hit on the critical edge then stops it.
            Assert.True(Game.Edges[0].Critical);
            Assert.False(Game.Edges[0].Lit);
            game.Run("hit 0", "hit 0");
            Assert.Equal(GameState.Stopped, Master.GameState);
        }

        [Fact]
        public void ShowcaseTurnsFlingsAndCollapsesIntoARestart()
        {
            // Home ends the round as Defeated, and 70 more frames pass before the shape is
            // dragged.
            var game = new Game().Ready().Run("click Polymaster Home").Until(() => Master.GameState == GameState.Defeated).Frames(70);
            var pivot = Master.Pivot.transform.localRotation;
            var turn = Master.transform.localRotation.eulerAngles.y;
            game.Run("drag 0.1 0.1");
            Assert.NotEqual(pivot.eulerAngles.x, Master.Pivot.transform.localRotation.eulerAngles.x);
            Assert.NotEqual(turn, Master.transform.localRotation.eulerAngles.y);
            game.Run("release").Frames(5);
            var spun = Master.transform.localRotation.eulerAngles.y;
            game.Frames(5);
            // After release the yaw still differs between two samples taken five frames apart, so
            // the fling keeps the shape spinning.
            Assert.NotEqual(spun, Master.transform.localRotation.eulerAngles.y);

            var light = Host.FindAll<Galbetro.Components.Lighting.PrimaryLight>()[0].transform;
            game.Run("tap");
            Assert.Equal(GameState.Collapsed, Master.GameState);
            // A tap collapses the shape and moves the primary light to this spot; the next ready
            // round puts it back at (0, 2, -2) and hides the summary.
            Assert.Equal(new Vector3(0.57f, -0.47f, -2.74f), light.localPosition);
            game.Ready();
            Assert.Equal(new Vector3(0f, 2f, -2f), light.localPosition);
            Assert.Equal(0f, Game.Group<SummaryOverlay>().alpha);
        }

        [Fact]
        public void EndlessPromptShowsOnceWhenDue()
        {
            // At level 11, Home and then a tap bring up the endless offer; accepting it saves
            // Endless as the mode, and the same steps later bring no prompt.
            var game = AtLevel(11).Run("click Polymaster Home").Until(() => Master.GameState == GameState.Defeated).Run("tap").Frames(60);
            Assert.True(PromptOverlay.Instance.IsShowing);
            Assert.Equal("Endless mode is open. Try it?", PromptOverlay.Instance.PromptText.text);
            game.Run("click PromptOverlay OnAccept").Ready();
            Assert.Equal(GameMode.Endless, LocalDataHelper.GameMode);
            game.Run("click Polymaster Home").Until(() => Master.GameState == GameState.Defeated).Run("tap").Ready();
            Assert.False(PromptOverlay.Instance.IsShowing);
        }

        [Fact]
        public void PoolReusesFreeComponentsAndThrowsWithoutPrototype()
        {
            new Game().Ready();
            var edge = Game.Edges[0];
            var pool = ComponentManager.Instance;
            edge.Deactivate();
            // A deactivated edge is handed back as the same object and is reactivated; the next
            // request finds no free edge and makes a new one that is outside the round.
            Assert.Same(edge, pool.GetPooledComponent<Edge>(PoolableType.Edge));
            Assert.True(edge.gameObject.activeSelf);
            var fresh = pool.GetPooledComponent<Edge>(PoolableType.Edge);
            Assert.DoesNotContain(fresh, Game.Edges);
            Assert.Throws<UnityException>(() => pool.GetPooledComponent<Edge>(PoolableType.Bullet));
        }

        [Fact]
        public void ImportOutlineReadsVertexLines()
        {
            var poly = ScriptableObject.CreateInstance<CustomPoly>();
            poly.OutlineVertices = new List<Vector3>();
            poly.Scale = 2f;
            // Only the v lines give points; the o and vt lines add none.
            poly.ImportData = new TextAsset("o shape\nv 1 5 0\nv 0 5 1\nv -1 5 0\nvt 0 0\n");
            poly.ImportOutline();
            // Scale 2 doubles every coordinate, so each y of 5 comes out as 10 and each 1 as a 2
            // in size.
            Assert.Equal(new[] { new Vector3(0, 10, 2), new Vector3(-2, 10, 0), new Vector3(2, 10, 0) }, poly.OutlineVertices);

            // Lines may end in a lone CR, and decimals are read with a dot whatever the culture.
            var culture = CultureInfo.CurrentCulture;
            // de-DE writes decimals with a comma, so this checks that 1.5 is still read as one and
            // a half.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                poly.ImportData = new TextAsset("v 1.5 0 0\rv 0 0 0.25\r");
                poly.ImportOutline();
            }
            finally { CultureInfo.CurrentCulture = culture; }
            // 1.5 scaled by 2 comes out as x = -3 and 0.25 as z = 0.5, and the point from the
            // second line comes first.
            Assert.Equal(new[] { new Vector3(0, 0, 0.5f), new Vector3(-3, 0, 0) }, poly.OutlineVertices);

            // The shipped arrow goes round: tip, one wing, the shaft, the other wing.
            new Game().Ready();
            Assert.Equal(new[]
            {
                new Vector3(0, 0, 1.5f), new Vector3(1, 0, 0), new Vector3(0.4f, 0, 0), new Vector3(0.4f, 0, -1.2f),
                new Vector3(-0.4f, 0, -1.2f), new Vector3(-0.4f, 0, 0), new Vector3(-1, 0, 0)
            }, Master.CustomPolys[0].OutlineVertices);
        }
    }
}
