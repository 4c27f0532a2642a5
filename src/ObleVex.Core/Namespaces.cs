// Namespaces that files of the core import while no type of theirs is used yet.
// Declaring them keeps those using directives valid.

namespace ObleVex.Core.Interfaces { }
namespace ObleVex.Core.Resources.Constants { }
