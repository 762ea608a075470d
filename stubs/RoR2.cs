// Stand-in for the game's own assembly (RoR2, RoR2.Projectile): catalogs the host fills, bodies, and explosions whose
// blast hits, damages and pushes the hurtboxes in its radius.
namespace RoR2 {
	using System;
	using System.Collections.Generic;
	using UnityEngine;

	public enum BodyIndex { None = -1 }
	public enum TeamIndex { None = -1, Neutral, Player, Monster }
	public enum HullClassification { Human, Golem, BeetleQueen }
	public enum DamageType { Generic }
	public enum AttackerFiltering { Default, AlwaysHit, NeverHitSelf, AlwaysHitSelf }
	public static class BodyCatalog {
		public static readonly List<string> names = new List<string>();
		public static BodyIndex FindBodyIndex(string name) { return (BodyIndex)names.IndexOf(name); }
	}
	public static class ProjectileCatalog {
		public static readonly List<string> names = new List<string>();
		public static int FindProjectileIndex(string name) { return names.IndexOf(name); }
	}
	/// <summary>The host raises onLoad once its catalogs are filled.</summary>
	public static class RoR2Application { public static Action onLoad; }
	public static class Run {
		public struct FixedTimeStamp {
			public float t;
			public static FixedTimeStamp now { get { return new FixedTimeStamp { t = Time.fixedTime }; } }
		}
	}
	public sealed class BuffDef { }
	public static class RoR2Content {
		public static class Buffs { public static readonly BuffDef HiddenInvincibility = new BuffDef(), Immune = new BuffDef(); }
	}
	public struct LayerIndex { public int mask; public static readonly LayerIndex world = new LayerIndex { mask = 1 }; }
	public interface IPhysMotor { float mass { get; } Vector3 velocity { get; set; } }
	public sealed class CharacterMotor : MonoBehaviour, IPhysMotor { public float mass { get; set; } public Vector3 velocity { get; set; } }
	public sealed class TeamComponent : MonoBehaviour { public TeamIndex teamIndex; }
	public sealed class CharacterBody : MonoBehaviour {
		public enum BodyFlags { }
		private const float DangerDelay = 7f;
		private static uint lastNetId;
		public readonly uint netId = ++lastNetId;
		public BodyIndex bodyIndex = BodyIndex.None;
		public BodyFlags bodyFlags;
		public float radius, armor;
		public bool isPlayerControlled, isChampion, isBoss;
		public HullClassification hullClassification;
		public readonly HashSet<BuffDef> buffs = new HashSet<BuffDef>();
		// A body that has not been hit yet is out of danger.
		private float outOfDangerStopwatch = DangerDelay;
		public bool outOfDanger { get; private set; } = true;
		public Vector3 corePosition { get { return transform.position; } }
		public HealthComponent healthComponent { get { return GetComponent<HealthComponent>(); } }
		public CharacterMotor characterMotor { get { return GetComponent<CharacterMotor>(); } }
		public TeamComponent teamComponent { get { return GetComponent<TeamComponent>(); } }
		public bool HasBuff(BuffDef buff) { return buffs.Contains(buff); }
		private void UpdateOutOfCombatAndDanger() { outOfDanger = outOfDangerStopwatch >= DangerDelay; }
	}
	public struct PhysForceInfo {
		public Vector3 force;
		public bool massIsOne, ignoreGroundStick, disableAirControlUntilCollision, resetVelocity, doNotExceed, respectKnockupImmune;
		public static PhysForceInfo Create() { return new PhysForceInfo(); }
	}
	public sealed class HealthComponent : MonoBehaviour {
		public float health, shield, barrier;
		public bool godMode, immuneToPhysicsForces;
		public Run.FixedTimeStamp lastHitTime { get; private set; }
		public CharacterBody body { get { return GetComponent<CharacterBody>(); } }
		public bool alive { get { return health > 0f; } }
		public float Networkhealth { set { health = value; } }
		public float Networkshield { set { shield = value; } }
		public float Networkbarrier { set { barrier = value; } }
		public bool IsImmuneToPhysicsForces() { return immuneToPhysicsForces; }
		/// <summary>
		/// Only force and massIsOne are read here. The game hands the force to the motor, which
		/// honours flags such as resetVelocity and doNotExceed.
		/// </summary>
		public void TakeDamageForce(PhysForceInfo info) {
			IPhysMotor motor = GetComponent<IPhysMotor>(); Rigidbody rb = GetComponent<Rigidbody>();
			float mass = info.massIsOne ? 1f : motor != null ? motor.mass : rb ? rb.mass : 0f;
			if (mass <= 0f) return;
			if (motor != null) motor.velocity += info.force / mass;
			else if (rb) rb.velocity += info.force / mass;
		}
		public void Suicide(GameObject killerOverride, GameObject inflictorOverride, DamageType damageType) { health = 0f; }
	}
	public sealed class HurtBox : MonoBehaviour {
		internal static readonly List<HurtBox> all = new List<HurtBox>();
		public HealthComponent healthComponent;
		private void Awake() { all.Add(this); }
		private void OnDestroy() { all.Remove(this); }
	}
	public sealed class BlastAttack {
		public struct HitPoint { public HurtBox hurtBox; }
		public struct Result { public HitPoint[] hitPoints; }
		public GameObject attacker;
		public TeamIndex teamIndex;
		public Vector3 position, bonusForce;
		public float radius, baseDamage, baseForce;
		public AttackerFiltering attackerFiltering;
		// The attacker is hit under any named filtering but NeverHitSelf; the rest of its team never.
		public Result Fire() {
			bool hitSelf = attackerFiltering != AttackerFiltering.NeverHitSelf && attackerFiltering <= AttackerFiltering.AlwaysHitSelf;
			List<HitPoint> hits = new List<HitPoint>(); HashSet<HealthComponent> struck = new HashSet<HealthComponent>();
			foreach (HurtBox box in HurtBox.all.ToArray()) {
				HealthComponent hc = box.healthComponent; Vector3 offset = box.transform.position - position;
				if (!hc || !hc.alive || offset.magnitude > radius) continue;
				TeamComponent team = hc.GetComponent<TeamComponent>();
				if (attacker && hc.gameObject == attacker ? !hitSelf : team && team.teamIndex == teamIndex) continue;
				hits.Add(new HitPoint { hurtBox = box });
				if (!struck.Add(hc)) continue;
				// Takes baseDamage straight off health, with no falloff, armor, shield or barrier.
				// The game's BlastAttack scales damage with distance and sends it through
				// HealthComponent.TakeDamage.
				hc.Networkhealth = hc.health - baseDamage;
				hc.TakeDamageForce(new PhysForceInfo { force = offset.normalized * baseForce + bonusForce });
			}
			return new Result { hitPoints = hits.ToArray() };
		}
	}
}

