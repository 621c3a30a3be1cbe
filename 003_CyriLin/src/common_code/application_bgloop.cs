/*
 * Runs the app's background worker: one endless polling loop that drives a small state machine for
 * each UI page, works the BLE panel through helper classes, and reports progress to the UI through
 * events. Each pass ticks a one-second timer, resets every page machine to INIT when the UI has
 * flagged a page change, then runs only the machine of the page named in global_data. The machines
 * share helpers: set_state and first_state give each state one entry pass, and bg_loop_BLE_dequeue
 * carries out at most one request the UI has queued. Public methods only set flags or fields
 * (discovery start, identify, OTA download or stop, test start or stop), which the loop reads on a
 * later pass. Much of the working state is static, so every instance of the class shares it.
 */
using System;
using Xamarin.Forms;
using CyriLin.debug;
using Talralor.BleLibrary;
using Talralor.BleLibrary.Remote;
using Talralor.BleLibrary.Extension;
using System.Threading.Tasks;

using CyriLin.BLE_device;

namespace CyriLin.common_code
{
    public class application_bgloop
    {
        // messaggi di log generali ( accesso , entry_to , cambio stato ecc)
        private static string MSG_BG_LOOP = "APP_bg_loop <start operation>";
        /// <summary>
        /// Title of the start and end markers around the timing report that
        /// BLE_print_connection_statistic writes after a normal auto-connection.
        /// </summary>
        private static string msg_connection_statistic = "connection_statistic";



        // evento per informare la pagina ui delle varie fasi della connessione
        public class bg_discovery_EventArgs : EventArgs
        {
            /// <summary>
            /// The phase being reported. autoconn_page_event fills every field of one shared
            /// instance before each raise, so a handler sees only the values of the latest call and
            /// must copy them if it keeps them.
            /// </summary>
            public bg_conn_state state;
            /// <summary>
            /// Devices found so far while discovery runs (IN_PROGRESS), or the device count during
            /// OTA selection; zero for the other phases.
            /// </summary>
            public int node_find;
            /// <summary>
            /// For GET_NODETAB this holds the name sent with the last DEV_SELECTED event, not the
            /// caller's argument.
            /// </summary>
            public string name;
            /// <summary>
            /// Free text: the link-layer connection state while CONNECTING, or a "dev NN of NN"
            /// counter during OTA selection.
            /// </summary>
            public string conn_info;
            /// <summary>
            /// Copied on every raise from the node counts that the switch-TX phase last reported,
            /// so later phases keep showing the last values.
            /// </summary>
            public int nodi_visibili;
            public int nodi_in_rx;
            /// <summary>
            /// Progress of the node-list read, filled only while GET_NODE_LIST runs; max_block is
            /// the total.
            /// </summary>
            public int read_block;
            public int max_block;
            /// <summary>
            /// Count-down value from the node-table or switch-TX helpers; zero for the other
            /// phases.
            /// </summary>
            public int timeout_count;
        }
        /// <summary>
        /// Phases sent to the UI through bg_discovery_event by the auto-connection machine; they
        /// start at INIT = 0 and run in declaration order.
        /// </summary>
        public enum bg_conn_state
        {
            INIT = 0,                       // inizializzazione
            TEARDOWN,                       // teardown
            START,                          // avvio scan
            IN_PROGRESS,                    // apparecchiature ricevute
            SCAN_COMPLETE,                  // fine scan
            DEV_SELECTED,                   // selezionato device
            CONNECTING,                     // connessione in corso
            GET_NODETAB,                    // status node tab
            GET_NODE_LIST,                  // retrieve node data in progress
            SET_SLAVE,                      // cambio RX<>TX
            SET_SLAVE_END,                  // <fine cambio
            /// <summary>
            /// Also sent after NOT_FOUND and FW_VERS_242, because both of those states finish
            /// through AUTCON_NORM_DONE.
            /// </summary>
            NORM_SEL_OK,                    // selezione normale ok
            SELECT_ERROR,                   // selezione fallita
            OTA_SEL_OK,                     // selezione per OTA ok
            FW_VERS_242,                    // fw vers vers 2.4.2
            NOT_FOUND,                      // nessun dispositivo
            BLE_DISABLED,                   // BLE non accebsibile
            BLE_ERROR,                      // errore su stack BLE
        }


        // evento per aggiornamento identificazione o ota
        public class OTA_upload_EventArgs : EventArgs
        {
            public int total_packet;
            public int curr_packet;
            /// <summary>
            /// The upload phase; OTA_update_event sets it together with the packet counters on
            /// every raise.
            /// </summary>
            public OTA_upload_stat status;
            /// <summary>
            /// Nonzero only for REBOOT events, where it carries the seconds left in the reboot
            /// count-down (15 down to 0).
            /// </summary>
            public int delay;
            public int curr_device;     // 0=singolo > 0 = abbinato a OTA multiplo
            /// <summary>
            /// Set from OTA_max_node: the device count of a multiple run, or 0 when a single device
            /// is updated.
            /// </summary>
            public int max_device;
        }
        /// <summary>
        /// Upload phases for OTA_update; numbering starts at 1, so a zero value never names a
        /// phase.
        /// </summary>
        public enum OTA_upload_stat
        {
            START =1,
            IS_RUNNING,
            COMPLETE,
            USER_STOP,
            REBOOT,
            VERIFY,
            /// <summary>
            /// OK and FAIL come from the version check after the reboot; ALREADY_UPD comes from the
            /// multiple run when the next device already has the target version.
            /// </summary>
            OK,
            FAIL,
            ALREADY_UPD,
        }

        // evento per aggiornamento test lampade
        public class test_update_EventArgs : EventArgs
        {
            /// <summary>
            /// Filled by test_update_event with the current exectest state; name, model and count
            /// describe the lamp under test and the round number.
            /// </summary>
            public page_state page_stat;
            public fader_step step;
            public test_substep sub_step;
            public string name;
            public string model;
            /// <summary>
            /// Number of test rounds started since the last start command; EXECTEST_START adds one
            /// per round.
            /// </summary>
            public int count;
        }

        // ==================================================== common variables
        private static my_debug.page_tag loc_page_tag = my_debug.page_tag.BG_LOOP;

        // temporizzazioni base
        private static bool bg_timer_flg = false;
        /// <summary>
        /// bg_print_info is true for the one pass after every 60th tick, so periodic status goes to
        /// the log about once a minute; bg_timer_flg, above it, is true for the one pass after each
        /// tick. bg_loop clears both at the end of each pass.
        /// </summary>
        private static bool bg_print_info = false;
        /// <summary>
        /// One-second ticks counted since construction; it drives the 60-tick print period and
        /// appears in status log lines.
        /// </summary>
        private static int bg_timer_count = 0;
        /// <summary>
        /// Stopwatch time of the last tick; bg_timer_1sec moves it to the current time on each
        /// tick.
        /// </summary>
        private static long bg_time_base_1sec;
        // buffer di gestione messaggi arrivati dalla coda UI
        private static byte[] buff_dequeue;
        /// <summary>
        /// 8-byte CR payload taken from bytes 3 to 10 of a type-1 queue entry; check_command_ACK
        /// reads it right after the write.
        /// </summary>
        private static byte[] CR_dequeue;
        /// <summary>
        /// 18-byte DB6 payload taken from bytes 3 to 20 of a type-2 entry; the pickers page reads
        /// byte 0 as the data ID of the last write.
        /// </summary>
        private static byte[] DB6_dequeue;

        // evento per invio update agli oggetti UI
        private static bgloop_EventArgs bgloop_evt_args;
        /// <summary>
        /// Raised with the shared bgloop_evt_args for connection loss and for a refreshed device
        /// list; each raise in this class sets all three flags, with exactly one of them true.
        /// </summary>
        public event EventHandler<bgloop_EventArgs> bgloop_event;

        // ==================================================== page_generic_info
        private class page_info
        {
            /// <summary>
            /// Current state of the page machine; bg_page_change puts every page back to INIT.
            /// </summary>
            public page_state state = page_state.INIT;
            /// <summary>
            /// Set by set_state and cleared by the next first_state call, so the entry work of a
            /// state runs on exactly one pass.
            /// </summary>
            public bool first;
            public int sub_state;
            /// <summary>
            /// Step of ACK_wait_exec: 0 reads the status register, 1 sleeps 50 ms before the next
            /// read.
            /// </summary>
            public int ack_state;
            /// <summary>
            /// Stopwatch time stamped by first_state when the current state was entered.
            /// </summary>
            public long state_timer;
            /// <summary>
            /// Status-register reads left before ACK_wait_exec gives up; ACK_wait_start loads 50.
            /// </summary>
            public int timeout;
            public bool flg_timeout;
            /// <summary>
            /// State in which the last failure happened, saved before the machine switches to its
            /// error state, so print_error_condiction can report where it failed.
            /// </summary>
            public page_state err_state;
            public page_error err_code;
        }

        // =============================================================== variabili per pagina autocon
        private bool bg_task_timer_ena_print;
        private page_info autocon_info;
        /// <summary>
        /// Created again at each auto-connection INIT; autoconn_page_event writes into this one
        /// object for every event it raises.
        /// </summary>
        private bg_discovery_EventArgs  bg_disco_evt_args;
        /// <summary>
        /// Set by enable_discovery and consumed by AUTCON_WAIT, which starts one connection attempt
        /// per request.
        /// </summary>
        private bool flg_discovery_start;
        /// <summary>
        /// Name of the peripheral picked in AUTCON_NORM_SELECT, repeated in the CONNECTING events.
        /// </summary>
        private string last_selected_name;
        /// <summary>
        /// Allows one retry of the node-table read after a timeout; only INIT clears it, so one
        /// auto-connection run gets at most one retry.
        /// </summary>
        private bool nodetab_timeout_first;

        // statistiche di avvio
        private static long start_disco_ms;
        /// <summary>
        /// Start of the timing chain; each end_* field below is stamped when its phase finishes,
        /// and BLE_print_connection_statistic subtracts neighbouring stamps.
        /// </summary>
        private long end_disco_ms;
        private long end_selection_ms;
        private long end_connection_ms;
        private long end_node_state_ms;
        private long end_node_setup_ms;
        private long end_read_list_ms;
        private long end_switch_tx_ms;
        private long end_autocon_proc_ms;
        /// <summary>
        /// Start of the 1 s settle period in AUTCON_END_SWITCH.
        /// </summary>
        private long end_switch_timer;

        /// <summary>
        /// Device name from the latest DEV_SELECTED event that had a subscriber; reused as the name
        /// of GET_NODETAB events.
        /// </summary>
        private static string last_name;
        /// <summary>
        /// nodi_in_rx and nodi_visibili hold the counts from the switch-TX helper;
        /// AUTCON_END_SWITCH compares them and every discovery event copies them.
        /// </summary>
        private static int nodi_in_rx;
        private static int nodi_visibili;
        /// <summary>
        /// True when every visible node reported RX at the end of the switch phase; only
        /// AUTCON_END_SWITCH sets it.
        /// </summary>
        private static bool switch_tx_OK;

        /// <summary>
        /// Title of the start and end markers around a bg_internal_error report.
        /// </summary>
        private string msg_bg_internal_error = "event internal error";
        // messaggi vari
        private string autocon_page_msg = "<autoconnection_page>";
        /// <summary>
        /// Page labels that first_state puts before the entry message of each page machine.
        /// </summary>
        private string devsel_page_msg = "<devsel_page>";
        private string devsett_page_msg = "<device_setting_page>";
        private string dmxsett_page_msg = "<DMX_setting_page>";
        private string miscell_page_msg = "<miscell_page>";
        private string nodevice_page_msg = "<nodevice_page>";
        private string otasel_page_msg = "<OTA_selection_page>";
        private string otaupl_page_msg = "<OTA_upload_page>";
        private string pickers_page_msg = "<pickers_page>";
        private string exectest_page_msg = "<exectest_page>";
        private string maintest_page_msg = "<maintest_page>";
        private string topmenu_page_msg = "<topmenu_page>";


        // =============================================================== variabili per pagina devsel
        private page_info devsel_info;
        /// <summary>
        /// Only raises a flag; MISCEL_NORMAL_OPER sees it on a later pass and starts the debug read
        /// there.
        /// </summary>
        public void miscell_get_debug_request() { read_debug_request = true; }


        // =============================================================== variabili per pagine devsett, dmxsett, miscell, nodevice
        private page_info devsett_info;
        private page_info dmxsett_info;
        private page_info miscell_info;
        /// <summary>
        /// Consumed and cleared by MISCEL_NORMAL_OPER when it switches to MISCELL_READ_DEBUG.
        /// </summary>
        private bool read_debug_request;
        private page_info nodevice_info;


        // =============================================================== variabili per pagine OTA selection e OTA upload
        private page_info otasel_info;
        private page_info otaupl_info;
        /// <summary>
        /// One shared upload event object, created at each upload page INIT and refilled by
        /// OTA_update_event before every raise.
        /// </summary>
        private static OTA_upload_EventArgs bg_OTA_evt_args;
        /// <summary>
        /// One result object reused by every OTA_packet_send call; created once, on the first
        /// upload page INIT.
        /// </summary>
        private static OTA_send_ret send_retval;
        /// <summary>
        /// Stopwatch time at which an upload or identify began; print_upload_time measures from it.
        /// </summary>
        private static long OTA_start_ms;
        /// <summary>
        /// Byte length of the firmware image in dati_file_OTA, fixed by OTA_packet_start.
        /// </summary>
        private static int OTA_download_size;
        /// <summary>
        /// Offset into the image of the next packet; it grows by a full packet size after each
        /// send.
        /// </summary>
        private static int OTA_buff_index;
        /// <summary>
        /// Payload bytes per packet: the negotiated ATT MTU minus 3.
        /// </summary>
        private static int OTA_packet_size;
        /// <summary>
        /// Buffer of OTA_packet_size bytes that each packet is copied into before it is sent.
        /// </summary>
        private static byte[] OTA_buffer;
        /// <summary>
        /// Packets sent so far, counted from 1; OTA_total_packet is the rounded-up packet count of
        /// the image.
        /// </summary>
        private static int OTA_curr_packet;
        private static ushort OTA_total_packet;
        /// <summary>
        /// Shared stamp for the identify hold, the delay before OTA_end, the reboot count-down and
        /// the multi-run wait; each of these states reloads it on entry.
        /// </summary>
        private static long OTA_timer;
        /// <summary>
        /// Seconds left in the post-reboot count-down, loaded with 15 in OTAUPL_WAIT_REBOOT.
        /// </summary>
        private static int OTA_boot_cnt;
        /// <summary>
        /// Device index used by identify and upload; a multiple run starts it at 0 and
        /// OTAUPL_MULTI_NEXT adds one per device.
        /// </summary>
        private static int OTA_selection;
        /// <summary>
        /// Number of devices in a multiple run, or 0 for a single upload; OTAUPL_DONE uses it to
        /// decide whether to continue.
        /// </summary>
        private static int OTA_max_node;
        /// <summary>
        /// Result of the version check, also set when the device already had the target version.
        /// </summary>
        private static bool OTA_verify_OK;
        /// <summary>
        /// Set by bg_loop_OTA_stop_from_user; checked while packets are sent, after teardown, and
        /// in OTAUPL_DONE.
        /// </summary>
        private static bool OTA_stop_request;
        /// <summary>
        /// True from the start of an upload until it ends, fails or is stopped; OTAUPL_DONE waits
        /// on it before going back to normal operation.
        /// </summary>
        private static bool OTA_in_progress;
        private static bool OTA_link_error;
        /// <summary>
        /// Command passed from the UI to the loop; the setters write their parameters first and
        /// this field last, and the loop clears it when it takes the command.
        /// </summary>
        private static OTA_BGTASK_CMD OTA_bg_command;
        /// <summary>
        /// Peripheral picked in OTAUPL_OTA_SELECT and used again for the verify reconnection after
        /// the reboot.
        /// </summary>
        private static IPeripheral curr_peripheral;


        // =============================================================== variabili per pagina topmenu
        private static page_info topmenu_info;


        // =============================================================== variabili per pagina pickers
        private page_info pickers_info;
        /// <summary>
        /// Time of the latest DB6 write; the pickers page waits for a 200 ms gap after it before
        /// sending the final value.
        /// </summary>
        private static long DB6_retrigg_timer;
        /// <summary>
        /// True from the first DB6 write of a burst until the final value for that burst has been
        /// sent.
        /// </summary>
        private static bool DB6_updating;
        /// <summary>
        /// Data ID (first payload byte) of the latest DB6 write, which chooses the final value to
        /// send.
        /// </summary>
        private static byte DB6_last_ID;


        // =============================================================== variabili per pagina exectest
        private static page_info exectest_info;
        /// <summary>
        /// Set by start_test and stop_test; INVALID means stop, and any other value starts a round
        /// from EXECTEST_NORMAL_OPER.
        /// </summary>
        private static test_mode test_command;
        // step della stazione a stati
        private static page_state test_next_state; // stato di partenza dopo evento
        // parametri per test sdi singola lampada o per tutte le lampade
        private static RGBW_data test_RBGW_data;
        /// <summary>
        /// Values sent to the lamps by the faders and the blink step; both objects are created
        /// again at each exectest INIT.
        /// </summary>
        private static CCT_data test_CCT_data;
        private static bool test_updwn_flg;         // up = true - down = false
        // vari sottostati delle routine esecutive
        private static test_substep test_sub_step;
        /// <summary>
        /// Stopwatch stamp shared by the pauses, the address wait, the blink period and the 50 ms
        /// fader time base; each user reloads it on entry, so only one is active at a time.
        /// </summary>
        private static long test_last_ms;
        // variabili per fader intensività
        private static int test_fader_data;
        /// <summary>
        /// Fader value in the 0..65535 range and its step of 4096 per 50 ms tick.
        /// </summary>
        private static int test_fader_incr;
        /// <summary>
        /// Current fader step and its one-time entry flag, the fader counterpart of page_info.state
        /// and first.
        /// </summary>
        private static fader_step test_fader_state;
        private static bool test_fader_first;
        // variabili per fader magentaGreen
        private static int test_lamp_cnt;
        /// <summary>
        /// Current blink level, on or off, in EXECTEST_LAMP.
        /// </summary>
        private static bool test_lamp_flg;
        /// <summary>
        /// Extra repeats of the group fader left in EXECTEST_FADER_ALL; loaded with 3, so the fader
        /// runs four times in all.
        /// </summary>
        private static int test_fader_cnt;
        // stato test corrente impostato dalla fuinzione che carica il dataload
        private static test_item test_curr_item;
        /// <summary>
        /// Rounds started since the last start command, sent with every test event.
        /// </summary>
        private static int test_count = 0;
        // evento per invio update measure vlaus and radiation pattern
        private static test_update_EventArgs bg_test_evt_args;
        // time fra sequenze fader single
        private static int test_pause = 2000;



        // =============================================================== variabili per pagina maintest
        private static page_info maintest_info;
        /// <summary>
        /// Node count and current index of the single-lamp fader sequence, set by device_test_init.
        /// </summary>
        private static int test_device_num;
        private static int test_device_index;
        private static test_mode test_mode_minimal; // modalità minima supportata dagli apparati
        private static test_mode test_mode_req;     // prova richiesta riassunta


        // ==========================================================
        // ================================================================ COSTRUTTORE
        public application_bgloop()
        {
            // Baseline for the one-second timer, so the first tick comes about one second after
            // construction.
            bg_time_base_1sec = my_code.global_data.timebase_ms.ElapsedMilliseconds;
            // Replaced on each successful dequeue by the array that BLE_data_dequeue returns
            // through its out parameter.
            buff_dequeue = new byte[19];
            CR_dequeue = new byte[8];
            DB6_dequeue = new byte[18];
            loc_page_tag = my_debug.page_tag.BG_LOOP;
            bgloop_evt_args = new bgloop_EventArgs();

            // Every page gets a fresh page_info in INIT state. Some of these fields are static, so
            // building a second instance replaces them for the first one too.
            autocon_info = new page_info();
            devsel_info = new page_info();
            topmenu_info = new page_info();
            pickers_info = new page_info();
            miscell_info = new page_info();
            nodevice_info = new page_info();
            dmxsett_info = new page_info();
            devsett_info = new page_info();
            otasel_info = new page_info();
            otaupl_info = new page_info();
            maintest_info = new page_info();
            exectest_info = new page_info();

            long stop = my_code.global_data.timebase_ms.ElapsedMilliseconds;
            string text = "costruttore application_bg_loop start_ms : " + String.Format("{0:D3}", bg_time_base_1sec);
            // Only the second text, with the end time, is logged.
            text = "costruttore application_bg_loop end_ms   : " + String.Format("{0:D3}", stop);
            my_debug.message_tag(true, text, loc_page_tag);
        }

