// The project's namespaces that MCP.cs and the session files name only in a using. Each holds one
// empty type so that the using resolves.

namespace Assets.Scripts { internal static class Namespace { } }
namespace Assets.Scripts.Server { internal static class Namespace { } }
namespace Assets.Scripts.Courses { internal static class Namespace { } }
namespace Assets.Scripts.Tutorial { internal static class Namespace { } }
namespace Assets.Scripts.Insight.SelfAssessments { internal static class Namespace { } }
namespace Scripts { internal static class Namespace { } }
namespace ExercisePlayer { internal static class Namespace { } }
namespace Globals { internal static class Namespace { } }

namespace Assets.Scripts.Insight
{
    /// <summary>
    /// Named in MCP.cs with using static; it holds nothing that code calls.
    /// </summary>
    public static class DebugInformation { }
}
