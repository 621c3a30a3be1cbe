/*
 * Sets up the application at launch and reacts to its lifecycle events. The constructor opens the
 * file system and debug log, picks the debug level from the customer name, stores the screen size
 * and the shared Bluetooth central, creates the discovery, OTA and background-loop helpers, and
 * then opens either a log upload page or an autoconnection page. A BLE or location permission
 * check runs alongside it and records the result in global_data. OnSleep and OnResume send sleep
 * and resume commands through ui_BLE_queue, and OnSleep also marks a connected peripheral
 * inactive.
 */
using System;
using System.Diagnostics;

using Xamarin.Forms;
using Xamarin.Essentials;

using Talralor.BleLibrary.Local;
using Talralor.DotNETLibrary.Log;

using Talralor.BleLibrary.Extension;

using CyriLin.peripheral;
using CyriLin.common_code;
using CyriLin.BLE_code;
using CyriLin.BLE_device;
using CyriLin.debug;
using CyriLin.my_code;


namespace CyriLin
{
    public partial class App : Application
    {


        /// <summary>
        /// Logger named "Application"; the constructor sets its level to Debug.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger("Application");


        internal static readonly Object PeripheralManager = new Object();
       
        // Schermo Lui si presenta con queste dimensioni
        public static int ScreenWidth;
        public static int ScreenHeight;

        /// <summary>
        /// Shown by the Bluetooth state handler each time the adapter reports Off.
        /// </summary>
        internal const String EnableBluetoothMessage = "Please enable the Bluetooth hardware on your device to use this example app";

        /// <summary>
        /// Assigned by the constructor; BluetoothEnabled and the state-change handler read it.
        /// </summary>
        public static ICentral central;

        /// <summary>
        /// Null after construction; OnSleep skips the peripheral step while it stays null.
        /// </summary>
        public static Galmetro_Peripheral peripheral;
        public static node_discovery discovery;

        // ---------- utility sacarciamento OTA
        public static OTA_utility ota_utility;

        /// <summary>
        /// Holds the message of an exception thrown while OnResume sends the resume command.
        /// </summary>
        public static string ExceptionMessage = null;

        // interfaccia al file system
        public static my_filesystem my_files;


        public static application_bgloop app_bgloop;

        // stringhe identificazione metodi
        private my_debug.page_tag page_tag;
        private static string msg_App = "costruttore APP";
        private static string msg_OnStart = "OnStart";
        private static string msg_app_on_sleep = "OnSleep";
        private static string msg_app_on_resume = "OnResume";

        private const string msg_get_BLE_permission = "get_BLE_permission";

        /// <summary>
        /// Millisecond readings of global_data.timebase_ms taken before and after each permission
        /// check and request; they are written only in the permission method.
        /// </summary>
        private static long check_BLE_permission_start;
        private static long check_BLE_permission_end;
        private static long request_BLE_permission_start;
        private static long request_BLE_permission_end;


        /// <summary>
        /// True for every state except Off, so an unknown or transitional state also counts as
        /// enabled.
        /// </summary>
        internal static Boolean BluetoothEnabled
        {
            get
            {
                return central.BluetoothState != BluetoothState.Off;
            }
        }

