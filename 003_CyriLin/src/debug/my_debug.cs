/*
 * Static logger for the whole app. Every line goes through debug_print_timestamp, which puts a
 * fresh time stamp, a tag string and the current indent (two spaces per level) in front of the
 * message. It then calls debug_print, which writes under lock_obj only while
 * global_data.dbg_on_file is set and a log writer is open; otherwise the built line is dropped.
 * The *_start and *_end helpers print opening and closing markers around a push and pop of the
 * indent. Log files are named with a per-day sequence, are rotated after about 500000 characters,
 * and are capped at max_seq_block files. get_log_in_folder lists the log folder and must run
 * before get_next_file walks through it.
 */
using CyriLin.common_code;
using CyriLin.my_code;
using System;
using System.IO;
using Xamarin.Forms;
using Xamarin.Essentials;
using System.Collections.Concurrent;
using CyriLin.debug;
using System.Runtime.CompilerServices;


namespace CyriLin.debug
{
    public static class my_debug
    {

        /// <summary>
        /// Selects a prefix through tag_to_string; NONE has no case there and maps to an empty
        /// prefix.
        /// </summary>
        public enum page_tag : ushort
        {
            NONE,
            APP_MAIN,
            BG_LOOP,
            AUTOCONNECT,
            DEVICE_SEL,
            NODE_LIST,
            TOP_MENU,
            PICKERS,
            DEV_SETT,
            DMX_SETT,
            OTA_UPLOAD,
            OTA_SELECTION,
            BLE_API,
            NODE_DISCO,
            LOG_UPLOAD,
            TERMS,
            UI_LOW_LEV,
            API_TALRALOR,
            OTA_SCAN,
            MISCELL,
            FILESYS,
            NODEVICE,
            TEST_MAIN,
            TEST_INDENT,
            TEST_CCT,
            TEST_RGBW


        };

        /// <summary>
        /// Bracketed prefixes put in front of each line; tag_to_string picks one per page_tag
        /// value, and the fixed *_debug helpers use some of them directly.
        /// </summary>
        const string TAG_APP_MAIN = "[APP_MAIN] ";
        const string TAG_BG_LOOP = "[BG_LOOP ] ";
        const string TAG_AUTOCONNECT = "[AUTOCONN] ";
        const string TAG_DEVICE_SELECTION = "[DEV_SEL ] ";
        const string TAG_NODE_LIST = "[NODE_LST] ";
        const string TAG_TOP_MENU = "[TOP_MENU] ";
        const string TAG_PICKERS = "[PICKERS ] ";
        const string TAG_DEV_SETT = "[DEV_SETT] ";
        const string TAG_DMX_SETT = "[DMX_SETT] ";
        const string TAG_OTA_UPLOAD = "[OTA_UPLO] ";
        const string TAG_OTA_SELECTION = "[OTA_SEL ] ";
        const string TAG_BLE_API = "[BLE_API ] ";
        const string TAG_NODE_DISC = "[NODE_DIS] ";
        const string TAG_LOG_UPLOAD = "[LOG_UPLO] ";
        const string TAG_TERMS = "[TERMS   ] ";
        const string TAG_UI_LOW_LEVEL = "[UI_LOW  ] ";
        const string TAG_API_TALRALOR = "[TALRALOR  ] ";
        const string TAG_OTA_SCAN = "[OTA_SCAN] ";
        const string TAG_MISCELL = "[MISCELL ] ";
        const string TAG_FILESYS = "[FILE_SYS] ";
        const string TAG_NODEVICE = "[NO_DEVIC] ";
        const string TAG_TOP_TEST = "[TOP_TEST] ";
        const string TAG_TEST_IDENT = "[TST_IDEN] ";
        const string TAG_TEST_CCT = "[TST_CCT ] ";
        const string TAG_TEST_RBGW = "[TST_RGBW] ";


        /// <summary>
        /// Prefix for this class's own lines, such as the log header and the lines of the static
        /// constructor.
        /// </summary>
        static string tag = "[MY_DEBUG] ";

        // selezione messaggi di debug delle pagine che non passano un valore proprio
        public static bool DEBUG_OTA_SELECTION_PAGE = true;
        public static bool DEBUG_COMMON = true;
        public static bool enable_debug = true;


