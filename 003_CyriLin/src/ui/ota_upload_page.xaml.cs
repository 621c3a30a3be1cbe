/*
 * Shows the progress of an over-the-air firmware upload that the background loop performs, either
 * for one device or, when the selection is 255, for a list of devices. The constructor stores the
 * selection in static fields and subscribes OTA_update to App.app_bgloop.OTA_update. The first
 * OnAppearing then starts the download. Each status event is moved to the main thread and drawn
 * into the labels and progress bar. A final result, a user stop or the close button ends in
 * hand_navigation_back, which unsubscribes and pushes the next page. The fields are static and
 * shared by every instance, so the constructor resets them each time.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

using CyriLin.common_code;
using static CyriLin.common_code.application_bgloop;
using CyriLin.debug;
using CyriLin.my_code;
using CyriLin.ui;


namespace CyriLin.ui
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OTA_upload_page : ContentPage
	{
        // ***** PRIVATE *****

        //==========================================================================================================
        //
        //  ********
        //  * data *
        //  ********
        //

        private static Boolean first_load;
        /// <summary>
        /// Device index given to the constructor; the value 255 selects multi-device mode instead
        /// of one device.
        /// </summary>
        private static int OTA_local_selection;
        /// <summary>
        /// Derived from the selection in the constructor; it decides the mode text and when
        /// operation_complete treats the whole run as finished.
        /// </summary>
        private static Boolean OTA_multi;
        /// <summary>
        /// Set true only by a USER_STOP event and reset by the constructor; hand_navigation_back
        /// reads it to choose the exit page, and get_stop_by_user exposes it.
        /// </summary>
        private static Boolean OTA_user_stop;
        /// <summary>
        /// Filled through a ref argument by get_panel_data on START and ALREADY_UPD events, then
        /// read by set_panel_name and set_panel_version.
        /// </summary>
        private static node_list.node_item node_data = new node_list.node_item();

        //
        //  Tag
        //  ***
        //


        private static my_debug.page_tag loc_page_tag;

        private string msg_OTA_upload_page = "OTA_upload_page";
        private string msg_hand_navigation_back = "hand_navigation_back";


        //==========================================================================================================
        //
        //  *************
        //  * Constructor
        //  *************
        //

        public OTA_upload_page(int selection)
		{
            // The tag is set before the first debug call, because every my_debug call in this page
            // passes it.
            loc_page_tag = my_debug.page_tag.OTA_UPLOAD;
            my_debug.constructors_tag_start( true, msg_OTA_upload_page, loc_page_tag);

            //
            //  inizializza le componenti della pagina
            //  **************************************
            //


            InitializeComponent();

            //
            //  IOS: fix for deprecated 'Forms.View.Padding' property in Xamarin.Forms 3.4.0
            //

            if (Device.RuntimePlatform == "iOS")
            {
                // On iOS the container gets a 3-unit top padding; other platforms get none.
                miscell_container.Padding = new Thickness(0, 3, 0, 0);
            }
            else
            {
                miscell_container.Padding = 0;
            }

            //
            //  imposta grandezze dipendenti dal dispositivo per lo screenshot
            //  **************************************************************
            //

            Thickness iOSSafeAreaMargin = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(On<Xamarin.Forms.PlatformConfiguration.iOS>());
            StackLayout header_loc = this.FindByName<StackLayout>("header");
            // The header top margin is the iOS safe-area top inset plus 12, so with an inset of 20
            // the margin is 32.
            header_loc.Margin = new Thickness(0, iOSSafeAreaMargin.Top + 12, 0, 0);

            //
            //  imposta grandezze dipendenti dal dispositivo per lo screenshot
            //  **************************************************************
            //
            
            frm_OTA_mode.CornerRadius = frm_panel_name.CornerRadius = frm_status.CornerRadius = 6;
            // The stop button frame is more rounded than the three info panels, which use a radius
            // of 6.
            frm_stop_OTA.CornerRadius = 24;

            //
            //  selezione del dispositivo
            //  *************************
            //

            OTA_local_selection = selection;
            string message = "OTA_device_selection : ";
            // Pads to three digits, so a selection of 7 is logged as "OTA_device_selection : 007".
            message += string.Format("{0:D3}", OTA_local_selection);
            my_debug.message_tag(true, message, loc_page_tag);

            // 255 is the marker for updating all devices; any other value is a single device
            // index.
            if (OTA_local_selection == 255)
            {
                OTA_multi = true;
            }
            else
            {
                OTA_multi = false;
            }

            //
            //  gestione del tasto in basso che sostituisce hardware back
            //  *********************************************************
            //

            set_stop_OTA_button();

            //
            //  set della PB
            //  ************
            //

            pb_upload_OTA.HeightRequest = 25;

            //
            //  gestione del tasto in alto a sinistra
            //  *************************************
            //

            set_close_button();

            //
            //  metodi globali
            //  **************
            //

            
            App.app_bgloop.OTA_update += OTA_update;

            //
            //  altre variabili locali
            //  **********************
            //

            OTA_user_stop = false;
            // OnAppearing starts the download only while this is true, so resetting it here lets
            // each new page instance start its own run despite the static field.
            first_load = true;
            

            my_debug.constructors_tag_end(true, msg_OTA_upload_page, loc_page_tag);
        }

        //==========================================================================================================
        //
        //  ******************
        //  * SET bottom menu *
        //  ******************
        //

        private void set_stop_OTA_button()
        {
            //
            //  inizializza la label
            //

            lbl_stop_OTA.BackgroundColor = Color.White;
            lbl_stop_OTA.TextColor = Color.Black;
            lbl_stop_OTA.FontSize = 18;
            lbl_stop_OTA.FontAttributes = FontAttributes.Bold;

            //
            //  inizializza il frame
            //
            frm_stop_OTA.BackgroundColor = lbl_stop_OTA.BackgroundColor;

            //
            //  set testo
            //
            lbl_stop_OTA.Text = "Stop OTA";

            //
            //  inizializza il pulsante home
            //

            TapGestureRecognizer gestureHome = new TapGestureRecognizer();
            // The stop button does not leave the page itself; it asks the background loop to stop,
            // and the loop reports USER_STOP through OTA_update, which does the navigation.
            string msg_stop_OTA_button = "bottone stop_OTA";
            gestureHome.Tapped += (s, e) =>
            {
                my_debug.event_tag_start(true, msg_stop_OTA_button, loc_page_tag);

                // The stop request is sent every time the frame is tapped.
                App.app_bgloop.bg_loop_OTA_stop_from_user();

                my_debug.event_tag_end(true, msg_stop_OTA_button, loc_page_tag);
            };

            //
            //  aggiunge al frame
            //

            frm_stop_OTA.GestureRecognizers.Add(gestureHome);
        }

        //==========================================================================================================
        //
        //  ******************
        //  * onAppearing etc *
        //  ******************
        //

        protected override void OnAppearing()
        {
            // The current page is registered in global_data before any other work in OnAppearing.
            global_data.update_page(page_select.OTA_UPLOAD);

            my_debug.debug_CRLF();
            my_debug.ident_set_level(1);
            my_debug.message_tag(true, "*------------------------------*", loc_page_tag);
            my_debug.message_tag(true, "* Entrato in \"OTA upload page\" *", loc_page_tag);
            my_debug.message_tag(true, "*------------------------------*", loc_page_tag);
            my_debug.event_tag_start(true, my_debug.msg_OnAppearing, loc_page_tag);

            base.OnAppearing();

            // OnAppearing can run again, for example after an alert closes, so first_load keeps
            // the download from being started a second time.
            if (first_load)
            {
                first_load = false;
                if (OTA_multi)
                {
                    // In multi mode the device count is queried before the multi download is
                    // started.
                    App.discovery.get_device_count();
                    App.app_bgloop.bg_loop_OTA_download_multi();
                }
                else
                {
                    App.app_bgloop.bg_loop_OTA_download_single(OTA_local_selection);
                }
                // The screen is kept on for the whole upload; hand_navigation_back turns this off
                // again.
                DeviceDisplay.KeepScreenOn = true;
            }
            my_debug.event_tag_end(true, my_debug.msg_OnAppearing, loc_page_tag);
        }

        protected override void OnDisappearing()
        {
            my_debug.event_tag_start(true, my_debug.msg_OnDisappearing, loc_page_tag);
            base.OnDisappearing();
            my_debug.event_tag_end(true, my_debug.msg_OnDisappearing, loc_page_tag);
        }

        //==========================================================================================================
        //
        //  **************************
        //  *    Back hardware
        //  **************************
        //

        protected override bool OnBackButtonPressed()
        {
            my_debug.event_tag_start(true, my_debug.msg_OnBackButtonPressed, loc_page_tag);
            // The base result is ignored; returning true consumes the hardware back key, so the
            // page can be left only through the close button, the stop button or the end of the
            // upload.
            base.OnBackButtonPressed();
            my_debug.event_tag_end(true, my_debug.msg_OnBackButtonPressed, loc_page_tag);

            // disabilita il tasto back hardware

            return true;
        }

        //==========================================================================================================
        //
        //  **************************
        //  *    public
        //  **************************
        //

        public static Boolean get_stop_by_user()
        {
            // Lets other code learn whether the last run was ended by the user.
            return OTA_user_stop;
        }

        //==========================================================================================================
        //
        //  ********************
        //  *  status changed  *
        //  ********************
        //

        public void OTA_update(object s, application_bgloop.OTA_upload_EventArgs e)
        {
            // The handler marshals all work to the main thread, so the label and progress-bar
            // updates happen there whichever thread raises the event.
            Device.BeginInvokeOnMainThread(() =>
            {
                string label_message;
                switch (e.status)
                {
                    // START loads the node data for e.curr_device and fills the mode, server
                    // version, panel name and panel version; if the load fails, those labels keep
                    // their previous text.
                    case OTA_upload_stat.START:
                        print_OTA_update("download start");
                        lbl_status.Text = "Download in progress ...";
                        // recupera i dati dalla lista nodi
                        if (App.ota_utility.get_panel_data(e.curr_device, ref node_data, true, loc_page_tag))
                        {
                            set_OTA_mode(e.curr_device, e.max_device);
                            set_server_version();
                            set_panel_name();
                            set_panel_version();
                        }
                        else
                        {
                            my_debug.message_tag(true, "get_panel_data failure", loc_page_tag);
                        }
                        break;
                    case OTA_upload_stat.IS_RUNNING:
                        // Only the packet counter and the progress bar change while the upload
                        // runs.
                        update_packet_count(e.total_packet, e.curr_packet);
                        break;
                    case OTA_upload_stat.USER_STOP:
                        print_OTA_update("stop by user");
                        lbl_status.Text = "Stop by user ...";
                        // Setting the flag before hand_navigation_back makes it wait for the loop
                        // to stop and then return to the selection page.
                        OTA_user_stop = true;
                        // Pauses one second on the main thread before leaving the page.
                        Thread.Sleep(1000);
                        hand_navigation_back();
                        break;
                    case OTA_upload_stat.COMPLETE:
                        print_OTA_update("download complete");
                        label_message = "Download complete";
                        // With a delay of 5 the label reads "Download complete wait 5"; with 0 it
                        // reads "Download complete ...".
                        label_message += e.delay > 0 ? " wait " + e.delay.ToString() : " ...";
                        lbl_status.Text = label_message;
                        break;
                    case OTA_upload_stat.REBOOT:
                        print_OTA_update("reboot node");
                        label_message = "Reboot node ";
                        // Built the same way as COMPLETE: a positive delay appends " wait " and
                        // the number, otherwise " ..." is appended.
                        label_message += e.delay > 0 ? " wait " + e.delay.ToString() : " ...";
                        lbl_status.Text =  label_message;
                        break;
                    case OTA_upload_stat.VERIFY:
                        print_OTA_update("download verify");
                        lbl_status.Text = "Verify ...";
                        // The verify phase reuses the packet counter and the progress bar to show
                        // how far it has got.
                        update_packet_count(e.total_packet, e.curr_packet);
                        break;
                    case OTA_upload_stat.OK:
                        print_OTA_update("download OK");
                        operation_complete("Download OK ...", true, e.curr_device, e.max_device);
                        break;
                    case OTA_upload_stat.FAIL:
                        print_OTA_update("download Fail");
                        operation_complete("Download Fail ...", false, e.curr_device, e.max_device);
                        break;
                    case OTA_upload_stat.ALREADY_UPD:
                        print_OTA_update("FW already updated");
                        // An already updated device counts as a success, so operation_complete can
                        // end the run on it like on OK.
                        operation_complete("Download OK ...", true, e.curr_device, e.max_device);
                        // aggiorna solo se non è l'ultimo della lista
                        if (e.curr_device < (e.max_device - 1))
                        {
                            if (App.ota_utility.get_panel_data(e.curr_device, ref node_data, false, loc_page_tag))
                            {
                                set_OTA_mode(e.curr_device, e.max_device);
                                set_server_version();
                                set_panel_name();
                                set_panel_version();
                            }
                        }
                        break;
                    default:
                        break;
                }
            } );

        }

        //
        //  debug
        //  *****
        //

        private void print_OTA_update(string event_name)
        {
            string message = "(OTA_UPD_CHG) -> ";
            message += event_name;

            my_debug.message_tag(true, message, loc_page_tag);
        }

        //
        //  hand per back
        //  ^^^^^^^^^^^^^
        //

        private async void operation_complete(string label_msg, Boolean esito, int curr_device, int max_device)
        {
            // Marked async void, so the caller goes on at the first await. The label always
            // changes, but the alert and navigation happen only once the whole run is over.
            lbl_status.Text = label_msg;

            Boolean operation_complete = false;
            if (OTA_multi)
            {
                string message = "<operation_complete>  curr:" + string.Format("{0:D2}", curr_device);
                message = message + "  max:" + string.Format("{0:D2}", max_device);
                my_debug.message_tag(true, message, loc_page_tag);

                // Device indexes are zero-based, so with max_device 3 only curr_device 2 ends the
                // run; indexes 0 and 1 only update the label.
                if (curr_device == (max_device-1))
                {
                    operation_complete = true;
                }
            }
            else
            {
                // In single mode the first OK, FAIL or ALREADY_UPD result ends the run.
                operation_complete = true;
            }

            if (operation_complete)
            {
                // This three-second wait lets the main thread draw the new status before the
                // alert is shown.
                await Task.Delay(3000);

                string msg_alert = "OTA dowload ";
                // The title is "OTA dowload OK" or "OTA dowload Failure ", depending on the
                // result.
                msg_alert += esito ? "OK" : "Failure ";

                // Navigation waits until the user dismisses the alert.
                await DisplayAlert(msg_alert, "", "OK");

                hand_navigation_back();
            }            
        }


        //==========================================================================================================
        //
        //  *************
        //  * Utilities *
        //  *************
        //

        private void update_packet_count(int total_packet, int curr_packet)
        {
            string tmp_out;
            int percent;

            // The zero check avoids a division by zero before the total is known. Integer division
            // truncates: 37 of 120 gives 3700/120 = 30.
            if (total_packet != 0)
            {
                percent = ((100 * curr_packet) / total_packet);
            }
            else
            {
                percent = 0;
            }

            // The counts are padded to four digits, so the label reads "0037 of 0120     30 %".
            tmp_out = string.Format("{0:D4}", curr_packet);
            tmp_out += " of ";
            tmp_out += string.Format("{0:D4}", total_packet);
            tmp_out += "     ";
            tmp_out += string.Format("{0:D} %", percent);

            // The bar is driven by the truncated whole percent, so 30 % becomes 0.30 and the bar
            // moves in steps of one percent.
            double progress = ((double)percent / 100);
            pb_upload_OTA.Progress = progress;

            lbl_packet_count.Text = tmp_out;
        }

        private void set_OTA_mode(int curr_device, int max_device)
        {
            string text_out;

            if (OTA_multi)
            {
                text_out = "Multi ";
                // curr_device is zero-based and shown one-based: curr_device 0 with max_device 5
                // gives "Multi 01 of 05".
                text_out += string.Format("{0:D2} of ", curr_device + 1);
                text_out += string.Format("{0:D2}", max_device);
            }
            else
            {
                text_out = "Single ";
            }

            lbl_OTA_mode.Text = text_out;
            my_debug.message_tag(true, "<set_OTA_mode> " + text_out, loc_page_tag);
        }

        private void set_server_version()
        {
            string tmp = global_data.OTA_FW_vers;
            // The server version is shown only when it is exactly 13 characters long; any other
            // length leaves the label unchanged.
            if (tmp.Length == 13)
            {
                lbl_server_FW_vers.Text = tmp;
            }
        }

        private void set_panel_name()
        {
            lbl_panel_name.Text = node_data.user_name;
        }

        private void set_panel_version()
        {
            // The radio firmware value from node_data is turned into display text by
            // node_list.FW_vers_to_str.
            lbl_panel_FW_vers.Text = node_list.FW_vers_to_str(node_data.FW_radio);
        }

        //==========================================================================================================
        //
        //  ************************
        //  * Persistent Navigation *
        //  ************************
        //

        private void set_close_button()
        {
            //
            //  inizializza il pulsante home
            //

            Image close_icon = this.FindByName<Image>("close_icon");
            // The icon is loaded from an embedded resource by its full resource name.
            close_icon.Source = ImageSource.FromResource("CyriLin.images.arrow-back.png");

            //
            //  crea il frame cliccabile
            //

            Frame close_frame = this.FindByName<Frame>("close_button");

            //
            //  inizializza il pulsante home
            //

            TapGestureRecognizer gestureHome = new TapGestureRecognizer();
            string msg_back_button = "bottone_indietro";
            gestureHome.Tapped += (s, e) =>
            {
                my_debug.event_tag_start(true, msg_back_button, loc_page_tag);
                // Back is allowed only when the background loop reports no OTA in progress; during
                // a download the tap is only logged.
                if ( ! App.app_bgloop.is_OTA_inprogress())
                {
                    hand_navigation_back();
                }
                else
                {
                    string message = "<download in corso> impossibile uscire dalla pagina";
                    my_debug.message_tag(true, message, loc_page_tag);
                }

                my_debug.event_tag_end(true, msg_back_button, loc_page_tag);
            };

            //
            //  aggiunge al frame
            //

            close_frame.GestureRecognizers.Add(gestureHome);
        }

        private void hand_navigation_back()
        {
            Xamarin.Forms.Page next_page;

            my_debug.metod_tag_start(true, msg_hand_navigation_back, loc_page_tag);

            //
            //  metodi globali
            //

            App.app_bgloop.OTA_update -= OTA_update;

            //
            //  scelta della pagina di uscita
            //

            if (OTA_user_stop)
            {
                // After a user stop this polls up to 60 times 50 ms, at most 3 seconds, and breaks
                // early as soon as the loop reports that no OTA is running. It blocks the calling
                // thread while it polls.
                int time = 60;       // x 50
                while (time > 0)
                {
                    Thread.Sleep(50);
                    time -= 1;
                    if ( ! App.app_bgloop.is_OTA_inprogress() )
                    {
                        break;      // break while
                    }
                }

                // A user stop returns to device selection; every other exit goes to the
                // autoconnection page.
                next_page = new OTA_selection_page();
            }
            else
            {
                // Before the autoconnection page is built, the standard characteristics flag is
                // cleared and the app mode is set to OTA_OPERATION.
                global_data.get_standard_caract = false;
                global_data.APP_mode = global_app_mode.OTA_OPERATION;
                next_page = new BLE_device.autoconnection_page();
            }
            // The keep-screen-on setting from OnAppearing is released on every exit path.
            DeviceDisplay.KeepScreenOn = false;

            Device.BeginInvokeOnMainThread(() => {
                // The next page is pushed on top without awaiting and without popping this one, so
                // this page stays on the navigation stack under it.
                Navigation.PushAsync(next_page);
            } );

            my_debug.metod_tag_end(true, msg_hand_navigation_back, loc_page_tag);
        }
    }
}
