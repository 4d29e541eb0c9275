// Build scaffolding while views are being written: PzcxViewModel imports this namespace, whose
// view classes are all in the Compile Remove list of the csproj. Delete this file (and its
// Compile item) once a view of Views/Pzjc compiles.
namespace CALRIDEX.PRIVELIX.Desktop.Views.Pzjc
{
}