        /// <summary>
        /// Full path of the log being written. log_file_resume reopens this path, and
        /// getCurFileName returns it.
        /// </summary>
        private static string curFileName = null;


        /// <summary>
        /// Time stamp prefix, rebuilt by prepara_intestazione before every line.
        /// </summary>
        private static string intestazione;

        private static StreamWriter sw_log;
        /// <summary>
        /// True from opening a writer until log_file_sleep closes it; debug_print writes only while
        /// this is set.
        /// </summary>
        private static bool log_open = false;

        /// <summary>
        /// Characters written to the current file. debug_print adds to it, and debug_open_log
        /// resets it.
        /// </summary>
        private static int log_file_size = 0;
        /// <summary>
        /// Files opened so far, counted up to max_seq_block. Nothing here resets it, so the cap
        /// spans the whole run.
        /// </summary>
        private static int log_seq_block = 0;
        private static int max_seq_block = 0;

        public static string msg_OnAppearing = "OnAppearing";
        public static string msg_OnDisappearing = "OnDisappearing";
        public static string msg_OnBackButtonPressed = "OnBackButtonPressed";
        public static string msg_get_log_in_folder = "get_log_in_folder";

        /// <summary>
        /// Cached indent text of two spaces per level, rebuilt by set_ident_space whenever
        /// ident_level changes.
        /// </summary>
        static string ident_space = "";
        private static int ident_level = 0;



        /// <summary>
        /// Snapshot of the log folder taken by get_log_in_folder; get_next_file walks through it
        /// starting at curr_file.
        /// </summary>
        static string[] files_in_dir;
        static int total_file_cnt = 0;
        static int curr_file = 0;

        /// <summary>
        /// Tag remembered by get_log_in_folder, so that get_next_file logs under the same page.
        /// </summary>
        static page_tag loc_page_tag = page_tag.NONE;


        /// <summary>
        /// Guards the writer: debug_print and log_file_sleep both lock on it. Monitor locks are
        /// re-entrant, so a rotation started inside debug_print can take this lock again on the
        /// same thread.
        /// </summary>
        static readonly object lock_obj = new object();



        // =====================================================================
        // selezione messaggi di debug di determinate pagine della APP
        // =====================================================================
        public static void node_list_debug(string message)
        {
            debug_print_timestamp(true, message, TAG_NODE_LIST);
        }
        /// <summary>
        /// Only the start takes an enable flag; node_list_fend always pops one level and prints its
        /// closing marker. The OTA and BLE pairs below behave the same way.
        /// </summary>
        public static void node_list_fstart(bool ena, string message)
        {
            if (ena)
                func_start(message, TAG_NODE_LIST);
        }
        public static void node_list_fend(string message)
        {
            func_end(message, TAG_NODE_LIST);
        }


        public static void OTA_debug(string message)
        {
            debug_print_timestamp(true, message, TAG_OTA_UPLOAD);
        }
        public static void OTA_fstart(bool ena, string message)
        {
            if (ena)
                func_start(message, TAG_OTA_UPLOAD);
        }
        public static void OTA_fend(string message)
        {
            func_end(message, TAG_OTA_UPLOAD);
        }

        public static void BLE_debug(string message)
        {
            debug_print_timestamp(true, message, TAG_BLE_API);
        }
        public static void BLE_fstart(bool ena, string message)
        {
            if (ena)
                func_start(message, TAG_BLE_API);
        }
        public static void BLE_fend(string message)
        {
            func_end(message, TAG_BLE_API);
        }


        /// <summary>
        /// Uses page_tag's prefix rather than a fixed one, and logs the message decorated as an
        /// error.
        /// </summary>
        public static void appl_error(string message, page_tag page_tag)
        {
            string smsg = "# Applications error : " + message;
            smsg += " #";
            message_tag(true, smsg, page_tag);
        }

        /// <summary>
        /// Prints the opening marker and then pushes, so the body is indented one level deeper.
        /// func_end pops before printing, so the closing marker lines up with the opening one.
        /// </summary>
        private static void func_start(string message, string tag)
        {
            debug_print_timestamp(true, "<" + message + "()>", tag);
            debug_ident_push();
        }
        private static void func_end(string message, string tag)
        {
            debug_ident_pop();
            debug_print_timestamp(true, "</" + message + "()>", tag);
        }


