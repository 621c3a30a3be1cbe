/*
 * A settings page for logging: it lets the user set a two-digit log-enable counter and a customer
 * name, and it creates a log folder named after that customer. The constructor fills both entries
 * from global_data, and the entry event handlers pass edits back through my_debug. The
 * log_enable_first flag is shared by the two counter handlers, so that the first keystroke after
 * each display replaces the old value. Every page event is bracketed by my_debug start and end
 * tags that use the shared loc_page_tag.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;


using CyriLin.my_code;
using CyriLin.common_code;
using CyriLin.debug;


namespace CyriLin.ui
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class log_setup_page : ContentPage
    {
        /// <summary>
        /// True when the counter entry has just been filled from global_data, so the next text
        /// change should drop the old digits.
        /// </summary>
        bool log_enable_first;
        string msg_terms_page = "log_setup_page";
        string msg_custname_complete = "customer_name_complete";
        static my_debug.page_tag loc_page_tag;
        bool esito;

        //--------------//
        public log_setup_page()
		{
            // The static tag is set before the first tag call, because every later my_debug call
            // on this page reads it.
            loc_page_tag = my_debug.page_tag.MISCELL;
            my_debug.constructors_tag_start(true, msg_terms_page, loc_page_tag);

			InitializeComponent ();
            // On iOS only, the container gets 3 units of top padding; other platforms get none.
            miscell_container.Padding = Device.RuntimePlatform == "iOS" ? new Thickness(0.0, 3.0, 0.0, 0.0) : new Thickness(0.0);
            set_close_button();

            var safeInsets = On<iOS>().SafeAreaInsets();
            // Pushes the header below the iOS safe area, plus 12 units: a top inset of 44 gives a
            // margin of 56.
            header.Margin = new Thickness(0, safeInsets.Top + 12.0, 0, 0);

            ent_log_enable.WidthRequest = 40;
            // D2 pads the counter to two digits, so 7 shows as "07".
            ent_log_enable.Text = String.Format("{0:D2}", global_data.debug_ena_count);
            log_enable_first = true;
            ent_customer_name.Text = global_data.customer_name;
            ent_customer_name.WidthRequest = 190;

            my_debug.constructors_tag_end(true, msg_terms_page, loc_page_tag);
        }

        //-------------------//
        private void set_close_button()
        {
            Image close_icon = this.FindByName<Image>("close_icon");
            close_icon.Source = ImageSource.FromResource("CyriLin.images.arrow-back.png");

            Frame close_button = this.FindByName<Frame>("close_button");
            TapGestureRecognizer close_button_tap = new TapGestureRecognizer();

            //-----------------------//
            string close_button_msg = "bottone_indietro";

            // The tap pops this page without awaiting; the empty continuation discards the result
            // of the pop task.
            close_button_tap.Tapped += (s, e) =>
            {
                my_debug.event_tag_start(true, close_button_msg, loc_page_tag);
                Navigation.PopAsync().ContinueWith(a => { });
                my_debug.event_tag_end(true, close_button_msg, loc_page_tag);
            };

            //--------------------//
            close_button.GestureRecognizers.Add(close_button_tap);
        }

        //-------------------//
        protected override void OnAppearing()
        {
            // Records this page as the current one in global_data before anything is logged.
            global_data.update_page(page_select.LOG_SETUP);

            my_debug.debug_CRLF();
            my_debug.ident_set_level(1);


            my_debug.message_tag (true, "*----------------------------*", loc_page_tag);
            my_debug.message_tag (true, "* Entrato in \"Log setup\" page *", loc_page_tag);
            my_debug.message_tag (true, "*----------------------------*", loc_page_tag);

            my_debug.event_tag_start(true, my_debug.msg_OnAppearing, loc_page_tag);
            base.OnAppearing();

            my_debug.event_tag_end(true, my_debug.msg_OnAppearing, loc_page_tag);
        }

        //-------------------//
        protected override void OnDisappearing()
        {
            my_debug.event_tag_start(true, my_debug.msg_OnDisappearing, loc_page_tag);
            base.OnDisappearing();
            my_debug.event_tag_end(true, my_debug.msg_OnDisappearing, loc_page_tag);
        }

        //----------------------//
        protected override bool OnBackButtonPressed ()
        {
            my_debug.event_tag_start(true, my_debug.msg_OnBackButtonPressed, loc_page_tag);

            // Returning true tells Xamarin.Forms that the back press has been handled, so the
            // hardware back button does not pop this page.
            base.OnBackButtonPressed ();

            my_debug.event_tag_end(true, my_debug.msg_OnBackButtonPressed, loc_page_tag);
            return true;
        }

        //------------------------------//
        void on_enable_complete(object sender, EventArgs args)
        {
            int val;

            // Text that does not parse, or a value above 99, is ignored, and the entry falls back
            // to the stored count.
            if (int.TryParse(ent_log_enable.Text, out val))
            {
                if (val <= 99)
                {
                    my_debug.log_onfile_update(val);
                }
            }
            // Shows whatever global_data.debug_ena_count holds after the update, so the entry
            // always reflects the stored value rather than the typed text.
            ent_log_enable.Text = String.Format("{0:D2}", global_data.debug_ena_count);
            log_enable_first = true;
        }

        //------------------------------//
        void on_enable_changed(object sender, EventArgs args)
        {
            if(log_enable_first)
            {
                string val;

                val = ent_log_enable.Text;

                // Keeps only the last character of the first edit: if "05" becomes "057", the
                // entry is left holding "7".
                if(val.Length > 1)
                {
                    val = val.Substring(val.Length - 1);
                    ent_log_enable.Text = val;
                }
                // Later edits are kept as typed until on_enable_complete sets the flag again.
                log_enable_first = false;
            }

        }

        //------------------------------//
        async void on_custname_complete(object sender, EventArgs args)
        {
            string cust_name;
            string log_message;
            string display_message;

            cust_name = ent_customer_name.Text;

            my_debug.event_tag_start(true, msg_custname_complete, loc_page_tag);

            if (customer_name_verify(cust_name))
            {
                // The folder is only requested when Xamarin.Essentials reports internet access.
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    log_message = "folder -> ";
                    log_message += cust_name;

                    display_message = log_message;
                    // The alert text breaks the line after the name, while the log text does not:
                    // "folder -> acme created successfully" in the log becomes "folder -> acme", a
                    // new line, then " created successfully" in the alert.
                    display_message += Environment.NewLine;

                    // The result is read from global_data.exception_event after this call, so the
                    // call must come before the check that follows.
                    my_debug.log_onfile_folder_name(cust_name);
                    if (global_data.exception_event)
                    {
                        log_message += global_data.exception_message;
                        display_message += global_data.exception_message;
                    }
                    else
                    {
                        log_message += " created successfully";
                        display_message += " created successfully";
                    }
                }
                else
                {
                    log_message = "Internet not available ";
                    log_message += Environment.NewLine;
                    log_message += "Verify connection";

                    display_message = log_message;
                }
            }
            else
            {
                log_message = "invalid folder name";
                display_message = log_message;
            }
            my_debug.message_tag(true, log_message, loc_page_tag);
            // The alert is started without being awaited, so the end tag below is logged before
            // the user dismisses it.
            display_alert_on_main_tread("make folder", display_message);

            my_debug.event_tag_end(true, msg_custname_complete, loc_page_tag);
        }

        //-------------------------------------//
        async void display_alert_on_main_tread(string title, string message)
        {
            esito = false;
            my_debug.message_tag(true, "<display_alert> prima", loc_page_tag);
            // The call waits here until the user closes the alert, so the "dopo" message is only
            // logged after that.
            esito = await DisplayAlert(title, message, "OK", " ");
            my_debug.message_tag(true, "<display_alert> dopo", loc_page_tag);
        }

        //------------------------------//
        static bool customer_name_verify(string name)
        {
            return true;
        }
    }
}
