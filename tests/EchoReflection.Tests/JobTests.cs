/*
 * Plays the game's levels through the Game harness and asserts on what the scene then shows: self
 * positions and velocities, text labels, the event log, counts of spawned objects and the camera.
 * Each test starts a fresh Game, either on the autoplay demonstration or on level index 1, and
 * drives it with step strings whose leading number is a frame count. PlayUntil repeats a step
 * until its condition holds, so tests can wait on positions or notifications instead of fixed
 * frame counts.
 */
using System.Collections.Generic;
using System.Linq;
using EchoReflection.World;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace EchoReflection.Tests
{
    /// <summary>The game's jobs, played through PrototypeBootstrap as the start command plays them.</summary>
    public class JobTests
    {
        /// <summary>Jumps the hazard early enough for both selves, takes the shard and reaches the impulse node.</summary>
        private static void JumpHazardToImpulse(Game game)
        {
            // The jump must start by x = -5.7 so both selves clear the hazard;
            // EchoOnItsCounterpartHazardResetsTheLevel jumps at -4.8, and there the echo lands on
            // its copy of the hazard.
            game.PlayUntil("d", () => Game.Real.transform.position.x >= -5.7f);
            game.Play("6 d space");
            // Holding d ends on the impulse notice, so callers can read the boosted velocity
            // straight after this helper returns.
            game.PlayUntil("d", () => Game.Text("Notification Text") == "PRIME  //  IMPULSE +");
        }

        [Fact]
        public void AutoplayLevelPlaysItselfAndOpensLevelTwo()
        {
            var game = new Game();
            Assert.EndsWith("SPACE / GAMEPAD A TO SKIP", Game.Text("Teaching Hint"));

            // Only frame counts are given, with no keys, so every move before the level opens
            // comes from the demonstration itself.
            game.Play("120");
            Assert.True(Game.Real.transform.position.x > 0f);
            Assert.Equal("SHARDS  01 / 01", Game.Text("Shard Count"));
            Assert.Contains("Collected Shard A in Real. Real objective: 1/1.", game.Log);

            game.Play("180");
            Assert.True(Game.Echo.transform.position.x > 0f);
            Assert.True(Game.State.IsComplete);
            Assert.StartsWith("PARALLEL ALIGNMENT COMPLETE", Game.Text("Status Label"));

            // The level opens on its own after completion, and the skip hint is dropped on the
            // next level.
            game.Play("180");
            Assert.Equal(1, Game.Loader.CurrentLevelIndex);
            Assert.Equal("ORBIT 02   //   MOMENTUM GAP", Game.Text("Level Title"));
            Assert.DoesNotContain("TO SKIP", Game.Text("Teaching Hint"));
        }

        [Fact]
        public void SpaceSkipsTheDemonstration()
        {
            var game = new Game();
            // One space press 60 frames in stops the real self (velocity x is 0) and shows the
            // completion banner without the level being complete.
            game.Play("60", "1 space", "60");
            Assert.Equal(0f, Game.Real.Velocity.x);
            Assert.Equal("LEVEL COMPLETE  •  OPENING THE NEXT ORBIT", Game.Text("Teaching Banner"));

            game.Play("100");
            Assert.Equal(1, Game.Loader.CurrentLevelIndex);
        }

        [Fact]
        public void AutoplayHandsOverWhenItsDurationEnds()
        {
            var game = new Game();
            // An r press at frame 100 does not stop the demonstration; after 390 more frames the
            // level is still not complete, yet the banner already announces the next orbit.
            game.Play("100", "1 r", "390");
            Assert.False(Game.State.IsComplete);
            Assert.Equal("LEVEL COMPLETE  •  OPENING THE NEXT ORBIT", Game.Text("Teaching Banner"));

            game.Play("160");
            Assert.Equal(1, Game.Loader.CurrentLevelIndex);
        }

        [Fact]
        public void EchoReplaysTheRealSelfTwoSecondsLater()
        {
            // On level index 1 the real self starts at (-8, 0) and the echo at (-7, -8), one unit
            // ahead and eight below, and the later assertions measure movement from those points.
            var game = new Game(1);
            game.PlayUntil("d", () => Game.Real.transform.position.x >= -5.7f);
            game.Play("6 d space");
            Assert.True(Game.Real.transform.position.y > 0.5f);
            Assert.StartsWith("ECHO LINK  BUFFERING", Game.Text("Echo Link State"));
            game.Play("40 d");

            // Pads to frame 118 with no keys, so realMoved covers the real self's whole scripted
            // run. At that frame the echo must still stand on its start.
            game.Play($"{118 - Host.Frame}");
            Vector2 realMoved = (Vector2)Game.Real.transform.position - new Vector2(-8f, 0f);
            Assert.Equal(new Vector2(-7f, -8f), (Vector2)Game.Echo.transform.position);

            game.Play("8");
            Assert.True(Game.Echo.transform.position.x > -7f);
            Assert.StartsWith("ECHO LINK  ONLINE", Game.Text("Echo Link State"));
            // 120 more frames let the echo finish its replay, so its displacement can match the
            // real self's to 3 decimals on both axes.
            game.Play("120");
            Vector2 echoMoved = (Vector2)Game.Echo.transform.position - new Vector2(-7f, -8f);
            Assert.Equal(realMoved.x, echoMoved.x, 3);
            Assert.Equal(realMoved.y, echoMoved.y, 3);
        }

        [Fact]
        public void HintFollowsTheRealSelfAlongTheLevel()
        {
            var game = new Game(1);
            game.Play("1");
            Assert.Equal("JUMP THE HAZARD EARLY  •  YOUR ECHO STARTS A STEP AHEAD", Game.Text("Teaching Banner"));

            JumpHazardToImpulse(game);
            Assert.Equal("THE STABILIZER DAMPS YOUR SPEED", Game.Text("Teaching Banner"));
        }

        [Theory]
        [InlineData("", "d", "Real Self touched Hazard A hazard in Real. Resetting both universes.")]
        [InlineData("28 d|6 d space|81 d|51 d", "d", "Real Self left the safe planetary surface. Resetting both universes.")]
        [InlineData("28 d|6 d space|60 d", "r", "")]
        public void HazardFallAndRestartPutBothSelvesBack(string script, string keys, string logged)
        {
            var game = new Game(1);
            // Split drops empty entries, so the first row plays no scripted steps and just walks
            // into the hazard. The other rows jump first, then either fall off the surface or
            // press r.
            game.Play(script.Split('|', System.StringSplitOptions.RemoveEmptyEntries));
            game.PlayUntil(keys, () => game.Log.Contains(logged));

            // After any of the three resets, both selves are back on their start points, shards
            // read 0 of 2, all 6 interactions exist again and the echo link buffers again.
            Assert.Equal(new Vector2(-8f, 0f), (Vector2)Game.Real.transform.position);
            Assert.Equal(new Vector2(-7f, -8f), (Vector2)Game.Echo.transform.position);
            Assert.Equal("SHARDS  00 / 02", Game.Text("Shard Count"));
            Assert.Equal(6, Object.FindObjectsByType<WorldInteraction2D>(FindObjectsSortMode.None).Length);
            Assert.StartsWith("ECHO LINK  BUFFERING", Game.Text("Echo Link State"));
        }

        [Fact]
        public void CounterpartsStandEightBelowTheirSources()
        {
            var game = new Game(1);
            game.Play("1");
            WorldInteraction2D[] interactions = Object.FindObjectsByType<WorldInteraction2D>(FindObjectsSortMode.None);
            MomentumNode2D[] nodes = Object.FindObjectsByType<MomentumNode2D>(FindObjectsSortMode.None);
            Assert.Equal(6, interactions.Length);
            Assert.Equal(4, nodes.Length);
            // Only Real-lane sources are walked, and each must have exactly one counterpart named
            // "Echo " plus its name, 8 units lower, e.g. a source at (2, 1) needs its counterpart
            // at (2, -7).
            foreach (Component source in interactions.Where(i => i.Lane == WorldLane.Real).Concat<Component>(nodes.Where(n => n.Lane == WorldLane.Real)))
            {
                Component counterpart = interactions.Concat<Component>(nodes).Single(c => c.name == "Echo " + source.name);
                Assert.Equal((Vector2)source.transform.position + new Vector2(0f, -8f), (Vector2)counterpart.transform.position);
                // Interactions and nodes hold their lane on different types, so the cast picks
                // whichever one the counterpart is.
                Assert.Equal(WorldLane.Reflection, (counterpart as WorldInteraction2D)?.Lane ?? ((MomentumNode2D)counterpart).Lane);
                // Counterparts carry neither source component, so they cannot spawn copies of
                // their own.
                Assert.Null(counterpart.GetComponent<ParallelCounterpartSource2D>());
                Assert.Null(counterpart.GetComponent<ParallelMomentumSource2D>());
            }

            Assert.Equal("SHARDS  00 / 02", Game.Text("Shard Count"));
        }

        [Fact]
        public void EchoOnItsCounterpartHazardResetsTheLevel()
        {
            var game = new Game(1);
            game.PlayUntil("d", () => Game.Real.transform.position.x >= -4.8f);
            game.Play("6 d space", "40 d");
            // The real self took one shard, so one of the 6 interactions is gone and 5 remain.
            Assert.Equal(1, Game.State.CollectedCount);
            Assert.Equal(5, Object.FindObjectsByType<WorldInteraction2D>(FindObjectsSortMode.None).Length);

            // Empty keys give no input: the scene is left to run until the echo reaches its
            // hazard.
            game.PlayUntil("", () => game.Log.Contains("Echo Self touched Hazard A hazard in Reflection. Resetting both universes."));
            Assert.Equal(new Vector2(-8f, 0f), (Vector2)Game.Real.transform.position);
            Assert.Equal(0, Game.State.CollectedCount);
        }

        [Fact]
        public void FullRunCompletesTheLastLevel()
        {
            var game = new Game(1);
            JumpHazardToImpulse(game);
            Assert.Equal(9f, Game.Real.Velocity.x);
            Assert.Equal("MOMENTUM SYNC  00%", Game.Text("Sync Label"));

            game.PlayUntil("d", () => Game.Text("Notification Text") == "PRIME  //  STABILIZED");
            // The stabilizer damps the impulse speed of 9 down to 1.08 and raises momentum sync
            // from 0% to 30%.
            Assert.Equal(1.08f, Game.Real.Velocity.x, 3);
            Assert.Equal("MOMENTUM SYNC  30%", Game.Text("Sync Label"));

            game.PlayUntil("d", () => Game.Real.transform.position.x >= 11.7f);
            game.Play("6 d space");
            game.PlayUntil("d", () => Game.Text("Notification Text") == "ECHO  //  IMPULSE +");
            Assert.Equal(9f, Game.Echo.Velocity.x);

            game.PlayUntil("d", () => Game.Real.transform.position.x >= 19.8f);
            game.Play("30");
            Assert.Equal("SHARDS  02 / 02", Game.Text("Shard Count"));
            // Prime reaches the goal first and the echo lags behind, so the level is not complete
            // until 150 more frames bring the echo in too.
            Assert.Equal("PRIME  ●     ECHO  ○", Game.Text("Goal State"));
            Assert.False(Game.State.IsComplete);

            game.Play("150");
            Assert.Equal("PRIME  ●     ECHO  ●", Game.Text("Goal State"));
            Assert.StartsWith("PARALLEL ALIGNMENT COMPLETE", Game.Text("Status Label"));
            Assert.Equal("TRAINING COMPLETE  •  BOTH SELVES ARE IN SYNC", Game.Text("Teaching Banner"));

            game.Play("1 space", "200");
            // Asking for index 2 after the last level leaves the loader on index 1, as the next
            // assertion checks.
            Game.Loader.LoadLevel(2);
            Assert.Equal(1, Game.Loader.CurrentLevelIndex);
        }

        [Fact]
        public void CameraStandsMidwayAfterALoadAndFollows()
        {
            var game = new Game();
            // The camera's first position is checked before any frame plays, along with an
            // orthographic size of 9 and a status label 7.4 + 0.78 = 8.18 up.
            Assert.Equal(new Vector3(-6f, -4f, -10f), Game.Camera);
            Assert.Equal(9f, UnityEngine.Camera.main.orthographicSize);
            TextMesh status = Object.FindObjectsByType<TextMesh>(FindObjectsSortMode.None).Single(text => text.name == "Status Label");
            Assert.Equal(7.4f + 0.78f, status.transform.localPosition.y, 3);

            game.Play("150");
            Vector3 camera = Game.Camera;
            float midway = (Game.Real.transform.position.x + Game.Echo.transform.position.x) * 0.5f;
            // After 150 frames the camera x must lie between -5 and the midpoint of the two
            // selves, and it keeps z at -10.
            Assert.InRange(camera.x, -5f, midway);
            Assert.Equal(-10f, camera.z);

            Game.Loader.LoadLevel(1);
            // Loading index 1 sets the camera to the midpoint of the start points, ((-8 + -7) / 2,
            // (0 + -8) / 2) = (-7.5, -4).
            Assert.Equal(new Vector3(-7.5f, -4f, -10f), Game.Camera);
        }
    }
}