        //##########################################################
        // classe coordinamento interfaccia debug verso streamer 
        //##########################################################
        static my_debug()
        {

            // Runs once, on the first use of my_debug. The time stamp is built before the first
            // line is printed, and then the app version is logged.
            prepara_intestazione();

            string msg = " < istanziata classe my_debug > <EDB>";
            debug_print_timestamp(true, msg, tag);


            msg = " versione APP : " + global_data.APP_version_number;
            debug_print_timestamp(true, msg, tag);
        }


        //##########################################################
        // configurazione blocchi LOG file
        //##########################################################
        public static void set_max_block(int num_block)
        {
            // Caps how many log files debug_open_log may create; with the default of 0, the very
            // first open already hits the cap. For example, with 3, opens one to three count up
            // and the fourth turns dbg_on_file off.
            max_seq_block = num_block;
        }


        //##########################################################
        // abilitazione debug su file
        //##########################################################
        public static void log_onfile_update(int ena_count)
        {
            // A positive count turns file logging on; zero or a negative value turns it off.
            global_data.debug_ena_count = ena_count;

            global_data.dbg_on_file = global_data.debug_ena_count > 0;

            if (global_data.dbg_on_file)
            {
                // a log already open is closed before the new one replaces it
                debug_close_log();
                debug_open_log();
            }
            else
            {
                debug_close_log();
            }

            // The new setting is printed and saved with the app configuration.
            my_filesystem.config_print();
            my_filesystem.config_save();
        }


        //##########################################################
        // scelta nome cartella log file
        //##########################################################
        public static void log_onfile_folder_name(string customer_name)
        {
            // Only stores the name and saves the configuration; debug_folder_path is not changed
            // here.
            global_data.customer_name = customer_name;

            my_filesystem.config_print();
            my_filesystem.config_save();
        }



        public static string make_log_file_name()
        {
            DateTime dt;
            string tipo, file_name;

            dt = DateTime.Now;

            // Any platform other than iOS is given the Android_ prefix.
            tipo = (Device.RuntimePlatform == "iOS") ? "iOS_" : "Android_";

            // --------------------------------------------------------------------
            // modifica sequenza giornaliera in funzione del cambiamento di giorno 
            // --------------------------------------------------------------------
            if (global_data.log_curr_day != dt.Day)
            {
                // Only the day of the month is compared, so a new month on the same day number
                // keeps counting. For example, the first log on day 7 gets 01 and the next one on
                // day 7 gets 02.
                global_data.log_curr_day = dt.Day;
                global_data.log_seq_num = 1;
            }
            else
            {
                global_data.log_seq_num++;
            }

            // Pattern is log_<platform><seq>_<ddMMyyyy>_<HHmmss>.txt. For example, sequence 2 at
            // 09:05:03 on Android gives log_Android_02_, then the day, month and four-digit year,
            // then _090503.txt. The sequence is padded to at least two digits.
            file_name = "log_" + tipo +
                            string.Format("{0:D2}", global_data.log_seq_num) + "_" +
                            string.Format("{0:D2}", dt.Day) + string.Format("{0:D2}", dt.Month) + string.Format("{0:D4}", dt.Year) +
                            "_" + string.Format("{0:D2}", dt.Hour) + string.Format("{0:D2}", dt.Minute) + string.Format("{0:D2}", dt.Second) +
                            ".txt";

            my_filesystem.config_save();

            return file_name;
        }


