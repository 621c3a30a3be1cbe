/*
 * Starts the app on the phone and supplies the two platform services that the assembly attributes
 * register with Xamarin.Forms' DependencyService: permission checks answered by the phone's user,
 * and alerts shown by the phone.
 */
using System.Threading.Tasks;
using PhoneStandIn;
using Talralor.BleLibrary.Local;
using Xamarin.Essentials;
using Xamarin.Forms;

[assembly: Dependency(typeof(CyriLin.Droid.CheckPermission))]
[assembly: Dependency(typeof(CyriLin.Droid.DialogService))]

namespace CyriLin.Droid
{
    /// <summary>
    /// What the phone's main activity does: it brings up the platform, then creates the app with the
    /// screen size and the BLE central, and shows it.
    /// </summary>
    public static class MainActivity
    {
        public static App Start(ICentral central)
        {
            Phone.Init();
            DisplayInfo display = DeviceDisplay.MainDisplayInfo;
            // Pixels divided by density give device-independent units, truncated toward zero; for
            // example a 1080 x 2340 px display at density 2.75 gives 392 x 850.
            var app = new App((int)(display.Width / display.Density), (int)(display.Height / display.Density), central);
            Phone.Show(app);
            return app;
        }
    }

    /// <summary>The runtime permissions, answered as the phone's user answers them.</summary>
    public class CheckPermission : ICheckPermission
    {
        /// <summary>
        /// Static, so one answer is shared by every instance and by both permissions: after either
        /// request, both checks report its result. Until a request is made, checks report Denied.
        /// </summary>
        private static PermissionStatus status = PermissionStatus.Denied;

        public Task<PermissionStatus> CheckStatusLocationWhenInUseAsync() => Task.FromResult(status);

        public Task<PermissionStatus> RequestLocationWhenInUseAsync() => Request("location");

        public Task<PermissionStatus> CheckStatusBlePermissionAsync() => Task.FromResult(status);

        public Task<PermissionStatus> RequestBlePermissionAsync() => Request("Bluetooth");

        private static Task<PermissionStatus> Request(string permission)
        {
            // Each request asks again and overwrites the shared status, so a later denial replaces
            // an earlier grant.
            status = Phone.GrantsPermission ? PermissionStatus.Granted : PermissionStatus.Denied;
            Phone.Print("permission", permission + " " + status);
            return Task.FromResult(status);
        }
    }

    /// <summary>The platform's own alert dialogs.</summary>
    public class DialogService : IDialogService
    {
        public Task ShowAlertAsync(string title, string message, string cancelButton) => Phone.ShowAlert(title, message, null, cancelButton);

        public Task<bool> ShowAlertAsync(string title, string message, string positiveButton, string negativeButton) => Phone.ShowAlert(title, message, positiveButton, negativeButton);

        public Task ShowBluetoothOffAlertAsync() => Phone.ShowAlert("Bluetooth", "Bluetooth is off", null, "OK");

        public Task ShowBluetoothUnauthorizedAsync() => Phone.ShowAlert("Bluetooth", "Bluetooth permission denied", null, "OK");
    }
}
