/*
 * Server-side rocket jumping for MUL-T's scrap launcher. Awake binds config, reaches private game
 * members by reflection, and hooks explosion detonation; the catalog-load callback then resolves
 * body and projectile indexes and sets ready. Detonate computes the owner's launch before the
 * original detonation runs, and stops the blast from hitting its owner and from applying its own
 * force. It pushes enemies from the hit results, restores the explosion, and only then applies the
 * owner's impulse and cost. A failure in capture or launch clears ready, which disables the mod
 * until the catalogs next resolve.
 */
namespace MULTScrapJump {
	using System;
	using System.Collections.Generic;
	using System.Reflection;
	using System.Runtime.CompilerServices;
	using BepInEx;
	using BepInEx.Configuration;
	using RoR2;
	using RoR2.Projectile;
	using UnityEngine;
	using UnityEngine.Networking;

	[BepInPlugin(Guid, "MUL-T Scrap Jump", Version)]
	public sealed class Plugin : BaseUnityPlugin {
		public const string Guid = "com.valnetix.multscrapjump", Version = "0.2.0";
		/// <summary>
		/// Owners and enemies carrying this flag are never launched.
		/// </summary>
		private const CharacterBody.BodyFlags LaunchImmuneFlag = (CharacterBody.BodyFlags)0x10000;
		/// <summary>
		/// Used only in place of AlwaysHitSelf while the original detonation runs.
		/// </summary>
		private const AttackerFiltering RetainedSelfFiltering = (AttackerFiltering)4;
		private sealed class Once { }
		private BodyIndex toolbot = (BodyIndex)(-1);
		private int scrap = -1;
		private BodyIndex stoneGolem = (BodyIndex)(-1);
		private readonly HashSet<BodyIndex> heavyBodies = new HashSet<BodyIndex>();
		private ConfigEntry<float> speed, fraction, enemySpeed;
		private ConfigEntry<bool> diagnostics;
		private bool ready;
		/// <summary>
		/// Weak keys let entries die with their explosion. A repeated DetonateServer on the same
		/// explosion therefore finds an entry and skips the launch and enemy push.
		/// </summary>
		private readonly ConditionalWeakTable<ProjectileExplosion, Once> fired = new ConditionalWeakTable<ProjectileExplosion, Once>();
		private Action<HealthComponent, Run.FixedTimeStamp> setLastHit;
		private FieldInfo dangerStopwatch;
		private Action<CharacterBody> refreshDanger;
		private void Awake() {
			speed = Config.Bind("Launch", "ImpulseSpeed", 36f, new ConfigDescription("Maximum added speed in metres/second per rocket. Host setting; does not scale with damage or crit.", new AcceptableValueRange<float>(5f, 60f)));
			fraction = Config.Bind("Damage", "SelfDamageFraction", .6f, new ConfigDescription("Fraction of non-critical projectile blast damage, before distance falloff and armor. Each rocket pays independently.", new AcceptableValueRange<float>(.1f, .95f)));
			enemySpeed = Config.Bind("Enemies", "ImpulseSpeed", 16f, new ConfigDescription("Maximum added speed for light enemies; mass/hull reduce this and bosses/large bodies receive none.", new AcceptableValueRange<float>(0f, 24f)));
			ConfigEntry<int> revision = Config.Bind("Migration", "BalanceRevision", 0, "Internal default migration marker. Custom launch speeds other than the old default are preserved.");
			// Runs once: only a speed still equal to the old default 22 becomes 36, then the
			// marker is set to 2 and saved.
			if (revision.Value < 2) {
				if (Math.Abs(speed.Value - 22f) < .001f) speed.Value = 36f;
				revision.Value = 2; Config.Save();
			}
			diagnostics = Config.Bind("Diagnostics", "LogJumps", false, "Log each server-side launch and cost for private playtesting.");
			// Any missing member throws before the hooks are added, so the mod stays inert rather
			// than half-installed.
			try {
				MethodInfo timeSetter = typeof(HealthComponent).GetProperty("lastHitTime", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.GetSetMethod(true);
				if (timeSetter == null) throw new MissingMethodException("HealthComponent.lastHitTime setter");
				setLastHit = (Action<HealthComponent, Run.FixedTimeStamp>)Delegate.CreateDelegate(typeof(Action<HealthComponent, Run.FixedTimeStamp>), timeSetter);
				dangerStopwatch = typeof(CharacterBody).GetField("outOfDangerStopwatch", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				MethodInfo refreshInfo = typeof(CharacterBody).GetMethod("UpdateOutOfCombatAndDanger", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (dangerStopwatch == null || refreshInfo == null) throw new MissingMemberException("CharacterBody danger timer API");
				refreshDanger = (Action<CharacterBody>)Delegate.CreateDelegate(typeof(Action<CharacterBody>), refreshInfo);
				On.RoR2.Projectile.ProjectileExplosion.DetonateServer += Detonate;
				RoR2Application.onLoad += ResolveCatalogs;
				Logger.LogInfo($"MUL-T Scrap Jump {Version} loaded; standalone gameplay mod. Native playtest pending.");
			} catch (Exception ex) { Logger.LogError("Scrap Jump disabled: native API mismatch. " + ex); }
		}
		private void OnDestroy() { On.RoR2.Projectile.ProjectileExplosion.DetonateServer -= Detonate; RoR2Application.onLoad -= ResolveCatalogs; }
		private void ResolveCatalogs() {
			// Both indexes must resolve for ready. Heavy bodies that are not found are simply left
			// out.
			toolbot = BodyCatalog.FindBodyIndex("ToolbotBody"); scrap = ProjectileCatalog.FindProjectileIndex("ToolbotGrenadeLauncherProjectile");
			stoneGolem = BodyCatalog.FindBodyIndex("GolemBody");
			foreach (string name in new[] { "BeetleGuardBody", "LemurianBruiserBody", "ParentBody", "GupBody", "ClayBruiserBody" }) {
				BodyIndex index = BodyCatalog.FindBodyIndex(name); if (index != (BodyIndex)(-1)) heavyBodies.Add(index);
			}
			ready = toolbot != (BodyIndex)(-1) && scrap >= 0;
			if (!ready) Logger.LogError("Scrap Jump disabled: native MUL-T/Scrap Launcher catalog entry missing.");
		}
		private static bool Occluded(Vector3 center, Vector3 origin) {
			Vector3 distance = center - origin; float magnitude = distance.magnitude;
			// The ray is cast from the body back toward the origin, stopping 0.08 m short so the
			// surface the rocket hit does not count. Points within 0.08 m are never occluded.
			return magnitude > .08f && Physics.Raycast(center, -distance.normalized, magnitude - .08f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore);
		}
		private void Detonate(On.RoR2.Projectile.ProjectileExplosion.orig_DetonateServer orig, ProjectileExplosion explosion) {
			// The launch is captured from the owner's position before the original detonation
			// runs.
			CharacterBody owner = null; Launch launch = default(Launch); bool shouldApplyLaunch = false;
			try {
				if (NetworkServer.active && ready && explosion) {
					ProjectileController controller = explosion.GetComponent<ProjectileController>();
					if (controller && controller.catalogIndex == scrap && controller.owner) {
						owner = controller.owner.GetComponent<CharacterBody>();
						if (owner && owner.bodyIndex == toolbot && !fired.TryGetValue(explosion, out _)) {
							fired.Add(explosion, new Once()); shouldApplyLaunch = true;
							HealthComponent target = owner.healthComponent;
							ProjectileDamage impact = explosion.GetComponent<ProjectileDamage>();
							if (owner.characterMotor && target && target.alive && impact && !target.IsImmuneToPhysicsForces() && (owner.bodyFlags & LaunchImmuneFlag) == 0) {
								Vector3 offset = owner.corePosition - explosion.transform.position;
								if (!Occluded(owner.corePosition, explosion.transform.position)) launch = BlastMath.Evaluate(offset.x, offset.y, offset.z, owner.radius, explosion.blastRadius, impact.damage * explosion.blastDamageCoefficient, owner.armor, speed.Value, fraction.Value);
							}
						}
					}
				}
			} catch (Exception ex) { ready = false; shouldApplyLaunch = false; launch = default(Launch); Logger.LogError("Scrap Jump disabled during capture: " + ex); }
			AttackerFiltering original = explosion.blastAttackerFiltering;
			// This can hold even when shouldApplyLaunch is false (a repeat detonation), so
			// filtering and force are still adjusted but no enemy push is added.
			bool active = NetworkServer.active && ready && owner && owner.bodyIndex == toolbot;
			Action<BlastAttack> noBlastForce = null; Action<BlastAttack, BlastAttack.Result> hitHandler = null;
			if (active) {
				// The owner is kept out of the blast's own damage because PayBlastCost charges the
				// self-damage separately. Other filtering values are left as they are.
				if (original == AttackerFiltering.AlwaysHitSelf) explosion.blastAttackerFiltering = RetainedSelfFiltering;
				else if (original == AttackerFiltering.Default || original == AttackerFiltering.AlwaysHit) explosion.blastAttackerFiltering = AttackerFiltering.NeverHitSelf;
				// Strips the blast's physics force so only ApplyImpulse moves the owner and
				// enemies.
				noBlastForce = blast => { blast.baseForce = 0f; blast.bonusForce = Vector3.zero; };
				explosion.OnModifyBlastAttack += noBlastForce;
				if (shouldApplyLaunch) {
					hitHandler = (blast, hits) => {
						try { PushEnemies(owner, blast, hits); }
						catch (Exception ex) { Logger.LogError("Scrap Jump enemy recoil failed: " + ex); }
					};
					explosion.OnProjectileExplosion += hitHandler;
				}
			}
			// The finally block restores filtering and unhooks both handlers even if the original
			// throws.
			try { orig(explosion); }
			finally {
				if (explosion) {
					explosion.blastAttackerFiltering = original;
					if (noBlastForce != null) explosion.OnModifyBlastAttack -= noBlastForce;
					if (hitHandler != null) explosion.OnProjectileExplosion -= hitHandler;
				}
			}
			// Skipped when the owner died during the blast or no launch was computed.
			if (!launch.Active || !owner || !owner.healthComponent || !owner.healthComponent.alive) return;
			try {
				// The impulse is applied before the cost, so a lethal cost still follows the push.
				ApplyImpulse(owner.healthComponent, launch, false); PayBlastCost(owner.healthComponent, launch.Damage);
				if (diagnostics.Value) Logger.LogInfo($"Scrap jump owner={owner.netId} impulse=({launch.X:F2},{launch.Y:F2},{launch.Z:F2}) armor={owner.armor:F1} cost={launch.Damage:F2}");
			} catch (Exception ex) { ready = false; Logger.LogError("Scrap Jump disabled during launch: " + ex); }
		}
		private static void ApplyImpulse(HealthComponent hc, Launch launch, bool enemy) {
			PhysForceInfo force = PhysForceInfo.Create();
			force.force = new Vector3(launch.X, launch.Y, launch.Z); force.massIsOne = true;
			force.ignoreGroundStick = true; force.disableAirControlUntilCollision = false;
			// Only enemies honour knockup immunity. The owner's push is added to current velocity
			// without a cap.
			force.resetVelocity = false; force.doNotExceed = false; force.respectKnockupImmune = enemy;
			hc.TakeDamageForce(force);
		}
		private void PushEnemies(CharacterBody owner, BlastAttack blast, BlastAttack.Result result) {
			if (!NetworkServer.active || !owner || !owner.teamComponent || result.hitPoints == null) return;
			// A body with several hurt boxes is pushed once. The owner is added to this set too,
			// which is harmless.
			HashSet<HealthComponent> struck = new HashSet<HealthComponent>();
			foreach (BlastAttack.HitPoint point in result.hitPoints) {
				HealthComponent hc = point.hurtBox ? point.hurtBox.healthComponent : null;
				if (!hc || !hc.alive || !struck.Add(hc) || hc == owner.healthComponent) continue;
				CharacterBody body = hc.body;
				// Skips players, neutral or lower teams, the owner's team, and physics-immune or
				// flagged bodies.
				if (!body || !body.teamComponent || body.isPlayerControlled || body.teamComponent.teamIndex <= TeamIndex.Neutral || body.teamComponent.teamIndex == owner.teamComponent.teamIndex || hc.IsImmuneToPhysicsForces() || (body.bodyFlags & LaunchImmuneFlag) != 0) continue;
				IPhysMotor motor = body.GetComponent<IPhysMotor>(); Rigidbody rb = body.GetComponent<Rigidbody>();
				// With neither a motor nor a rigidbody, mass is 0 and EnemyScale returns 0.
				float mass = motor != null ? motor.mass : rb ? rb.mass : 0f;
				bool boss = body.isChampion || body.isBoss || heavyBodies.Contains(body.bodyIndex) || body.hullClassification == HullClassification.BeetleQueen;
				// Golem-hull bodies get the 0.35 cap. The stone golem is also exempt from the 600
				// mass cutoff.
				float scale = BlastMath.EnemyScale(mass, body.radius, body.hullClassification == HullClassification.Golem || body.bodyIndex == stoneGolem, boss, body.bodyIndex == stoneGolem);
				if (scale <= 0f || Occluded(body.corePosition, blast.position)) continue;
				Vector3 offset = body.corePosition - blast.position;
				// MUL-T remains the tuned paced edge; ordinary enemies are bounded crowd control.
				float maximum = Math.Min(enemySpeed.Value, speed.Value * .45f);
				// Enemy mode uses linear falloff and no damage; rawDamage 1 only passes
				// validation. With the defaults, min(16, 36·0.45 = 16.2) = 16, and at scale 0.5
				// that becomes 8 m/s.
				Launch launch = BlastMath.Evaluate(offset.x, offset.y, offset.z, body.radius, blast.radius, 1f, 0f, maximum * scale, .6f, true);
				if (launch.Active) ApplyImpulse(hc, launch, true);
			}
		}
		private void PayBlastCost(HealthComponent hc, float cost) {
			// Godmode and invincibility buffs waive the cost, but the launch has already happened.
			if (hc.godMode || hc.body.HasBuff(RoR2Content.Buffs.HiddenInvincibility) || hc.body.HasBuff(RoR2Content.Buffs.Immune)) return;
			float barrier = hc.barrier, shield = hc.shield, health = hc.health;
			bool lethal = BlastMath.Debit(cost, ref barrier, ref shield, ref health);
			// Records the cost as a hit and zeroes the out-of-danger timer, so recovery behaves as
			// after real damage.
			setLastHit(hc, Run.FixedTimeStamp.now);
			dangerStopwatch.SetValue(hc.body, 0f); refreshDanger(hc.body);
			hc.Networkbarrier = barrier; hc.Networkshield = shield;
			// A lethal cost kills through Suicide instead of writing health to zero or below.
			if (lethal) hc.Suicide(null, null, DamageType.Generic);
			else hc.Networkhealth = health;
		}
	}
}
