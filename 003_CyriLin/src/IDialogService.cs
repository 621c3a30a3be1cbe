/*
 * Abstracts the alert dialogs: a one-button alert, a two-button alert whose Task yields a bool,
 * and two alerts for Bluetooth state.
 */
namespace CyriLin {
    using System.Threading.Tasks;

    public interface IDialogService
    {
        Task ShowAlertAsync(string title, string message, string cancelButton);

        Task<bool> ShowAlertAsync(string title, string message, string positiveButton, string negativeButton);

        Task ShowBluetoothOffAlertAsync();

        Task ShowBluetoothUnauthorizedAsync();
    }
}
