/*
 * Pure, stateless math for rocket jumps. Evaluate turns the offset from a blast centre to a body
 * into a launch velocity and a self-damage cost. WideFalloff supplies the owner's distance curve,
 * and ArmorMultiplier scales the cost. EnemyScale shrinks enemy launches by mass, and Debit
 * charges a cost against barrier, shield and then health.
 */
using System;

namespace MULTScrapJump {
	public struct Launch { public float X, Y, Z, Damage, Strength; public bool Active { get { return Strength > 0f; } } }
	public static class BlastMath {
		public static bool Finite(float x) { return !float.IsNaN(x) && !float.IsInfinity(x); }
		public static float ArmorMultiplier(float armor) {
			// Positive armor divides: 100 armor gives 100/200 = 0.5. Negative armor amplifies:
			// -100 gives 2 - 100/200 = 1.5.
			return armor >= 0f ? 100f / (100f + armor) : 2f - 100f / (100f - armor);
		}
		public static Launch Evaluate(float x, float y, float z, float bodyRadius, float radius, float rawDamage, float armor, float speed, float damageFraction, bool enemy = false) {
			if (!Finite(x) || !Finite(y) || !Finite(z) || !Finite(bodyRadius) || !Finite(radius) || !Finite(rawDamage) || !Finite(armor) || !Finite(speed) || !Finite(damageFraction) || radius <= 0f || rawDamage <= 0f || speed <= 0f) return default(Launch);
			double raw = Math.Sqrt((double)x * x + (double)y * y + (double)z * z);
			// Distance from the body's surface as a fraction of blast radius. For example, 6 m
			// away with body radius 1 and blast radius 10 gives 0.5.
			float proximity = Math.Max(0f, (float)raw - Math.Max(0f, bodyRadius)) / radius;
			float strength = enemy ? Math.Max(0f, 1f - proximity) : WideFalloff(proximity, 0.8f);
			if (strength <= 0f) return default(Launch);
			// A zero-length offset has no direction, so the launch goes straight up at full scale.
			if (raw < .001) { x = 0f; y = 1f; z = 0f; raw = 1.0; }
			float scale = (float)(speed * strength / raw);
			return new Launch {
				X = x * scale,
				Y = y * scale,
				Z = z * scale,
				Strength = strength,
				Damage = enemy ? 0f : rawDamage * Math.Min(.95f, Math.Max(.1f, damageFraction)) * WideFalloff(proximity, .9f) * ArmorMultiplier(armor)
			};
		}
		public static float WideFalloff(float t, float shoulder) {
			if (!Finite(t) || t >= 1f) return 0f;
			if (t <= .5f) return 1f;
			// Full strength up to 0.5, then linear down to the shoulder at 0.85. With t = 0.675
			// and shoulder 0.8, the result is 1 - 0.2·0.5 = 0.9.
			if (t <= .85f) return 1f - (1f - shoulder) * (t - .5f) / .35f;
			float edge = (t - .85f) / .15f;
			// Smoothstep from the shoulder down to zero at t = 1.
			return shoulder * (1f - edge * edge * (3f - 2f * edge));
		}
		public static float EnemyScale(float mass, float radius, bool medium, bool boss, bool stoneGolem = false) {
			if (boss || !Finite(mass) || !Finite(radius) || mass <= 0f || (mass >= 600f && !stoneGolem) || radius >= 3.5f) return 0f;
			// Mass 400 gives sqrt(0.25) = 0.5. Masses up to 100 are clamped to 1.
			float light = (float)Math.Min(1.0, Math.Sqrt(100f / mass));
			if (!medium) return light;
			return Math.Min(.35f, light);
		}
		public static bool Debit(float cost, ref float barrier, ref float shield, ref float health) {
			if (!Finite(cost) || cost <= 0f) return false;
			float paid = Math.Min(Math.Max(0f, barrier), cost); barrier -= paid; cost -= paid;
			paid = Math.Min(Math.Max(0f, shield), cost); shield -= paid; cost -= paid;
			// When the remaining cost reaches health, it returns true and health is left untouched
			// for the caller to kill.
			if (cost >= health) return true;
			health -= cost;
			return false;
		}
	}
}
