/*
 * Builds a settings menu page with a title bar and a scrolling column of buttons, two of which
 * appear only when the app feature level is LEV3. Some buttons open other pages. The radio-module
 * buttons start a background firmware download, which runs one at a time under
 * download_task_running. While it runs, the pressed button is highlighted. The download goes
 * through App.ota_utility, and the outcome is reported from the global_data fields it fills. On
 * success the app switches to OTA mode and opens the autoconnection page. Work started off the UI
 * thread touches controls and alerts only through Device.BeginInvokeOnMainThread.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using CyriLin.my_code;
using CyriLin.common_code;
using CyriLin.BLE_code;

namespace CyriLin.ui
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class miscell_page : ContentPage
    {
#region variabili_globali

        /// <summary>
        /// These frames and labels are kept as fields, unlike the other buttons, because
        /// button_OTA_radio_color_ON and OFF must reach them after set_page_body has run, to save
        /// and restore their colours.
        /// </summary>
        Frame frm_OTA_modulo_radio = new Frame();
        Frame frm_OTA_modulo_radio_beta = new Frame();
        Frame frm_special_func = new Frame();

        Label lbl_OTA_modulo_radio = new Label();
        Label lbl_OTA_modulo_radio_beta = new Label();
        Label lbl_special_func = new Label();

        /// <summary>
        /// Set to true in download_task_start before the background task is queued, and cleared as
        /// the last step of download_task_exec. While it is true, further presses are only logged.
        /// </summary>
        public bool download_task_running;

        /// <summary>
        /// Static, so every instance shares one tag; each constructor sets it to MISCELL again
        /// before the first log call uses it.
        /// </summary>
        static private debug.my_debug.page_tag loc_page_tag;
#endregion

#region costruttori

        public miscell_page()
        {
            loc_page_tag = debug.my_debug.page_tag.MISCELL;
            debug.my_debug.constructors_tag_start(true,
                                                  msg_terms_page,
                                                  loc_page_tag);
            // Must run before set_title_bar and set_page_body, because they fill title_flex_layout
            // and body_scroll_view, which the XAML creates.
            InitializeComponent();

            set_title_bar();
            set_page_body();

            debug.my_debug.constructors_tag_end(true,
                                                msg_terms_page,
                                                loc_page_tag);
        }

#endregion

#region override
        string msg_terms_page = "miscell_page";

        static string msg_download_task_start = "download_task_start";
        /// <summary>
        /// Holds the colours read from a radio OTA button just before it is highlighted, so
        /// button_OTA_radio_color_OFF can put them back. Being static, it is shared by all
        /// instances.
        /// </summary>
        static ui_utility.menu_color save_color = new ui_utility.menu_color(Color.Black);

        protected override void OnAppearing()
        {
            // Records in global_data that this page is now the current one.
            global_data.update_page(page_select.MISCELL);

            debug.my_debug.debug_CRLF();
            debug.my_debug.ident_set_level(1);
            debug.my_debug.message_tag(true, "*---------------------------*", loc_page_tag);
            debug.my_debug.message_tag(true, "* Entrato in \"Miscell\" page *", loc_page_tag);
            debug.my_debug.message_tag(true, "*---------------------------*", loc_page_tag);

            debug.my_debug.event_tag_start(true, debug.my_debug.msg_OnAppearing, loc_page_tag);

            base.OnAppearing();

            debug.my_debug.event_tag_end(true, debug.my_debug.msg_OnAppearing, loc_page_tag);
        }

        protected override void OnDisappearing()
        {
            debug.my_debug.event_tag_start(true, debug.my_debug.msg_OnDisappearing, loc_page_tag);

            base.OnDisappearing();

            debug.my_debug.event_tag_end(true, debug.my_debug.msg_OnDisappearing, loc_page_tag);
        }

        /// <summary>
        /// Returning true tells Xamarin.Forms the back press is handled, so the hardware back key
        /// does not pop this page. The base result is ignored, and leaving the page goes through
        /// the close button instead.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            debug.my_debug.event_tag_start(true, debug.my_debug.msg_OnBackButtonPressed, loc_page_tag);

            base.OnBackButtonPressed();

            debug.my_debug.event_tag_end(true, debug.my_debug.msg_OnBackButtonPressed, loc_page_tag);
            return true;
        }
#endregion

#region handler_bottoni

        public void hand_bottone_OTA_modulo_radio()
        {
            string msg_section = "bottone_OTA_modulo_radio";
            debug.my_debug.event_tag_start(true, msg_section, loc_page_tag);

            // false picks the standard firmware path; the beta handler passes true. The flag also
            // decides which button gets highlighted.
            download_task_start(false);

            debug.my_debug.event_tag_end(true, msg_section, loc_page_tag);
        }

        public void hand_bottone_OTA_modulo_radio_beta()
        {
            string msg_section = "bottone_OTA_modulo_radio_beta";
            debug.my_debug.event_tag_start(true, msg_section, loc_page_tag);

            download_task_start(true);

            debug.my_debug.event_tag_end(true, msg_section, loc_page_tag);
        }

        public void hand_bottone_OTA_pannello()
        {
            string msg_section = "bottone_OTA_pannello";
            debug.my_debug.event_tag_start(true, msg_section, loc_page_tag);

            switch_to_OTA_panel();

            debug.my_debug.event_tag_end(true, msg_section, loc_page_tag);
        }

        public void hand_bottone_info()
        {
            string msg_section = "bottone_info";
            debug.my_debug.event_tag_start(true, msg_section, loc_page_tag);

            Navigation.PushAsync(new terms_page());

            debug.my_debug.event_tag_end(true, msg_section, loc_page_tag);
        }

        public void hand_bottone_log_setup()
        {
            string msg_section = "bottone_log_setup";
            debug.my_debug.event_tag_start(true, msg_section, loc_page_tag);

            Navigation.PushAsync(new log_setup_page());

            debug.my_debug.event_tag_end(true, msg_section, loc_page_tag);
        }

        public void hand_bottone_read_log_info()
        {
            debug.my_debug.message_tag(true, "premuto bottone read_info ", loc_page_tag);

            // Only forwards the request to the background loop; the page neither waits for it nor
            // shows its result here.
            App.app_bgloop.miscell_get_debug_request();
        }

        public void hand_bottone_special_func()
        {
            string msg_section = "bottone_log_setup";
            debug.my_debug.event_tag_start(true, msg_section, loc_page_tag);

            Navigation.PushAsync(new special_func.main_test_page());

            debug.my_debug.event_tag_end(true, msg_section, loc_page_tag);
        }

        /// <summary>
        /// Wired as the close button in set_title_bar. It pushes a new device_selection_page onto
        /// the stack rather than popping this one.
        /// </summary>
        public void hand_bottone_indietro()
        {
            string msg_section = "bottone_indietro";
            debug.my_debug.event_tag_start(true, msg_section, loc_page_tag);

            Navigation.PushAsync(new device_selection_page());

            debug.my_debug.event_tag_end(true, msg_section, loc_page_tag);
        }
#endregion

#region metodi_privati

        /// <summary>
        /// Lays out the title bar left to right: the close button first, then the "Setting" title,
        /// both aligned to the start.
        /// </summary>
        private void set_title_bar()
        {
            title_flex_layout.Padding = 0;
            title_flex_layout.VerticalOptions = LayoutOptions.Start;
            title_flex_layout.JustifyContent = FlexJustify.Start;

            Frame tframe_bt_close = new Frame();
            ui_utility.set_close_button(ref tframe_bt_close, hand_bottone_indietro);

            Frame tframe_title = new Frame();
            ui_utility.set_page_title(ref tframe_title, "Setting");

            title_flex_layout.Children.Add(tframe_bt_close);
            title_flex_layout.Children.Add(tframe_title);
        }

        private void set_page_body()
        {
            // Evaluated once, and the same flag decides both whether the beta and special-function
            // buttons are configured and whether they are added. A button is therefore never
            // configured without being shown.
            bool feat_lev3 = (global_data.app_feature == app_feat_lev.LEV3);

            // LEV3-only entries are painted with a red background and white text so they stand out
            // from the normal menu buttons.
            ui_utility.menu_color temp_color = new ui_utility.menu_color(Color.Red);
            temp_color.label_text = Color.White;

            // Uses the label variant with field references so the frame and label can be
            // recoloured later; the other buttons are locals made with set_menu_button.
            ui_utility.set_menu_button_label(ref frm_OTA_modulo_radio,
                                             ref lbl_OTA_modulo_radio,
                                             "OTA modulo radio",
                                             hand_bottone_OTA_modulo_radio);

            if (feat_lev3)
            {
                ui_utility.set_menu_button_label(ref frm_OTA_modulo_radio_beta,
                                                 ref lbl_OTA_modulo_radio_beta,
                                                 "OTA modulo radio (beta version)",
                                                 hand_bottone_OTA_modulo_radio_beta);
                ui_utility.set_menu_color(ref frm_OTA_modulo_radio_beta,
                                          ref lbl_OTA_modulo_radio_beta,
                                          temp_color);
            }

            Frame tframe_OTA_pannello = new Frame();
            ui_utility.set_menu_button(ref tframe_OTA_pannello,
                                             "OTA pannello",
                                             hand_bottone_OTA_pannello);

            Frame tframe_info = new Frame();
            ui_utility.set_menu_button(ref tframe_info,
                                       "Info",
                                       hand_bottone_info);

            Frame tframe_log_setup = new Frame();
            ui_utility.set_menu_button(ref tframe_log_setup,
                                       "Log setup",
                                       hand_bottone_log_setup);

            Frame tframe_read_log = new Frame();
            ui_utility.set_menu_button(ref tframe_read_log,
                                       "Read log info",
                                       hand_bottone_read_log_info);

            if (feat_lev3)
            {
                ui_utility.set_menu_button_label(ref frm_special_func,
                                                 ref lbl_special_func,
                                                 "Special function",
                                                 hand_bottone_special_func);
                ui_utility.set_menu_color(ref frm_special_func,
                                          ref lbl_special_func,
                                          temp_color);
            }

            // A vertical flex column; the order of the Children.Add calls below sets the
            // top-to-bottom order of the buttons.
            FlexLayout tflexlayout_m = new FlexLayout
            {
                VerticalOptions = LayoutOptions.Start,
                JustifyContent = FlexJustify.Start,
                AlignContent = FlexAlignContent.Center,
                Direction = FlexDirection.Column
            };

            tflexlayout_m.Children.Add(frm_OTA_modulo_radio);
            if (feat_lev3)
            {
                tflexlayout_m.Children.Add(frm_OTA_modulo_radio_beta);
            }
            tflexlayout_m.Children.Add(tframe_OTA_pannello);
            tflexlayout_m.Children.Add(tframe_info);
            tflexlayout_m.Children.Add(tframe_log_setup);
            tflexlayout_m.Children.Add(tframe_read_log);
            if (feat_lev3)
            {
                tflexlayout_m.Children.Add(frm_special_func);
            }
            // The scroll view is fixed at a requested height of 500 and scrolls vertically when
            // the buttons do not fit.
            body_scroll_view.Orientation = ScrollOrientation.Vertical;
            body_scroll_view.Padding = 10;
            body_scroll_view.HeightRequest = 500;
            body_scroll_view.Content = tflexlayout_m;
        }

        /// <summary>
        /// Checks and sets the running flag, then stores the beta choice in global_data before
        /// queuing the task, so the highlight code reads the right mode.
        /// </summary>
        public void download_task_start(bool beta_version_mode)
        {
            debug.my_debug.metod_tag_start(true, msg_download_task_start, loc_page_tag);

            if (!download_task_running)
            {
                download_task_running = true;
                global_data.beta_version_mode = beta_version_mode;
                // Task.Run moves the work off the UI thread, and the result is not awaited, so the
                // button handler returns at once.
                Task.Run(async () =>
                {
                    download_task_exec();
                });

            }
            else
            {
                debug.my_debug.message_tag(true, "<task in background gia' avviata>", loc_page_tag);
            }

            debug.my_debug.metod_tag_end(true, msg_download_task_start, loc_page_tag);
        }

        string msg_download_task_loop = "download_task_loop";
        /// <summary>
        /// Runs on a thread-pool thread, so every UI change inside it is posted to the main thread.
        /// The steps are: highlight, check connectivity, download, report, then either navigate or
        /// alert, and finally restore the button.
        /// </summary>
        private async void download_task_exec()
        {
            debug.my_debug.metod_tag_start(true, msg_download_task_loop, loc_page_tag);

            // The highlight is applied before the connectivity check, so the button shows as busy
            // on every path, including early failures.
            button_OTA_radio_color_ON();

            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                debug.my_debug.debug_CRLF();
                // The downloaded data is stored in global_data.dati_file_OTA before
                // hand_download_result runs, because that method reads the data and the download
                // step from there.
                global_data.dati_file_OTA = await App.ota_utility.download_file_HTTPS();
                hand_download_result();
                debug.my_debug.debug_CRLF();

                // A non-null result counts as success. The flags are set first, then the
                // autoconnection page is pushed on the main thread, because navigation must happen
                // on the UI thread.
                if (global_data.dati_file_OTA != null)
                {
                    global_data.download_OTA_OK = true;
                    global_data.get_standard_caract = false;
                    global_data.APP_mode = global_app_mode.OTA_OPERATION;

                    // "Routines inside this block will run on the UI thread".
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        Navigation.PushAsync(new BLE_device.autoconnection_page());
                    });
                }
                else
                {
                    global_data.download_OTA_OK = false;
                    display_alert_on_main_tread("WARNING : unable to get firmware", "OTA cancelled");
                }
            }
            else
            {
                // Without internet access, no download is tried and only a warning is posted.
                display_alert_on_main_tread("WARNING : Internet not available", "Verify connection");
            }

            // Reached on every path. The colour is restored before the running flag is cleared, so
            // a new press cannot start until cleanup has been queued.
            button_OTA_radio_color_OFF();

            debug.my_debug.metod_tag_end(true, msg_download_task_loop, loc_page_tag);
            debug.my_debug.debug_CRLF();

            download_task_running = false;
        }

        /// <summary>
        /// Posts the alert to the main thread and returns at once, without waiting for the user to
        /// close it.
        /// </summary>
        private void display_alert_on_main_tread(string title, string message)
        {
            // "Routines inside this block will run on the UI thread".
            Device.BeginInvokeOnMainThread(async () =>
            {
                await DisplayAlert(title, message, "OK");
            });
        }

        string msg_hand_download_result = "hand_download_result";
        /// <summary>
        /// On DONE_OK it only logs, formatting the size to six digits: for example, 1234 bytes
        /// gives "Download size -&gt;001234", and null data replaces the text with "not completed".
        /// Any other step shows a blocking alert that prefers exception details over the step
        /// number.
        /// </summary>
        void hand_download_result()
        {
            string msg_section = "";
            debug.my_debug.metod_tag_start(true, msg_hand_download_result, loc_page_tag);

            if (global_data.FTP_dwn_step == OTA_define.dwn_file_step.DONE_OK)
            {

                debug.my_debug.message_tag(true, "OTA download OK", loc_page_tag);
                string msg = "Download size ->";
                if (global_data.dati_file_OTA != null)
                    msg += String.Format("{0:D6}", global_data.dati_file_OTA.Length);
                else
                    msg = "not completed";
                debug.my_debug.message_tag(true, msg, loc_page_tag);
            }
            else
            {
                if (global_data.exception_event)
                {
                    // Cleared here so the same exception is reported only once by a later result
                    // handler.
                    global_data.exception_event = false;
                    msg_section = "Exception -> " + global_data.exception_metod;
                    msg_section += System.Environment.NewLine;
                    msg_section += global_data.exception_message;
                }
                else
                {
                    // For example, step value 3 gives "step :03 -> " followed by the state text
                    // from download_state_to_string.
                    msg_section = "step " + String.Format(":{0:D2} -> ", (int)global_data.FTP_dwn_step);
                    msg_section += App.ota_utility.download_state_to_string();
                }

                my_display_alert("OTA download error ", msg_section);
            }

            debug.my_debug.metod_tag_end(true, msg_hand_download_result, loc_page_tag);
        }

        string msg_hand_upload_result = "hand_upload_result";
        /// <summary>
        /// Mirrors hand_download_result for a log upload. On DONE it builds a message with the
        /// local path and the server path separated by a blank line, and writes both paths to the
        /// log without an alert. Failures show an exception or a two-digit step number.
        /// </summary>
        void hand_upload_result()
        {
            string msg_section = "";
            debug.my_debug.metod_tag_start(true, msg_hand_upload_result, loc_page_tag);

            if (global_data.FTP_upl_step == debug_upl_HTTPS.up_file_step.DONE)
            {

                debug.my_debug.message_tag(true, "Log upload OK", loc_page_tag);
                string s_local_path = "Local path -> " + global_data.FTP_local_path;
                debug.my_debug.message_tag(true, s_local_path, loc_page_tag);
                msg_section = s_local_path;

                msg_section += System.Environment.NewLine;
                msg_section += System.Environment.NewLine;

                string s_server_path = "Server path -> " + global_data.FTP_server_path;
                debug.my_debug.message_tag(true, s_server_path, loc_page_tag);
                msg_section += s_server_path;
            }
            else
            {
                if (global_data.exception_event)
                {
                    global_data.exception_event = false;
                    msg_section = "Exception -> " + global_data.exception_metod;
                    msg_section += System.Environment.NewLine;
                    msg_section += global_data.exception_message;
                }
                else
                {
                    // Unlike the download case, no state description follows the step number.
                    msg_section = "step " + String.Format(":{0:D2} -> ", (int)global_data.FTP_upl_step);
                }

                my_display_alert("Log upload error ", msg_section);
            }

            debug.my_debug.metod_tag_end(true, msg_hand_upload_result, loc_page_tag);
        }

        /// <summary>
        /// Logs the title and message, then posts the alert to the main thread. The loop keeps the
        /// calling thread spinning until the alert's continuation sets the flag after the user
        /// presses OK, so the caller resumes only after dismissal.
        /// </summary>
        void my_display_alert(string title, string message)
        {
            debug.my_debug.message_tag(true, "title   -> " + title, loc_page_tag);
            debug.my_debug.message_tag(true, "message -> " + message, loc_page_tag);

            bool my_display_alert_OK = false;
            Device.BeginInvokeOnMainThread(async () =>
            {
                await DisplayAlert(title, message, "OK");
                my_display_alert_OK = true;
            });

            do
            {

            } while (!my_display_alert_OK);

            debug.my_debug.message_tag(true, "#### dopo display alert #####", loc_page_tag);

        }

        /// <summary>
        /// The active look is a white background with black text. The current colours are read into
        /// save_color before the highlight is applied, both inside one main-thread action, so the
        /// read always comes before the overwrite.
        /// </summary>
        void button_OTA_radio_color_ON()
        {
            ui_utility.menu_color active_color = new ui_utility.menu_color(Color.White);
            active_color.label_text = Color.Black;

            Device.BeginInvokeOnMainThread(() =>
            {
                // Chooses the beta button or the standard one using the mode stored by
                // download_task_start.
                if (global_data.beta_version_mode)
                {
                    ui_utility.get_menu_color(ref frm_OTA_modulo_radio_beta, ref lbl_OTA_modulo_radio_beta, ref save_color);
                    ui_utility.set_menu_color(ref frm_OTA_modulo_radio_beta, ref lbl_OTA_modulo_radio_beta, active_color);
                }
                else
                {
                    ui_utility.get_menu_color(ref frm_OTA_modulo_radio, ref lbl_OTA_modulo_radio, ref save_color);
                    ui_utility.set_menu_color(ref frm_OTA_modulo_radio, ref lbl_OTA_modulo_radio, active_color);
                }
            });
        }

        /// <summary>
        /// Puts save_color back on the same button that button_OTA_radio_color_ON picked. This
        /// relies on beta_version_mode being unchanged in between; within this page it is set only
        /// when no download task is running.
        /// </summary>
        void button_OTA_radio_color_OFF()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (global_data.beta_version_mode)
                {
                    ui_utility.set_menu_color(ref frm_OTA_modulo_radio_beta, ref lbl_OTA_modulo_radio_beta, save_color);
                }
                else
                {
                    ui_utility.set_menu_color(ref frm_OTA_modulo_radio, ref lbl_OTA_modulo_radio, save_color);
                }
            });

        }

        /// <summary>
        /// Only shows an alert; no panel operation is started.
        /// </summary>
        private async void switch_to_OTA_panel()
        {
            await DisplayAlert("Feature not implemented", "availabled in the future relase", "ON");
        }

#endregion

    }
}