        /// <summary>
        /// The file system is created before the debug log is opened, and the log is opened before
        /// the first message is written, so the early startup messages reach the log.
        /// </summary>
        public App(int screenWidth, int screenHeight, ICentral central)
        {

            my_files = new my_filesystem();

            // A customer name starting with "Galmetro_" turns on full debugging, LEV3 features and
            // a 50-block log limit; any other name keeps a 3-block limit.
            if (global_data.customer_name.StartsWith("Galmetro_"))
            {
                // attivo component di debug al massimo
                global_data.debug_ena_count = 3;
                global_data.app_feature = app_feat_lev.LEV3;
                my_debug.set_max_block(50);
            }
            else
            {
                my_debug.set_max_block(3);
            }

            // Only the Galmetro_ branch sets debug_ena_count here; otherwise file logging follows
            // whatever count global_data already holds.
            global_data.dbg_on_file = (global_data.debug_ena_count > 0);
            // Runs after dbg_on_file is set, so the log opens with the file logging choice already
            // made.
            my_debug.debug_open_log();

            my_filesystem.print_info();

            page_tag = my_debug.page_tag.APP_MAIN;

            my_debug.debug_CRLF();
            my_debug.metod_tag_start(true, msg_App, page_tag);

            my_debug.message_tag(true, "*----------------------------*", page_tag);
            my_debug.message_tag(true, "*    Inizio attivita  APP    *", page_tag);
            my_debug.message_tag(true, "*----------------------------*", page_tag);

            InitializeComponent();

            ScreenWidth = screenWidth;
            ScreenHeight = screenHeight;
            App.central = central;
            App.peripheral = null;

            LogManager.DefaultLevel = LogLevel.Debug;
            Log.Level = LogLevel.Debug;

            // utility global data
            // node_discovery va istanziato dopo che e stato creato ICentral
            discovery = new node_discovery();

            ota_utility = new OTA_utility();

            // Talralor_get_BLE_permission == > async function
            
            Talralor_get_BLE_permission();

            my_debug.message_tag(true, "<dopo la Talralor_get_BLE_permission()", page_tag);


            app_bgloop = new application_bgloop();
            app_bgloop.start();
            
            //------------- controlla bluetooth
            App.central.BluetoothStateChanged += (object sender, BluetoothStateChangedEventArgs args) =>
            {
                switch (args.NewStatus)
                {
                    case BluetoothState.Off:
                        System.Console.WriteLine("BluetoothState.Off");
                        MainPage.DisplayAlert(
                            "Bluetooth",
                            EnableBluetoothMessage, "OK");

                        break;
                }
            };


            // caratteristiche standard oppure solo quelle strettamente necessarie
            global_data.get_standard_caract = false;

            // all'avvio entra in mode normale
            global_data.APP_mode = global_app_mode.NORMAL_OPERATION;


            // controlla che prima ci sia il riaccettamento
            // c'è piu' file e comincio dal riaccettamento perche il form può necessitare
            // di dati non ancora disponibili

            int total_log_in_folder;
            int number_of_log_to_send;

            // Fills in the total number of log files in the folder and the number still waiting to
            // be sent.
            my_debug.get_log_in_folder(out total_log_in_folder, out number_of_log_to_send, page_tag);

            Page my_entry_page;
            // With 5 files and 2 pending, the text reads "total_file_log : 005  log_to_send : 002"
            // because D3 pads each count to three digits; any pending log sends the user to the
            // upload page first.
            if (number_of_log_to_send > 0)
            {

                String dbg_text = "total_file_log : " + string.Format("{0:D3}  ", total_log_in_folder);
                dbg_text = dbg_text + "log_to_send : " + string.Format("{0:D3}", number_of_log_to_send);
                my_debug.message_tag(true, dbg_text, page_tag);

                // The NavigationPage wrapper gives the entry page a navigation stack for pushing
                // further pages.
                my_entry_page = new NavigationPage(new ui.log_upload_page());

            }
            else
            {
                my_entry_page = new NavigationPage(new BLE_device.autoconnection_page());
            }

            MainPage = my_entry_page;

            my_debug.metod_tag_end(true, msg_App, page_tag);
        }

        /// <summary>
        /// Only writes start and end markers to the debug log.
        /// </summary>
        protected override void OnStart()
        {

            my_debug.event_tag_start(true, msg_OnStart, page_tag);


            my_debug.event_tag_end(true, msg_OnStart, page_tag);

            my_debug.debug_CRLF();

        }

        /// <summary>
        /// The sleep command is queued before the peripheral is switched to Inactive.
        /// </summary>
        protected override void OnSleep()
        {

            my_debug.event_tag_start(true, msg_app_on_sleep, page_tag);

            // invio comando special all'applicazione
            ui_BLE_queue.set_special_command(APP_SPEC_CMD.APP_SLEEP, true);


            // periferica
            Galmetro_Peripheral my_peripheral = peripheral;

            // The static field is copied once so that the null check and the mode change act on
            // the same object. Peripherals in any mode other than Connected are left alone.
            if ((my_peripheral != null) && (my_peripheral.Mode == PeripheralMode.Connected))
            {

                my_peripheral.Mode = PeripheralMode.Inactive;
                my_debug.message_tag(true, "inattivo periferica", page_tag);
            }

            base.OnSleep();

            my_debug.event_tag_end(true, msg_app_on_sleep, page_tag);

            // Called after the last sleep message so that the message still reaches the log file.
            my_debug.log_file_sleep();

        }

