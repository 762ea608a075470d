// The host's part of a run: loads the plug-in, places MUL-T and two enemies and detonates one scrap explosion at the
// offset from MUL-T given as "x y z".
namespace MULTScrapJump.Example {
	using System;
	using System.Globalization;
	using RoR2;
	using RoR2.Projectile;
	using UnityEngine;
	using UnityEngine.Networking;

	public static class Program {
		public const string Scrap = "ToolbotGrenadeLauncherProjectile";
		public static void Main(string[] args) {
			// Exactly three arguments are parsed with the invariant culture, so "0 -0.5 0" reads
			// the same under any locale and a malformed number throws. Any other count uses a
			// point half a unit straight below MUL-T.
			float[] at = args.Length == 3 ? Array.ConvertAll(args, a => float.Parse(a, CultureInfo.InvariantCulture)) : new[] { 0f, -.5f, 0f };
			// Runs before any Body call. Body looks up its catalog index, and an empty catalog
			// would give BodyIndex.None (-1).
			Start();
			CharacterBody mult = Body("ToolbotBody", Vector3.zero, TeamIndex.Player, 300f);
			// Barrier 5, shield 20 and health 250 are set after Body, because Body sets health to
			// 100.
			HealthComponent hc = mult.healthComponent; hc.barrier = 5f; hc.shield = 20f; hc.health = 250f; mult.armor = 20f;
			// Both enemies stand 4 units from MUL-T on x, inside the 8-unit blast radius that
			// Explosion sets.
			CharacterBody[] enemies = { Body("LemurianBody", new Vector3(4f, 0f, 0f), TeamIndex.Monster, 80f), Body("BeetleGuardBody", new Vector3(-4f, 0f, 0f), TeamIndex.Monster, 500f) };
			Explosion(mult, new Vector3(at[0], at[1], at[2]), Scrap).DetonateServer();
			Console.WriteLine($"MUL-T: velocity {mult.characterMotor.velocity} barrier {hc.barrier:F2} shield {hc.shield:F2} health {hc.health:F2}");
			foreach (CharacterBody enemy in enemies) Console.WriteLine($"{BodyCatalog.names[(int)enemy.bodyIndex]}: velocity {enemy.characterMotor.velocity} health {enemy.healthComponent.health:F2}");
		}
		/// <summary>Fills the catalogs but the names missing, loads the plug-in as the loader does and raises onLoad.</summary>
		public static Plugin Start(params string[] missing) {
			NetworkServer.active = true;
			// A name's index is its position in the list, so removing one in the next step shifts
			// the index of every later name.
			BodyCatalog.names.AddRange(new[] { "ToolbotBody", "GolemBody", "BeetleGuardBody", "LemurianBody" }); ProjectileCatalog.names.AddRange(new[] { Scrap, "CommandoGrenadeProjectile" });
			foreach (string name in missing) { BodyCatalog.names.Remove(name); ProjectileCatalog.names.Remove(name); }
			Plugin plugin = new GameObject().AddComponent<Plugin>();
			// Invoked without a null check, so it throws if the plug-in added nothing to onLoad.
			RoR2Application.onLoad();
			return plugin;
		}
		public static CharacterBody Body(string name, Vector3 position, TeamIndex team, float mass) {
			GameObject go = new GameObject(); go.transform.position = position;
			CharacterBody body = go.AddComponent<CharacterBody>(); body.bodyIndex = BodyCatalog.FindBodyIndex(name); body.radius = 1f;
			go.AddComponent<TeamComponent>().teamIndex = team; go.AddComponent<CharacterMotor>().mass = mass;
			HealthComponent hc = go.AddComponent<HealthComponent>(); hc.health = 100f;
			// Added last, so its Awake registers it in HurtBox.all while it already points at the
			// health component a blast will damage.
			go.AddComponent<HurtBox>().healthComponent = hc;
			return body;
		}
		public static ProjectileExplosion Explosion(CharacterBody owner, Vector3 position, string projectile) {
			GameObject go = new GameObject(); go.transform.position = position;
			ProjectileController controller = go.AddComponent<ProjectileController>(); controller.catalogIndex = ProjectileCatalog.FindProjectileIndex(projectile); controller.owner = owner.gameObject;
			ProjectileDamage damage = go.AddComponent<ProjectileDamage>(); damage.damage = 30f; damage.force = 600f;
			ProjectileExplosion explosion = go.AddComponent<ProjectileExplosion>(); explosion.blastRadius = 8f; explosion.bonusBlastForce = new Vector3(0f, 300f, 0f);
			return explosion;
		}
	}
}