        //
        // ================================================================ FUNZIONI DI INIZIALIZZAZIONE
        //
        public void start()
        {
            // The loop never returns, so it gets its own thread-pool task. All page machines and
            // their BLE calls run on this single thread. An exception in a pass is logged and the
            // loop goes on from the states it had reached.
            Task.Run(() => {
                while (true)
                {
                    try
                    {
                        // bg_loop never returns on its own; the outer loop only calls it again
                        // after an exception, and then the start message is logged again.
                        bg_loop();
                    }
                    catch (Exception exc)
                    {
                        my_debug.appl_error("bg_loop exception -> " + exc.Message, loc_page_tag);
                    }
                }
            });
        }

        private void bg_loop()
        {
            my_debug.message_tag(true, MSG_BG_LOOP, loc_page_tag);
            // The loop has no delay of its own; pacing comes from the timestamps the states
            // compare and from the calls they make.
            while (true)
            {
                // The tick comes first, so the timer and print flags are valid for every page
                // machine in this pass.
                bg_timer_1sec();
                // The page change is handled before the dispatch, so the new page's machine starts
                // at INIT in this same pass.
                if( my_code.global_data.page_change == true)
                {
                    bg_page_change();
                }
                // Only the current page's machine runs; the others keep their states until a page
                // change resets them. A page with no case here, such as LOG_SETUP, runs nothing
                // but the timer.
                switch( my_code.global_data.curr_page)
                {
                    case page_select.AUTO_CONNECTION:
                        bg_loop_autoconnection_page();
                        break;
                    case page_select.DEVICE_SELECTION:
                        bg_loop_device_selection_page();
                        break;
                    case page_select.TOPMENU:
                        bg_loop_topmenu_page();
                        break;
                    case page_select.PICKERS:
                        bg_loop_pickers_page();
                        break;
                    case page_select.MISCELL:
                        bg_loop_miscell_page();
                        break;
                    case page_select.NO_DEVICE:
                        bg_loop_nodevice_page();
                        break;
                    case page_select.DEVICE_SET:
                        bg_loop_device_setting();
                        break;
                    case page_select.DMX_SET:
                        bg_loop_DMX_setting();
                        break;
                    case page_select.OTA_SELECTION:
                        bg_loop_OTA_selection();
                        break;
                    case page_select.OTA_UPLOAD:
                        bg_loop_OTA_download();
                        break;
                    case page_select.TEST_MAIN:
                        bg_loop_maintest();
                        break;
                    case page_select.TEST_EXEC:
                        bg_loop_exectest();
                        break;
                }
                // Clearing both flags after the dispatch makes them one-pass pulses. Some pages
                // clear bg_timer_flg earlier in the pass so that later code in that pass does not
                // see the tick.
                bg_timer_flg = false;
                bg_print_info = false;
            }
        }


        private void bg_timer_1sec()
        {
            long stop = my_code.global_data.timebase_ms.ElapsedMilliseconds;
            // Example: base 5000 and now 6003 gives 1003 ≥ 1000, so a tick fires and the base
            // becomes 6003.
            if( (stop- bg_time_base_1sec) >= 1000)
            {
                // The base moves to the time of the pass, not base + 1000, so a late pass pushes
                // every later tick back by the same amount.
                bg_time_base_1sec = stop;
                bg_timer_flg = true;
                bg_timer_count++;
                // Example: the 60th, 120th and 180th ticks set the print flag; all other ticks
                // leave it false.
                if( (bg_timer_count % 60) == 0)
                {
                    bg_print_info = true;
                }
                if(bg_task_timer_ena_print == true)
                {
                    string msg = "<bg_task_timer> count : " + String.Format("{0:D5}", bg_timer_count);
                    my_debug.message_tag(true, msg, loc_page_tag);
                }
            }
        }

        private void bg_page_change()
        {
            // Cleared before the reset, so a page change the UI flags during the reset is seen on
            // the next pass.
            my_code.global_data.page_change = false;
            my_debug.message_tag(true, "<bg_loop> avvenuto cambio pagina", loc_page_tag);
            // Every machine is reset, not only the new page's, so going back to a page always
            // starts its machine from INIT.
            autocon_info.state = page_state.INIT;
            autocon_info.first = true;
            devsel_info.state = page_state.INIT;
            devsel_info.first = true;
            topmenu_info.state = page_state.INIT;
            topmenu_info.first = true;
            pickers_info.state = page_state.INIT;
            pickers_info.first = true;
            miscell_info.state = page_state.INIT;
            miscell_info.first = true;
            nodevice_info.state = page_state.INIT;
            nodevice_info.first = true;
            devsett_info.state = page_state.INIT;
            devsett_info.first = true;
            dmxsett_info.state = page_state.INIT;
            dmxsett_info.first = true;
            otasel_info.state = page_state.INIT;
            otasel_info.first = true;
            otaupl_info.state = page_state.INIT;
            otaupl_info.first = true;
            maintest_info.state = page_state.INIT;
            maintest_info.first = true;
            exectest_info.state = page_state.INIT;
            exectest_info.first = true;
        }

        private void get_panel_status(bool ena_print)
        {
            // legge SR e Rssi
            int rssi = caracteristic_read_write.get_connection_RSSI();
            // Refreshes the status register without logging before get_SR copies it; RSSI is read
            // before that refresh.
            caracteristic_read_write.read_status_register(false);
            byte[] cr = caracteristic_read_write.get_SR();
            // The message is built only when asked, normally on the once-a-minute print pass.
            if( ena_print == true)
            {
                string msg = "bg_count:" + String.Format("{0:D6}", bg_timer_count);
                msg += "  RSSI:" + rssi.ToString();
                msg += "  CR->" + my_code.my_prints.HexBuffer(cr, cr.Length);
                my_debug.message_tag(true, msg, loc_page_tag);
            }
        }

        /// <summary>
        /// Takes at most one entry from the UI queue per call and carries it out on the BLE link.
        /// It returns what was done, so a page can react, for example devsel waits for the command
        /// result on CR_WR_ACK.
        /// </summary>
        public deque_code bg_loop_BLE_dequeue(bool ena_print)
        {
            deque_code op_deque_code = deque_code.NONE;
            // An empty queue leaves the buffers alone and the method returns NONE.
            if( ui_BLE_queue.BLE_data_dequeue( out buff_dequeue) == true )
            {
                // Byte 0 of the entry gives its kind: 1 = CR write, 2 = DB6 write, 3 = status
                // read. Bytes 1 and 2 are not used here; payloads start at byte 3.
                if( buff_dequeue[0] == 1)
                {
                    // è stata accodata una richiesta di scrittura CR
                    CR_dequeue[0] = buff_dequeue[3];
                    CR_dequeue[1] = buff_dequeue[4];
                    CR_dequeue[2] = buff_dequeue[5];
                    CR_dequeue[3] = buff_dequeue[6];
                    CR_dequeue[4] = buff_dequeue[7];
                    CR_dequeue[5] = buff_dequeue[8];
                    CR_dequeue[6] = buff_dequeue[9];
                    CR_dequeue[7] = buff_dequeue[10];
                    // The CR is written first; check_command_ACK then looks at the copy in
                    // CR_dequeue to decide whether the result must be confirmed.
                    caracteristic_read_write.write_CR( CR_dequeue, true);
                    if( check_command_ACK() == true)
                    {
                        op_deque_code = deque_code.CR_WR_ACK;
                    } else
                    {
                        op_deque_code = deque_code.CR_WR;
                    }
                } else if ( buff_dequeue[0] == 2)
                {
                    // è stata accodata una richiesta di scrittura DB6
                    DB6_dequeue[0] = buff_dequeue[3];
                    DB6_dequeue[1] = buff_dequeue[4];
                    DB6_dequeue[2] = buff_dequeue[5];
                    DB6_dequeue[3] = buff_dequeue[6];
                    DB6_dequeue[4] = buff_dequeue[7];
                    DB6_dequeue[5] = buff_dequeue[8];
                    DB6_dequeue[6] = buff_dequeue[9];
                    DB6_dequeue[7] = buff_dequeue[10];
                    DB6_dequeue[8] = buff_dequeue[11];
                    DB6_dequeue[9] = buff_dequeue[12];
                    DB6_dequeue[10] = buff_dequeue[13];
                    DB6_dequeue[11] = buff_dequeue[14];
                    DB6_dequeue[12] = buff_dequeue[15];
                    DB6_dequeue[13] = buff_dequeue[16];
                    DB6_dequeue[14] = buff_dequeue[17];
                    DB6_dequeue[15] = buff_dequeue[18];
                    DB6_dequeue[16] = buff_dequeue[19];
                    DB6_dequeue[17] = buff_dequeue[20];
                    // The second argument comes from the global flag dbg_DB6_update.
                    caracteristic_read_write.write_DB6( DB6_dequeue, my_code.global_data.dbg_DB6_update);
                    op_deque_code = deque_code.DB6_WR;
                } else if (buff_dequeue[0] == 3)
                {
                    // è stata accodata una richiesta di lettura status
                    caracteristic_read_write.read_status_register(ena_print);
                    op_deque_code = deque_code.SR_RD;
                }
            }
            // NONE also comes back for an entry whose byte 0 is not 1, 2 or 3; such an entry is
            // dropped.
            return op_deque_code;
        }

        /// <summary>
        /// Decides from the CR just dequeued whether its result must be confirmed through the
        /// status register. Only IDENTIFY_START and IDENTIFY_END can ask for it, and only when
        /// CR byte 7 is not 252.
        /// </summary>
        private static bool check_command_ACK()
        {
            bool command_ack = false;
            CyriLin.BLE_device.APP_SPEC_CMD command;
            // Byte 1 of the CR carries the command code.
            command = (CyriLin.BLE_device.APP_SPEC_CMD)CR_dequeue[1];
            switch (command)
            {
                case APP_SPEC_CMD.IDENTIFY_START:
                case APP_SPEC_CMD.IDENTIFY_END:
                    // Example: IDENTIFY_START with byte 7 = 252 returns false, while the same
                    // command with byte 7 = 10 returns true and makes devsel wait for DONE in the
                    // status register.
                    if (CR_dequeue[7] != 252)
                    {
                        command_ack = true;
                    }
                    break;
            }
            return command_ack;
        }


        // =============================================================== funzioni di utilità generali
        private void ACK_wait_start( ref page_info pag_info)
        {
            // Must run before the first ACK_wait_exec call; 50 reads with 50 ms sleeps between
            // them give a budget of about 2.5 s plus the read times.
            pag_info.ack_state = 0;
            pag_info.timeout = 50;
            pag_info.flg_timeout = false;
        }
        /// <summary>
        /// Returns true once the wait is over, either on DONE or on timeout; the caller tells them
        /// apart by flg_timeout. Trace: each failed read lowers timeout (50 → 49 …); at 0 it stops,
        /// so there are 50 reads and 49 sleeps, one step per call.
        /// </summary>
        private bool ACK_wait_exec( ref page_info pag_info)
        {
            bool operational_end = false;
            switch (pag_info.ack_state)
            {
                case 0: // preparazione lettura SR
                    caracteristic_read_write.read_status_register(true);
                    // Only DONE ends the wait early; any other command status counts as a failed
                    // read.
                    if (caracteristic_read_write.get_command_status() == command_status.DONE)
                    {
                        my_debug.message_tag(true, "<command ACK OK>", loc_page_tag);
                        operational_end = true;
                    }
                    else
                    {
                        pag_info.timeout--;
                        if (pag_info.timeout == 0)
                        {
                            pag_info.flg_timeout = true;
                            my_debug.message_tag(true, "<command ACK timeout>", loc_page_tag);
                            operational_end = true;
                        }
                        else
                        {
                            pag_info.ack_state = 1;
                        }
                    }
                    break;
                case 1:
                    // The sleep blocks the whole background loop for 50 ms, so no other page work
                    // runs during it.
                    System.Threading.Thread.Sleep(50);
                    pag_info.ack_state = 0;
                    break;
            }
            return operational_end;
        }
        /// <summary>
        /// Sets first as well, so even a jump back to the current state runs its entry work again
        /// on the next pass.
        /// </summary>
        private void set_state( ref page_info pag_info, page_state new_state)
        {
            pag_info.state = new_state;
            pag_info.first = true;
        }
        private bool first_state( ref page_info pag_info, string page_message, string message )
        {
            // first viene settato a true dalla funzione set_state
            bool ret;
            ret = pag_info.first;
            if( ret == true)
            {
                pag_info.first = false;
                // An empty message skips the log, but the flag is still cleared and the state
                // timer is still stamped.
                if (message != "")
                {
                    my_debug.debug_CRLF();
                    my_debug.ident_set_level(1);
                    my_debug.message_tag(true, page_message + " -> " + message, loc_page_tag);
                    my_debug.debug_ident_push();
                }
                // Stamped only on the entry pass, so state_timer marks when the state began.
                pag_info.state_timer = my_code.global_data.timebase_ms.ElapsedMilliseconds;
            }
            return ret;
        }

        /// <summary>
        /// Writes the state and code that the set_error_* helpers saved.
        /// </summary>
        private void print_error_condiction( ref page_info info)
        {
            string msg = "  error state : " + info.err_state.ToString();
            my_debug.message_tag(true, msg, loc_page_tag);
            msg = "  error code  : " + info.err_code.ToString();
            my_debug.message_tag(true, msg, loc_page_tag);
        }

        // moduli che possono segnalare errori interni
        private enum bg_module
        {
            NONE = 0,
            AUTOCON,
            DEVSEL,
            TOPMENU,
            DEVSET,
            DMXSET,
            OTASEL,
            OTA_UPL,
        }

        /// <summary>
        /// Only logs; it does not change any state. The internal_error_* wrappers switch the page
        /// to its error state, but where it is called directly, as in the teardown state, the
        /// machine keeps its state and tries again on the next pass.
        /// </summary>
        private void bg_internal_error( bg_module module, page_state state, page_error err_code, int value)
        {
            my_debug.message_tag_start(true, msg_bg_internal_error, loc_page_tag);
            string msg = "module_name : " + module.ToString();
            my_debug.message_tag(true, msg, loc_page_tag);
            msg = "FSM_state   : " + state.ToString();
            my_debug.message_tag(true, msg, loc_page_tag);
            msg = "error_code  : " + err_code.ToString();
            my_debug.message_tag(true, msg, loc_page_tag);
            msg = "error_data : " + value.ToString();
            my_debug.message_tag(true, msg, loc_page_tag);
            my_debug.message_tag_end(true, msg_bg_internal_error, loc_page_tag);
        }
        private void bg_internal_error(bg_module module, page_error err_code, string value)
        {

        }



        //
        // ================================================================ pagina di operazioni background
        //
        private void print_curr_page()
        {
            string msg = "pagina ";
            string pag_name;
            // Pages not named here, such as the OTA and test pages, are logged as dashes.
            switch (my_code.global_data.curr_page)
            {
                case page_select.AUTO_CONNECTION:
                    pag_name = "AUTOCONNECTION";
                    break;
                case page_select.DEVICE_SELECTION:
                    pag_name = "DEVICE_SELECTION";
                    break;
                case page_select.TOPMENU:
                    pag_name = "TOPMENU";
                    break;
                case page_select.PICKERS:
                    pag_name = "PICKERS";
                    break;
                case page_select.MISCELL:
                    pag_name = "MISCELL";
                    break;
                case page_select.NO_DEVICE:
                    pag_name = "NO_DEVICE";
                    break;
                case page_select.LOG_SETUP:
                    pag_name = "LOG_SETUP";
                    break;
                default: // default sarebbe anomalo
                    pag_name = "-----";
                    break;
            }
            msg += pag_name;
            msg += "  conteggio ";
            msg += String.Format("{0:D6}", bg_timer_count);
            my_debug.message_tag(true, msg, loc_page_tag);
        }

        // ================================================================ routine gestioni robustezza
        private void BLE_connection_lost_hand()
        {
            // The global flag is not cleared here, so the event is raised again on each call while
            // it stays set; the page machines call this on the one-second tick, so that is once a
            // second.
            if (my_code.global_data.BLE_connection_lost)
            {
                my_debug.message_tag(true, "<connection_lost_hand>", loc_page_tag);
                // Without a subscriber nothing is raised and the shared args stay as they were.
                if (bgloop_event != null)
                {
                    bgloop_evt_args.BLE_connection_lost = true;
                    bgloop_evt_args.device_list_updated = false;
                    bgloop_evt_args.slave_device_changed = false;
                    bgloop_event(this, bgloop_evt_args);
                }
            }
        }


        // ================================================================ pagina di autoconnection
        //
        public event EventHandler<bg_discovery_EventArgs> bg_discovery_event;

        // evento emesso all'avvio del processo di discovery
        private void autoconn_page_event(
            bg_conn_state state, 
            int node_found = 0, 
            string name = "", 
            string conn_info = "",
            int blocco_corrente = 0,
            int max_blocchi = 0,
            int timeout_count = 0
            )
        {
            // With no subscriber nothing happens, and last_name is not updated even for
            // DEV_SELECTED.
            if (bg_discovery_event != null)
            {
                bg_disco_evt_args.state = state;
                bg_disco_evt_args.node_find = node_found;
                // GET_NODETAB events carry the name of the device last selected, so callers pass
                // no name for that phase.
                if (state == bg_conn_state.GET_NODETAB)
                {
                    bg_disco_evt_args.name = last_name;
                }
                else
                {
                    bg_disco_evt_args.name = name;
                }
                bg_disco_evt_args.conn_info = conn_info;
                bg_disco_evt_args.nodi_visibili = nodi_visibili;
                bg_disco_evt_args.nodi_in_rx = nodi_in_rx;
                bg_disco_evt_args.read_block = blocco_corrente;
                bg_disco_evt_args.max_block = max_blocchi;
                bg_disco_evt_args.timeout_count = timeout_count;

                bg_discovery_event(this, bg_disco_evt_args);
                // The name is stored after the raise, so it affects later GET_NODETAB events only.
                if (state == bg_conn_state.DEV_SELECTED)
                {
                    last_name = name;
                }
            }
        }

        // ====================================================== stati di esecuzione controller BG
        public enum page_state
        {
            /// <summary>
            /// One state enum is shared by every page machine; INIT, value 0, is the common start
            /// state that bg_page_change sets.
            /// </summary>
            INIT = 0,                   // inizializzazione
            AUTCON_WAIT,                // idle fra due task
            AUTCON_TEARDOWN,            // disconnessione da eventuale dispositivo connesso
            AUTCON_TEAR_WAIT,           // teardown wait event
            AUTCON_DISCOVERY,           // discovery delle apparecchiature BLE
            AUTCON_NORM_SELECT,         // selezione normale
            AUTCON_CONNECT,             // connessione al modulo BLE
            AUTCON_NODETAB_STAT,        // lettura stato nodetab
            AUTCON_SETUP,               // procedura di setup nodi
            AUTCON_DEVLIST,             // lettura et elenco def device
            AUTCON_SWITCH_TX,           // switch TX-RX su tutti i nodi
            AUTCON_END_SWITCH,          // aspetta fine operazioni
            AUTCON_READ_MAP,            // lettura mappa nodi slave
            AUTCON_OTA_SELECT,          // routine di selezione modalità OTA
            AUTCON_NODEVICE,            // no device found
            AUTCON_FW_PREV_242,         // vecchio firmware trovato
            AUTCON_SWITC_TX_ERR,        // errore su switch TX
            AUTCON_NORM_DONE,           // selezione normale completata
            AUTCON_OTA_DONE,            // selezione per OTA completata
            AUTCON_ERROR,               // errore di qualche tipo

            /// <summary>
            /// Pinned to 20, which follows AUTCON_ERROR = 19, so the values keep rising without a
            /// gap; every later state is numbered from here.
            /// </summary>
            DEVSEL_NORMAL_OPER = 20,
            DEVSEL_READ_INFO,           // sotto stato select device
            DEVSEL_READ_MAP,            // sotto stato select device
            DEVSEL_READ_DEBUG,          // gestione operazione read debug
            DEVSEL_COMMAND_ACK,         // controllo esecuzione comando

            TOPMEN_NORMAL_OPER,         // normale esecuzione
            PICKER_NORMAL_OPER,         // normale esecuzione
            MISCEL_NORMAL_OPER,         // normale esecuzione
            MISCELL_READ_DEBUG,         // gestione operazione read debug
            NODEVI_NORMAL_OPER,         // normale esecuzione
            DEVSET_NORMAL_OPER,         // normale esecuzione
            DMXSET_NORMAL_OPER,         // normale esecuzione