namespace RoR2.Projectile {
	using System;
	using UnityEngine;

	public sealed class ProjectileController : MonoBehaviour { public int catalogIndex = -1; public GameObject owner; }
	public sealed class ProjectileDamage : MonoBehaviour { public float damage, force; }
	public sealed class ProjectileExplosion : MonoBehaviour {
		public float blastRadius, blastDamageCoefficient = 1f;
		public Vector3 bonusBlastForce;
		public AttackerFiltering blastAttackerFiltering;
		public Action<BlastAttack> OnModifyBlastAttack;
		public Action<BlastAttack, BlastAttack.Result> OnProjectileExplosion;
		public void DetonateServer() { global::On.RoR2.Projectile.ProjectileExplosion.Invoke(this, Detonate); }
		private static void Detonate(ProjectileExplosion self) {
			GameObject owner = self.GetComponent<ProjectileController>().owner; TeamComponent team = owner ? owner.GetComponent<TeamComponent>() : null;
			ProjectileDamage damage = self.GetComponent<ProjectileDamage>();
			BlastAttack blast = new BlastAttack {
				attacker = owner, teamIndex = team ? team.teamIndex : TeamIndex.None, position = self.transform.position, radius = self.blastRadius,
				baseDamage = damage.damage * self.blastDamageCoefficient, baseForce = damage.force, bonusForce = self.bonusBlastForce, attackerFiltering = self.blastAttackerFiltering
			};
			self.OnModifyBlastAttack?.Invoke(blast);
			BlastAttack.Result result = blast.Fire();
			self.OnProjectileExplosion?.Invoke(blast, result);
		}
	}
}
