// Stand-in for SRDebugger's panel parts (tabs and option controls). The code keeps lists of
// their prefabs only; the panel is never built here.
using UnityEngine;

namespace SRDebugger.UI.Other
{
    public class SRTab : MonoBehaviour
    {
    }
}

namespace SRDebugger.UI.Controls
{
    public class DataBoundControl : MonoBehaviour
    {
    }
}

namespace SRDebugger.UI.Controls.Data
{
    public class ActionControl : MonoBehaviour
    {
    }
}

namespace SRDebugger.UI.Tabs
{
    /// <summary>The panel's options tab; imported by the code, no member of it is used.</summary>
    public class OptionsTabController : MonoBehaviour
    {
    }
}
