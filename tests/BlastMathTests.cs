/*
 * Checks BlastMath's pure arithmetic against fixed numbers. The cases cover the falloff bands, the
 * armor multiplier for both signs, and the enemy push scale with its caps and exclusions. They
 * also cover the barrier, shield and health order of the debit and Evaluate's launch vector.
 */
namespace MULTScrapJump.Tests {
	using Xunit;

	public sealed class BlastMathTests {
		[Theory]
		[InlineData(.3f, 1f)]
		[InlineData(.675f, .9f)]
		[InlineData(.925f, .4f)]
		[InlineData(1f, 0f)]
		public void WideFalloffBands(float t, float expected) { Assert.Equal(expected, BlastMath.WideFalloff(t, .8f), 4); }

		[Theory]
		[InlineData(50f, 2f / 3f)]
		[InlineData(-50f, 4f / 3f)]
		public void ArmorMultiplierForBothSigns(float armor, float expected) { Assert.Equal(expected, BlastMath.ArmorMultiplier(armor), 4); }

		[Theory]
		[InlineData(25f, 1f, false, false, false, 1f)]
		[InlineData(400f, 1f, false, false, false, .5f)]
		[InlineData(400f, 1f, true, false, false, .35f)]
		[InlineData(100f, 1f, false, true, false, 0f)]
		[InlineData(600f, 1f, false, false, false, 0f)]
		[InlineData(2500f, 1f, true, false, true, .2f)]
		[InlineData(100f, 3.5f, false, false, false, 0f)]
		[InlineData(0f, 1f, false, false, false, 0f)]
		public void EnemyScaleCapsAndExclusions(float mass, float radius, bool medium, bool boss, bool stoneGolem, float expected) {
			Assert.Equal(expected, BlastMath.EnemyScale(mass, radius, medium, boss, stoneGolem), 4);
		}

		[Fact]
		public void DebitTakesBarrierThenShieldThenHealthAndLeavesHealthWhenLethal() {
			float barrier = 2f, shield = 3f, health = 10f;
			// A cost of 7 empties barrier 2 and shield 3 and takes the last 2 from health. The
			// next cost of 8 equals the remaining health, so Debit reports it as lethal and leaves
			// health at 8.
			Assert.False(BlastMath.Debit(7f, ref barrier, ref shield, ref health));
			Assert.Equal(new[] { 0f, 0f, 8f }, new[] { barrier, shield, health });
			Assert.True(BlastMath.Debit(8f, ref barrier, ref shield, ref health));
			Assert.Equal(8f, health);
		}

		[Fact]
		public void EvaluateRefusesBadInputAndPushesStraightUpAtTheCentre() {
			Assert.False(BlastMath.Evaluate(float.NaN, 0f, 0f, 1f, 5f, 10f, 0f, 30f, .6f).Active);
			Launch launch = BlastMath.Evaluate(0f, 0f, 0f, 1f, 5f, 10f, 0f, 30f, .6f);
			Assert.Equal(new[] { 0f, 30f, 0f, 6f }, new[] { launch.X, launch.Y, launch.Z, launch.Damage });
			Launch enemy = BlastMath.Evaluate(3.5f, 0f, 0f, 1f, 5f, 1f, 0f, 10f, .6f, true);
			Assert.Equal(new[] { 5f, 0f }, new[] { enemy.X, enemy.Damage });
		}
	}
}
