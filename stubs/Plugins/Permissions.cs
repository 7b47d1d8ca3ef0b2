// Stand-in for Plugin.Permissions (CrossPermissions and its Abstractions), not the real package.
// Statuses live in DeviceBridge.Permissions; a request asks the phone.
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;
using QuaviVik.Stubs;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        Unknown,
        Photos,
        Storage
    }

    /// <summary>
    /// Three statuses only; the real enum also has Disabled and Restricted, which this stub never
    /// gives.
    /// </summary>
    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Granted
    }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);
        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);
        Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission);
        bool OpenAppSettings();
    }
}

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        public static IPermissions Current { get; } = new PermissionsImplementation();

        private class PermissionsImplementation : IPermissions
        {
            public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
            {
                return Task.FromResult(Status(permission));
            }

            public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
            {
                return Task.Run(() =>
                {
                    var results = new Dictionary<Permission, PermissionStatus>();
                    foreach (Permission permission in permissions)
                    {
                        if (Status(permission) != PermissionStatus.Granted)
                        {
                            // The answer, or none, is kept as Granted or Denied, so a permission
                            // once asked never reads Unknown again; the real plugin shows the
                            // system dialog instead.
                            string answer = DeviceBridge.Ask("permission " + permission);
                            DeviceBridge.Permissions[permission.ToString()] = answer?.Trim() == "Granted" ? "Granted" : "Denied";
                        }
                        results[permission] = Status(permission);
                    }
                    return results;
                });
            }

            /// <summary>As on Android: true once the user has denied the permission.</summary>
            public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission)
            {
                return Task.FromResult(Status(permission) == PermissionStatus.Denied);
            }

            public bool OpenAppSettings()
            {
                DeviceBridge.OpenUri?.Invoke("app-settings:");
                return true;
            }

            private static PermissionStatus Status(Permission permission)
            {
                DeviceBridge.Permissions.TryGetValue(permission.ToString(), out string status);
                return status == "Granted" ? PermissionStatus.Granted : status == "Denied" ? PermissionStatus.Denied : PermissionStatus.Unknown;
            }
        }
    }
}
