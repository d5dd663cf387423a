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

namespace Magic.Diagnostics
{
}

namespace Magic.Framework
{
}

namespace Magic.Game.Common.Avatar
{
}

namespace Magic.Game.Common.Framework
{
}

namespace Magic.Game.Common.Ladder
{
}

namespace Magic.Game.Common.Language
{
}

namespace Magic.Game.Common.NewsFeed
{
}

namespace Magic.Gui.Framework
{
}

namespace Magic.Gui.Layouts
{
}

namespace Magic.Xml.Collections
{
}
