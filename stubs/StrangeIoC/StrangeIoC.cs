// Stand-in for the StrangeIoC framework. The code imports its mediation and signal namespaces
// but uses none of their members, so each holds only its main class.
namespace strange.extensions.mediation.impl
{
    public class Mediator
    {
    }
}

namespace strange.extensions.signal.impl
{
    public class Signal
    {
    }
}
