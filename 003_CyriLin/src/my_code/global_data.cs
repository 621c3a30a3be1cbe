using System;
using System.Diagnostics;
using System.IO;
using Talralor.BleLibrary.Remote;
using CyriLin.common_code;
using CyriLin.BLE_code;

namespace CyriLin.my_code
{
    /// <summary>
    /// Application-wide state shared by the pages, the background loop and the BLE layer. The
    /// saved settings (debug_ena_count, customer_name, log_seq_num, log_curr_day) are loaded by
    /// my_filesystem.
    /// </summary>
    public static class global_data
    {
        // ---------- applicazione
        public static string APP_version_number = "1.0.0";
        public static global_app_mode APP_mode = global_app_mode.INIT;
        internal static app_feat_lev app_feature = app_feat_lev.NONE;
        public static bool disable_effect = false;

        // base dei tempi in ms di tutta la APP: parte con la classe
        public static Stopwatch timebase_ms = Stopwatch.StartNew();

        // ---------- pagina corrente e modo LED per il background loop
        public static page_select curr_page = page_select.NONE;
        public static page_select prev_page = page_select.NONE;
        public static bool page_change = false;
        public static LED_mode curr_LED_mode = LED_mode.INVALID;
        public static bool LED_mode_change = false;

        // ---------- BLE
        // soglia minima di RSSI per accettare un pannello in discovery
        public static int rssi_level = -90;
        // ATT MTU richiesto: il pacchetto OTA (MTU - 3) deve stare in un byte
        public static int BLE_Att_MTU = 247;
        public static int BLE_data_length_set = 251;
        // nomi dei pannelli preferiti: "" nessuna preferenza
        public static string BLE_master_uuid1 = "";
        public static string BLE_master_uuid2 = "";
        public static IPeripheral selected_perif = null;
        public static bool prefered_device = false;
        public static bool BLE_permission_OK = false;
        public static bool BLE_interface_OFF = false;
        public static bool BLE_connection_lost = false;
        public static bool connection_error = false;
        public static bool get_standard_caract = false;
        public static bool fw_prev_242_detect = false;
        public static bool fw_vers_2255_detect = false;

        // ---------- OTA
        public static string OTA_FW_vers = "";
        public static byte[] dati_file_OTA = null;
        public static bool download_OTA_OK = false;
        public static bool beta_version_mode = false;
        public static OTA_define.dwn_file_step FTP_dwn_step = OTA_define.dwn_file_step.INIT;
        // indirizzi del server firmware (elenco e file)
        public static string OTA_list_url = "https://ota.example/firmware-list";
        public static string OTA_file_url = "https://ota.example/fwlt/";

        // ---------- log e upload log
        public static int debug_ena_count = 0;
        public static bool dbg_on_file = false;
        public static string customer_name = "customer";
        public static int log_seq_num = 1;
        public static int log_curr_day = 0;
        public static string log_file_name = "";
        public static string debug_folder_path = make_folder("log");
        public static string FTP_local_path = "";
        public static string FTP_server_path = "";
        // indirizzo del server che riceve i log
        public static string log_upload_url = "https://upload-server.example/log";
        public static debug_upl_HTTPS.up_file_step FTP_upl_step = debug_upl_HTTPS.up_file_step.INIT;

        // ---------- eccezioni passate alla UI
        public static bool exception_event = false;
        public static string exception_message = "";
        public static string exception_metod = "";

        // ---------- stampe di debug
        public static bool dbg_DB6_update = false;
        public static bool dbg_GATT_DB = false;
        public static bool dbg_GATT_data_update = false;
        public static bool dbg_picker_print = false;
        public static bool dbg_slider = false;


        /// <summary>
        /// Returns the path of a subfolder of the app's data folder, creating it if missing.
        /// </summary>
        public static string make_folder(string name)
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CyriLin", name);
            Directory.CreateDirectory(path);
            return path;
        }

        public static void update_page(page_select page)
        {
            prev_page = curr_page;
            curr_page = page;
            page_change = true;
        }

        public static void update_LED_mode(LED_mode mode)
        {
            curr_LED_mode = mode;
            LED_mode_change = true;
        }

        public static bool is_OTA_mode()
        {
            return APP_mode == global_app_mode.OTA_OPERATION;
        }
    }
}
