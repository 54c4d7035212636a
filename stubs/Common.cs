// Stand-in for Visual WebGUI: src/ names this namespace in a using directive and uses nothing in it.
namespace Gizmox.WebGUI.Common
{
    internal static class NamespaceHolder { }
}