        //##########################################################
        // apertura file di log
        //##########################################################
        public static void debug_open_log()
        {

            // Does nothing unless file logging is on, so callers must set dbg_on_file first, as
            // log_onfile_update does.
            if (global_data.dbg_on_file)
            {
                string file_name;
                string msg;
                string name_line;
                int max_line_leng;
                string isp;


                // #######################################
                // file name
                // #######################################
                file_name = make_log_file_name();

                // Each open makes a new name, so every open or rotation writes a separate file in
                // debug_folder_path.
                curFileName = Path.Combine(global_data.debug_folder_path, file_name);

                // new StreamWriter(path) creates the file, or overwrites an existing file with the
                // same name.
                sw_log = new StreamWriter(curFileName);
                log_open = true;


                // Reaching the cap clears dbg_on_file straight away; debug_print then skips every
                // line, including this file's header, and log_file_sleep still closes this
                // writer.
                if (log_seq_block < max_seq_block)
                {
                    log_seq_block++;
                }
                else
                {
                    global_data.dbg_on_file = false;
                }

                // --------------------------------------------------------------------
                // reset dimensione 
                // --------------------------------------------------------------------
                log_file_size = 0;

                // salva nome file di log per il futuro
                global_data.log_file_name = file_name;


                // #######################################
                // intestazione
                // #######################################


                // decoro
                msg = "# nome_file_log    : " + file_name;
                // The name line sets the frame width. max_line_leng is its length minus one, and
                // the ruler and filled lines end up exactly as long as it.
                msg += " #";
                name_line = msg;

                max_line_leng = msg.Length - 1;

                isp = "#";
                // "#" padded with '=' to max_line_leng, then a closing "#". For example, a
                // 50-character name line gives a 50-character ruler of #, 48 '=' and #.
                isp = isp.PadRight(max_line_leng, '=');
                isp += "#";

                // Header lines go through debug_print like any other line and count toward
                // log_file_size. That counter was reset just above, which keeps a rotation from
                // firing again while the new header is written.
                debug_print_timestamp(true, isp, tag);

                // #### versione apk
                msg = "versione APP     : ";
                msg += global_data.APP_version_number;
                // Framed to the same width as the ruler.
                fill_message(ref msg, max_line_leng);
                debug_print_timestamp(true, msg, tag);



                // #### data ora inizio
                msg = "data_ora inizio  : ";


                DateTime dt = DateTime.Now;
                msg += string.Format("{0:D2}", dt.Hour) + ":";
                msg += string.Format("{0:D2}", dt.Minute) + ":";
                msg += string.Format("{0:D2}", dt.Second) + "  ";

                msg += string.Format("{0:D2}", dt.Day) + "-";
                msg += string.Format("{0:D2}", dt.Month) + "-";
                msg += string.Format("{0:D4}", dt.Year);
                fill_message(ref msg, max_line_leng);
                debug_print_timestamp(true, msg, tag);


                // #### nome file
                debug_print_timestamp(true, name_line, tag);

                // #### piattaforma
                msg = "Piattaforma      : ";
                // Platform, OS version, maker and model all come from Xamarin.Essentials
                // DeviceInfo.
                msg += DeviceInfo.Platform.ToString();
                fill_message(ref msg, max_line_leng);
                debug_print_timestamp(true, msg, tag);


                // #### versione os
                msg = "versione OS      : ";
                msg += DeviceInfo.Version.Major.ToString() + ".";
                msg += DeviceInfo.Version.Minor.ToString();
                fill_message(ref msg, max_line_leng);
                debug_print_timestamp(true, msg, tag);


                // #### marca telefono
                msg = "marca telefono   : ";
                msg += DeviceInfo.Manufacturer;
                fill_message(ref msg, max_line_leng);
                debug_print_timestamp(true, msg, tag);


                // #### modello telefono
                msg = "modello telefono : ";
                msg += DeviceInfo.Model;
                fill_message(ref msg, max_line_leng);
                debug_print_timestamp(true, msg, tag);


                // #### decoro
                debug_print_timestamp(true, isp, tag);


                // #### debug ena count
                msg = "debug_enable_count = ";
                // The last two header lines are not framed, so their width differs from the box
                // above them.
                msg += string.Format("{0:D2}", global_data.debug_ena_count);
                debug_print_timestamp(true, msg, tag);



                // #### blocco sequenziale
                msg = "blocco sequenziale = ";
                msg += string.Format("{0:D2}", log_seq_block);
                debug_print_timestamp(true, msg, tag);


                // An empty message ends the header with a line holding only the stamp and tag.
                debug_print_timestamp(true, "", tag);
            }
        }
        private static void fill_message(ref string message, int size_max)
        {
            // A message of up to size_max - 2 characters yields exactly size_max + 1 characters,
            // matching the ruler. A longer message is not cut, and that line comes out wider.
            string msg_buff = "# " + message;
            if (size_max - message.Length >= 1)
            {
                msg_buff = msg_buff.PadRight(size_max, ' ');
            }
            msg_buff += "#";
            message = msg_buff;
        }