            // ======================================= stati per routine di identify
            OTASEL_NORMAL_OPER,
            OTASEL_IDENT_SELECT,        // lettura dati selezionati da identificare
            OTASEL_IDENT_CONN,          // identificazione su connessione
            OTASEL_IDENT_SEND,          // send SET_IDENT
            OTASEL_IDENT_UNCONN,        // identificazione teardown
            OTASEL_IDENT_DONE,          // identificazione completata
            OTASEL_ERROR,               // errore nell'operazione di selezione

            // ======================================= stati per operazioni OTA
            OTAUPL_NORMAL_OPER,
            OTAUPL_OTA_SELECT,          // letture nodi selezionati
            OTAUPL_OTA_CONN,            // connessione
            OTAUPL_OTA_FWMODE,          // verifica connessione alla modalità FW UPDATE
            OTAUPL_OTA_START,           // OTA_submodo_valori - OTA__packet_start
            OTAUPL_OTA_SEND_PKT,        // OTA__packet_send
            OTAUPL_OTA_END,             // op OTA - OTA_submodo_end
            OTAUPL_OTA_UNCONN,          // riconnessone alla modalità FW UPDATE
            OTAUPL_WAIT_REBOOT,         // attesa reboot modulo radio
            OTAUPL_VER_CONN,            // connessione per verificare avvenuto cambio versione FW
            OTAUPL_VER_GET_INFO,        // recupero info nodo in modalità FW UPDATE
            OTAUPL_VER_UNCONN,          // teardown per verifica
            OTAUPL_DONE,                // operazione terminata con successo
            OTAUPL_ERROR,               // errore nell'operazione di upload
            OTAUPL_MULTI_NEXT,          // avanzamento ripetizione ota_multipla

            MAINTEST_NORMAL_OPER,

            EXECTEST_NORMAL_OPER,
            EXECTEST_START,
            EXECTEST_FADER_ALL,
            EXECTEST_PAUSE1,
            EXECTEST_FADER_SINGLE,
            EXECTEST_PAUSE2,
            EXECTEST_LAMP,
            EXECTEST_PAUSE3,
            EXECTEST_USER_STOP,
            EXECTEST_ERROR
        }

        // ====================================================== codici di errore delle pagine
        private enum page_error
        {
            /// <summary>
            /// Page errors start at 1000; the codes pinned at 10000 below mark helper return values
            /// that the machines do not expect.
            /// </summary>
            NONE = 1000,
            AUTCON_TEAR_INV_PERIF,
            AUTCON_UNCONN_BLE_ERROR,
            AUTCON_UNCONN_TIMEOUT,
            AUTCON_DISCO_BLE_ERROR,
            AUTCON_DISCO_BLE_OFF,
            AUTCON_CONN_BLE_ERROR,
            AUTCON_CONN_INVAL_PER,
            AUTCON_CONN_TIMEOUT,
            AUTCON_NODETAB_ERROR,
            AUTCON_NODETAB_TIMEOUT,
            AUTCON_DEVLIST_ERROR,
            AUTCON_DEVLIST_TIMEOUT,
            AUTCON_SWITC_SLAVE_ERR,
            AUTCON_SWITC_BLE_ERR,
            AUTCON_SWITC_TIMEOUT,
            OTASEL_NODEVICE,
            OTASEL_INVAL_PER,
            OTASEL_CONN_BLE_ERROR,
            OTASEL_CONN_TIMEOUT,
            OTASEL_CONN_INVAL_PER,
            OTAUPL_NODEVICE,
            OTAUPL_CONN_INVAL_PER,
            OTAUPL_CONN_BLE_ERROR,
            OTAUPL_CONN_TIMEOUT,
            OTAUPL_VERIF_INVAL_PER,
            OTAUPL_VERIF_BLE_ERROR,
            OTAUPL_VERIF_TIMEOUT,

            // errori interni: valore di ritorno non previsto
            AUTCON_UNCONN_RETV = 10000,
            AUTCON_DISCO_RETV,
            AUTCON_CONN_RETV,
            AUTCON_NODEST_RETV,
            AUTCON_DEVLIS_RETV,
            AUTCON_SWITCH_RETV,
            AUTCON_NODEMAP_RETV,
            AUTCON_OTASEL_RETV,
            OTASEL_CONN_RETV,
            OTASEL_UCONN_RETV,
            OTAUPL_CONN_RETV,
            OTAUPL_UNCONN_RETV,
        }

        // ===========================================================
        private void bg_loop_autoconnection_page()
        {
            long end_time;
            // The state is read once, so states set during this pass take effect on the next pass.
            page_state loc_state = autocon_info.state;
            end_time = my_code.global_data.timebase_ms.ElapsedMilliseconds;
            switch (loc_state)
            {
                case page_state.INIT:
                    // At INIT the return value is ignored; the call only logs the entry and clears
                    // the flag.
                    first_scan_autocon("init");
                    // A new event object on each INIT, which autoconn_page_event then reuses for
                    // the whole run.
                    bg_disco_evt_args = new bg_discovery_EventArgs();
                    bg_disco_evt_args.state = bg_conn_state.INIT;
                    // A new run may retry the node-table read once again.
                    nodetab_timeout_first = false;
                    // inizializzazioni varie dell'applicazione
                    autoconn_page_event(bg_conn_state.INIT, 0,"","",0,0,0);
                    set_state_autocon(page_state.AUTCON_WAIT);
                    break;

                case page_state.AUTCON_WAIT: // attendo di ricevere il comando di partenza da ui
                                             // in o modo di evitare richieste non corette
                    first_scan_autocon("wait");
                    // The start flag is consumed only when BLE permission is granted, so a request
                    // made earlier stays pending until the permission arrives.
                    if( my_code.global_data.BLE_permission_OK == true && flg_discovery_start == true)
                    {
                        flg_discovery_start = false;
                        // An existing connection is torn down first; otherwise discovery starts at
                        // once.
                        if (node_connection.is_connected() == true)
                        {
                            set_state_autocon(page_state.AUTCON_TEARDOWN);
                        }
                        else
                        {
                            set_state_autocon(page_state.AUTCON_DISCOVERY);
                        }
                    }
                    break;
                // =================================== section di teardown in caso di session connessa
                // ============================================================================================
                case page_state.AUTCON_TEARDOWN:
                    // The entry pass only starts the disconnect; the break means waiting begins on
                    // the next pass.
                    if( first_scan_autocon("teardown") == true )
                    {
                        if( node_connection.unconnect_start(loc_page_tag) == true)
                        {
                            autoconn_page_event(bg_conn_state.TEARDOWN);
                        }
                        else
                        {
                            // An invalid peripheral fails at once, without a TEARDOWN event.
                            set_error_autocon( page_error.AUTCON_TEAR_INV_PERIF);
                        }
                        break;
                    }
                    // Polled once per pass until it reports a result other than RUN.
                    connect_ret my_connect_ret = node_connection.unconnect_wait();
                    switch (my_connect_ret.exit_code)
                    {
                        case connect_exc.RUN:
                            break;
                        // Discovery starts right after a successful teardown.
                        case connect_exc.DONE:
                            // passo effetivo in scan_init
                            set_state_autocon(page_state.AUTCON_DISCOVERY);
                            break;
                        case connect_exc.BLE_ERROR:
                            set_error_autocon(page_error.AUTCON_UNCONN_BLE_ERROR);
                            break;
                        case connect_exc.TIMEOUT:
                            set_error_autocon(page_error.AUTCON_UNCONN_TIMEOUT);
                            break;
                        default:
                            bg_internal_error(bg_module.AUTOCON, page_state.AUTCON_TEARDOWN, page_error.AUTCON_UNCONN_RETV, (int)my_connect_ret.exit_code);
                            break;
                    }
                    break;

                // No shown code enters this state; it only logs its entry.
                case page_state.AUTCON_TEAR_WAIT: // wait event in uscita da teardown
                    first_scan_autocon("tear_wait");
                    break;

                // =================================== section di scan, select device e connect
                // ============================================================================================
                case page_state.AUTCON_DISCOVERY:
                    // The entry pass stamps the start of the timing chain, tells the UI and starts
                    // the scan.
                    if (first_scan_autocon("discovery") == true)
                    {
                        start_disco_ms = my_code.global_data.timebase_ms.ElapsedMilliseconds;
                        autoconn_page_event(bg_conn_state.START);
                        App.discovery.start(loc_page_tag);
                    }
                    else
                    {
                        discovery_retval ret_value = App.discovery.wait_hand();
                        switch (ret_value.exit_code)
                        {
                            case disco_hand_exc.RUN: // faccio la prima chiamata in direzione del discovery
                                // An event only when a device was added in this poll, so the UI
                                // count changes with each new device.
                                if (ret_value.dev_added == true)
                                {
                                    autoconn_page_event(bg_conn_state.IN_PROGRESS, ret_value.total_node_find);
                                }
                                break;

                            case disco_hand_exc.DONE: // discovery over
                                end_disco_ms = my_code.global_data.timebase_ms.ElapsedMilliseconds;
                                autoconn_page_event(bg_conn_state.SCAN_COMPLETE);
                                // The app mode decides what follows the scan: OTA device selection
                                // or the normal pick-and-connect path.
                                if( my_code.global_data.APP_mode == global_app_mode.OTA_OPERATION)
                                {
                                    set_state_autocon(page_state.AUTCON_OTA_SELECT);
                                }
                                else
                                {
                                    set_state_autocon(page_state.AUTCON_NORM_SELECT);
                                }
                                break;

                            case disco_hand_exc.BLE_ERROR:
                                set_error_autocon(page_error.AUTCON_DISCO_BLE_ERROR);
                                break;
                            // The UI is told that BLE is disabled before the machine moves to the
                            // error state.
                            case disco_hand_exc.BLE_OFF:
                                autoconn_page_event(bg_conn_state.BLE_DISABLED);
                                set_error_autocon(page_error.AUTCON_DISCO_BLE_OFF);
                                break;

                            default:
                                // Unexpected scan result: logged in full and the machine moves to
                                // AUTCON_ERROR.
                                internal_error_autocon(page_error.AUTCON_DISCO_RETV, (int)ret_value.exit_code);
                                break;
                        }
                    }
                    break;

                case page_state.AUTCON_NORM_SELECT: // processo di connessione su device
                    // All work happens on the entry pass, and every branch leaves this state.
                    if (first_scan_autocon("normal_select") == true)
                    {
                        // Zero devices clears the selected peripheral and reports that no device
                        // was found.
                        if (App.discovery.get_device_count() == 0)
                        {
                            my_code.global_data.selected_perif = null;
                            set_state_autocon(page_state.AUTCON_NODEVICE);
                        }
                        else if (my_code.global_data.fw_vers_2255_detect == true)
                        {
                            // Marks the older-firmware condition that AUTCON_DEVLIST also checks,
                            // and reports it at once without connecting.
                            my_code.global_data.fw_prev_242_detect = true;
                            set_state_autocon(page_state.AUTCON_FW_PREV_242);

                        } else {
                            // The discovery helper chooses the device; its name is used in the
                            // log, the events and the connection stage.
                            my_code.global_data.selected_perif = App.discovery.select_device(loc_page_tag);
                            last_selected_name = my_code.global_data.selected_perif.Name;
                            end_selection_ms = my_code.global_data.timebase_ms.ElapsedMilliseconds;
                            my_debug.message_tag(true, "selected_device : " + last_selected_name, loc_page_tag);
                            autoconn_page_event(bg_conn_state.DEV_SELECTED, 0, last_selected_name);
                            set_state_autocon(page_state.AUTCON_CONNECT);
                        }
                    }
                    break;

                case page_state.AUTCON_CONNECT:
                    if (first_scan_autocon("connect") == true)
                    {
                        // The connection starts on the selected peripheral; a false result fails
                        // at once as an invalid peripheral.
                        if (node_connection.connect_start(my_code.global_data.selected_perif, loc_page_tag) == true)
                        {
                            autoconn_page_event(bg_conn_state.CONNECTING, 0, last_selected_name);
                        }
                        else
                        {
                            set_error_autocon(page_error.AUTCON_CONN_INVAL_PER);
                        }
                    }
                    else
                    {
                        connect_ret cnx_ret = node_connection.connect_hand();
                        switch (cnx_ret.exit_code)
                        {
                            case connect_exc.RUN:
                                // Only a change in link-layer state is logged and sent, so the UI
                                // is not told the same state on every pass.
                                if (cnx_ret.change == true)
                                {
                                    string connect_state = cnx_ret.ll_state.ToString();
                                    string msg = "<connect_state: " + connect_state + ">";
                                    my_debug.message_tag(true, msg, loc_page_tag);
                                    autoconn_page_event(bg_conn_state.CONNECTING, 0, last_selected_name, connect_state);
                                }

                                break;
                            case connect_exc.DONE:
                                // Connection time stamped for the timing report.
                                end_connection_ms = my_code.global_data.timebase_ms.ElapsedMilliseconds;
                                set_state_autocon(page_state.AUTCON_NODETAB_STAT);
                                break;
                            case connect_exc.BLE_ERROR:
                                set_error_autocon(page_error.AUTCON_CONN_BLE_ERROR);
                                break;
                            case connect_exc.TIMEOUT:
                                set_error_autocon(page_error.AUTCON_CONN_TIMEOUT);
                                break;
                            case connect_exc.INVAL_PER:
                                set_error_autocon(page_error.AUTCON_CONN_INVAL_PER);
                                break;
                            default:
                                internal_error_autocon(page_error.AUTCON_CONN_RETV, (int)cnx_ret.exit_code);
                                break;
                        }
                    }
                    break;

                // =================================== routine discovery dei nodi abbinati
                case page_state.AUTCON_NODETAB_STAT:
                    if (first_scan_autocon("get_nodetab_status") == true)
                    {
                        // Node-table status read begins; the GET_NODETAB event carries last_name.
                        node_utility.get_nodetab_status_start(loc_page_tag);
                        autoconn_page_event(bg_conn_state.GET_NODETAB);
                    } else
                    {
                        nodetab_stat_ret nodetab_ret = node_utility.get_nodetab_status_hand();
                        switch (nodetab_ret.exit_code)
                        {
                            case nodetab_stat_exc.RUN:
                                // A count-down update is sent only when the helper reports a
                                // change.
                                if (nodetab_ret.changed == true)
                                {
                                    autoconn_page_event(bg_conn_state.GET_NODETAB, 0,"","", 0, 0, nodetab_ret.count_down);
                                }
                                break;
                            // Older firmware found while reading the node table; the rest of the
                            // setup is skipped.
                            case nodetab_stat_exc.FW_PREV_242:
                                set_state_autocon(page_state.AUTCON_FW_PREV_242);
                                break;
                            case nodetab_stat_exc.DONE:
                                end_node_state_ms = my_code.global_data.timebase_ms.ElapsedMilliseconds;
                                set_state_autocon(page_state.AUTCON_SETUP);
                                break;

                            case nodetab_stat_exc.BLE_ERROR:
                                set_error_autocon(page_error.AUTCON_NODETAB_ERROR);
                                break;
                            case nodetab_stat_exc.TIMEOUT:
                                // First timeout: the same state is set again, so its entry pass
                                // restarts the read. Second timeout in the same run: AUTCON_ERROR
                                // with NODETAB_TIMEOUT, which hand_error_condiction reports to the
                                // UI as NOT_FOUND.
                                if( nodetab_timeout_first == false)
                                {
                                    nodetab_timeout_first = true;
                                    set_state_autocon(page_state.AUTCON_NODETAB_STAT);
                                } else
                                {
                                    set_error_autocon(page_error.AUTCON_NODETAB_TIMEOUT);
                                }
                                break;
                            default:
                                internal_error_autocon(page_error.AUTCON_NODEST_RETV, (int)nodetab_ret.exit_code);
                                break;
                        }
                    }
                    break;

                case page_state.AUTCON_SETUP:
                    {
                        // Runs in one pass: node_setup is called once and the machine goes
                        // straight to the device list.
                        first_scan_autocon("initial node_setup");
                        node_utility.node_setup(loc_page_tag);
                        end_node_setup_ms = my_code.global_data.timebase_ms.ElapsedMilliseconds;
                        set_state_autocon(page_state.AUTCON_DEVLIST);
                        break;
                    }

                // =================================== routine avvio operatività normale
                case page_state.AUTCON_DEVLIST: // lettura elenco device in tutto il sistema 1-8
                    if (first_scan_autocon("read_device_list") == true)
                    {
                        // Starts reading the device list of the whole system.
                        node_read_data.get_nodelist_start(loc_page_tag);
                    }
                    else
                    {
                        getlist_ret list_ret = node_read_data.get_nodelist_hand();
                        switch (list_ret.exit_code)
                        {
                            case get_list_exc.RUN:
                                // The block progress event is sent on every RUN pass, not only on
                                // change.
                                autoconn_page_event(bg_conn_state.GET_NODE_LIST, 0,"","", list_ret.curr_bloxk, list_ret.max_block);
                                break;
                            case get_list_exc.DONE:
                                end_read_list_ms = my_code.global_data.timebase_ms.ElapsedMilliseconds;
                                // The older-firmware flag wins over the node count. With more than
                                // one node the nodes are switched first; a single node goes
                                // straight to the map read.
                                if (my_code.global_data.fw_prev_242_detect == true)
                                {
                                    set_state_autocon(page_state.AUTCON_FW_PREV_242);
                                }
                                else if (node_list.get_node_num() > 1)
                                {
                                    set_state_autocon(page_state.AUTCON_SWITCH_TX);
                                }
                                else
                                {
                                    set_state_autocon(page_state.AUTCON_READ_MAP);
                                }
                                break;
                            case get_list_exc.BLE_ERROR:
                                set_error_autocon(page_error.AUTCON_DEVLIST_ERROR);
                                break;
                            case get_list_exc.TIMEOUT:
                                set_error_autocon(page_error.AUTCON_DEVLIST_TIMEOUT);
                                break;
                            default:
                                internal_error_autocon(page_error.AUTCON_DEVLIS_RETV, (int)list_ret.exit_code);
                                break;
                        }
                    }
                    break;

                case page_state.AUTCON_SWITCH_TX: // switch RX->TX dei vari nodi sotto discovery
                    // first_state is called directly here, with the same effect as
                    // first_scan_autocon.
                    if (first_state(ref autocon_info, autocon_page_msg, "switch tx") == true)
                    {
                        node_utility.switch_tx_start(loc_page_tag);
                        autoconn_page_event(bg_conn_state.SET_SLAVE);
                    }
                    else
                    {
                        switch_ret switch_tx_ret = node_utility.switch_tx_hand();
                        switch (switch_tx_ret.exit_code)
                        {
                            case switch_tx_exc.RUN:
                                if (switch_tx_ret.update == true)
                                {
                                    // The counts are kept for AUTCON_END_SWITCH and for every
                                    // later event.
                                    nodi_visibili = switch_tx_ret.nodi_totali;
                                    nodi_in_rx = switch_tx_ret.nodi_in_RX;
                                    autoconn_page_event(bg_conn_state.SET_SLAVE,0,"","", 0,0, switch_tx_ret.count_down);
                                }
                                break;
                            case switch_tx_exc.DONE:
                                end_switch_tx_ms = my_code.global_data.timebase_ms.ElapsedMilliseconds;
                                set_state_autocon(page_state.AUTCON_END_SWITCH);
                                break;
                            // Each switch failure tells the UI SELECT_ERROR before the machine
                            // goes to the error state.
                            case switch_tx_exc.SLAVE_FAIL:
                                autoconn_page_event(bg_conn_state.SELECT_ERROR);
                                set_error_autocon(page_error.AUTCON_SWITC_SLAVE_ERR);
                                break;
                            case switch_tx_exc.BLE_ERROR:
                                autoconn_page_event(bg_conn_state.SELECT_ERROR);
                                set_error_autocon(page_error.AUTCON_SWITC_BLE_ERR);
                                break;
                            case switch_tx_exc.TIMEOUT:
                                autoconn_page_event(bg_conn_state.SELECT_ERROR);
                                set_error_autocon(page_error.AUTCON_SWITC_TIMEOUT);
                                break;
                            default:
                                internal_error_autocon(page_error.AUTCON_SWITCH_RETV, (int)switch_tx_ret.exit_code);
                                break;
                        }
                    }
                    break;

                case page_state.AUTCON_END_SWITCH:
                    if( first_state(ref autocon_info, autocon_page_msg, "end switch") == true)
                    {
                        autoconn_page_event(bg_conn_state.SET_SLAVE_END);
                        // The entry pass tells the UI the switch is over and stamps the start of a
                        // 1 s settle period.
                        end_switch_timer = my_code.global_data.timebase_ms.ElapsedMilliseconds;
                    } else
                    {
                        long curr_time = my_code.global_data.timebase_ms.ElapsedMilliseconds;
                        // Example: stamp 4000 and now 5001 gives 1001 > 1000, so the counts are
                        // compared in that pass and the map read starts.
                        if( curr_time - end_switch_timer > 1000)
                        {
                            // All visible nodes in RX marks the switch complete; otherwise it is
                            // partial, and the machine goes on either way.
                            if( nodi_visibili == nodi_in_rx)
                            {
                                switch_tx_OK = true;
                                my_debug.message_tag(true, "commutazione TX completa ...", loc_page_tag);
                            } else
                            {
                                switch_tx_OK = false;
                                my_debug.message_tag(true, "commutazione TX parziale ...", loc_page_tag);
                            }
                            set_state_autocon(page_state.AUTCON_READ_MAP);
                        }
                    }
                    break;

                // =================================== letture mappa nodi sotto discovery
                case page_state.AUTCON_READ_MAP:
                    if (first_state(ref autocon_info, autocon_page_msg, "read node map") == true)
                    {
                        node_read_data.get_nodemap_start(loc_page_tag);
                    }
                    else
                    {
                        getmap_ret map_ret = node_read_data.get_nodemap_hand();
                        get_map_exc get_map_state = map_ret.exit_code;
                        if( get_map_state == get_map_exc.RUN)
                        {
                            // RUN leaves the switch with break, so the poll repeats on the next
                            // pass.
                            break;
                        }
                        // DONE ends a normal run; any other exit code counts as an internal error.
                        if( get_map_state == get_map_exc.DONE)
                        {
                            end_autocon_proc_ms = my_code.global_data.timebase_ms.ElapsedMilliseconds;
                            set_state_autocon(page_state.AUTCON_NORM_DONE);
                        } else
                        {
                            internal_error_autocon(page_error.AUTCON_NODEMAP_RETV, (int)map_ret.exit_code);
                        }
                    }
                    break;

                // =================================== section di esecuzione OTA
                case page_state.AUTCON_OTA_SELECT:
                    if (first_state(ref autocon_info, autocon_page_msg, "ota_select") == true)
                    {
                        // OTA mode picks devices through the OTA helper instead of connecting to
                        // one.
                        ota_node_utility.OTA_select_start(loc_page_tag);
                    }
                    else
                    {
                        OTA_hand_ret OTA_retval = ota_node_utility.OTA_select_hand();
                        OTA_hand_exc OTA_state = OTA_retval.exit_code;
                        switch (OTA_state)
                        {
                            case OTA_hand_exc.RUN:
                                if (OTA_retval.update == true)
                                {
                                    string infopari = "dev " + String.Format("{0:D2}", OTA_retval.curr_device);
                                    infopari += " of " + String.Format("{0:D2}", OTA_retval.num_device);
                                    // Each update sends a DEV_SELECTED event with the device
                                    // count, name and "dev NN of NN" text; its name also becomes
                                    // last_name.
                                    autoconn_page_event(bg_conn_state.DEV_SELECTED, OTA_retval.num_device, OTA_retval.name, infopari);
                                }
                                break;
                            case OTA_hand_exc.DONE:
                                set_state_autocon(page_state.AUTCON_OTA_DONE);
                                break;
                            default:
                                internal_error_autocon(page_error.AUTCON_OTASEL_RETV, (int)OTA_retval.exit_code);
                                break;
                        }
                    }
                    break;


                // =================================== stato selezione fallita
                case page_state.AUTCON_NODEVICE:
                    // Runs in one pass: reports NOT_FOUND, then AUTCON_NORM_DONE follows with
                    // NORM_SEL_OK and the timing report.
                    first_state(ref autocon_info, autocon_page_msg, "no_device_select");
                    autoconn_page_event(bg_conn_state.NOT_FOUND);
                    set_state_autocon(page_state.AUTCON_NORM_DONE);
                    break;

                case page_state.AUTCON_FW_PREV_242:
                    // Like the no-device path: reports the older firmware, then ends through
                    // AUTCON_NORM_DONE.
                    first_scan_autocon("FW precedente a 2.4.2");
                    autoconn_page_event(bg_conn_state.FW_VERS_242);
                    set_state_autocon(page_state.AUTCON_NORM_DONE);
                    break;

                // =================================== section di END di successo o errore
                case page_state.AUTCON_NORM_DONE: // selezione normale terminata con successo
                    // The entry pass prints the timing report and sends NORM_SEL_OK; the next pass
                    // goes back to idle, where a new enable_discovery call can start another run.
                    if (first_scan_autocon("normal_done_ok") == true)
                    {
                        end_autocon_proc_ms = my_code.global_data.timebase_ms.ElapsedMilliseconds;
                        BLE_print_connection_statistic();
                        autoconn_page_event(bg_conn_state.NORM_SEL_OK);
                    }
                    else
                    {
                        // Back to idle; this does not go through INIT, so the event object and the
                        // retry flag stay as they are.
                        set_state_autocon(page_state.AUTCON_WAIT);
                    }
                    break;

                case page_state.AUTCON_OTA_DONE: // selezione per scan FW terminata con successo
                    if (first_scan_autocon("OTA_done_ok") == true)
                    {
                        autoconn_page_event(bg_conn_state.OTA_SEL_OK);
                    }
                    else
                    {
                        set_state_autocon(page_state.AUTCON_WAIT);
                    }
                    break;

                // No shown code enters this state and it does nothing.
                case page_state.AUTCON_SWITC_TX_ERR:
                    break;

                case page_state.AUTCON_ERROR: // stato di esecuzione anomala
                    // Runs in one pass: logs the saved failure, lets hand_error_condiction tell
                    // the UI if needed, and goes back to idle.
                    first_scan_autocon("done_error");
                    print_error_condiction(ref autocon_info);
                    hand_error_condiction();
                    set_state_autocon(page_state.AUTCON_WAIT);
                    break;

                default:
                    break;
            }
        }

