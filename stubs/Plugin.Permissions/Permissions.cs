// Stand-in for the Plugin.Permissions library: the person holding the phone has granted every
// permission, so checks and requests answer Granted.
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum PermissionStatus
    {
        Granted
    }
}

namespace Plugin.Permissions
{
    public abstract class BasePermission
    {
    }

    public class CameraPermission : BasePermission
    {
    }

    public class PhotosPermission : BasePermission
    {
    }

    public class MediaLibraryPermission : BasePermission
    {
    }

    public class StoragePermission : BasePermission
    {
    }

    public class PermissionsImplementation
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        public Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new()
            => Task.FromResult(PermissionStatus.Granted);

        public Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new()
            => Task.FromResult(PermissionStatus.Granted);

        // The activity forwards the platform's answer (an array of Android grant results); with
        // every permission granted there is nothing pending to settle. Generic so this assembly
        // needs no Android types.
        public void OnRequestPermissionsResult<TGrant>(int requestCode, string[] permissions, TGrant[] grantResults)
        {
        }
    }

    public static class CrossPermissions
    {
        public static PermissionsImplementation Current => PermissionsImplementation.Current;
    }
}
