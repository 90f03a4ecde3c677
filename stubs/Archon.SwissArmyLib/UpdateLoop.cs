// Stand-in for Archon.SwissArmyLib.Utils.UpdateLoop (which of Unity's loops runs a coroutine),
// which no registry serves. The game only asks for the Update loop. Called members only.
namespace Archon.SwissArmyLib.Utils
{
    public enum UpdateLoop
    {
        Update
    }
}
