/*
 * Checks RecyclePool and the restart's effect on MessageCenter. Get hands out instances in a fixed
 * ring and resets an instance's animation when it comes round again. Init replaces the ring with
 * new instances. Pooled BloodSplash frames only fall in columns 0 to 3. A restart removes event
 * handlers added for the scene before it.
 */
using System.Linq;
using Raycast.Win32;
using Raycast.Win32.Entities;
using Xunit;
using static Raycast.Tests.TestGame;

namespace Raycast.Tests
{
    public class PoolTests
    {
        [Fact]
        public void ThePoolIsARingThatRecyclesWhatItHandsOutAndInitMakesNewOnes()
        {
            Run(() =>
            {
                var scene = Restart();
                // A ring of three, so the fourth Get returns the first instance again.
                RecyclePool<Smoke>.Init(3);
                var smokes = Enumerable.Range(0, 3).Select(x => RecyclePool<Smoke>.Get()).ToArray();
                Assert.Equal(3, smokes.Distinct().Count());

                scene.AddEntity(smokes[0]);
                Hold(3);
                // Three frames in the scene move the smoke's animation off column 0.
                Assert.NotEqual(0, smokes[0].Frame.X);

                Assert.Same(smokes[0], RecyclePool<Smoke>.Get());
                // Coming round the ring resets the instance's frame to 0.
                Assert.Equal(0, smokes[0].Frame.X);

                // A second Init fills the ring with new objects, so none of the first three comes
                // back.
                RecyclePool<Smoke>.Init(3);
                Assert.DoesNotContain(RecyclePool<Smoke>.Get(), smokes);
            });
        }

        [Fact]
        public void RecycledBloodSplashesOnlyGetFramesInsideTheirSheet()
        {
            Run(() =>
            {
                Restart();
                // Two hundred Gets are enough for all four columns to appear, and for any column
                // outside the sheet to show up if one were chosen.
                var frames = Enumerable.Range(0, 200).Select(x => RecyclePool<BloodSplash>.Get().Frame.X).Distinct().OrderBy(x => x);

                Assert.Equal(new[] { 0, 1, 2, 3 }, frames);
            });
        }

        [Fact]
        public void ARestartDropsEveryHandlerOfTheScenesBefore()
        {
            Run(() =>
            {
                var old = Restart();
                bool heard = false;
                // This handler is added after the first restart, so the second restart has to
                // remove it.
                MessageCenter.PlayerHurt += (sender, damage) => heard = true;

                var fresh = Restart();
                MessageCenter.TriggerEnemyDead();
                MessageCenter.TriggerPlayerHurt(null, 5);

                Assert.False(heard);
                // Only the fresh scene counts the kill, so the old scene no longer listens.
                Assert.Equal(0, old.KillCount);
                Assert.Equal(1, fresh.KillCount);
            });
        }
    }
}