        //##########################################################
        // chiusura log file
        //##########################################################
        public static void debug_close_log()
        {
            // Closing only flushes and closes the writer, whenever one is open.
            log_file_sleep();
        }


        //##########################################################
        // inizializzazione metodi per la trasmissione dei log file
        //##########################################################
        public static void get_log_in_folder(out int total_file, out int file_to_send, page_tag page_tag = page_tag.NONE)
        {
            int file_cnt;
            string path_name;
            string name_buff;

            // Starts a fresh walk for get_next_file. It must run first, because it fills
            // files_in_dir, total_file_cnt and curr_file.
            loc_page_tag = page_tag;

            // ========================================================================
            // elenco file contenuti in cartella di LOG
            // ========================================================================

            metod_tag_start(true, msg_get_log_in_folder, loc_page_tag);

            // With no log folder the count stays 0. get_next_file then returns false even if an
            // older listing remains in files_in_dir.
            total_file_cnt = 0;

            if (Directory.Exists(global_data.debug_folder_path))
            {
                // Lists every file in the folder whatever its name; the second loop counts only
                // the ones to send.
                files_in_dir = Directory.GetFiles(global_data.debug_folder_path);
                total_file_cnt = files_in_dir.Length;
                curr_file = 0;

                for (int ifile = 0; ifile < total_file_cnt; ifile++)
                {
                    path_name = Path.GetFileName(files_in_dir[ifile]);
                    message_tag(true, "file -> " + path_name, loc_page_tag);
                }
            }


            // ========================================================================
            // file da inviare al sever dati
            // ========================================================================

            file_cnt = 0;

            for (int ifile = 0; ifile < total_file_cnt; ifile++)
            {
                path_name = Path.GetFileName(files_in_dir[ifile]);


                // the same files that get_next_file returns
                if (is_log_to_send(path_name))
                {
                    file_cnt++;
                }
            }

            name_buff = "totale file da inviare : " + string.Format("{0:D3}", file_cnt);
            message_tag(true, name_buff, loc_page_tag);

            // ========================================================================
            // return
            // ========================================================================
            total_file  = total_file_cnt;
            // total_file counts all files in the folder; file_to_send counts only those that
            // is_log_to_send accepts.
            file_to_send = file_cnt;

            metod_tag_end(true, msg_get_log_in_folder, loc_page_tag);
        }


        /// <summary>
        /// A log file to send: its name starts with "log_", and it is never the file being
        /// written.
        /// </summary>
        private static bool is_log_to_send(string file_name)
        {
            // Compares the bare name, since both callers pass the result of Path.GetFileName.
            return file_name.StartsWith("log_") && file_name != global_data.log_file_name;
        }


        //#####################################################################
        // ritorna i file da inviare al server dei dati, in sequenza
        // isLogFile ritorna true se è stato restituito il nome di un file di log
        //#####################################################################
        public static bool get_next_file(ref string path_name)
        {
            bool isLogFile;
            string name_buff;


            // ========================================================================
            // file da inviare al sever dati
            // ========================================================================

            name_buff = "(get_next_file)  ";

            // skips what is not a log file to send, as get_log_in_folder counts them
            while (curr_file < total_file_cnt && !is_log_to_send(Path.GetFileName(files_in_dir[curr_file])))
            {
                curr_file++;
            }

            // path_name receives the full path from the listing. When the list is exhausted,
            // path_name is left unchanged and false is returned.
            if (curr_file < total_file_cnt)
            {
                path_name = files_in_dir[curr_file];
                // Moves past the returned file, so the next call continues after it.
                curr_file++;

                name_buff += "name ";
                name_buff += Path.GetFileName(path_name);
                isLogFile = true;
            }
            else
            {
                name_buff += "<no file>";
                isLogFile = false;
            }

            message_tag(true, name_buff, loc_page_tag);

            return isLogFile;
        }


