/*
 * Unit tests pin down level progress, reset locking, jumping, HUD lookup, lane filtering and
 * counterpart rebuilding. Each test starts with a new Game and drives frames through Play with
 * input strings. It then reads the live level through the static Game.State, Game.Real and
 * Game.Echo members.
 */
using System.Linq;
using System.Text.RegularExpressions;
using EchoReflection.Presentation;
using EchoReflection.World;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace EchoReflection.Tests
{
    /// <summary>The rules and branches that the jobs rest on.</summary>
    public class RuleTests
    {
        [Fact]
        public void ProgressNeedsEveryRealShardAndBothGoals()
        {
            // Two real shards are required, and both goals are set before any shard, so completion
            // hinges on the shard count alone.
            var progress = new LevelProgressState(2);
            progress.SetGoal(WorldLane.Real, true);
            progress.SetGoal(WorldLane.Reflection, true);
            progress.CollectReal();
            Assert.False(progress.IsComplete);

            progress.CollectReal();
            // A third collect past the requirement leaves RealCollectibles at 2, so the count is
            // capped at the required number.
            progress.CollectReal();
            Assert.Equal(2, progress.RealCollectibles);
            Assert.True(progress.IsComplete);

            // LevelProgressState does not latch completion: clearing one goal makes IsComplete
            // false again.
            progress.SetGoal(WorldLane.Reflection, false);
            Assert.False(progress.IsComplete);
            // A negative requirement such as -3 is clamped to zero.
            Assert.Equal(0, new LevelProgressState(-3).RequiredRealCollectibles);
        }

        [Fact]
        public void LevelStateLocksQuickResetsAndHoldsCompletionUntilRestart()
        {
            var game = new Game(1);
            game.Play("1");
            WorldInteraction2D[] real = Object.FindObjectsByType<WorldInteraction2D>(FindObjectsSortMode.None).Where(i => i.Lane == WorldLane.Real).ToArray();
            WorldInteraction2D hazard = real.Single(i => i.Role == InteractionRole.Hazard);
            // Hazard and fail hit in the same frame, yet the log must hold exactly one reset line,
            // so a second trigger during a pending reset is ignored.
            Game.State.HandleHazard(hazard, Game.Real);
            Game.State.HandleFail(Game.Real);
            Assert.Single(Regex.Matches(game.Log, "Resetting both universes"));

            foreach (WorldInteraction2D shard in real.Where(i => i.Role == InteractionRole.Collectible))
                Game.State.HandleCollectible(shard);
            Game.State.SetGoalOccupied(WorldLane.Real, true);
            Game.State.SetGoalOccupied(WorldLane.Reflection, true);
            Assert.True(Game.State.IsComplete);

            game.Play("20");
            // Once complete, the level state ignores a cleared goal and a hazard, and IsComplete
            // stays true.
            Game.State.SetGoalOccupied(WorldLane.Reflection, false);
            Game.State.HandleHazard(hazard, Game.Real);
            Assert.True(Game.State.IsComplete);

            // The r input restarts the level, which clears completion and the collected count.
            game.Play("1 r");
            Assert.False(Game.State.IsComplete);
            Assert.Equal(0, Game.State.CollectedCount);
        }

        [Fact]
        public void SelvesJumpOnlyFromTheGround()
        {
            var game = new Game(1);
            float highest = 0f;
            // Space is pressed at frames 0 and 12 over 60 frames. A peak between 1.7 and 2 shows
            // that the mid-air press added no height.
            for (int frame = 0; frame < 60; frame++)
            {
                game.Play(frame == 0 || frame == 12 ? "1 space" : "1");
                highest = Mathf.Max(highest, Game.Real.transform.position.y);
            }

            Assert.InRange(highest, 1.7f, 2f);

            // The third argument of ConfigureMomentum ends up as the friction of the collider's
            // shared material.
            Game.Real.ConfigureMomentum(45f, 12f, 0.2f);
            Assert.Equal(0.2f, Game.Real.GetComponent<Collider2D>().sharedMaterial.friction);
        }

        [Fact]
        public void HudLooksUpAReferenceThatWasDestroyed()
        {
            var game = new Game(1);
            GameObject gone = new GameObject("Gone");
            gone.SetActive(false);
            LevelLoader staleLoader = gone.AddComponent<LevelLoader>();
            // Destroy takes effect after the next frame, so staleLoader is a destroyed reference
            // when the HUD gets it.
            Object.Destroy(gone);
            game.Play("1");

            GameHudController hud = new GameObject("Second HUD").AddComponent<GameHudController>();
            hud.Configure(staleLoader, null, null, null, null, null);
            game.Play("1");
            // The HUD still shows the level title, so it replaces the stale loader with a live
            // one.
            Assert.Contains(hud.GetComponentsInChildren<Text>(true), text => text.text == "ORBIT 02   //   MOMENTUM GAP");
        }

        [Fact]
        public void ShardsAndGoalsAnswerOnlyTheirOwnLane()
        {
            var game = new Game(1);
            game.Play("1");
            // The reflection self standing at the origin collects nothing.
            Game.Echo.ResetMotion(new Vector2(0f, 0f));
            game.Play("2");
            Assert.Equal(0, Game.State.CollectedCount);

            // At (21, -8) no goal is touched; at (21, 0) the real goal is. Moving to (17, 0)
            // clears it, so leaving a goal resets occupancy.
            Game.Real.ResetMotion(new Vector2(21f, -8f));
            game.Play("2");
            Assert.False(Game.State.IsRealAtGoal || Game.State.IsReflectionAtGoal);

            Game.Real.ResetMotion(new Vector2(21f, 0f));
            game.Play("2");
            Assert.True(Game.State.IsRealAtGoal);

            Game.Real.ResetMotion(new Vector2(17f, 0f));
            game.Play("2");
            Assert.False(Game.State.IsRealAtGoal);
        }

        [Fact]
        public void RebuildingCounterpartsReplacesTheEarlierBuildAndKeepsASourcesOwnOffset()
        {
            var game = new Game(1);
            game.Play("1");
            ParallelCounterpartSource2D source = Object.FindFirstObjectByType<ParallelCounterpartSource2D>();
            source.Configure("Echo Moved", -5f);
            Object.FindFirstObjectByType<ParallelWorldAutoSetup>().BuildCounterparts();
            game.Play("1");

            WorldInteraction2D[] interactions = Object.FindObjectsByType<WorldInteraction2D>(FindObjectsSortMode.None);
            // Six interactions after the rebuild means the earlier counterparts were replaced
            // rather than duplicated.
            Assert.Equal(6, interactions.Length);
            Vector2 moved = interactions.Single(i => i.name == "Echo Moved").transform.position;
            // The renamed counterpart sits at the source's position plus its own offset of (0,
            // -5).
            Assert.Equal((Vector2)source.transform.position + new Vector2(0f, -5f), moved);
            Assert.Equal(2, Game.State.RequiredCollectibleCount);
        }
    }
}
