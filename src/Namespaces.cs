// Namespaces that files import although they take nothing from them.
namespace K
{
}

namespace Magic.Game.XmlLib
{
}

namespace Magic.Gui.Unity.Text
{
}