        //############################################################
        // chiusura e riapertura del file di log
        //############################################################
        public static void log_file_sleep()
        {
            // under the lock, so that no line is being written while the writer closes
            lock (lock_obj)
            {
                // Flushes and then closes the writer; with no writer open, it does nothing.
                if (log_open)
                {
                    sw_log.Flush();
                    sw_log.Close();
                    log_open = false;
                }
            }
        }
        public static void log_file_resume()
        {
            if (global_data.dbg_on_file)
            {
                // Reopens curFileName in append mode, so writing continues in the same file
                // instead of a new one.
                sw_log = new StreamWriter(curFileName, true);
                log_open = true;
            }
        }


        //############################################################
        // trace nella entrata/uscita dalle pagine
        //############################################################
        public static void debug_page_entry(bool ena, string page_name)
        {
            debug_page_change(ena, page_name, "entrata in pagina ");
        }
        public static void debug_page_exit(bool ena, string page_name)
        {
            debug_page_change(ena, page_name, "uscita  da pagina ");
        }

        private static void debug_page_change(bool ena, string page_name, string message)
        {
            string msg;

            if (ena)
            {
                msg = "## " + message + "\"" + page_name + "\"" + " ##";
            }
        }


        //############################################################
        // stampa messaggio di debug con intestazione e tag
        //############################################################
        public static void debug_print_timestamp(bool ena, string message, string tag_string)
        {
            // Line layout is stamp, tag, indent, message. For example, at indent 2 the line is
            // "[09:05:03.042] [BLE_API ]     text". When dbg_on_file is off, the stamp starts with
            // "[DBG " and the line ends in " <EDB>".
            if(ena)
            {
                prepara_intestazione();
                if (global_data.dbg_on_file)
                {
                    debug_print(intestazione + tag_string + ident_space + message);
                }
                else
                {
                    debug_print(intestazione + tag_string + ident_space + message + " <EDB>");
                }
            }
        }
        public static void debug_print_timestamp_noident(bool ena, string message, string tag_string)
        {
            if (ena)
            {
                prepara_intestazione();
                // #### scrivi su file id abilitato
                if (global_data.dbg_on_file)
                {
                    // Same as debug_print_timestamp but leaves out the indent, whatever the
                    // current level.
                    debug_print(intestazione + tag_string + message);
                }
                else
                {
                    debug_print(intestazione + tag_string + message + " <EDB>");
                }
            }
        }


        //############################################################
        // indentazione linea di debug
        //############################################################
        public static void debug_ident_clear()
        {
            // Resets the level and its cached spaces together, so they cannot disagree.
            ident_level = 0;
            ident_space = "";
        }
        public static void ident_set_level(int level)
        {
            // Levels of 10 or more are ignored and the old level is kept, so this sets at most 9.
            // debug_ident_push can still reach 10.
            if (level < 10)
            {
                ident_level = level;
                set_ident_space();
            }
        }


        public static int indent_get_level()
        {
            return ident_level;
        }

        public static void debug_ident_push()
        {
            if (ident_level < 10)
            {
                // Stops at 10 levels, that is 20 spaces; further pushes leave the level at 10.
                ident_level++;
                set_ident_space();
            }
        }
        public static void debug_ident_pop()
        {
            // Stops at 0, so an extra pop is ignored.
            if (ident_level > 0)
            {
                ident_level--;
                set_ident_space();
            }
        }


        private static void set_ident_space()
        {
            ident_space = "";
            // A negative level set through ident_set_level makes the loop run zero times, so no
            // indent is added.
            for (int ich = 0; ich < ident_level; ich++)
            {
                ident_space += "  ";
            }
        }



        public static void debug_CRLF()
        {
            // With an empty tag and message, the line holds only the stamp and the current indent.
            debug_print_timestamp(true, "", "");
        }




        //############################################################
        // scrittura file log
        //############################################################
        private static void debug_print(string message)
        {
            int lun_msg;


            // file log aperto possibilità di uso accesso concorrente
            lock (lock_obj)
            {

                // Both checks are needed. debug_open_log can clear dbg_on_file while its writer is
                // open, and log_open is false after log_file_sleep.
                if (global_data.dbg_on_file  && log_open)
                {

                    // ========================================
                    // scrittura del log file sul nand interno
                    // ========================================
                    sw_log.WriteLine(message);

                    // --------------------------------------------------------------------
                    // conteggio dimensione 
                    // --------------------------------------------------------------------
                    lun_msg = message.Length;

                    // Counts only the message's characters, not the line break. A file therefore
                    // closes just past 500000 characters, for example after about 5000 lines of
                    // 100 characters.
                    log_file_size += lun_msg;

                    // --------------------------------------------------------------------
                    // si raggiungere dimensione di scrittura massima, chiudi il file
                    // e riapri un nuovo file di log
                    // --------------------------------------------------------------------
                    if (log_file_size >= 500000)
                    {
                        // Runs while this thread still holds lock_obj, so no other thread writes
                        // between closing this file and opening the next.
                        debug_log_save_and_opennew();
                    }
                }
            }

        }

