// Stand-in for namespaces src/ only imports (UnityEngine.U2D, UnityEngine.Experimental.PlayerLoop, Unity.Mathematics): one empty type each.
namespace UnityEngine.U2D
{
    public class U2DPlaceholder { }
}

namespace UnityEngine.Experimental.PlayerLoop
{
    public class PlayerLoopPlaceholder { }
}

namespace Unity.Mathematics
{
    public class MathematicsPlaceholder { }
}
