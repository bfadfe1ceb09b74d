/*
 * Labels for timed frame periods, running from sound and update stages through the render passes
 * to UI; Count takes the value 32, which equals the number of members before it.
 */
namespace SharpZalvabexBase
{
	public enum PerformancePeriodType
	{
		Sound,
		FixedUpdate,
		Animate,
		MatrixUpdate,
		PhysicsUpdate,
		PhysicsFit,
		Particle,
		GameLogic,
		MakeCommandX,
		MakeNativeCommand,
		Update,
		GraphicsUpdate,
		MakeCommand,
		DrawCall,
		WaitVSync,
		LoadResource,
		Physics,
		Shadow,
		ZPrepass,
		Base,
		SSS,
		Ssao,
		Unlit,
		Fog,
		CloudShadow,
		Translucent,
		Fxaa,
		FXPrepare,
		Dof,
		Bloom,
		UI,
		Other,
		Count
	}
}
