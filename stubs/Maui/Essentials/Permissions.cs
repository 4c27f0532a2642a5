// Stand-in for Microsoft.Maui.Essentials: Permissions and PermissionStatus (Microsoft.Maui.ApplicationModel).
// A Windows desktop app holds these permissions without asking the user, so each one answers Granted.
namespace Microsoft.Maui.ApplicationModel;

public enum PermissionStatus
{
    Unknown,
    Denied,
    Disabled,
    Granted,
    Restricted,
    Limited
}

public static partial class Permissions
{
    public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() =>
        new TPermission().CheckStatusAsync();

    public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() =>
        new TPermission().RequestAsync();

    public abstract partial class BasePermission
    {
        public virtual Task<PermissionStatus> CheckStatusAsync() => Task.FromResult(PermissionStatus.Granted);

        public virtual Task<PermissionStatus> RequestAsync() => CheckStatusAsync();
    }

    public partial class Microphone : BasePermission { }

    public partial class Camera : BasePermission { }

    public partial class StorageWrite : BasePermission { }
}
