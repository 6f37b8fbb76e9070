// Stand-in for the CAD host's namespaces that ArithmeticOperators.PointerReadsAndSegments.cs
// imports. The host program is not part of this library and nothing here calls it; these
// declarations only let the imports resolve.
namespace Autodesk.AutoCAD.DatabaseServices
{
}

namespace Autodesk.AutoCAD.Runtime
{
}

namespace Autodesk.AutoCAD.Geometry
{
}

namespace Autodesk.AutoCAD.ApplicationServices
{
    internal class Application
    {
    }
}

namespace Autodesk.AutoCAD.EditorInput
{
}