        private void hand_error_condiction()
        {
            // Only the node-table timeout is reported to the UI, as NOT_FOUND; other failures go
            // back to idle without an event.
            if ( autocon_info.err_code == page_error.AUTCON_NODETAB_TIMEOUT)
            {
                // anomalia di mancato invio nodetab
                // prepara e invia risulatati attuali
                autoconn_page_event(bg_conn_state.NOT_FOUND);
            }
        }

        private page_state start_state_selection()
        {
            // OTA mode, or arrival from the auto-connection page, which has already read the node
            // data, starts in normal operation; any other arrival reads the node list first.
            page_state pag_state;
            if (my_code.global_data.APP_mode == global_app_mode.OTA_OPERATION)
            {
                // modo ota lo salto tutto e torno alla operazione normale
                pag_state = page_state.DEVSEL_NORMAL_OPER;
            }
            else if (my_code.global_data.prev_page == page_select.AUTO_CONNECTION)
            {
                // proviene da auto_connection che ha già fatto una read_info
                pag_state = page_state.DEVSEL_NORMAL_OPER;
            } else
            {
                // lettura list node + riconnessione panel per stato aggiornato
                pag_state = page_state.DEVSEL_READ_INFO;
            }
            return pag_state;
        }
        private bool first_scan_autocon(string message)
        {
            return first_state(ref autocon_info, autocon_page_msg, message);
        }
        private void set_state_autocon(page_state new_state)
        {
            set_state(ref autocon_info, new_state);
        }
        private void set_error_autocon(page_error err_code)
        {
            // The failing state is saved before the switch, so the error state can report where it
            // happened.
            autocon_info.err_state = autocon_info.state;
            autocon_info.err_code = err_code;
            set_state(ref autocon_info, page_state.AUTCON_ERROR);
        }
        /// <summary>
        /// Logs the unexpected value with the module and state, then moves to AUTCON_ERROR like
        /// set_error_autocon.
        /// </summary>
        private void internal_error_autocon(page_error err_code, int data)
        {
            autocon_info.err_state = autocon_info.state;
            autocon_info.err_code = err_code;
            bg_internal_error(bg_module.AUTOCON, autocon_info.state, err_code, data);
            set_state(ref autocon_info, page_state.AUTCON_ERROR);
        }


        // =======================================================================================
        // ================================================ funzioni di API 
        // =======================================================================================
        public void enable_discovery()
        {
            // Only raises the flag; AUTCON_WAIT starts the run once BLE permission is also
            // granted.
            flg_discovery_start = true;
        }
        public void disable_discovery()
        {

        }
        /// <summary>
        /// Each phase time is the difference between neighbouring stamps, so the partials add up to
        /// end_autocon_proc_ms minus start_disco_ms and the two totals always match. Example:
        /// stamps 0, 3000, 3010, 4500 … 8000 give discovery 3000, selection 10, connection 1490,
        /// and so on, total 8000. A stamp not refreshed in this run keeps the value it last had.
        /// </summary>
        private void BLE_print_connection_statistic()
        {
            my_debug.message_tag_start(true, msg_connection_statistic, loc_page_tag);
            string msg;
            long time_parziale;
            long time_somma = 0;
            long time_totale;
            time_parziale = end_disco_ms - start_disco_ms;
            time_somma += time_parziale;
            print_timing_info("discovery   : ", end_disco_ms, time_parziale);
            time_parziale = end_selection_ms - end_disco_ms;
            time_somma += time_parziale;
            print_timing_info("selection   : ", end_selection_ms, time_parziale);
            time_parziale = end_connection_ms - end_selection_ms;
            time_somma += time_parziale;
            print_timing_info("connection  : ", end_connection_ms, time_parziale);
            time_parziale = end_node_state_ms - end_connection_ms;
            time_somma += time_parziale;
            print_timing_info("node_state  : ", end_node_state_ms, time_parziale);
            time_parziale = end_node_setup_ms - end_node_state_ms;
            time_somma += time_parziale;
            print_timing_info("node_setup  : ", end_node_setup_ms, time_parziale);
            time_parziale = end_read_list_ms - end_node_setup_ms;
            time_somma += time_parziale;
            print_timing_info("read_list   : ", end_read_list_ms, time_parziale);
            time_parziale = end_switch_tx_ms - end_read_list_ms;
            time_somma += time_parziale;
            print_timing_info("switch_TX   : ", end_switch_tx_ms, time_parziale);
            time_parziale = end_autocon_proc_ms - end_switch_tx_ms;
            time_somma += time_parziale;
            print_timing_info("end_autconn : ", end_autocon_proc_ms, time_parziale);
            // Total from the first and last stamps, printed next to the sum of the partials.
            time_totale = end_autocon_proc_ms - start_disco_ms;
            msg = "totale      : " + String.Format("{0:D5} - {1:D5}", time_somma, time_totale);
            my_debug.message_tag(true, msg, loc_page_tag);
            my_debug.message_tag_end(true, msg_connection_statistic, loc_page_tag);
        }
        /// <summary>
        /// Writes the title and the partial only; the total argument does not appear in the output.
        /// </summary>
        private static void print_timing_info(string title, long total, long parzial)
        {
            string msg;
            msg = title;
            msg += String.Format("{0:D5}", parzial);
            my_debug.message_tag(true, msg, loc_page_tag);
        }


        // ================================================================ pagina di device selection
        //
        // ====================================================== stati di esecuzione controller BG

        public enum deque_code
        {
            /// <summary>
            /// What bg_loop_BLE_dequeue did with the entry it took; CR_WR_ACK asks the caller to
            /// wait for the command result.
            /// </summary>
            NONE = 0,
            CR_WR,      // presente CRR-WR non gestita
            CR_WR_ACK,  // CR_WR prevede lo stato 0x01 su SR
            DB6_WR,
            SR_RD
        }

        // ========================================================================================
        // gestioni stati e eventi
        private void bg_loop_device_selection_page()
        {
            // Device-selection machine: INIT announces the page, then normal operation polls the
            // panel and the UI queue, with side trips to read debug data or to wait for a command
            // result.
            switch (devsel_info.state)
            {
                case page_state.INIT:
                    // Runs in one pass: the page entry call, a device-list event for the UI, then
                    // normal operation.
                    first_scan_devsel("init");
                    user_interface_API.on_page_devicesel_entry();
                    ui_device_list_updated_hand();
                    set_state_devsel(page_state.DEVSEL_NORMAL_OPER);
                    break;

                case page_state.DEVSEL_NORMAL_OPER:
                    // The entry pass refreshes the status register and logs its summary, then may
                    // go to the debug read; it does not poll the queue in that pass.
                    if (first_scan_devsel("normal operation") == true)
                    {
                        // aggiornamento dati di stato e eventuali debug
                        caracteristic_read_write.read_status_register(false);
                        caracteristic_read_write.print_SR();
                        // The data version byte, debug queue size and node-table status all come
                        // from the register just read.
                        byte SR_data_ver = caracteristic_read_write.get_SR_data_version();
                        byte debug_que_size = caracteristic_read_write.get_debug_queue_size();
                        byte nodetab_status = caracteristic_read_write.get_node_tab_status();
                        string msg;
                        msg = "dbg_que:" + String.Format("{0:D3} ", debug_que_size);
                        msg += "node_tab:" + String.Format("{0:X2} ", nodetab_status);
                        msg += "SR_rev:" + String.Format("{0:X2}", SR_data_ver);
                        my_debug.message_tag(true, msg, loc_page_tag);
                        caracteristic_read_write.print_node_tab_status(loc_page_tag, true);

                        // Example: data version 0x21 (bit 0x20 set) with 3 queued debug items
                        // starts a debug read; 0x01 or an empty queue stays in normal operation.
                        if ((SR_data_ver & 0x20) > 0 && debug_que_size > 0)
                        {
                            set_state_devsel(page_state.DEVSEL_READ_DEBUG);
                        }
                        break;
                    }
                    // Panel status once a second; connection loss is checked only in normal app
                    // mode, not during OTA work.
                    if (bg_timer_flg == true)
                    {
                        get_panel_status(bg_print_info);
                        if(my_code.global_data.APP_mode == global_app_mode.NORMAL_OPERATION)
                        {
                            BLE_connection_lost_hand();
                        }
                    }
                    // Only a CR write that needs confirmation changes state; other entries are
                    // finished inside the dequeue call.
                    if (bg_loop_BLE_dequeue(bg_print_info) == deque_code.CR_WR_ACK)
                    {
                        set_state_devsel(page_state.DEVSEL_COMMAND_ACK);
                    }
                    break;

                case page_state.DEVSEL_READ_INFO:
                    // Re-reads the node list; on success the UI gets a device-list event and the
                    // debug read follows, while a BLE error or timeout returns to normal
                    // operation.
                    if (first_scan_devsel("read_info") == true)
                    {
                        node_read_data.get_nodelist_start(loc_page_tag);
                    }
                    else
                    {
                        getlist_ret list_ret = node_read_data.get_nodelist_hand();
                        switch( list_ret.exit_code)
                        {
                            case get_list_exc.RUN:
                                break;
                            case get_list_exc.DONE:
                                ui_device_list_updated_hand();
                                set_state_devsel(page_state.DEVSEL_READ_DEBUG);
                                break;
                            case get_list_exc.BLE_ERROR:
                            case get_list_exc.TIMEOUT:
                                set_state_devsel(page_state.DEVSEL_NORMAL_OPER);
                                break;
                        }
                    }
                    break;

                case page_state.DEVSEL_READ_DEBUG:
                    if (first_scan_devsel("read_debug") == true)
                    {
                        // Same debug read as the miscellaneous page, with false as the second
                        // argument; every result returns to normal operation.
                        node_read_data.get_debug_start(loc_page_tag, false);
                    }
                    else
                    {
                        getdebug_ret debug_ret = node_read_data.get_debug_hand();
                        switch (debug_ret.exit_code)
                        {
                            case get_debug_exc.RUN:
                                break;
                            case get_debug_exc.DONE:
                                set_state_devsel(page_state.DEVSEL_NORMAL_OPER);
                                break;
                            case get_debug_exc.BLE_ERROR:
                            case get_debug_exc.TIMEOUT:
                                set_state_devsel(page_state.DEVSEL_NORMAL_OPER);
                                break;
                        }
                    }
                    break;

                case page_state.DEVSEL_COMMAND_ACK:
                    // The entry pass prepares the wait; the following passes run one step each
                    // until a DONE status or the 50-read timeout.
                    if (first_scan_devsel("command ack") == true)
                    {
                        ACK_wait_start(ref devsel_info);
                    }
                    else
                    {
                        if (ACK_wait_exec(ref devsel_info) == true)
                        {
                            set_state_devsel(page_state.DEVSEL_NORMAL_OPER);
                        }
                    }
                    break;
            }
        }

        private void ui_device_list_updated_hand()
        {
            my_debug.message_tag(true, "<device_list_updated_hand>", loc_page_tag);
            // Marks the device list as updated and raises bgloop_event; without a subscriber only
            // the log line is written.
            if (bgloop_event != null)
            {
                bgloop_evt_args.BLE_connection_lost = false;
                bgloop_evt_args.device_list_updated = true;
                bgloop_evt_args.slave_device_changed = false;
                bgloop_event(this, bgloop_evt_args);
            }
        }
        private bool first_scan_devsel(string message)
        {
            return first_state(ref devsel_info, devsel_page_msg, message);
        }
        private void set_state_devsel(page_state new_state)
        {
            set_state(ref devsel_info, new_state);
        }


        // =======================================================================================
        // funzioni e stati e eventi per gestione sottostati per topmenu page
        private void bg_loop_topmenu_page()
        {
            // Top-menu machine: announces the page, then each second queues a status read and
            // checks the panel and the link, and on every pass serves one queued request.
            switch (topmenu_info.state)
            {
                case page_state.INIT:
                    first_scan_topmenu("init");
                    user_interface_API.on_page_topmenu_entry(true);
                    set_state_topmenu(page_state.TOPMEN_NORMAL_OPER);
                    break;

                case page_state.TOPMEN_NORMAL_OPER:
                    first_scan_topmenu("normal operation");
                    if( bg_timer_flg == true)
                    {
                        // Cleared here so that nothing later in this pass sees the tick; bg_loop
                        // would clear it at the end anyway.
                        bg_timer_flg = false;
                        // Queues a status read that a later dequeue call carries out, on this pass
                        // or a later one.
                        ui_BLE_queue.get_SR_enqueue();
                        get_panel_status(bg_print_info);
                        BLE_connection_lost_hand();
                    }
                    bg_loop_BLE_dequeue(bg_print_info);
                    break;
            }
        }
        private bool first_scan_topmenu(string message)
        {
            return first_state(ref topmenu_info, topmenu_page_msg, message);
        }
        private void set_state_topmenu(page_state new_state)
        {
            set_state(ref topmenu_info, new_state);
        }


