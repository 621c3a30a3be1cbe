/*
 * Declares async checks and requests for the location-when-in-use and Bluetooth permissions, each
 * returning a PermissionStatus, so every platform can implement them.
 */
namespace CyriLin {
    using System.Threading.Tasks;
    using Xamarin.Essentials;

    public interface ICheckPermission
    {
        Task<PermissionStatus> CheckStatusLocationWhenInUseAsync();

        Task<PermissionStatus> RequestLocationWhenInUseAsync();

        Task<PermissionStatus> CheckStatusBlePermissionAsync();

        Task<PermissionStatus> RequestBlePermissionAsync();
    }
}
