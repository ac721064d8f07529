// Stands in for the shadow settings of the SunBurn lighting and rendering engine
// (SynapseGaming.LightingSystem.Shadows).
namespace SynapseGaming.LightingSystem.Shadows
{
    /// <summary>
    /// Which objects a light's shadows fall from.
    /// </summary>
    public enum ShadowType
    {
        None,
        AllObjects
    }
}