        // =======================================================================================
        // ================================================ funzioni e stati e eventi per lavoro pickers
        private void bg_loop_pickers_page()
        {
            page_state loc_state;
            long curr_time;

            // Pickers machine: INIT tells the panel which light mode the page uses; normal
            // operation serves UI writes and, after each burst of DB6 writes, sends the final
            // value once.
            loc_state = pickers_info.state;
            switch (loc_state)
            {
                case page_state.INIT:
                    first_scan_pickers("init");
                    // INIT waits here until the UI flags a LED mode change; without it the state
                    // stays INIT.
                    if (my_code.global_data.LED_mode_change == true)
                    {
                        my_code.global_data.LED_mode_change = false;
                        bool operational = true;
                        // Each mode maps to the page and DB6 data ID the panel should use.
                        switch (my_code.global_data.curr_LED_mode)
                        {
                            case LED_mode.CCT:
                                ui_BLE_queue.set_peripheral_page_data_ID(page_select.CCT, DB6_data_ID.DB6_ID_CCT, true);
                                break;
                            case LED_mode.HSI:
                                ui_BLE_queue.set_peripheral_page_data_ID(page_select.HSI, DB6_data_ID.DB6_ID_HSI, true);
                                break;
                            case LED_mode.RGBW:
                                ui_BLE_queue.set_peripheral_page_data_ID(page_select.RGBW, DB6_data_ID.DB6_ID_RGBW, true);
                                break;
                            case LED_mode.PRESET:
                                ui_BLE_queue.set_peripheral_page_data_ID(page_select.PRESET, DB6_data_ID.DB6_ID_PRESET, true);
                                break;
                            case LED_mode.EFFECT:
                                ui_BLE_queue.set_peripheral_page_data_ID(page_select.EFFECT, DB6_data_ID.DB6_ID_EFFECT, true);
                                break;
                            default:
                                // An unknown mode clears the flag but stays in INIT, so the page
                                // waits for the next mode change.
                                operational = false;
                                break;
                        }
                        if (operational == true)
                        {
                            set_state_pickers(page_state.PICKER_NORMAL_OPER);
                        }
                    }
                    break;

                case page_state.PICKER_NORMAL_OPER:
                    first_scan_pickers("normal operation");
                    // Once a second: queue a status read, read the panel status, check the link.
                    if (bg_timer_flg == true)
                    {
                        ui_BLE_queue.get_SR_enqueue();
                        get_panel_status(bg_print_info);
                        BLE_connection_lost_hand();
                    }

                    // la gestione delle richieste avviene solo in caso di trasferimento avvenuto
                    // ma la gestione effetto finale dei trasferimenti avviene cmq
                    deque_code deque_res;
                    // The pass's dequeue result is kept, because a DB6 write restarts the
                    // quiet-gap timer below.
                    deque_res = bg_loop_BLE_dequeue(bg_print_info);
                    curr_time = my_code.global_data.timebase_ms.ElapsedMilliseconds;
                    if( deque_res == deque_code.DB6_WR)
                    {
                        DB6_retrigg_timer = curr_time;
                        DB6_updating = true;
                        // The first payload byte names the data type of the write.
                        DB6_last_ID = DB6_dequeue[0];
                    }
                    // Sent once per burst, 200 ms after the last write. Example: writes at 0, 100
                    // and 150 ms send the final value on the first pass after 350 ms.
                    if( DB6_updating == true && (curr_time- DB6_retrigg_timer) > 200)
                    {
                        DB6_updating = false;
                        string msg = "<aggiornamento finale DB6>  modo:";
                        // The last data ID chooses which last value the UI layer sends; an unknown
                        // ID sends nothing and is logged as undetermined.
                        switch( DB6_last_ID)
                        {
                            case (byte)DB6_data_ID.DB6_ID_CCT:
                                user_interface_API.send_last_CCT_value();
                                msg += DB6_data_ID.DB6_ID_CCT.ToString();
                                break;
                            case (byte)DB6_data_ID.DB6_ID_HSI:
                                user_interface_API.send_last_HSI_value();
                                msg += DB6_data_ID.DB6_ID_HSI.ToString();
                                break;
                            case (byte)DB6_data_ID.DB6_ID_RGBW:
                                user_interface_API.send_last_RGBW_value();
                                msg += DB6_data_ID.DB6_ID_RGBW.ToString();
                                break;
                            case (byte)DB6_data_ID.DB6_ID_PRESET:
                                user_interface_API.send_last_preset_value();
                                msg += DB6_data_ID.DB6_ID_PRESET.ToString();
                                break;
                            case (byte)DB6_data_ID.DB6_ID_EFFECT:
                                user_interface_API.send_last_effect_value();
                                msg += DB6_data_ID.DB6_ID_EFFECT.ToString();
                                break;
                            default:
                                msg += "indeterminato";
                                break;
                        }
                        my_debug.message_tag(true, msg, loc_page_tag);
                    }

                    // A new mode sends the machine back to INIT, which applies the mode and clears
                    // the flag.
                    if( my_code.global_data.LED_mode_change == true)
                    {
                        my_debug.message_tag(true, "<cambiato modo gestione LED>", loc_page_tag);
                        set_state_pickers(page_state.INIT);
                    }
                    break;
            }
        }
        private bool first_scan_pickers(string message)
        {
            return first_state(ref pickers_info, pickers_page_msg, message);
        }
        private void set_state_pickers(page_state new_state)
        {
            set_state(ref pickers_info, new_state);
        }


        // =======================================================================================
        // ================================================ funzioni e stati e eventi per lavoro miscel
        private void bg_loop_miscell_page()
        {
            page_state loc_state;
            loc_state = miscell_info.state;
            switch (loc_state)
            {
                case page_state.INIT:
                    first_scan_miscell("init");
                    set_state_miscell(page_state.MISCEL_NORMAL_OPER);
                    break;

                case page_state.MISCEL_NORMAL_OPER:
                    first_scan_miscell("normal operation");
                    // Serves the UI queue on every pass; this page does not poll the panel on the
                    // timer.
                    bg_loop_BLE_dequeue(bg_print_info);
                    // A debug request from miscell_get_debug_request is consumed here and starts
                    // the read on the next pass.
                    if (read_debug_request == true)
                    {
                        read_debug_request = false;
                        set_state_miscell(page_state.MISCELL_READ_DEBUG);
                    }
                    break;

                case page_state.MISCELL_READ_DEBUG:
                    if (first_scan_miscell("read_debug") == true)
                    {
                        // true as the second argument, unlike the devsel read; every result
                        // returns to normal operation.
                        node_read_data.get_debug_start(loc_page_tag, true);
                    }
                    else
                    {
                        getdebug_ret debug_ret = node_read_data.get_debug_hand();
                        switch (debug_ret.exit_code)
                        {
                            case get_debug_exc.RUN:
                                break;
                            case get_debug_exc.DONE:
                                set_state_miscell(page_state.MISCEL_NORMAL_OPER);
                                break;
                            case get_debug_exc.BLE_ERROR:
                            case get_debug_exc.TIMEOUT:
                                set_state_miscell(page_state.MISCEL_NORMAL_OPER);
                                break;
                        }
                    }
                    break;
            }
        }
        private bool first_scan_miscell(string message)
        {
            return first_state(ref miscell_info, miscell_page_msg, message);
        }
        private void set_state_miscell(page_state new_state)
        {
            set_state(ref miscell_info, new_state);
        }


        // =======================================================================================
        // ================================================ funzioni e stati e eventi per lavoro nodevice
        private void bg_loop_nodevice_page()
        {
            page_state loc_state;
            loc_state = nodevice_info.state;
            switch (loc_state)
            {
                case page_state.INIT:
                    first_scan_nodevice("init");
                    set_state_nodevice(page_state.NODEVI_NORMAL_OPER);
                    break;

                case page_state.NODEVI_NORMAL_OPER:
                    first_scan_nodevice("normal operation");
                    // This page only serves the UI queue.
                    bg_loop_BLE_dequeue(bg_print_info);
                    break;
            }
        }
        private bool first_scan_nodevice(string message)
        {
            return first_state(ref nodevice_info, nodevice_page_msg, message);
        }
        private void set_state_nodevice(page_state new_state)
        {
            set_state(ref nodevice_info, new_state);
        }



        // =======================================================================================
        // ================================================ funzioni e stati e eventi per lavoradispositivo
        private void bg_loop_device_setting()
        {
            switch (devsett_info.state)
            {
                case page_state.INIT:
                    first_scan_devsett("init");
                    set_state_devsett(page_state.DEVSET_NORMAL_OPER);
                    break;

                case page_state.DEVSET_NORMAL_OPER:
                    first_scan_devsett("normal operation");
                    // Same once-a-second polling as the other settings pages, then one queued
                    // request per pass.
                    if (bg_timer_flg == true)
                    {
                        ui_BLE_queue.get_SR_enqueue();
                        get_panel_status(bg_print_info);
                        BLE_connection_lost_hand();
                    }
                    bg_loop_BLE_dequeue(bg_print_info);
                    break;
            }
        }
        private bool first_scan_devsett(string message)
        {
            return first_state(ref devsett_info, devsett_page_msg, message);
        }
        private void set_state_devsett(page_state new_state)
        {
            set_state(ref devsett_info, new_state);
        }


        // =======================================================================================
        // ================================================ funzioni e stati e eventi per lavoro dmxset
        private void bg_loop_DMX_setting()
        {
            switch (dmxsett_info.state)
            {
                case page_state.INIT:
                    first_scan_dmxsett("init");
                    set_state_dmxsett(page_state.DMXSET_NORMAL_OPER);
                    break;

                case page_state.DMXSET_NORMAL_OPER:
                    first_scan_dmxsett("normal operation");
                    // Same pattern as the device-settings page: status poll and link check once a
                    // second, one queued request per pass.
                    if (bg_timer_flg == true)
                    {
                        ui_BLE_queue.get_SR_enqueue();
                        get_panel_status(bg_print_info);
                        BLE_connection_lost_hand();
                    }
                    bg_loop_BLE_dequeue(bg_print_info);
                    break;
            }
        }
        private bool first_scan_dmxsett(string message)
        {
            return first_state(ref dmxsett_info, dmxsett_page_msg, message);
        }
        private void set_state_dmxsett(page_state new_state)
        {
            set_state(ref dmxsett_info, new_state);
        }


        // =======================================================================================
        // ============ funzioni e stati e eventi per modalità identificazione
        // comandi dalla UI verso il task di background
        private enum OTA_BGTASK_CMD
        {
            NONE = 0,
            IDENTIFY,
            DOWN_SING,
            DOWN_ALL,
        }

        public void set_command_identify( int sel)
        {
            // The selection is set before the command that the background loop acts on.
            OTA_selection = sel;
            OTA_bg_command = OTA_BGTASK_CMD.IDENTIFY;
        }
        private void bg_loop_OTA_selection()
        {
            // Identify machine: waits for an IDENTIFY command, connects to the chosen device,
            // holds identify on for about 3 s, disconnects and goes back to waiting.
            switch (otasel_info.state)
            {
                case page_state.INIT:
                    // bootstrap condiction ====================================================================================
                    first_scan_otasel("init");
                    set_state_otasel(page_state.OTASEL_NORMAL_OPER);
                    break;

                case page_state.OTASEL_NORMAL_OPER:
                    first_scan_otasel("normal operation");
                    // Only the connection-loss check runs on the tick; this page does not poll the
                    // panel.
                    if( bg_timer_flg == true)
                    {
                        BLE_connection_lost_hand();
                    }
                    bg_loop_BLE_dequeue(bg_print_info);
                    // Only IDENTIFY is taken here; a download command stays in OTA_bg_command
                    // until the upload page takes it.
                    if( OTA_bg_command == OTA_BGTASK_CMD.IDENTIFY)
                    {
                        // The command is copied and cleared before it is acted on, so each command
                        // is handled once.
                        OTA_BGTASK_CMD command = OTA_bg_command;
                        OTA_bg_command = OTA_BGTASK_CMD.NONE;
                        if( command== OTA_BGTASK_CMD.IDENTIFY)
                        {
                            set_state_otasel(page_state.OTASEL_IDENT_SELECT);
                        }
                    }
                    break;

                // ----------------------------- section for device identify
                case page_state.OTASEL_IDENT_SELECT:
                    // Runs in one pass and always leaves the state: to the connection, to done for
                    // early firmware, or to the error state.
                    first_scan_otasel("indentify_device_select");
                    string msg = "selezionato dispositivo ";
                    msg += String.Format("{0:D2}", OTA_selection);
                    // ricupera il periferico selezionato e memorizza
                    IPeripheral sel_perif;
                    // The discovery helper returns the peripheral at OTA_selection, or null when
                    // there is none.
                    sel_perif = App.discovery.node_discovery_select_curr_perif(OTA_selection, false);
                    if ( sel_perif != null)
                    {
                        my_code.global_data.selected_perif = sel_perif;
                        msg += " name :";
                        msg += my_code.global_data.selected_perif.Name;
                        // Devices with early firmware names skip the connection and end at once.
                        if (node_utility.old_firmware_version(sel_perif.Name) == true)
                        {
                            msg += "FW first versions detected";
                            set_state_otasel(page_state.OTASEL_IDENT_DONE);
                        }
                        else
                        {
                            // The stamp marks the start of the identify run.
                            OTA_start_ms = my_code.global_data.timebase_ms.ElapsedMilliseconds;
                            App.discovery.print_curr_perif(OTA_selection, loc_page_tag);
                            set_state_otasel(page_state.OTASEL_IDENT_CONN);
                        }
                    }
                    else
                    {
                        msg += " mancata selezione periferico";
                        set_error_otasel(page_error.OTASEL_NODEVICE);
                    }
                    my_debug.message_tag(true, msg, loc_page_tag);
                    break;

                case page_state.OTASEL_IDENT_CONN:
                    if (first_scan_otasel("identify_conn") == true)
                    {
                        // A false start fails at once; the break makes the polling begin on the
                        // next pass.
                        if (node_connection.connect_start(my_code.global_data.selected_perif, loc_page_tag) == false)
                        {
                            // periferico non consentito o già connesso
                            set_error_otasel(page_error.OTASEL_INVAL_PER);
                        }
                        break;
                    }

                    // Polled once per pass; DONE goes on to sending identify, and each failure has
                    // its own error code.
                    connect_ret connect_ret = node_connection.connect_hand();
                    switch (connect_ret.exit_code)
                    {
                        case connect_exc.RUN:
                            break;
                        case connect_exc.DONE:
                            set_state_otasel(page_state.OTASEL_IDENT_SEND);
                            break;
                        case connect_exc.BLE_ERROR:
                            set_error_otasel(page_error.OTASEL_CONN_BLE_ERROR);
                            break;
                        case connect_exc.TIMEOUT:
                            set_error_otasel(page_error.OTASEL_CONN_TIMEOUT);
                            break;
                        case connect_exc.INVAL_PER:
                            set_error_otasel(page_error.OTASEL_CONN_INVAL_PER);
                            break;
                        default:
                            internal_error_otasel(page_error.OTASEL_CONN_RETV, (int)connect_ret.exit_code);
                            break;
                    }
                    break;

                case page_state.OTASEL_IDENT_SEND:
                    // The entry pass reads the status register, switches identify on and stamps
                    // the hold timer.
                    if (first_scan_otasel("identify_send") == true)
                    {
                        // pulisco eventuale nack residuo di comando precedente
                        caracteristic_read_write.read_status_register(true);
                        user_interface_API.set_identify(true, 252);
                        OTA_timer = my_code.global_data.timebase_ms.ElapsedMilliseconds;
                    }
                    else
                    {
                        // in qual caso staccare il nodo per dargli il tempo di uscire ...
                        long curr_time;
                        curr_time = my_code.global_data.timebase_ms.ElapsedMilliseconds;
                        // Example: stamp 10000 and now 13001 gives 3001 > 3000, so identify is
                        // switched off and teardown starts.
                        if ((curr_time - OTA_timer) > 3000)
                        {
                            user_interface_API.set_identify(false, 252);
                            set_state_otasel(page_state.OTASEL_IDENT_UNCONN);
                        }
                    }
                    // The queue is served on every pass of this state, the entry pass included.
                    bg_loop_BLE_dequeue(bg_print_info);
                    break;

                case page_state.OTASEL_IDENT_UNCONN:
                    // Same start-then-wait pattern as the connection; a false start goes to the
                    // error state.
                    if (first_scan_otasel("identify_teardown"))
                    {
                        if (node_connection.unconnect_start(loc_page_tag) == false)
                        {
                            // periferico non consentito o già connesso
                            set_error_otasel(page_error.OTASEL_CONN_INVAL_PER);
                        }
                        break;
                    }
                    connect_ret unconnect_ret;
                    unconnect_ret = node_connection.unconnect_wait();
                    switch (unconnect_ret.exit_code)
                    {
                        case connect_exc.RUN:
                            break;
                        case connect_exc.DONE:
                            set_state_otasel(page_state.OTASEL_IDENT_DONE);
                            break;
                        case connect_exc.BLE_ERROR:
                            set_error_otasel(page_error.OTASEL_CONN_BLE_ERROR);
                            break;
                        case connect_exc.TIMEOUT:
                            set_error_otasel(page_error.OTASEL_CONN_TIMEOUT);
                            break;
                        default:
                            internal_error_otasel(page_error.OTASEL_UCONN_RETV, (int)unconnect_ret.exit_code);
                            break;
                    }
                    break;

                case page_state.OTASEL_IDENT_DONE:
                    // Both the done and the error state return to normal operation in one pass.
                    first_scan_otasel("identify_done");
                    set_state_otasel(page_state.OTASEL_NORMAL_OPER);
                    break;

                case page_state.OTASEL_ERROR:
                    first_scan_otasel("identify_error");
                    set_state_otasel(page_state.OTASEL_NORMAL_OPER);
                    break;
            }
        }
        private bool first_scan_otasel(string message)
        {
            return first_state(ref otasel_info, otasel_page_msg, message);
        }
        private void set_state_otasel(page_state new_state)
        {
            set_state(ref otasel_info, new_state);
        }
        private void set_error_otasel(page_error err_code)
        {
            // Only the code is recorded here; err_state keeps the value it last had.
            otasel_info.err_code = err_code;
            set_state(ref otasel_info, page_state.OTASEL_ERROR);
        }
        private void internal_error_otasel(page_error err_code, int data)
        {
            // Logs the unexpected value and moves to OTASEL_ERROR, which goes back to normal
            // operation on its next pass.
            otasel_info.err_state = otasel_info.state;
            otasel_info.err_code = err_code;
            bg_internal_error(bg_module.OTASEL, otasel_info.state, err_code, data);
            set_state(ref otasel_info, page_state.OTASEL_ERROR);
        }


        // =======================================================================================
        // ============ funzioni e stati e eventi per modalità ota upload
        private enum OTA_send_exc
        {
            /// <summary>
            /// Result of one OTA_packet_send call; numbering starts at 1.
            /// </summary>
            RUN = 1,
            DONE,
            BLE_ERROR,
        }

        // risultato invio pacchetto OTA
        private class OTA_send_ret
        {
            /// <summary>
            /// Exit code with the packet counters, used to build the progress event.
            /// </summary>
            public OTA_send_exc exit_code;
            public int curr_packet;
            public int max_packet;
        }

        // evento di avanzamento upload OTA
        public event EventHandler<OTA_upload_EventArgs> OTA_update;

        private void OTA_update_event(int curr_pkt, int tot_pkt, OTA_upload_stat stat,int delay)
        {
            // Without a subscriber nothing happens. The device fields always come from
            // OTA_selection and OTA_max_node.
            if (OTA_update != null)
            {
                bg_OTA_evt_args.curr_packet = curr_pkt;
                bg_OTA_evt_args.total_packet = tot_pkt;
                bg_OTA_evt_args.status = stat;
                bg_OTA_evt_args.delay = delay;
                bg_OTA_evt_args.curr_device = OTA_selection;        // contiene il device selezionato di serie totali in OTA
                bg_OTA_evt_args.max_device = OTA_max_node;          // contiene il numero di device in OTA serie multipla
                OTA_update(this, bg_OTA_evt_args);
            }
        }
        // comando hw per avvío OTA a sequenza singola
        public void bg_loop_OTA_download_single(int selection)
        {
            // OTA_max_node = 0 marks a single run, so OTAUPL_DONE stops after this device.
            OTA_selection = selection;
            OTA_max_node = 0;
            // published last, once the selection is set
            OTA_bg_command = OTA_BGTASK_CMD.DOWN_SING;
        }
        // comando hw per avvío OTA a sequenza multipla
        public void bg_loop_OTA_download_multi()
        {
            // A multiple run starts at index 0 and covers every discovered device; the same
            // DOWN_SING command starts it, and OTA_max_node tells it apart.
            OTA_selection = 0;
            OTA_max_node = App.discovery.get_device_count();     // numero device selezionati per OTA
            // published last, once the selection and the count are set
            OTA_bg_command = OTA_BGTASK_CMD.DOWN_SING;
        }
        // stop OTA dall'utente
        public void bg_loop_OTA_stop_from_user()
        {
            // Read by the upload machine; while packets are being sent it moves to teardown
            // without sending OTA_end.
            OTA_stop_request = true;
        }


