/*
 * Default check that always allows drawing; a subclass may override drawEnable.
 */
namespace SharpZalvabexGfx {
	public class GameViewDrawSuspendChecker {
		public virtual bool drawEnable() { return true; }
	}
}
