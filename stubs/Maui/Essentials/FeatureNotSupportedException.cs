// Stand-in for Microsoft.Maui.Essentials: FeatureNotSupportedException (Microsoft.Maui.ApplicationModel),
// thrown by a device API that this device does not have.
namespace Microsoft.Maui.ApplicationModel;

public partial class FeatureNotSupportedException : NotSupportedException
{
    public FeatureNotSupportedException(string message) : base(message) { }
}