        private void bg_loop_OTA_download()
        {
            string msg;
            // Upload machine: select, connect, send the descriptor and the packets, end,
            // disconnect, wait for the reboot, reconnect to check the version, disconnect, then
            // either finish or go on to the next device of a multiple run.
            page_state loc_state = otaupl_info.state;
            switch (loc_state)
            {
                case page_state.INIT: // bootstrap condiction ====================================================================================
                    first_scan_otaupl("init");
                    // A fresh event object for each visit to the page; the send result object is
                    // made once and kept.
                    bg_OTA_evt_args = new OTA_upload_EventArgs();
                    if( send_retval == null)
                    {
                        send_retval = new OTA_send_ret();
                    }
                    set_state_otaupl(page_state.OTAUPL_NORMAL_OPER);
                    break;

                case page_state.OTAUPL_NORMAL_OPER:
                    first_scan_otaupl("normal operation");
                    if( bg_timer_flg == true)
                    {
                        BLE_connection_lost_hand();
                    }
                    // Any pending command is cleared here; only the download commands start an
                    // upload, so an IDENTIFY pending on this page is dropped.
                    if( OTA_bg_command != OTA_BGTASK_CMD.NONE)
                    {
                        OTA_BGTASK_CMD command = OTA_bg_command;
                        OTA_bg_command = OTA_BGTASK_CMD.NONE;
                        if( (command == OTA_BGTASK_CMD.DOWN_SING) || (command == OTA_BGTASK_CMD.DOWN_ALL))
                        {
                            set_state_otaupl(page_state.OTAUPL_OTA_SELECT);
                        }
                    }
                    // The UI queue is served only while the upload machine is idle.
                    bg_loop_BLE_dequeue(bg_print_info);
                    break;

                // ------------------- operazioni nuovi valori FW
                case page_state.OTAUPL_OTA_SELECT:    // lettura dati selezionati
                    // The entry pass reads the panel data of the selected device; a device already
                    // at the target version is marked verified and jumps to done.
                    if (first_scan_otaupl("OTA_select") == true)
                    {
                        node_list.node_item sel_item = new node_list.node_item();
                        // A failed read ends with OTAUPL_NODEVICE; when the read succeeds and the
                        // version differs, nothing changes here and the next pass picks the
                        // peripheral.
                        if( App.ota_utility.get_panel_data(OTA_selection, ref sel_item, true, loc_page_tag) == true)
                        {
                            // riscontrata lettura blocchi 9-15
                            if( node_list.FW_vers_to_str(sel_item.FW_radio) ==  my_code.global_data.OTA_FW_vers)
                            {
                                my_debug.message_tag(true, "FW gia aggiornato ...", loc_page_tag);
                                OTA_verify_OK = true;
                                set_state_otaupl(page_state.OTAUPL_DONE);
                            }
                        } else
                        {
                            set_error_otaupl(page_error.OTAUPL_NODEVICE);
                        }
                    } else
                    {
                        // Second pass: the peripheral at the selected index is fixed for the whole
                        // upload, and the stop flag is cleared so an old request cannot end the
                        // new upload.
                        curr_peripheral = App.discovery.node_discovery_select_curr_perif(OTA_selection, false);
                        if (curr_peripheral != null)
                        {
                            OTA_stop_request = false;
                            OTA_start_ms = my_code.global_data.timebase_ms.ElapsedMilliseconds;
                            // From here on is_OTA_inprogress reports true until the upload ends,
                            // fails or is stopped.
                            OTA_in_progress = true;
                            set_state_otaupl(page_state.OTAUPL_OTA_CONN);
                        }
                        else
                        {
                            set_error_otaupl(page_error.OTAUPL_NODEVICE);
                        }
                    }
                    break;

                case page_state.OTAUPL_OTA_CONN:
                    if (first_scan_otaupl("OTA_conn") == true)
                    {
                        // A successful start sends the START event; a false start fails at once as
                        // an invalid peripheral.
                        if (node_connection.connect_start(curr_peripheral, loc_page_tag) == true)
                        {
                            my_debug.message_tag(true, "connessione avviata ....", loc_page_tag);
                            OTA_update_event(0, 0, OTA_upload_stat.START,0);
                        }
                        else
                        {
                            my_debug.message_tag(true, "errore avvio connessione ....", loc_page_tag);
                            set_error_otaupl(page_error.OTAUPL_CONN_INVAL_PER);
                        }
                    }
                    else
                    {
                        connect_ret conn_ret = node_connection.connect_hand();
                        connect_exc conn_state = conn_ret.exit_code;
                        switch (conn_state)
                        {
                            case connect_exc.RUN:
                                // Only changes of link-layer state are logged.
                                if (conn_ret.change == true)
                                {
                                    string connect_state = conn_ret.ll_state.ToString();
                                    msg = "<connect_state: " + connect_state + ">";
                                    my_debug.message_tag(true, msg, loc_page_tag);
                                }
                                break;
                            case connect_exc.DONE:
                                // A successful connection goes through one status-register read
                                // before the OTA start.
                                set_state_otaupl(page_state.OTAUPL_OTA_FWMODE);
                                break;
                            case connect_exc.BLE_ERROR:
                                set_error_otaupl(page_error.OTAUPL_CONN_BLE_ERROR);
                                break;
                            case connect_exc.TIMEOUT:
                                set_error_otaupl(page_error.OTAUPL_CONN_TIMEOUT);
                                break;
                            case connect_exc.INVAL_PER:
                                set_error_otaupl(page_error.OTAUPL_CONN_INVAL_PER);
                                break;
                            default:
                                internal_error_otaupl(page_error.OTAUPL_CONN_RETV, (int)conn_ret.exit_code);
                                break;
                        }
                    }
                    break;

                case page_state.OTAUPL_OTA_FWMODE:
                    if (first_scan_otaupl("check_FW_mode") == true)
                    {
                        // The entry pass reads the status register; the next pass goes on to the
                        // OTA start with no check of its own.
                        caracteristic_read_write.read_status_register(true);
                    }
                    else
                    {
                        set_state_otaupl(page_state.OTAUPL_OTA_START);
                    }
                    break;

                case page_state.OTAUPL_OTA_START:
                    if (first_scan_otaupl("OTA_packet_start") == true)
                    {
                        // Peripherals with early firmware names start OTA with argument 0, later
                        // ones with 4.
                        if( node_utility.old_firmware_version(App.peripheral.Name) == true)
                        {
                            // OTA precedente a 2.4.2
                            caracteristic_read_write.OTA_start(0, loc_page_tag);
                        } else
                        {
                            // OTA successivo a 2.4.2
                            caracteristic_read_write.OTA_start(4, loc_page_tag);
                        }
                        // Packet sizes and counters are worked out in the same pass as the OTA
                        // start command.
                        OTA_packet_start();
                    }
                    else
                    {
                        // Second pass: the 10-byte descriptor goes out, then packet sending
                        // begins.
                        OTA_send_descriptor();
                        set_state_otaupl(page_state.OTAUPL_OTA_SEND_PKT);
                    }
                    break;

                case page_state.OTAUPL_OTA_SEND_PKT:
                    // Nothing happens on the entry pass; each later pass sends one packet.
                    if (first_scan_otaupl("OTA_packet_send") == false)
                    {
                        OTA_send_ret send_ret = OTA_packet_send();
                        OTA_send_exc send_state = send_ret.exit_code;
                        switch (send_state)
                        {
                            case OTA_send_exc.RUN:
                                // A progress event follows every packet sent.
                                OTA_update_event(send_ret.curr_packet, send_ret.max_packet, OTA_upload_stat.IS_RUNNING,0);
                                // A stop request is honoured after the packet of this pass;
                                // teardown follows without OTA_end.
                                if( OTA_stop_request == true)
                                {
                                    set_state_otaupl(page_state.OTAUPL_OTA_UNCONN);
                                }
                                break;
                            case OTA_send_exc.DONE:
                                // DONE comes on the pass after the last packet, when the buffer
                                // index has reached the image size.
                                set_state_otaupl(page_state.OTAUPL_OTA_END);
                                break;
                            case OTA_send_exc.BLE_ERROR:
                                set_error_otaupl(page_error.OTAUPL_CONN_BLE_ERROR);
                                break;
                        }
                    }
                    break;

                case page_state.OTAUPL_OTA_END:
                    {
                        long curr_time;

                        // The time is read before first_scan_otaupl, so the entry pass stamps its
                        // own time and later passes compare against it.
                        curr_time = my_code.global_data.timebase_ms.ElapsedMilliseconds;
                        if (first_scan_otaupl("OTA_packet_end") == true)
                        {
                            OTA_timer = my_code.global_data.timebase_ms.ElapsedMilliseconds;
                        }
                        else
                        {
                            // Waits more than 500 ms after the last packet before sending OTA_end
                            // and logging the upload time.
                            if ((curr_time - OTA_timer) > 500)
                            {
                                my_debug.message_tag(true, "<invio comando ota_end>", loc_page_tag);
                                caracteristic_read_write.OTA_end();
                                // tempo totale impiegato del processo di upload
                                print_upload_time();
                                set_state_otaupl(page_state.OTAUPL_OTA_UNCONN);
                            }
                        }
                    }
                    break;

                case page_state.OTAUPL_OTA_UNCONN: // sequenza di teardown
                    {
                        if (first_scan_otaupl("upload_teardown") == true)
                        {
                            // Same start-then-wait teardown as the other pages; a false start goes
                            // to the error state.
                            if( node_connection.unconnect_start(loc_page_tag) == false)
                            {
                                // periferico non consentito o già connesso
                                set_error_otaupl(page_error.OTAUPL_CONN_INVAL_PER);
                            }
                            break;
                        }
                        connect_ret unconnect_ret;
                        unconnect_ret = node_connection.unconnect_wait();
                        switch(unconnect_ret.exit_code)
                        {
                            case connect_exc.RUN:
                                break;
                            case connect_exc.DONE:
                                // After a user stop the reboot wait and verification are skipped;
                                // otherwise the device is given time to reboot.
                                if (OTA_stop_request == true)
                                {
                                    set_state_otaupl(page_state.OTAUPL_DONE);
                                }
                                else
                                {
                                    set_state_otaupl(page_state.OTAUPL_WAIT_REBOOT);
                                }
                                break;
                            case connect_exc.BLE_ERROR:
                                set_error_otaupl(page_error.OTAUPL_CONN_BLE_ERROR);
                                break;
                            case connect_exc.TIMEOUT:
                                set_error_otaupl(page_error.OTAUPL_CONN_TIMEOUT);
                                break;
                            default:
                                internal_error_otaupl(page_error.OTAUPL_UNCONN_RETV, (int)unconnect_ret.exit_code);
                                break;
                        }
                    }
                    break;

                case page_state.OTAUPL_WAIT_REBOOT:    // wait for reboot - timer 15 sec
                    if (first_scan_otaupl("OTA_reboot") == true)
                    {
                        // Trace: the entry pass sends REBOOT with 15; each later second lowers it
                        // by one and sends 14 … 0; the second after 0 starts the verify
                        // connection, so the wait lasts about 16 s.
                        OTA_boot_cnt = 15;  // una volta circa 15
                        OTA_timer = my_code.global_data.timebase_ms.ElapsedMilliseconds;
                        OTA_update_event(OTA_curr_packet, OTA_total_packet, OTA_upload_stat.REBOOT, OTA_boot_cnt);
                    }
                    else
                    {
                        long curr_time;
                        curr_time = my_code.global_data.timebase_ms.ElapsedMilliseconds;
                        // Each step needs more than 1000 ms since the last, and the stamp then
                        // moves to the current time.
                        if ((curr_time - OTA_timer) > 1000)
                        {
                            OTA_timer = curr_time;
                            if (OTA_boot_cnt > 0)
                            {
                                OTA_boot_cnt--;
                                OTA_update_event(OTA_curr_packet, OTA_total_packet, OTA_upload_stat.REBOOT, OTA_boot_cnt);
                            }
                            else
                            {
                                set_state_otaupl(page_state.OTAUPL_VER_CONN);
                            }
                        }
                    }
                    break;

                case page_state.OTAUPL_VER_CONN:    // sequenza di connessione per verifica
                    if (first_scan_otaupl("OTA_verify_conn") == true)
                    {
                        // The connection loss caused by the reboot is cleared before reconnecting,
                        // so it is not reported as a lost connection.
                        if (my_code.global_data.BLE_connection_lost == true)
                        {
                            my_code.global_data.BLE_connection_lost = false;
                            my_debug.message_tag(true, "azzero flag connection lost ...", loc_page_tag);
                        }
                        // A false start fails as an invalid verify peripheral; otherwise the UI
                        // gets the VERIFY event.
                        if ( node_connection.connect_start(curr_peripheral, loc_page_tag) == false)
                        {
                            // periferico non consentito o già connesso
                            set_error_otaupl(page_error.OTAUPL_VERIF_INVAL_PER);
                        } else
                        {
                            OTA_update_event(0, 0, OTA_upload_stat.VERIFY, 0);
                        }
                        break;
                    }

                    // Polled once per pass; DONE goes on to reading the version, and each failure
                    // has its own error code.
                    connect_ret ver_connect_ret = node_connection.connect_hand();
                    switch (ver_connect_ret.exit_code)
                    {
                        case connect_exc.RUN:
                            if (ver_connect_ret.change == true)
                            {
                                msg = "verify_conn:";
                                msg += ver_connect_ret.ll_state.ToString();
                                my_debug.message_tag(true, msg, loc_page_tag);
                            }
                            break;
                        case connect_exc.DONE:
                            set_state_otaupl(page_state.OTAUPL_VER_GET_INFO);
                            break;
                        case connect_exc.BLE_ERROR:
                            set_error_otaupl(page_error.OTAUPL_CONN_BLE_ERROR);
                            break;
                        case connect_exc.TIMEOUT:
                            set_error_otaupl(page_error.OTAUPL_VERIF_TIMEOUT);
                            break;
                        case connect_exc.INVAL_PER:
                            set_error_otaupl(page_error.OTAUPL_VERIF_INVAL_PER);
                            break;
                        default:
                            internal_error_otaupl(page_error.OTAUPL_CONN_RETV, (int)ver_connect_ret.exit_code);
                            break;
                    }
                    break;

                case page_state.OTAUPL_VER_GET_INFO: // verifica se nuovali o meno
                    // The entry pass reads the status register; the next pass checks the version.
                    if (first_scan_otaupl("OTA_verify_getstat") == true)
                    {
                        caracteristic_read_write.read_status_register(true);
                    }
                    else
                    {
                        CyriLin.peripheral.Galmetro_Peripheral _peri = App.peripheral;
                        OTA_verify_OK = false;
                        // Only peripherals flagged as newer than 2.4.2 are checked; any other
                        // leaves OTA_verify_OK false and the result is FAIL.
                        if( _peri.FW_vers_over_242 == true)
                        {
                            // The 64-byte DB8 descriptor is decoded into a node item, and its
                            // radio firmware version is compared with the target version string.
                            byte[] read_descriptor = new byte[64];
                            _peri.read_DB8(ref read_descriptor);
                            node_list.node_item node = new node_list.node_item();
                            if (node_list.get_OTA_descriptor(ref read_descriptor, ref node) == true)
                            {
                                node.BLE_name = curr_peripheral.Name;
                                node_list.node_print_item(node, false, loc_page_tag);
                                if (node_list.FW_vers_to_str(node.FW_radio) == my_code.global_data.OTA_FW_vers)
                                {
                                    my_debug.message_tag(true, "<verifica OTA ok>", loc_page_tag);
                                    OTA_verify_OK = true;
                                }
                                else
                                {
                                    my_debug.message_tag(true, "<verifica OTA failure>", loc_page_tag);
                                }
                            }
                        }
                        // The OK or FAIL event is sent before teardown; the teardown result then
                        // decides between done and error.
                        OTA_upload_stat retval = (OTA_verify_OK == true ? OTA_upload_stat.OK : OTA_upload_stat.FAIL);
                        OTA_update_event(OTA_curr_packet, OTA_total_packet, retval, 0);
                        set_state_otaupl(page_state.OTAUPL_VER_UNCONN);
                    }
                    break;

                case page_state.OTAUPL_VER_UNCONN: // sequenza di teardown
                    {
                        if (first_scan_otaupl("upload_teardown") == true)
                        {
                            if( node_connection.unconnect_start(loc_page_tag) == false)
                            {
                                // periferico non consentito o già connesso
                                set_error_otaupl(page_error.OTAUPL_CONN_INVAL_PER);
                            }
                            break;
                        }
                        connect_ret unconnect_ret;
                        unconnect_ret = node_connection.unconnect_wait();
                        switch (unconnect_ret.exit_code)
                        {
                            case connect_exc.RUN:
                                break;
                            case connect_exc.DONE:
                                // The verification result chooses the end state once the link is
                                // closed.
                                page_state next_state = (OTA_verify_OK == true) ? page_state.OTAUPL_DONE : page_state.OTAUPL_ERROR;
                                set_state_otaupl(next_state);
                                break;
                            case connect_exc.BLE_ERROR:
                                set_error_otaupl(page_error.OTAUPL_CONN_BLE_ERROR);
                                break;
                            case connect_exc.TIMEOUT:
                                set_error_otaupl(page_error.OTAUPL_CONN_TIMEOUT);
                                break;
                            default:
                                internal_error_otaupl(page_error.OTAUPL_UNCONN_RETV, (int)unconnect_ret.exit_code);
                                break;
                        }
                    }
                    break;

                case page_state.OTAUPL_DONE:
                    if (first_scan_otaupl("OTA_upload_done") == true)
                    {
                        // The entry pass settles the run: a user stop clears the flags and sends
                        // USER_STOP; a multiple run with devices left goes to the next one;
                        // otherwise the upload is marked finished.
                        if (OTA_stop_request == true)
                        {
                            OTA_stop_request = false;
                            OTA_in_progress = false;
                            OTA_update_event(OTA_curr_packet, OTA_total_packet, OTA_upload_stat.USER_STOP, 0);
                        }
                        else
                        {
                            // Example: 3 devices with selection 0 or 1 continues; selection 2
                            // stops because 2 < 2 is false. A single run has OTA_max_node = 0 and
                            // always stops here.
                            if (OTA_max_node > 0 && (OTA_selection < (OTA_max_node - 1)))
                            {
                                // se ho richiesto la procedura multipla incremento e cambio stato
                                set_state_otaupl(page_state.OTAUPL_MULTI_NEXT);
                            }
                            else
                            {
                                OTA_in_progress = false;
                            }
                        }
                    }
                    else
                    {
                        // Later passes go back to normal operation once nothing is in progress,
                        // which is already true after a stop or the last device.
                        if (OTA_in_progress == false)
                        {
                            set_state_otaupl(page_state.OTAUPL_NORMAL_OPER);
                        }
                    }
                    break;

                case page_state.OTAUPL_ERROR:
                    // The state stays here until a page change resets the machine; a new download
                    // command is not read in this state.
                    first_scan_otaupl("OTA_upload_error");
                    // the upload has ended, so the page may be left
                    OTA_in_progress = false;
                    break;

                case page_state.OTAUPL_MULTI_NEXT:
                    if (first_scan_otaupl("OTA_multi_next") == true)
                    {
                        // Moves to the next device. A device already at the target version gets an
                        // ALREADY_UPD event and then, after more than 2 s, back to DONE, which checks
                        // whether more devices remain.
                        OTA_selection++;
                        // verifica se già aggiornato a nuova versione o meno ---------------------------
                        if (App.ota_utility.verifica_versione_FW(OTA_selection) == true)
                        {
                            // An already updated device is not sent again; the stamp starts the 2
                            // s pause before OTAUPL_DONE checks for more devices.
                            OTA_timer = my_code.global_data.timebase_ms.ElapsedMilliseconds;
                            OTA_update_event(0, 0, OTA_upload_stat.ALREADY_UPD,0);
                        }
                        else
                        {
                            set_state_otaupl(page_state.OTAUPL_OTA_SELECT);
                        }
                    }
                    else
                    {
                        long curr_time;
                        curr_time = my_code.global_data.timebase_ms.ElapsedMilliseconds;
                        // After more than 2000 ms the machine goes back to done, which may move on
                        // to the next device.
                        if ((curr_time - OTA_timer) > 2000)
                        {
                            set_state_otaupl(page_state.OTAUPL_DONE);
                        }
                    }
                    break;
            }
        }

