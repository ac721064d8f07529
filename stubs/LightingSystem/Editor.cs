// Stands in for the in-game scene editor of the SunBurn lighting and rendering engine
// (SynapseGaming.LightingSystem.Editor): the editor type Winner declares a field of, and the
// interface that marks an object as changed by code.
namespace SynapseGaming.LightingSystem.Editor
{
    /// <summary>
    /// An object the editor can change; AffectedInCode says the game also changes it.
    /// </summary>
    public interface IEditorObject
    {
        bool AffectedInCode { get; set; }
    }

    /// <summary>
    /// The in-game editor. The game only declares a field of this type.
    /// </summary>
    public class LightingSystemEditor
    {
    }
}