        private static void debug_log_save_and_opennew()
        {
            string msg;

            // ========================================
            // motivazione riapertura
            // ========================================
            msg = "# file chiuso per limiti dimensione #";
            // Written straight to the writer, so this line has no stamp and is not counted. It
            // must come before the close.
            sw_log.WriteLine(msg);


            // ========================================
            // chiudi la sessione attuale
            // ========================================
                    debug_close_log();

            // ========================================
            // riapri la sessione
            // ========================================
            debug_open_log();
        }

        static void prepara_intestazione()
        {
            string tag;
            DateTime dt = DateTime.Now;

            // "[DBG " marks stamps built while file logging is off.
            tag = (global_data.dbg_on_file)?"[":"[DBG ";

            // For example, 9:05:03 and 42 ms give "[09:05:03.042] ". The ,0 alignment adds no
            // padding; D2 and D3 set the digit widths.
            intestazione = tag +
                   string.Format("{0,0:D2}:{1,0:D2}:{2,0:D2}.{3,0:D3}", dt.Hour, dt.Minute, dt.Second, dt.Millisecond);

            intestazione += "] ";
        }


        public static string get_currtime_string()
        {
            DateTime dt = DateTime.Now;
            string msg;


            // Same stamp without brackets or tag, for example "09:05:03.042".
            msg = string.Format("{0,0:D2}:{1,0:D2}:{2,0:D2}.{3,0:D3}", dt.Hour, dt.Minute, dt.Second, dt.Millisecond);

            return msg;
        }


        //############################################################
        // ritorna il nome del file di log corrente
        //############################################################
        public static string getCurFileName()
        {
            // Empty string until debug_open_log has created a file.
            return curFileName != null ? curFileName : "";
        }




        // ====================================================================
        // gestione separata debug
        // ====================================================================
        public static void message_tag(bool ena, string message, page_tag page_tag)
        {
            string tag;
            if (ena)
            {
                // Page tags with no case in tag_to_string, such as NONE, give an empty tag.
                tag = tag_to_string(page_tag);
                debug_print_timestamp(true, message, tag);
            }
        }

        /// <summary>
        /// Forces a given indent level for a single line and then puts the old level back.
        /// </summary>
        public static void debug_print_timestamp_tag_ident(bool ena, string message, page_tag page_tag, int ident)
        {
            int save_indent;
            string tag;
            if (ena)
            {
                save_indent = ident_level;
                // The forced level skips the 10-level check that ident_set_level applies.
                ident_level = ident;
                set_ident_space();

                tag = tag_to_string(page_tag);
                debug_print_timestamp(true, message, tag);

                ident_level = save_indent;
                set_ident_space();

            }
        }
        public static void message_tag_start(bool ena, string message, page_tag page_tag)
        {
            string msg;

            if (ena)
            {
                msg = "<" + message + ">";
                message_tag(true, msg, page_tag);
                // The open marker is printed before the push, and message_tag_end pops before
                // printing. Both markers therefore sit at the caller's level, with the body one
                // level deeper.
                debug_ident_push();
            }
        }
        public static void message_tag_end(bool ena, string message, page_tag page_tag)
        {
            string msg;
            if (ena)
            {
                msg = "</" + message + ">";
                debug_ident_pop();
                message_tag(true, msg, page_tag);
            }
        }

        public static void metod_tag_start(bool ena, string message, page_tag page_tag)
        {
            string msg;

            if (ena)
            {
                // Method markers wrap the name as <metodo name()>; metod_tag_end mirrors it with
                // the same pop-then-print order.
                msg = "<metodo " + message + "()>";
                message_tag(true, msg, page_tag);
                debug_ident_push();
            }
        }
        public static void metod_tag_end(bool ena, string message, page_tag page_tag)
        {
            string msg;

            if (ena)
            {
                debug_ident_pop();
                msg = "</metodo " + message + "()>";
                message_tag(true, msg, page_tag);
            }
        }


