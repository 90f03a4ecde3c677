// Stand-in for the Archon.SwissArmyLib namespaces that the game names in a using but takes
// nothing from (Automata, Events, Async), which no registry serves. A namespace exists in C# only
// while a type is declared in it, so each holds an empty internal marker. The root namespace
// Archon.SwissArmyLib needs none: its nested namespaces declare it.
namespace Archon.SwissArmyLib.Automata
{
    internal static class NamespaceMarker { }
}

namespace Archon.SwissArmyLib.Events
{
    internal static class NamespaceMarker { }
}

namespace Archon.SwissArmyLib.Async
{
    internal static class NamespaceMarker { }
}