        // =================================== funzione di preparazione variabili
        private void OTA_packet_start()
        {
            // Must run before OTA_send_descriptor and OTA_packet_send, which use the sizes worked
            // out here.
            OTA_curr_packet = 0;
            // 3 bytes of each ATT packet go to the opcode and handle, so the payload is MTU minus
            // 3. Example: MTU 247 gives 244 bytes per packet.
            OTA_packet_size = my_code.global_data.BLE_Att_MTU - 3;
            OTA_download_size = my_code.global_data.dati_file_OTA.Length;
            // Rounded-up division. Example: 100000 bytes with 244-byte packets gives 409 full
            // packets (99796 bytes) plus 204 bytes left, so 410 packets.
            OTA_total_packet = (ushort)(OTA_download_size / OTA_packet_size);
            if( (my_code.global_data.dati_file_OTA.Length % OTA_packet_size) != 0)
            {
                OTA_total_packet++;
            }
            OTA_buff_index = 0;
            // The buffer is the size of one packet; every packet is copied into this same array.
            OTA_buffer = new byte[OTA_packet_size];
            string msg = "download_data_size : ";
            msg += String.Format("{0:D6}", OTA_download_size);
            my_debug.message_tag(true, msg, loc_page_tag);
            msg = "packet_size        : ";
            msg += String.Format("{0:D3}", OTA_packet_size);
            my_debug.message_tag(true, msg, loc_page_tag);
            msg = "packet_num         : ";
            msg += String.Format("{0:D4}", OTA_total_packet);
            my_debug.message_tag(true, msg, loc_page_tag);
        }
        private bool OTA_send_descriptor()
        {
            // Descriptor layout: 0x55, packet size, total packets in 2 big-endian bytes, image
            // size in 4 big-endian bytes, 0x00, 0xAA. Example: 244, 410 and 100000 give 55 F4 01
            // 9A 00 01 86 A0 00 AA.
            byte[] packet_data = new byte[10];
            uint olocal_temp;
            olocal_temp = (uint)OTA_download_size;
            packet_data[0] = 0x55;
            // Only the low 8 bits of the packet size fit in this byte.
            packet_data[1] = (byte)OTA_packet_size;
            packet_data[2] = (byte)((OTA_total_packet & 0xff00) >> 8);
            packet_data[3] = (byte)((OTA_total_packet & 0x00ff) >> 0);
            packet_data[4] = (byte)((olocal_temp & 0xff000000) >> 24);
            packet_data[5] = (byte)((olocal_temp & 0x00ff0000) >> 16);
            packet_data[6] = (byte)((olocal_temp & 0x0000ff00) >> 8);
            packet_data[7] = (byte)((olocal_temp & 0x000000ff) >> 0);
            packet_data[8] = 0x00;
            packet_data[9] = 0xaa;
            caracteristic_read_write.OTA_send(packet_data);
            // Always returns true; the result of OTA_send is not checked here.
            return true;
        }
        private OTA_send_ret OTA_packet_send()
        {
            // Sends at most one packet per call and fills the shared result object with the exit
            // code and the packet counters.
            OTA_send_exc retval = OTA_send_exc.RUN;
            // Once the index reaches the image size the call sends nothing and returns DONE, so
            // DONE always comes one call after the last packet.
            if (OTA_buff_index < OTA_download_size)
            {
                int rimanente;
                int byte_da_trasmettere;
                OTA_curr_packet++;
                // The last packet carries only the bytes left. Example: with 100000 bytes, packet
                // 410 copies 204 bytes starting at offset 99796.
                rimanente = OTA_download_size - OTA_buff_index;
                if (rimanente > OTA_packet_size)
                {
                    byte_da_trasmettere = OTA_packet_size;
                }
                else
                {
                    byte_da_trasmettere = rimanente;
                }
                Array.Copy(my_code.global_data.dati_file_OTA, OTA_buff_index, OTA_buffer, 0, byte_da_trasmettere);
                // The index grows by a full packet even for a short last packet, so it can pass
                // the image size, which ends the next call with DONE.
                OTA_buff_index += OTA_packet_size;

                // esegue effettivamente la trasmissione del pacchetto
                bool send_result;
                // A failed send marks a link error and returns BLE_ERROR, which the machine turns
                // into the upload error state.
                send_result = caracteristic_read_write.OTA_send(OTA_buffer);
                if (send_result == false)
                {
                    OTA_link_error = true;
                    my_debug.message_tag(true, "Errore su invio pacchetti OTA", loc_page_tag);
                    retval = OTA_send_exc.BLE_ERROR;
                }
                else
                {
                    print_download_progress(byte_da_trasmettere);
                }
            }
            else
            {
                retval = OTA_send_exc.DONE;
            }
            // The same object is returned on every call, so the caller must read it before the
            // next call.
            send_retval.exit_code = retval;
            send_retval.curr_packet = OTA_curr_packet;
            send_retval.max_packet = OTA_total_packet;
            return send_retval;
        }

        private void print_Att_Mtu()
        {
            // Runs only on Android, where the peripheral is cast to the library's managed type to
            // read the MTU and the connection parameters.
            if (Device.RuntimePlatform == "Android")
            {
                string msg;
                int curr_Att_MTU = ((ManagedPeripheral)App.peripheral).Peripheral.AttMtu;
                msg = "Att_Mtu    = " + String.Format("{0:D3}", curr_Att_MTU);
                my_debug.message_tag(true, msg, loc_page_tag);
                try
                {
                    // Platforms without parameter support throw NotSupportedException, which is
                    // skipped quietly; other BLE exceptions are logged.
                    ParameterSet pset = ((ManagedPeripheral)App.peripheral).Peripheral.Parameter;
                    msg = "ParameterSet.Interval = " + String.Format("{0:D2}", pset.Interval);
                    my_debug.message_tag(true, msg, loc_page_tag);
                    msg = "ParameterSet.Latency  = " + String.Format("{0:D2}", pset.SlaveLatency);
                    my_debug.message_tag(true, msg, loc_page_tag);
                } catch( Talralor.BleLibrary.NotSupportedException)
                {
                    // skip ...
                } catch (BleException ex)
                {
                    msg = "ParameterSet exeption " + ex.Message;
                    my_debug.message_tag(true, msg, loc_page_tag);
                }
            }
        }
        private bool print_download_progress(int byte_to_send)
        {
            // Logs only the first packet, every 100th packet and the last one, and returns whether
            // it logged. Example: with 410 packets, packets 1, 100, 200, 300, 400 and 410 are
            // logged.
            string msg;
            bool retval;

            // printo solo il primo, l'ultimo e uno ogni 100 pacchetti
            if ((OTA_curr_packet == 1) | ((OTA_curr_packet % 100) == 0) | (OTA_curr_packet == OTA_total_packet))
            {
                retval = true;
                msg = "packet num:" + String.Format("{0:D4}", OTA_curr_packet);
                msg += String.Format(" byte:{0:D6}/{1:D6} ", OTA_buff_index, OTA_download_size);
                msg += String.Format(" size:{0:D3}", byte_to_send);
                my_debug.message_tag(true, msg, loc_page_tag);
            }
            else
            {
                retval = false;
            }
            return retval;
        }
        private void print_upload_time()
        {
            long delta_ms;
            delta_ms = my_code.global_data.timebase_ms.ElapsedMilliseconds - OTA_start_ms;
            // Example: 125400 ms gives 125 s, which is logged as 02 min 05 sec next to the
            // milliseconds.
            int total_sec = (int)(delta_ms / 1000);
            int min = (total_sec) / 60;
            int sec = (total_sec) % 60;
            string msg;
            msg = "tempo impiegato : ";
            msg += String.Format("{0:D6} ms  ", delta_ms);
            msg += String.Format("({0:D2} min  {1:D2} sec)", min, sec);
            my_debug.message_tag(true, msg, loc_page_tag);
        }

        // ======================================================== tipizzazioni per le funzioni
        private bool first_scan_otaupl(string message)
        {
            return first_state(ref otaupl_info, otaupl_page_msg, message);
        }
        private void set_state_otaupl(page_state new_state)
        {
            set_state(ref otaupl_info, new_state);
        }
        private void set_error_otaupl( page_error err_code)
        {
            // Saves the failing state and code, then moves to OTAUPL_ERROR, which clears
            // OTA_in_progress.
            otaupl_info.err_state = otaupl_info.state;
            otaupl_info.err_code = err_code;
            set_state(ref otaupl_info, page_state.OTAUPL_ERROR);
        }
        private void internal_error_otaupl(page_error err_code, int data)
        {
            // Logs the unexpected helper value before moving to OTAUPL_ERROR.
            otaupl_info.err_state = otaupl_info.state;
            otaupl_info.err_code = err_code;
            bg_internal_error(bg_module.OTA_UPL, otaupl_info.state, err_code, data);
            set_state(ref otaupl_info, page_state.OTAUPL_ERROR);
        }
        public bool is_OTA_inprogress()
        {
            // True from the device pick in OTAUPL_OTA_SELECT until done, error or stop.
            return OTA_in_progress;
        }


        // =======================================================================================
        // ============ funzioni e stati e eventi per modalità esecuzione test
        public enum test_mode
        {
            /// <summary>
            /// Test kinds: set_test_required accepts a kind only when the weakest lamp in the
            /// system supports it; INVALID also stands for stop in test_command.
            /// </summary>
            INVALID = 0,
            CONNECTION,
            IDENTIFY,
            CCT_MONO,
            CCT_DUAL,
            RGBW,
        }

        // sottostati delle sequenze di test
        public enum test_substep
        {
            /// <summary>
            /// Sub-steps shared by the group fader, the single-lamp fader and the blink step.
            /// </summary>
            NONE = 0,
            ADDRESS,
            SELECT,
            ALL_RGBW,
            ALL_CCT,
            SING_RGBW,
            SING_CCT,
            SING_NEXT,
            LAMP,
            DONE,
            ERROR,
        }

        // passi dei fader
        public enum fader_step
        {
            /// <summary>
            /// Fader ramps in the order they run: CCT luminosity, green-magenta, colour
            /// temperature; RGBW red, green, blue, each up then down.
            /// </summary>
            NONE = 0,
            CCT_LUM_UP,
            CCT_LUM_DWN,
            CCT_GRNMAG_UP,
            CCT_GRNMAG_DWN,
            CCT_TEMP_UP,
            CCT_TEMP_DWN,
            RGBW_RED_UP,
            RGBW_RED_DWN,
            RGBW_GREEN_UP,
            RGBW_GREEN_DWN,
            RGBW_BLUE_UP,
            RGBW_BLUE_DWN,
        }

        // dati della lampada in test
        private class test_item
        {
            /// <summary>
            /// Defaults are used when the node list has no entry at the requested position.
            /// </summary>
            public string name = "";
            public panel_model model = panel_model.INVALID;
            public panel_type type = panel_type.INVALID;
        }

        // evento di aggiornamento stato test
        public event EventHandler<test_update_EventArgs> test_update;

        private void test_update_event()
        {
            // Without a subscriber nothing is sent; the page state, lamp name, model and round
            // count are copied into the shared args before the raise.
            if (test_update != null)
            {
                bg_test_evt_args.page_stat = exectest_info.state;
                bg_test_evt_args.name = test_curr_item.name;
                bg_test_evt_args.model = test_curr_item.model.ToString();
                bg_test_evt_args.count = test_count;
                test_update(this, bg_test_evt_args);
            }
        }


        private void bg_loop_exectest()
        {
            // Test machine: normal operation waits for start_test, then rounds repeat (group
            // fader, pause, single-lamp fader, pause, blink, pause) until stop_test sets the
            // command to INVALID.
            page_state loc_state = exectest_info.state;
            string msg;
            test_mode wrk_mode;

            switch (loc_state)
            {
                case page_state.INIT: // bootstrap condiction
                    // Runs in one pass: announces the page, creates fresh test data and event
                    // objects, and goes to normal operation.
                    first_scan_exectest("init");
                    user_interface_API.on_page_exectest_entry();
                    // variabili di lavoro della pagina
                    test_RBGW_data = new RGBW_data();
                    test_CCT_data = new CCT_data();
                    test_curr_item = new test_item();
                    bg_test_evt_args = new test_update_EventArgs();
                    set_state_exectest(page_state.EXECTEST_NORMAL_OPER);
                    break;

                case page_state.EXECTEST_NORMAL_OPER:
                    // The entry event lets the UI show the idle state.
                    if (first_scan_exectest("normal operation"))
                    {
                        test_update_event();
                    }
                    if (bg_timer_flg == true)
                    {
                        // Cleared here so nothing later in this pass sees the tick.
                        bg_timer_flg = false;
                        ui_BLE_queue.get_SR_enqueue();
                        get_panel_status(bg_print_info);
                        BLE_connection_lost_hand();
                    }
                    bg_loop_BLE_dequeue(bg_print_info);
                    // Any command other than INVALID starts testing. An error ends in this state
                    // with the command still set, so a new round starts on the next pass unless
                    // stop_test has been called.
                    if( test_command != test_mode.INVALID)
                    {
                        test_count = 0;
                        set_state_exectest(page_state.EXECTEST_START);
                    }
                    break;

                // ============================================== sequeza base di test ============
                case page_state.EXECTEST_START:
                    {
                        if (first_scan_exectest("start") == true)
                        {
                            // Each round adds one to the counter and tells the UI before the
                            // devices are checked.
                            test_count++;
                            test_update_event();
                            // More than one node starts with the group fader; one node goes
                            // straight to the single-lamp fader; no node, or no usable test kind,
                            // ends in error.
                            if (device_test_init() == true)
                            {
                                msg = "exec_start -> dev_num " + test_device_num.ToString();
                                my_debug.message_tag(true, msg, loc_page_tag);
                                if (test_device_num > 1)
                                {
                                    test_next_state = page_state.EXECTEST_FADER_ALL;
                                }
                                else
                                {
                                    test_next_state = page_state.EXECTEST_FADER_SINGLE;
                                }
                            }
                            else
                            {
                                test_next_state = page_state.EXECTEST_ERROR;
                            }
                        }

                        // The next state is set on every pass, and the entry pass always chooses
                        // it, so this state lasts one pass.
                        set_state_exectest(test_next_state);
                        break;
                    }

                    // ============================================== sequenza fader tutte le lampade
                case page_state.EXECTEST_FADER_ALL:
                    if (first_scan_exectest("test fader all"))
                    {
                        test_update_event();
                        // Address 255 selects all lamps at once; a failed selection goes through
                        // ERROR back to normal operation.
                        if (test_set_address(255))
                        {
                            test_fader_cnt = 3;
                            test_sub_step = test_substep.ADDRESS;
                        }
                        else
                        {
                            test_sub_step = test_substep.ERROR;
                        }
                    }
                    else
                    {
                        switch (test_sub_step)
                        {
                            // ADDRESS lasts one pass before the fader is chosen.
                            case test_substep.ADDRESS:
                                test_sub_step = test_substep.SELECT;
                                break;

                            case test_substep.SELECT:
                                wrk_mode = test_mode_req;
                                // The requested kind picks the CCT or RGBW fader; any other kind,
                                // such as CONNECTION, ends with ERROR.
                                if ((wrk_mode == test_mode.CCT_MONO) | (wrk_mode == test_mode.CCT_DUAL))
                                {
                                    test_sub_step = test_substep.ALL_CCT;
                                    CCT_fader_init();
                                }
                                else if( wrk_mode == test_mode.RGBW)
                                {
                                    test_sub_step = test_substep.ALL_RGBW;
                                    RGBW_fader_init();
                                } else
                                {
                                    test_sub_step = test_substep.ERROR;
                                }
                                break;

                            case test_substep.ALL_CCT:
                                // Trace: the counter starts at 3, so a finished fader restarts
                                // with 2, 1 and 0 left, and the fourth finish moves to DONE.
                                if (CCT_fader_hand())
                                {
                                    if( test_fader_cnt > 0)
                                    {
                                        test_fader_cnt--;
                                        CCT_fader_init();
                                    } else
                                    {
                                        test_sub_step = test_substep.DONE;
                                    }
                                }
                                break;

                            case test_substep.ALL_RGBW:
                                // RGBW
                                if (RBGW_fader_hand())
                                {
                                    if (test_fader_cnt > 0)
                                    {
                                        test_fader_cnt--;
                                        RGBW_fader_init();
                                    }
                                    else
                                    {
                                        test_sub_step = test_substep.DONE;
                                    }
                                }
                                break;

                            case test_substep.DONE:
                                // After the group fader comes a pause of test_pause, then the
                                // single-lamp fader.
                                set_state_exectest(page_state.EXECTEST_PAUSE1);
                                break;

                            case test_substep.ERROR:
                                set_state_exectest(page_state.EXECTEST_NORMAL_OPER);
                                break;
                        }
                    }
                    // Runs on every pass of this state, after the sub-step, so a stop request
                    // overrides any change made in this pass.
                    user_stop_hand();
                    break;

                    // ============================================== tempo di pausa fra i due gruppi di fader
                    case page_state.EXECTEST_PAUSE1:
                        if( first_scan_exectest("test pause 1"))
                        {
                            test_update_event();
                            test_last_ms = my_code.global_data.timebase_ms.ElapsedMilliseconds;
                        } else
                        {
                            long curr_ms;
                            curr_ms = my_code.global_data.timebase_ms.ElapsedMilliseconds;
                            // Example: test_pause is 2000, so the state ends on the first pass
                            // more than 2 s after entry.
                            if( (curr_ms- test_last_ms) > test_pause)
                            {
                                set_state_exectest(page_state.EXECTEST_FADER_SINGLE);
                            }
                        }
                        user_stop_hand();
                        break;

                    // ============================================== sequenza fader single lampade
                    case page_state.EXECTEST_FADER_SINGLE:
                        if (first_scan_exectest("test fader single"))
                    {
                        // Starts with the lamp at index 0; each lamp is addressed, given 200 ms,
                        // and faded once.
                        test_device_index = 0;
                        test_curr_item = device_test_get(test_device_index);
                        test_update_event();
                        if (test_set_address(test_device_index))
                        {
                            test_sub_step = test_substep.ADDRESS;
                            test_last_ms = my_code.global_data.timebase_ms.ElapsedMilliseconds;
                        }
                        else
                        {
                            test_sub_step = test_substep.ERROR;
                        }
                    }
                    else
                    {
                        switch (test_sub_step)
                        {
                            case test_substep.ADDRESS:   // step di WAIT - attesa scrittura CR
                                {
                                    long curr_ms;
                                    curr_ms = my_code.global_data.timebase_ms.ElapsedMilliseconds;
                                    // Waits more than 200 ms after the address was selected before
                                    // the fader starts.
                                    if ((curr_ms - test_last_ms) > 200)
                                    {
                                        test_sub_step = test_substep.SELECT;
                                    }
                                    break;
                                }


                            case test_substep.SELECT: // step inizializzo fader
                                wrk_mode = test_mode_req;
                                if ((wrk_mode == test_mode.CCT_MONO) | (wrk_mode == test_mode.CCT_DUAL))
                                {
                                    test_sub_step = test_substep.SING_CCT;
                                    CCT_fader_init();
                                }
                                else if(wrk_mode == test_mode.RGBW)
                                {
                                    test_sub_step = test_substep.SING_RGBW;
                                    RGBW_fader_init();
                                } else
                                {
                                    test_sub_step = test_substep.ERROR;
                                }
                                break;

                            case test_substep.SING_CCT:
                                // Unlike the group fader, each lamp runs its fader once before
                                // moving on.
                                if (CCT_fader_hand())
                                {
                                    test_sub_step = test_substep.SING_NEXT;
                                }
                                break;

                            case test_substep.SING_RGBW:
                                if (RBGW_fader_hand())
                                {
                                    test_sub_step = test_substep.SING_NEXT;
                                }
                                break;

                            case test_substep.SING_NEXT:
                                // Next lamp; past the last index the sequence is done. Example: 3
                                // lamps run with indices 0, 1 and 2.
                                test_device_index++;
                                if(test_device_index < test_device_num)
                                {
                                    test_curr_item = device_test_get(test_device_index);
                                    test_update_event();
                                    if (test_set_address(test_device_index))
                                    {
                                        test_sub_step = test_substep.ADDRESS;
                                        test_last_ms = my_code.global_data.timebase_ms.ElapsedMilliseconds;
                                    }
                                    else
                                    {
                                        test_sub_step = test_substep.ERROR;
                                        my_debug.message_tag(true, "step 5", loc_page_tag);
                                    }
                                } else
                                {
                                    test_sub_step = test_substep.DONE;
                                }
                                break;

                            case test_substep.DONE:
                                set_state_exectest(page_state.EXECTEST_PAUSE2);
                                break;

                            case test_substep.ERROR:
                                set_state_exectest(page_state.EXECTEST_NORMAL_OPER);
                                break;
                        }
                    }
                    user_stop_hand();
                    break;

                    // ============================================== tempo di pausa fra sequenza singola e luci lampada
                case page_state.EXECTEST_PAUSE2:
                    // Same 2 s pause as PAUSE1, then the blink step.
                    if (first_scan_exectest("test pause 2"))
                    {
                        test_update_event();
                        test_last_ms = my_code.global_data.timebase_ms.ElapsedMilliseconds;
                    }
                    else
                    {
                        long curr_ms;
                        curr_ms = my_code.global_data.timebase_ms.ElapsedMilliseconds;
                        if ((curr_ms - test_last_ms) > test_pause)
                        {
                            set_state_exectest(page_state.EXECTEST_LAMP);
                        }
                    }
                    user_stop_hand();
                    break;

                // ============================================== lampeggio
                case page_state.EXECTEST_LAMP:
                        if( first_scan_exectest("test lamp") == true)
                        {
                            test_update_event();
                            test_last_ms = my_code.global_data.timebase_ms.ElapsedMilliseconds;
                            // All lamps are switched to CCT data with every value at zero before
                            // the blink starts at full luminosity.
                            test_CCT_data.luminosity = 0;
                            test_CCT_data.green_mag_comp = 0;
                            test_CCT_data.colour_temp = 0;
                            ui_BLE_queue.set_peripheral_page_data_ID(page_select.CCT, DB6_data_ID.DB6_ID_CCT, true);
                            if (test_set_address(255))
                            {
                                test_lamp_flg = true;
                                // Trace: the lamp starts on; every 500 ms it toggles and the
                                // counter drops 10 → 0, and the toggle made at 0 ends the step, so
                                // there are 11 toggles, about 5.5 s.
                                test_lamp_cnt = 10; // 5 sec di lampeggio
                                test_CCT_data.luminosity = 65535;
                                user_interface_API.CCT_data_send(test_CCT_data, true);
                                test_sub_step = test_substep.ADDRESS;
                            }
                            else
                            {
                                test_sub_step = test_substep.ERROR;
                            }
                        }
                        else
                        {
                            switch (test_sub_step)
                            {
                                // ADDRESS lasts one pass before the blinking starts.
                                case test_substep.ADDRESS:
                                    {
                                        test_sub_step = test_substep.LAMP;
                                        break;
                                    }

                                case test_substep.LAMP:
                                    {
                                        long curr_ms;
                                        curr_ms = my_code.global_data.timebase_ms.ElapsedMilliseconds;
                                        // More than 500 ms since the last toggle; the stamp moves
                                        // to the current time.
                                        if ((curr_ms - test_last_ms) > 500)
                                        {
                                            test_last_ms = curr_ms;
                                            if (test_lamp_flg == true)
                                            {
                                                test_lamp_flg = false;
                                                test_CCT_data.luminosity = 0;
                                            }
                                            else
                                            {
                                                test_lamp_flg = true;
                                                test_CCT_data.luminosity = 65535;
                                            }
                                            user_interface_API.CCT_data_send(test_CCT_data, true);
                                            if (test_lamp_cnt > 0)
                                            {
                                                test_lamp_cnt--;
                                            } else
                                            {
                                                test_sub_step = test_substep.DONE;
                                            }
                                        }
                                        break;
                                    }

                                case test_substep.DONE:
                                    set_state_exectest(page_state.EXECTEST_PAUSE3);
                                    break;

                                case test_substep.ERROR:
                                    set_state_exectest(page_state.EXECTEST_NORMAL_OPER);
                                    break;
                            }
                        }
                        user_stop_hand();
                        break;

                    // ============================================== tempo pausa fra sequenze
                    case page_state.EXECTEST_PAUSE3:
                        // Pause of test_pause, then a new round starts at EXECTEST_START.
                        if (first_scan_exectest("test pause 3"))
                        {
                            test_update_event();
                            test_last_ms = my_code.global_data.timebase_ms.ElapsedMilliseconds;
                        }
                        else
                        {
                            long curr_ms;
                            curr_ms = my_code.global_data.timebase_ms.ElapsedMilliseconds;
                            if ((curr_ms - test_last_ms) > test_pause)
                            {
                                set_state_exectest(page_state.EXECTEST_START);
                            }
                        }
                        user_stop_hand();
                        break;

                case page_state.EXECTEST_USER_STOP:
                        // Runs in one pass: tells the UI, switches off the output of the fader
                        // kind in use, and returns to normal operation.
                        if( first_scan_exectest("user stop"))
                        {
                            test_update_event();
                        }
                        // Only the CCT and RGBW kinds have outputs to clear.
                        wrk_mode = test_mode_req;
                        if ((wrk_mode == test_mode.CCT_MONO) | (wrk_mode == test_mode.CCT_DUAL))
                        {
                            CCT_fader_clear();
                        }
                        else if( wrk_mode == test_mode.RGBW)
                        {
                            RGBW_fader_clear();
                        }
                        set_state_exectest(page_state.EXECTEST_NORMAL_OPER);
                        break;

                case page_state.EXECTEST_ERROR:
                    {
                        // Tells the UI once and returns to normal operation, where a test command
                        // that is still set starts a new round.
                        if (first_scan_exectest("error"))
                        {
                            test_update_event();
                        }
                        set_state_exectest(page_state.EXECTEST_NORMAL_OPER);
                        break;
                    }
            }
        }
        private void user_stop_hand()
        {
            // stop_test sets the command to INVALID; the running state notices it on its next
            // pass.
            if( test_command == test_mode.INVALID)
            {
                set_state_exectest(page_state.EXECTEST_USER_STOP);
            }
        }