        public static void constructors_tag_start(bool ena, string message, page_tag page_tag)
        {
            string msg;

            if (ena)
            {
                // Constructor markers follow the same push and pop order as the method markers.
                msg = "<costruttore classe " + message + "()>";
                message_tag(true, msg, page_tag);
                debug_ident_push();
            }
        }
        public static void constructors_tag_end(bool ena, string message, page_tag page_tag)
        {
            string msg;

            if (ena)
            {
                debug_ident_pop();
                msg = "</costruttore classe " + message + "()>";
                message_tag(true, msg, page_tag);
            }
        }

        public static void event_tag_start(bool ena, string message, page_tag page_tag)
        {
            string msg;

            if (ena)
            {
                // Event markers follow the same order, without the parentheses.
                msg = "<event " + message + ">";
                message_tag(true, msg, page_tag);
                debug_ident_push();
            }
        }
        public static void event_tag_end(bool ena, string message, page_tag page_tag)
        {
            string msg;

            if (ena)
            {
                msg = "</event " + message + ">";
                debug_ident_pop();
                message_tag(true, msg, page_tag);
            }
        }


        static string tag_to_string(page_tag page_tag)
        {
            string tag;


            // Maps each page_tag to its prefix constant; the default branch covers NONE and any
            // value without a case.
            switch (page_tag)
            {
                case page_tag.APP_MAIN:
                    tag = TAG_APP_MAIN;
                    break;

                case page_tag.BG_LOOP:
                    tag = TAG_BG_LOOP;
                    break;

                case page_tag.AUTOCONNECT:
                    tag = TAG_AUTOCONNECT;
                    break;

                case page_tag.DEVICE_SEL:
                    tag = TAG_DEVICE_SELECTION;
                    break;

                case page_tag.NODE_LIST:
                    tag = TAG_NODE_LIST;
                    break;

                case page_tag.TOP_MENU:
                    tag = TAG_TOP_MENU;
                    break;

                case page_tag.PICKERS:
                    tag = TAG_PICKERS;
                    break;

                case page_tag.DEV_SETT:
                    tag = TAG_DEV_SETT;
                    break;

                case page_tag.DMX_SETT:
                    tag = TAG_DMX_SETT;
                    break;

                case page_tag.OTA_UPLOAD:
                    tag = TAG_OTA_UPLOAD;
                    break;

                case page_tag.OTA_SELECTION:
                    tag = TAG_OTA_SELECTION;
                    break;

                case page_tag.BLE_API:
                    tag = TAG_BLE_API;
                    break;

                case page_tag.NODE_DISCO:
                    tag = TAG_NODE_DISC;
                    break;

                case page_tag.LOG_UPLOAD:
                    tag = TAG_LOG_UPLOAD;
                    break;

                case page_tag.TERMS:
                    tag = TAG_TERMS;
                    break;

                case page_tag.UI_LOW_LEV:
                    tag = TAG_UI_LOW_LEVEL;
                    break;

                case page_tag.API_TALRALOR:
                    tag = TAG_API_TALRALOR;
                    break;

                case page_tag.OTA_SCAN:
                    tag = TAG_OTA_SCAN;
                    break;

                case page_tag.MISCELL:
                    tag = TAG_MISCELL;
                    break;

                case page_tag.FILESYS:
                    tag = TAG_FILESYS;
                    break;

                case page_tag.NODEVICE:
                    tag = TAG_NODEVICE;
                    break;

                case page_tag.TEST_MAIN:
                    tag = TAG_TOP_TEST;
                    break;

                case page_tag.TEST_INDENT:
                    tag = TAG_TEST_IDENT;
                    break;

                case page_tag.TEST_CCT:
                    tag = TAG_TEST_CCT;
                    break;

                case page_tag.TEST_RGBW:
                    tag = TAG_TEST_RBGW;
                    break;

                default:
                    tag = "";
                    break;

            }
            return tag;
        }
    }
}
