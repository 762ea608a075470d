// Stand-in for the game's generated hook assembly (On.*): the DetonateServer hook of ProjectileExplosion.
namespace On.RoR2.Projectile {
	using System.Collections.Generic;

	public static class ProjectileExplosion {
		public delegate void orig_DetonateServer(global::RoR2.Projectile.ProjectileExplosion self);
		public delegate void hook_DetonateServer(orig_DetonateServer orig, global::RoR2.Projectile.ProjectileExplosion self);
		private static readonly List<hook_DetonateServer> hooks = new List<hook_DetonateServer>();
		public static event hook_DetonateServer DetonateServer { add { hooks.Add(value); } remove { hooks.Remove(value); } }
		/// <summary>Each hook gets the next one as orig; the last gets the original method.</summary>
		internal static void Invoke(global::RoR2.Projectile.ProjectileExplosion self, orig_DetonateServer original, int index = 0) {
			if (index == hooks.Count) original(self);
			else hooks[index](next => Invoke(next, original, index + 1), self);
		}
	}
}
