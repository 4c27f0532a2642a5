// Namespaces that files of the core and of the app import while no type of theirs is used yet.
// Declaring them keeps those using directives valid.

namespace ObleVex.Core.Interfaces { }
namespace ObleVex.Core.Resources.Constants { }
namespace ObleVex.Core.Helpers.Interfaces { }
namespace ObleVex.Core.Helpers.Security { }
namespace ObleVex.Core.Uploads { }
namespace ObleVex.Core.Entities { }