        // ==================================================== funzioni di supporto a I-tester
        private static void set_fader_step(fader_step state)
        {
            // Like set_state for the pages: the next set_fader_first call reports the entry and
            // clears the flag.
            test_fader_state = state;
            test_fader_first = true;
        }
        private static bool set_fader_first(string title = null)
        {
            // Returns true only on the first call after a step change, and logs the title when one
            // is given.
            bool retval;
            retval = test_fader_first;
            if ((retval == true) && title != null)
                    {
                        my_debug.message_tag(true, "fader:" + title, loc_page_tag);
                    }
            test_fader_first = false;
            return retval;
        }
        private static bool test_set_address(int selected_index)
        {
            int address;
            bool retval;
            string msg;
            msg = "test_set_address  ";
            msg += String.Format("index:{0:D3} ",selected_index);
            msg += String.Format("devnum:{0:D3}", test_device_num);
            my_debug.message_tag(true, msg, loc_page_tag);
            retval = false;
            // A helper maps the index to a node address; address 0 means no node, and the
            // selection fails.
            address = node_utility.index_to_node_address(selected_index);
            if (address != 0)
            {
                node_list.node_item curr_item = new node_list.node_item();
                node_list.get_node_data_addr((byte)address, ref curr_item);
                // Only nodes flagged FW_major_24X can be selected for tests.
                if( (curr_item.FW_major_24X == true) && (curr_item != null))
                {
                    retval = true;
                    // Address 255 selects all lamps; any other selects the single node at that
                    // address.
                    if( address == 255)
                    {
                        user_interface_API.select_tutti(true);
                    } else
                    {
                        user_interface_API.select_singolo((byte)address, true);
                    }
                }
            }
            return retval;
        }
        private static bool test_base_time()
        {
            bool retval = false;
            long curr_ms;
            curr_ms = my_code.global_data.timebase_ms.ElapsedMilliseconds;
            // Example: last stamp 1000 and now 1051 returns true and moves the stamp to 1051; at
            // 1040 it returns false.
            if ((curr_ms - test_last_ms) > 50)
            {
                test_last_ms = curr_ms;
                retval = true;
            }
            return retval;
        }


        // =================================================== fader lampade CCT
        private static void CCT_fader_init()
        {
            // The fader starts with every CCT value at zero and the panel in CCT data mode.
            test_CCT_data.luminosity = 0;
            test_CCT_data.green_mag_comp = 0;
            test_CCT_data.colour_temp = 0;
            ui_BLE_queue.set_peripheral_page_data_ID(page_select.CCT, DB6_data_ID.DB6_ID_CCT, true);
            test_last_ms = my_code.global_data.timebase_ms.ElapsedMilliseconds;
            // Luminosity goes up first; a new fader begins each ramp from 0.
            set_fader_step(fader_step.CCT_LUM_UP);
            test_fader_data = 0;
            // Trace: 4096 per tick takes 16 ticks to reach 65535 (clamped from 65536), and a 17th
            // tick reports the end. A ramp is about 17 × 50 ms, so the dual fader's 6 ramps take
            // about 5 s and the mono fader's 2 ramps about 1.7 s.
            test_fader_incr = 4096;
        }

        private static bool CCT_fader_hand()
        {
            bool retval = false;

            // Calls within 50 ms of the last step do nothing and send nothing.
            if (test_base_time() == false)
            {
                // con questa routine viene generata la base tempi e gli aggiornamenti sono
                // eseguiti ogni 50 millisec
                return false;
            }
            // Each ramp writes the fader value into its own field; at the end of a ramp the next
            // step starts from the value left, 65535 after an up ramp and 0 after a down ramp.
            switch (test_fader_state)
            {
                case fader_step.CCT_LUM_UP:
                    set_fader_first("CCT_LUM_UP");
                    bool ret_val;
                    ret_val = single_fader_up();
                    test_CCT_data.luminosity = (ushort)test_fader_data;
                    if (ret_val == true)
                    {
                        set_fader_step(fader_step.CCT_LUM_DWN);
                    }
                    break;

                case fader_step.CCT_LUM_DWN:
                    set_fader_first("CCT_LUM_DWN");
                    bool ret_val1;
                    ret_val1 = single_fader_dwn();
                    test_CCT_data.luminosity = (ushort)test_fader_data;
                    if (ret_val1 == true)
                    {
                        // Mono lamps finish after the luminosity ramp; dual lamps go on to
                        // green-magenta and colour temperature.
                        fader_step new_state;
                        // per lamppadari Mono il test termina qui
                        if (test_mode_req == test_mode.CCT_MONO)
                        {
                            new_state = fader_step.NONE;
                            retval = true;
                        }
                        else
                        {
                            new_state = fader_step.CCT_GRNMAG_UP;
                        }
                        set_fader_step(new_state);
                    }
                    break;

                case fader_step.CCT_GRNMAG_UP:
                    set_fader_first("CCT_GRNMAG_UP");
                    bool ret_val2;
                    ret_val2 = single_fader_up();
                    test_CCT_data.green_mag_comp = (ushort)test_fader_data;
                    if (ret_val2 == true)
                    {
                        set_fader_step(fader_step.CCT_GRNMAG_DWN);
                    }
                    break;

                case fader_step.CCT_GRNMAG_DWN:
                    set_fader_first("CCT_GRNMAG_DWN");
                    bool ret_val3;
                    ret_val3 = single_fader_dwn();
                    test_CCT_data.green_mag_comp = (ushort)test_fader_data;
                    if (ret_val3 == true)
                    {
                        set_fader_step(fader_step.CCT_TEMP_UP);
                    }
                    break;

                case fader_step.CCT_TEMP_UP:
                    set_fader_first("CCT_TEMP_UP");
                    bool ret_val4;
                    ret_val4 = single_fader_up();
                    test_CCT_data.colour_temp = (ushort)test_fader_data;
                    if (ret_val4 == true)
                    {
                        set_fader_step(fader_step.CCT_TEMP_DWN);
                    }
                    break;

                case fader_step.CCT_TEMP_DWN:
                    set_fader_first("CCT_TEMP_DWN");
                    bool ret_val5;
                    ret_val5 = single_fader_dwn();
                    test_CCT_data.colour_temp = (ushort)test_fader_data;
                    if (ret_val5 == true)
                    {
                        set_fader_step(fader_step.NONE);
                        retval = true;
                    }
                    break;
            }
            // The CCT values are sent on every timed step, including the step that ends a ramp.
            user_interface_API.CCT_data_send(test_CCT_data, true);
            return retval;
        }

        private static void CCT_fader_clear()
        {
            // Switches all CCT outputs to zero when a test is stopped.
            test_CCT_data.luminosity = 0;
            test_CCT_data.green_mag_comp = 0;
            test_CCT_data.colour_temp = 0;
            user_interface_API.CCT_data_send(test_CCT_data, true);
        }

        // =================================================== fader lampade RGBW
        private static void RGBW_fader_init()
        {
            // RGBW ramps run at full luminosity with the colours starting at zero; the panel is
            // put in RGBW data mode.
            test_RBGW_data.luminosity = 65535;
            test_RBGW_data.R = test_RBGW_data.G = test_RBGW_data.B = 0;
            ui_BLE_queue.set_peripheral_page_data_ID(page_select.RGBW, DB6_data_ID.DB6_ID_RGBW, true);
            test_last_ms = my_code.global_data.timebase_ms.ElapsedMilliseconds;
            set_fader_step(fader_step.RGBW_RED_UP);
            test_fader_data = 0;
            test_fader_incr = 4096;
        }

        private static bool RBGW_fader_hand()
        {
            bool retval = false;

            if (test_base_time() == false)
            {
                // con questa routine viene generata la base tempi e gli aggiornamenti sono
                // eseguiti ogni 50 millisec
                return false;
            }
            // Same ramp pattern as the CCT fader: red, then green, then blue, each up and down,
            // with the data sent on every timed step.
            switch (test_fader_state)
            {
                case fader_step.RGBW_RED_UP:
                    set_fader_first("RGBW_RED_UP");
                    bool ret_val;
                    ret_val = single_fader_up();
                    test_RBGW_data.R = (ushort)test_fader_data;
                    if (ret_val == true)
                    {
                        set_fader_step(fader_step.RGBW_RED_DWN);
                    }
                    break;

                case fader_step.RGBW_RED_DWN:
                    set_fader_first("RGBW_RED_DWN");
                    bool ret_val1;
                    ret_val1 = single_fader_dwn();
                    test_RBGW_data.R = (ushort)test_fader_data;
                    if (ret_val1 == true)
                    {
                        set_fader_step(fader_step.RGBW_GREEN_UP);
                    }
                    break;

                case fader_step.RGBW_GREEN_UP:
                    set_fader_first("RGBW_GREEN_UP");
                    bool ret_val2;
                    ret_val2 = single_fader_up();
                    test_RBGW_data.G = (ushort)test_fader_data;
                    if (ret_val2 == true)
                    {
                        set_fader_step(fader_step.RGBW_GREEN_DWN);
                    }
                    break;

                case fader_step.RGBW_GREEN_DWN:
                    set_fader_first("RGBW_GREEN_DWN");
                    bool ret_val3;
                    ret_val3 = single_fader_dwn();
                    test_RBGW_data.G = (ushort)test_fader_data;
                    if (ret_val3 == true)
                    {
                        set_fader_step(fader_step.RGBW_BLUE_UP);
                    }
                    break;

                case fader_step.RGBW_BLUE_UP:
                    set_fader_first("RGBW_BLUE_UP");
                    bool ret_val4;
                    ret_val4 = single_fader_up();
                    test_RBGW_data.B = (ushort)test_fader_data;
                    if (ret_val4 == true)
                    {
                        set_fader_step(fader_step.RGBW_BLUE_DWN);
                    }
                    break;

                case fader_step.RGBW_BLUE_DWN:
                    set_fader_first("RGBW_BLUE_DWN");
                    bool ret_val5;
                    ret_val5 = single_fader_dwn();
                    test_RBGW_data.B = (ushort)test_fader_data;
                    if (ret_val5 == true)
                    {
                        string msg;
                        msg = "RGBW_end_fader ";
                        msg += "R:" + String.Format("{0:D5} ", test_RBGW_data.R);
                        msg += "G:" + String.Format("{0:D5} ", test_RBGW_data.G);
                        msg += "B:" + String.Format("{0:D5} ", test_RBGW_data.B);
                        my_debug.message_tag(true, msg, loc_page_tag);
                        // The step is set directly here, without raising the entry flag.
                        test_fader_state = fader_step.NONE;
                        retval = true;
                    }
                    break;
            }
            user_interface_API.RGBW_data_send(test_RBGW_data, true);
            return retval;
        }

        private static void RGBW_fader_clear()
        {
            // Switches luminosity and all colours to zero when a test is stopped.
            test_RBGW_data.luminosity = 0;
            test_RBGW_data.R = test_RBGW_data.G = test_RBGW_data.B = 0;
            user_interface_API.RGBW_data_send(test_RBGW_data, true);
        }

        // =================================================== supporto generico
        private static bool single_fader_up()
        {
            bool retval = false;
            // Adds one step and clamps at 65535; returns true only on a call that starts at 65535.
            // Example: 61440 → 65535 returns false, and the next call returns true.
            if (test_fader_data < 65535)
            {
                test_fader_data += test_fader_incr;
                if (test_fader_data > 65535)
                {
                    test_fader_data = 65535;
                }
            }
            else
            {
                retval = true;
            }
            return retval;
        }

        private static bool single_fader_dwn()
        {
            bool retval = false;

            // Lowers by one step and clamps at 0; returns true only on a call that starts at 0.
            // Example: 4095 → 0 returns false, and the next call returns true.
            if (test_fader_data > 0)
            {
                test_fader_data -= test_fader_incr;
                if (test_fader_data < 0)
                {
                    test_fader_data = 0;
                }
            }
            else
            {
                test_fader_data = 0;
                retval = true;
            }
            return retval;
        }

        public static void start_test( test_mode mode)
        {
            my_debug.message_tag(true, "<bgloop_start_test()>" + mode.ToString(), loc_page_tag);
            // Any kind other than INVALID starts testing on the next pass of EXECTEST_NORMAL_OPER.
            test_command = mode;
        }

        public static void stop_test()
        {
            my_debug.message_tag(true, "<bgloop_stop_test()>", loc_page_tag);
            // INVALID both stops a running test, through user_stop_hand, and keeps the idle
            // machine idle.
            test_command = test_mode.INVALID;
        }


        private bool first_scan_exectest(string message)
        {
            return first_state(ref exectest_info, exectest_page_msg, message);
        }
        private void set_state_exectest(page_state new_state)
        {
            set_state(ref exectest_info, new_state);
        }


        // ==================================================== funzioni di supporto a maintest
        public static void set_test_required( test_mode test)
        {
            // Starts from INVALID, so a kind the lamps cannot run leaves INVALID, and the faders
            // then end with an error.
            test_mode_req = test_mode.INVALID;
            switch( test)
            {
                // Connection, identify and mono CCT are accepted whatever lamps are present.
                case test_mode.CONNECTION:
                case test_mode.IDENTIFY:
                case test_mode.CCT_MONO:
                    test_mode_req = test;
                    break;
                case test_mode.CCT_DUAL:
                    // Dual CCT needs the weakest lamp to be dual or full colour. Example: with a
                    // mono lamp in the system, a CCT_DUAL request gives INVALID.
                    if (test_mode_minimal == test_mode.CCT_DUAL || test_mode_minimal == test_mode.RGBW)
                    {
                        test_mode_req = test;
                    }
                    break;
                case test_mode.RGBW:
                    // RGBW needs every lamp to be full colour.
                    if (test_mode_minimal == test_mode.RGBW)
                    {
                        test_mode_req = test;
                    }
                    break;
            }
            my_debug.message_tag(true, "test_required : " + test_mode_req.ToString(), loc_page_tag);
        }

        public static test_mode get_test_mode()
        {
            // The kind accepted by the last set_test_required call.
            return test_mode_req;
        }

        private bool device_test_init()
        {
            bool retval = false;

            // Reads the node count and resets the lamp index before each round.
            test_device_num = node_list.get_node_num();
            test_device_index = 0;
            // Both a node and a usable test kind are needed; the kind is worked out again from the
            // current node list.
            if ((test_device_num > 0) && (get_test_minimal_mode() != test_mode.INVALID))
            {
                retval = true;
            }
            return retval;
        }

        public static test_mode get_test_minimal_mode()
        {
            panel_type type_minimal = panel_type.INVALID;
            test_mode avail_test = test_mode.INVALID;

            // The weakest panel type in the node list gives the test kind; an unknown type gives
            // INVALID.
            type_minimal = node_list.get_list_minimum_type();
            switch (type_minimal)
            {
                case panel_type.MONOCOLOR:
                    avail_test = test_mode.CCT_MONO;
                    break;
                case panel_type.DUALCOLOR:
                    avail_test = test_mode.CCT_DUAL;
                    break;
                case panel_type.FULLCOLOR:
                    avail_test = test_mode.RGBW;
                    break;
            }
            return avail_test;
        }

        // recupero dati lampada corrente
        private test_item device_test_get(int index)
        {
            // Returns an item with default values when the position is out of range or the read
            // fails.
            test_item curr_sel = new test_item();
            // The bound check uses the test_device_index field; both callers pass that same value
            // as index.
            if( (test_device_index < test_device_num) )
            {
                node_list.node_item list_item = new node_list.node_item();
                if( node_list.get_nodedata_listpos(index,ref list_item) == true)
                {
                    curr_sel.name = list_item.user_name;
                    curr_sel.model = list_item.model;
                    curr_sel.type = list_item.type;
                }
            }
            return curr_sel;
        }
        private bool first_scan_maintest(string message)
        {
            return first_state(ref maintest_info, maintest_page_msg, message);
        }
        private void set_state_maintest(page_state new_state)
        {
            set_state(ref maintest_info, new_state);
        }

        private void bg_loop_maintest()
        {
            switch (maintest_info.state)
            {
                case page_state.INIT:
                    // Runs in one pass: announces the page and stores the test kind the lamps
                    // support, which set_test_required checks later.
                    first_scan_maintest("init");
                    user_interface_API.on_page_maintest_entry();
                    test_mode_minimal = get_test_minimal_mode();
                    set_state_maintest(page_state.MAINTEST_NORMAL_OPER);
                    break;

                case page_state.MAINTEST_NORMAL_OPER:
                    first_scan_maintest("normal operation");
                    if( bg_timer_flg == true)
                    {
                        // Cleared here so nothing later in this pass sees the tick.
                        bg_timer_flg = false;
                        ui_BLE_queue.get_SR_enqueue();
                        get_panel_status(bg_print_info);
                        BLE_connection_lost_hand();
                    }
                    bg_loop_BLE_dequeue(bg_print_info);
                    break;
            }
        }
    }
}