        protected override void OnResume()
        {

            // Logging is resumed first so that the resume markers below can be written.
            my_debug.log_file_resume();

            my_debug.event_tag_start(true, msg_app_on_resume, page_tag);

            // A failure while queuing the resume command is recorded in ExceptionMessage instead
            // of propagating, so base.OnResume still runs.
            try
            {
                ui_BLE_queue.set_special_command(APP_SPEC_CMD.APP_RESUME, true);
            }
            catch (Exception my_e)
            {
                App.ExceptionMessage = my_e.Message;
            }

            base.OnResume();



            my_debug.event_tag_end(true, msg_app_on_resume, page_tag);
        }

        // non usata
        public void getDeviceUuid()
        {
        }

    // -------- Metodo privato che serve a verificare che l'app può accedere al
        // -------- richiesto da Device.OS > Android == 12

        private async void Talralor_get_BLE_permission ()
        {


            // Chooses by OS major version. At 12 or above it checks the BLE permission and
            // requests it only if it is not granted. From 6 to 11 it does the same with the
            // location-when-in-use permission. Below 6 it does nothing, and BLE_permission_OK
            // keeps its earlier value. A final denial shows an alert and returns early, so the end
            // marker is not logged.
            my_debug.metod_tag_start(true, msg_get_BLE_permission, page_tag);

            if (Xamarin.Essentials.DeviceInfo.Version.Major >= 12)
            {


                my_debug.message_tag(true, "<get_BLE> step1", page_tag);

                check_BLE_permission_start = global_data.timebase_ms.ElapsedMilliseconds;
                // DependencyService resolves the platform implementation of ICheckPermission for
                // each call.
                var status = await DependencyService.Get<ICheckPermission>().CheckStatusBlePermissionAsync();
                check_BLE_permission_end = global_data.timebase_ms.ElapsedMilliseconds;

                my_debug.message_tag(true, "<get_BLE> status_1 -> " + status.ToString(), page_tag);

                if (status == PermissionStatus.Granted)
                {
                    global_data.BLE_permission_OK = true;
                }
                else
                {
                    my_debug.message_tag(true, "<get_BLE> step2", page_tag);

                    request_BLE_permission_start = global_data.timebase_ms.ElapsedMilliseconds;
                    // Reached only when the check did not return Granted; the request result
                    // replaces the checked status.
                    status = await DependencyService.Get<ICheckPermission>().RequestBlePermissionAsync();
                    request_BLE_permission_end = global_data.timebase_ms.ElapsedMilliseconds;

                    my_debug.message_tag(true, "<get_BLE> status_2 -> " + status.ToString(), page_tag);

                    if (status == PermissionStatus.Granted)
                    {
                        global_data.BLE_permission_OK = true;
                    }
                    else
                    {
                        my_debug.message_tag(true, "<get_BLE> step3", page_tag);

                        // Awaited, so the step4 message is logged only after the user dismisses
                        // the alert.
                        await DependencyService.Get<IDialogService>().ShowAlertAsync(
                            "Bluetooth LE",
                            "This app requires BLE runtime permission to search for Bluetooth LE devices.",
                            "OK");

                        my_debug.message_tag(true, "<get_BLE> step4", page_tag);
                        return;
                    }

                    my_debug.message_tag(true, "<get_BLE> step5", page_tag);

                }


            }
            else if (Xamarin.Essentials.DeviceInfo.Version.Major >= 6)
            {

                // isAppPreApi31
                if (await DependencyService.Get<ICheckPermission>().CheckStatusLocationWhenInUseAsync() == PermissionStatus.Granted)
                {
                    global_data.BLE_permission_OK = true;

                }
                else
                {
                    // Requested only when the check did not return Granted.
                    var status = await DependencyService.Get<ICheckPermission>().RequestLocationWhenInUseAsync();
                    if (status == PermissionStatus.Granted)
                    {
                        global_data.BLE_permission_OK = true;

                    }
                    else
                    {
                        await DependencyService.Get<IDialogService>().ShowAlertAsync(
                            "Bluetooth LE",
                            "This app requires location runtime permission to search for Bluetooth LE devices.",
                            "OK");
                        return;
                    }
                }
            }

            // Reached only on the granted paths or when the OS major version is below 6.
            my_debug.metod_tag_end(true, msg_get_BLE_permission, page_tag);

        }

    }
}
