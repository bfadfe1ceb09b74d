namespace SharpZalvabexGfx
{
    /// <summary>
    /// A draw target handed to ParticleInstance.draw; the engine draws particles through the
    /// view, so it carries nothing.
    /// </summary>
    public class Render
    {
    }
}
