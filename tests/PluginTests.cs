// The stand-ins keep static state (catalogs, hooks, world, settings folder), so no test runs beside another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace MULTScrapJump.Tests {
	using System;
	using System.Collections.Generic;
	using System.IO;
	using MULTScrapJump.Example;
	using RoR2;
	using RoR2.Projectile;
	using UnityEngine;
	using Xunit;
	using Object = UnityEngine.Object;

	public sealed class PluginTests : IDisposable {
		/// <summary>
		/// Captured once so that Dispose can restore the real console after each test redirects
		/// output into log.
		/// </summary>
		private static readonly TextWriter console = Console.Out;
		private static readonly string settings = Path.Combine("BepInEx", "config", Plugin.Guid + ".cfg");
		private readonly StringWriter log = new StringWriter();
		private readonly List<GameObject> made = new List<GameObject>();
		public PluginTests() {
			// Each test starts with no settings file, empty catalogs and world, no onLoad
			// subscriber and a fixed time of 0. All of these are static and would otherwise leak
			// from the previous test.
			if (Directory.Exists("BepInEx")) Directory.Delete("BepInEx", true);
			BodyCatalog.names.Clear(); ProjectileCatalog.names.Clear(); Physics.spheres.Clear(); RoR2Application.onLoad = null; Time.fixedTime = 0f;
			Console.SetOut(log);
		}
		/// <summary>
		/// Destroying the objects sends OnDestroy to their hurtboxes, which takes them out of
		/// HurtBox.all so later blasts cannot reach them. It also sends OnDestroy to the plug-in's
		/// component.
		/// </summary>
		public void Dispose() { Console.SetOut(console); foreach (GameObject go in made) Object.Destroy(go); }
		private static void Settings(string text) { Directory.CreateDirectory(Path.GetDirectoryName(settings)); File.WriteAllText(settings, text); }
		private Plugin Start(params string[] missing) { Plugin plugin = Program.Start(missing); made.Add(plugin.gameObject); return plugin; }
		private CharacterBody Body(string name, float x, TeamIndex team = TeamIndex.Monster, float y = 0f, float z = 0f) {
			CharacterBody body = Program.Body(name, new Vector3(x, y, z), team, 100f); made.Add(body.gameObject); return body;
		}
		private CharacterBody Mult(float x = 0f) { return Body("ToolbotBody", x, TeamIndex.Player); }
		/// <summary>
		/// The explosion sits 0.5 below the owner's core, so the offset to the owner points
		/// straight up and any push is along y only.
		/// </summary>
		private static ProjectileExplosion Under(CharacterBody owner, string projectile = Program.Scrap) { return Program.Explosion(owner, owner.corePosition - new Vector3(0f, .5f, 0f), projectile); }
		private static void Moves(CharacterBody body, float x, float y, float z) { Assert.Equal(new Vector3(x, y, z).ToString(), body.characterMotor.velocity.ToString()); }
		// The native blast: 30 damage, force 600 along the offset and 300 upward on mass 100.
		private static void HitNatively(CharacterBody body) { Assert.Equal(70f, body.healthComponent.health); Moves(body, 0f, 9f, 0f); }

		[Fact]
		public void LoadingBindsDefaultSettingsToItsFile() {
			Start();
			string text = File.ReadAllText(settings);
			// ImpulseSpeed is checked with two values, 36 and 16, so two separate entries share
			// that key.
			foreach (string line in new[] { "ImpulseSpeed = 36", "SelfDamageFraction = 0.6", "ImpulseSpeed = 16", "BalanceRevision = 2", "LogJumps = False" }) Assert.Contains(line, text);
			Assert.Contains("loaded", log.ToString());
		}

		[Theory]
		[InlineData("ImpulseSpeed = 22", 36f)]
		[InlineData("ImpulseSpeed = 30", 30f)]
		[InlineData("ImpulseSpeed = 22\n[Migration]\nBalanceRevision = 2", 22f)]
		public void MigrationMovesOnlyTheOldDefaultOnce(string file, float speed) {
			// An old value of 22 with no migration record becomes 36. Any other value stays, and a
			// file already at BalanceRevision 2 keeps 22. Every case ends with revision 2 written
			// back.
			Settings("[Launch]\n" + file);
			Start();
			CharacterBody mult = Mult(); Under(mult).DetonateServer();
			Moves(mult, 0f, speed, 0f);
			Assert.Contains("BalanceRevision = 2", File.ReadAllText(settings));
		}

		[Theory]
		[InlineData("ToolbotBody")]
		[InlineData(Program.Scrap)]
		public void MissingCatalogEntryLeavesTheNativeBlast(string missing) {
			// Removing the name makes the lookup miss, so the plug-in logs the miss and the
			// explosion stays native.
			Start(missing);
			CharacterBody mult = Mult(); Under(mult).DetonateServer();
			Assert.Contains("catalog entry missing", log.ToString());
			HitNatively(mult);
		}

		[Fact]
		public void ScrapJumpLaunchesOncePerExplosionAndOnlyItsOwnUnblocked() {
			Start();
			CharacterBody mult = Mult(); ProjectileExplosion explosion = Under(mult);
			// Detonating the same explosion twice moves MUL-T up 36 only once. Health 82 shows a
			// single cost of 18 and no native damage to the owner.
			explosion.DetonateServer(); explosion.DetonateServer();
			Moves(mult, 0f, 36f, 0f); Assert.Equal(82f, mult.healthComponent.health);
			CharacterBody otherProjectile = Mult(100f); Under(otherProjectile, "CommandoGrenadeProjectile").DetonateServer();
			HitNatively(otherProjectile);
			// This scrap explosion belongs to an enemy, so the MUL-T beside it takes only the
			// native hit.
			CharacterBody otherOwner = Mult(200f); Program.Explosion(Body("LemurianBody", 300f), new Vector3(200f, -.5f, 0f), Program.Scrap).DetonateServer();
			HitNatively(otherOwner);
			// The sphere spans y -0.35 to -0.15, between the blast at -0.5 and the body at 0, so
			// the ray is blocked. The body gets no launch, no cost and no native hit.
			CharacterBody walled = Mult(400f); Physics.spheres.Add((new Vector3(400f, -.25f, 0f), .1f));
			Under(walled).DetonateServer();
			Moves(walled, 0f, 0f, 0f); Assert.Equal(100f, walled.healthComponent.health);
		}

		[Fact]
		public void SelfCostTakesBarrierShieldHealthCountsAsAHitAndSparesTheProtected() {
			Start(); Time.fixedTime = 3f;
			CharacterBody mult = Mult(); HealthComponent hc = mult.healthComponent; hc.barrier = 5f; hc.shield = 5f;
			Under(mult).DetonateServer();
			// The cost of 18 takes barrier 5, shield 5 and 8 of health, leaving 92.
			Assert.Equal(new[] { 0f, 0f, 92f }, new[] { hc.barrier, hc.shield, hc.health });
			Assert.Equal(3f, hc.lastHitTime.t); Assert.False(mult.outOfDanger);
			// A cost equal to the remaining 18 health kills the body.
			CharacterBody dying = Mult(100f); dying.healthComponent.health = 18f;
			Under(dying).DetonateServer();
			Assert.False(dying.healthComponent.alive);
			CharacterBody god = Mult(200f), hidden = Mult(300f), immune = Mult(400f);
			god.healthComponent.godMode = true; hidden.buffs.Add(RoR2Content.Buffs.HiddenInvincibility); immune.buffs.Add(RoR2Content.Buffs.Immune);
			// God mode and either buff still launch the body at 36 but skip the cost, so health
			// stays 100 and the body stays out of danger.
			foreach (CharacterBody body in new[] { god, hidden, immune }) {
				Under(body).DetonateServer();
				Moves(body, 0f, 36f, 0f); Assert.Equal(100f, body.healthComponent.health); Assert.True(body.outOfDanger);
			}
		}

		[Theory]
		[InlineData(AttackerFiltering.Default, AttackerFiltering.NeverHitSelf)]
		[InlineData(AttackerFiltering.AlwaysHitSelf, (AttackerFiltering)4)]
		public void NativeBlastSparesTheOwnerAndPushesNobodyThenIsRestored(AttackerFiltering filtering, AttackerFiltering during) {
			Start();
			CharacterBody mult = Mult(), guard = Body("BeetleGuardBody", 3f);
			ProjectileExplosion explosion = Under(mult); explosion.blastAttackerFiltering = filtering;
			BlastAttack fired = null; Action<BlastAttack, BlastAttack.Result> handler = (blast, result) => fired = blast;
			explosion.OnProjectileExplosion = handler;
			explosion.DetonateServer();
			Assert.Equal(during, fired.attackerFiltering); Assert.Equal(0f, fired.baseForce); Assert.Equal(Vector3.zero, fired.bonusForce);
			// The owner pays only the cost of 18, and the guard takes the 30 damage without being
			// pushed, because both forces were zeroed.
			Assert.Equal(82f, mult.healthComponent.health); Assert.Equal(70f, guard.healthComponent.health); Moves(guard, 0f, 0f, 0f);
			Assert.Equal(filtering, explosion.blastAttackerFiltering); Assert.Same(handler, explosion.OnProjectileExplosion); Assert.Null(explosion.OnModifyBlastAttack);
		}

		[Fact]
		public void EnemyPushMovesOnlyLightEnemiesInTheOpenOnce() {
			Start();
			// light carries a second hurtbox to show it is pushed only once. walled sits behind
			// the sphere at y 1.5, and neutral belongs to the Neutral team.
			CharacterBody light = Body("LemurianBody", 3f), boss = Body("LemurianBody", -3f), heavy = Body("BeetleGuardBody", 0f, TeamIndex.Monster, 0f, 3f);
			CharacterBody neutral = Body("LemurianBody", 0f, TeamIndex.Neutral, 0f, -3f), walled = Body("LemurianBody", 0f, TeamIndex.Monster, 3f);
			light.gameObject.AddComponent<HurtBox>().healthComponent = light.healthComponent; boss.isBoss = true;
			Physics.spheres.Add((new Vector3(0f, 1.5f, 0f), .5f));
			Program.Explosion(Mult(100f), Vector3.zero, Program.Scrap).DetonateServer();
			// 16 m/s at most for enemies, times 1 - (3 - 1) / 8 for distance from the body's surface in blast radii.
			Moves(light, 12f, 0f, 0f);
			foreach (CharacterBody body in new[] { boss, heavy, neutral, walled }) Moves(body, 0f, 0f, 0f);
		}

		[Fact]
		public void DiagnosticsLogEachLaunchWithItsCost() {
			Settings("[Diagnostics]\nLogJumps = true");
			Start();
			Under(Mult()).DetonateServer();
			Assert.Contains("impulse=(0.00,36.00,0.00) armor=0.0 cost=18.00", log.ToString());
		}

		[Fact]
		public void UnloadTakesTheHookOut() {
			// Destroying the plug-in's object removes its handler from onLoad and takes out the
			// blast hook, so the next blast is native.
			Object.Destroy(Start());
			CharacterBody mult = Mult(); Under(mult).DetonateServer();
			HitNatively(mult); Assert.Null(RoR2Application.onLoad);
		}
	}
}
