/*
 * Runs a device test in the background loop and shows its progress on one page. The constructor
 * registers the requested test mode with application_bgloop, builds the title bar and body into
 * XAML-declared layouts, and subscribes test_update to App.app_bgloop's test_update event. The
 * loop's updates carry a page state, a counter, a device name and a model. test_update moves them
 * onto the main thread and writes them into static labels created by set_page_body. START and STOP
 * forward to application_bgloop, and the close button unsubscribes, releases the screen lock and
 * pops the page.
 */
using System;
using CyriLin.ui;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CyriLin.my_code;
using CyriLin.debug;

using CyriLin.common_code;
using Xamarin.Essentials;

namespace CyriLin.special_func
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class exec_test_page : ContentPage
    {
        /// <summary>
        /// Name passed to the my_debug tag calls so trace lines from the constructor can be told
        /// apart.
        /// </summary>
        private static string msg_test_page = "exec_test_page";
        /// <summary>
        /// Static and assigned in the constructor; every debug call in this page passes it.
        /// </summary>
        private static my_debug.page_tag loc_page_tag;

        /// <summary>
        /// The labels are static, so every construction replaces them in set_page_body. test_update
        /// writes to whichever set was built last, even when raised through an older instance's
        /// subscription.
        /// </summary>
        private static Label label_mode;
        private static Label label_num;
        private static Label label_name;
        private static Label label_model;
        private static Label label_state;
        /// <summary>
        /// Built with empty text by make_frame_info; no other code in this page writes to it.
        /// </summary>
        private static Label label_info;

        /// <summary>
        /// Same value is passed to set_label_title for every row title in the body.
        /// </summary>
        private static int title_size = 150;
        //---------------------------------------------------------------------

        public exec_test_page( application_bgloop.test_mode mode)
        {
            // Assigned before the first my_debug call so the constructor trace is tagged with it.
            loc_page_tag = my_debug.page_tag.TEST_MAIN;
            // Registered before the body is built. make_frame_test shows whatever get_test_mode
            // returns, and btn_start_pressed starts the test with that same value.
            application_bgloop.set_test_required(mode);

            my_debug.constructors_tag_start(true, msg_test_page, loc_page_tag);

            // Must run before set_title_bar and set_page_body, because they fill
            // title_flex_layout, body_scroll_view and body_flex_layout, which it creates from the
            // XAML.
            InitializeComponent();
            set_title_bar();
            set_page_body();

            // Removed only in hand_bottone_indietro, not in OnDisappearing, so updates keep
            // arriving while another page covers this one.
            App.app_bgloop.test_update += test_update;

            my_debug.constructors_tag_end(true, msg_test_page, loc_page_tag);
        }



//---------------------------------------------------------------------
  
//  _    _               _ _                _____                _    
// | |  | |             | (_)              |  __ <              | |   
// | |__| | __ _ _ __   __| |_ __   __ _    | |__) |__ _ _ __ ___| |_  
// |  __  |/ _` | '_ \ / _` | '_ \ / _` |   |  ___/ _` | '__/ __| __| 
// | |  | | (_| | | | | (_| | | | | (_| |   | |  | (_| | |  \__ \ |_  
// |_|  |_|\__,_|_| |_|\__,_|_| |_|\__, |   |_|   \__,_|_|  |___/\__| 
//                                  __/ |                             
//                                 |___/                              
//---------------------------------------------------------------------

        protected override void OnAppearing()
        {
            // Prints a banner in the debug output at one indent level each time the page becomes
            // visible.
            my_debug.debug_CRLF();
            my_debug.ident_set_level(1);
            my_debug.message_tag(true, "*-----------------------------*", loc_page_tag);
            my_debug.message_tag(true, "* Entrato in \"exec_test\" page *", loc_page_tag);
            my_debug.message_tag(true, "*-----------------------------*", loc_page_tag);
            my_debug.event_tag_start(true, my_debug.msg_OnAppearing, loc_page_tag);
            
            // Records TEST_EXEC as the current page in the shared global_data.
            global_data.update_page(common_code.page_select.TEST_EXEC);
            
            base.OnAppearing();

            // Keeps the display awake during a run. Only hand_bottone_indietro turns this off
            // again, so it stays on while the page is merely hidden.
            DeviceDisplay.KeepScreenOn = true;

            my_debug.event_tag_end(true, my_debug.msg_OnAppearing, loc_page_tag);
        }

//---------------------------------------------------------------------

        protected override void OnDisappearing()
        {
            my_debug.event_tag_start(true, my_debug.msg_OnDisappearing, loc_page_tag);
            
            base.OnDisappearing();

            my_debug.event_tag_end(true, my_debug.msg_OnDisappearing, loc_page_tag);
        }

      //---------------------------------------------------------------------

        protected override bool OnBackButtonPressed()
        {
            my_debug.event_tag_start(true, my_debug.msg_OnBackButtonPressed, loc_page_tag);

            // The base result is discarded; the override's return value decides what happens.
            base.OnBackButtonPressed(); // call of original function

            my_debug.event_tag_end(true, my_debug.msg_OnBackButtonPressed, loc_page_tag);

            return true; // Block Back Button Pressed Event
        }

//---------------------------------------------------------------------
//  ______                 _     
// |  ____|               | |   
// | |____   _____ _ __ | |_ 
// |  __\ \ / / _ \ '_ \| __|
// | |___\ V /  __/ | | | |_ 
// |______\_/ \___|_| |_|\__|
//---------------------------------------------------------------------

        public void hand_bottone_indietro()
        {
            // Label for the debug trace of this handler.
            string msg_sub = "bottone_indietro";

            my_debug.event_tag_start(true, msg_sub, loc_page_tag);

            // Unsubscribed before popping, so no queued update targets the labels after the page
            // is gone. Without this, each visit would add another live handler, because the
            // constructor subscribes a new one every time.
            App.app_bgloop.test_update -= test_update;
            // Restores normal screen timeout that OnAppearing disabled.
            DeviceDisplay.KeepScreenOn = false;

            // Pops back to the test menu page that opened this one; the call is not awaited.
            Navigation.PopAsync();

            // Logged right after PopAsync starts, not after it completes.
            my_debug.event_tag_end(true, msg_sub, loc_page_tag);
        }

        //---------------------------------------------------------------------

        private void btn_start_pressed()
        {
            // Starts a run with the mode currently held by application_bgloop, which is the one
            // displayed in the TEST MODE row.
            application_bgloop.start_test(application_bgloop.get_test_mode());
        }

        //---------------------------------------------------------------------

        private void btn_stop_pressed()
        {
            // Stops the run; the STOP state then arrives through test_update like any other state.
            application_bgloop.stop_test();
        }

//---------------------------------------------------------------------

        public void test_update(
            object? s,
            application_bgloop.test_update_EventArgs e
        )
        {
            // The event can be raised from the background loop's thread, and labels may only be
            // touched on the UI thread, so the work is queued there. This method returns before
            // the labels change.
            Device.BeginInvokeOnMainThread(() => {
                string desc;

                // Each state maps to a short text. Only START also refreshes the counter and only
                // FADER_SINGLE refreshes name and model, so the other fields of e are ignored in
                // every other state.
                switch( e.page_stat )
                {
                    case application_bgloop.page_state.EXECTEST_NORMAL_OPER:
                        desc="WAIT";
                        break;

                    case application_bgloop.page_state.EXECTEST_START:
                        desc="START";
                        update_test_num( e.count );
                        break;
                
                    case application_bgloop.page_state.EXECTEST_FADER_ALL:
                        desc="FADER_ALL";
                        break;
                
                    case application_bgloop.page_state.EXECTEST_PAUSE1:
                        desc="PAUSE1";
                        break;
                
                    case application_bgloop.page_state.EXECTEST_FADER_SINGLE:
                        desc="FADER_SINGLE";
                        update_device_name( e.name );
                        update_device_model( e.model );
                        break;
                
                    case application_bgloop.page_state.EXECTEST_PAUSE2:
                        desc="PAUSE2";
                        break;
                
                    case application_bgloop.page_state.EXECTEST_LAMP:
                        desc="LAMP";
                        break;
                
                    case application_bgloop.page_state.EXECTEST_PAUSE3:
                        desc="PAUSE3";
                        break;
                
                    case application_bgloop.page_state.EXECTEST_USER_STOP:
                        desc="STOP";
                        break;

                    case application_bgloop.page_state.EXECTEST_ERROR:
                        desc="ERROR";
                        break;
                    default:
                        // Any state without a case shows its numeric value padded to two digits,
                        // e.g. 7 becomes "07" and 123 stays "123".
                        desc = String.Format("{0:D2}", (int)e.page_stat);
                        break;
                
                }

                // All texts are shown in lower case, e.g. "FADER_SINGLE" appears as
                // "fader_single"; numeric codes are unaffected.
                desc = desc.ToLower();

                label_state.Text = desc;

                return;
            });
        }

        //---------------------------------------------------------------------

        private void update_test_num( int num )
        {
            // Pads to three digits: 5 shows as "005", 42 as "042", and 1234 keeps all four digits
            // as "1234".
            string desc = String.Format("{0:D3}", num);

            label_num.Text = desc;
        }

        //---------------------------------------------------------------------

        private void update_device_name( string name )
        {
            // Assigned as received, with no placeholder when the name is empty.
            label_name.Text = name;
        }

        //---------------------------------------------------------------------

        private void update_device_model( string model )
        {
            // Assigned as received, like the name, so an empty model blanks the row.
            label_model.Text = model;
        }

//---------------------------------------------------------------------

         private void set_title_bar()
         {
            // The title bar lies flush at the top of the page with no padding.
            title_flex_layout.Padding   = 0;

            title_flex_layout.VerticalOptions     = LayoutOptions.Start;
            
            title_flex_layout.JustifyContent = FlexJustify.Start;


            /*
             * Bottone indietro
             */
            Frame button_back = new Frame();
            // Wires hand_bottone_indietro as the close button's action; with the hardware back
            // button blocked, this is the way out of the page.
            ui_utility.set_close_button(ref button_back, hand_bottone_indietro);


            /*
             * Title page
             */
            Frame title_main = new Frame();
            // Fixed title text, independent of the selected test mode.
            ui_utility.set_page_title(ref title_main, "Special test page");

            //---------------------------
            // riga titolo pagina
            //---------------------------

            title_flex_layout.Children.Add(button_back);
            // Added after the close button, so the button sits at the start of the row.
            title_flex_layout.Children.Add(title_main);
        }


//---------------------------------------------------------------------
//  ____                 _                _____                _    
// |  _ \               | |              |  __ <              | |   
// | |_) | ___  _ __ ___| | ___ _ __    | |__) |__ _ _ __ ___| |_  
// |  _ < / _ \| '__/ __| |/ _ \ '_ \   |  ___/ _` | '__/ __| __| 
// | |_) | (_) | |  \__ \ |  __/ | | |  | |  | (_| | |  \__ \ |_  
// |____/ \___/|_|  |___/_|\___|_| |_|  |_|   \__,_|_|  |___/\__|
//---------------------------------------------------------------------

      private void set_page_body()
      {
            // The body scrolls vertically inside a fixed requested height of 600.
            body_scroll_view.Orientation = ScrollOrientation.Vertical;
            body_scroll_view.Padding     = 0;
            body_scroll_view.HeightRequest = 600;


            //---------------------------
            // riga titolo
            //---------------------------
            Frame fr1 = new Frame();
            // Created here and stored in the static fields before being passed by ref, so the
            // fields and the frame share the same Label objects.
            label_mode = new  Label();
            label_num = new  Label();
            // Builds the mode and counter rows; the counter shows a dotted placeholder until the
            // first START state.
            make_frame_test(ref fr1, ref label_mode, ref label_num);

            //---------------------------
            // riga titolo
            //---------------------------
            Frame fr2 = new Frame();
            label_name = new Label();
            label_model = new Label();
            // Name and model start as dotted placeholders until a FADER_SINGLE state arrives.
            make_frame_device(ref fr2, ref label_name, ref label_model);

            //---------------------------
            // riga titolo
            //---------------------------
            Frame fr3 = new Frame();
            label_info = new Label();
            // Unlike make_row, make_frame_info applies no placeholder, so the INFO value starts
            // empty.
            make_frame_info(ref fr3, ref label_info, "INFO", "");

            //---------------------------
            // riga titolo
            //---------------------------
            Frame fr4 = new Frame(); 
            label_state = new Label();
            // Single-line STATE row, starting as a dotted placeholder until test_update writes a
            // state.
            make_row(ref fr4, ref label_state, "STATE", "",false);

            //---------------------------
            // riga titolo
            //---------------------------
            Frame fr5 = new Frame();
            // Holds the START and STOP buttons.
            make_frame_start_stop(ref fr5);

            // Frames stack in one column from the top of the body.
            body_flex_layout.VerticalOptions     = LayoutOptions.Start;
            body_flex_layout.JustifyContent = FlexJustify.Start;

            body_flex_layout.AlignContent = FlexAlignContent.Center;
            body_flex_layout.Direction = FlexDirection.Column;

            // The add order, not the build order, sets what is shown: STATE (fr4) appears above
            // INFO (fr3).
            body_flex_layout.Children.Add(fr1);
            body_flex_layout.Children.Add(fr2);
            body_flex_layout.Children.Add(fr4);
            body_flex_layout.Children.Add(fr3);
            body_flex_layout.Children.Add(fr5);
        }

        //---------------------------------------------------------------------

        private void make_frame_test(ref Frame frm_base, ref Label lbl_mode, ref Label lbl_num )
        {
            // Never assigned before the check below, so the counter always starts with the dotted
            // placeholder.
            string snum = "";

            Label lbl_title_1 = new Label();
            ui_utility.set_label_title(ref lbl_title_1, "TEST MODE", title_size);

            string tmp_mode = "";
            // Any mode without a case leaves tmp_mode empty, so the mode label is blank.
            application_bgloop.test_mode mode = application_bgloop.get_test_mode();
            switch( mode )
            {
                case application_bgloop.test_mode.IDENTIFY:
                    tmp_mode = "Identify";
                    break;

                case application_bgloop.test_mode.CONNECTION:
                    tmp_mode = "Connection";
                    break;

                case application_bgloop.test_mode.CCT_MONO:
                    tmp_mode = "CCT (mono)";
                    break;

                case application_bgloop.test_mode.CCT_DUAL:
                    tmp_mode = "CCT (dual)";
                    break;

                case application_bgloop.test_mode.RGBW:
                    tmp_mode = "RGBW";
                    break;
            }
            // Mode text is fixed when the page is built and never updated afterwards.
            ui_utility.set_label_data(ref lbl_mode, tmp_mode);

            StackLayout stk_1 = new StackLayout();
            stk_1.Orientation = StackOrientation.Horizontal;
            stk_1.Children.Add(lbl_title_1);
            stk_1.Children.Add(lbl_mode);

            Label lbl_title_2 = new Label();
            ui_utility.set_label_title(ref lbl_title_2, "TEST NUM", title_size);

            if (snum == "")
            {
                snum = "................";
            }
            ui_utility.set_label_data(ref lbl_num, snum);

            StackLayout stk_2 = new StackLayout();
            stk_2.Orientation = StackOrientation.Horizontal;
            stk_2.Children.Add(lbl_title_2);
            // label_num is the same object as lbl_num here, because set_page_body passes label_num
            // by ref.
            stk_2.Children.Add(label_num);

            StackLayout stk_3 = new StackLayout();
            stk_3.Orientation = StackOrientation.Vertical;
            // Mode row above counter row, stacked vertically inside one frame.
            stk_3.Children.Add(stk_1);
            stk_3.Children.Add(stk_2);

            // The same frame setting, 24, is used for every body frame.
            ui_utility.set_menu_frame(ref frm_base, 24);
            frm_base.Content = stk_3;
        }

//---------------------------------------------------------------------
  
        private void make_row(
            ref Frame frm_base,
            ref Label lbl_data,
            string row_name,
            string row_data = "",
            bool separator = false
        )
        {
            // Frame styling is applied before content so every row frame matches the others.
            ui_utility.set_menu_frame(ref frm_base, 24);


            Label lbl_title = new Label();
            ui_utility.set_label_title(ref lbl_title, row_name, title_size);

            // An empty value is replaced with dots so the row keeps visible content.
            if (row_data == "")
            {
                row_data = "................";
            }
            // Styles the caller's label in place; the caller keeps the reference to update it
            // later.
            ui_utility.set_label_data(ref lbl_data, row_data);

            StackLayout stk_final = new StackLayout();
            stk_final.Orientation = StackOrientation.Horizontal;
            stk_final.Children.Add(lbl_title);
            stk_final.Children.Add(lbl_data);

            // One horizontal line: title on the left, value on the right.
            frm_base.Content = stk_final;
        }

//---------------------------------------------------------------------

        private void make_frame_device(ref Frame frm_base, ref Label lbl_name, ref Label lbl_model)
        {
            // Always empty at this point, so both labels get the dotted placeholder.
            string snum = "";

            if (snum == "")
            {
                snum = "................";
            }

            Label lbl_title_1 = new Label();
            ui_utility.set_label_title(ref lbl_title_1, "NAME", title_size);
            // Styles the caller's label, which test_update later rewrites through label_name.
            ui_utility.set_label_data(ref lbl_name, snum);

            StackLayout stk_1 = new StackLayout();
            stk_1.Orientation = StackOrientation.Horizontal;
            stk_1.Children.Add(lbl_title_1);
            stk_1.Children.Add(lbl_name);

            Label lbl_title_2 = new Label();
            ui_utility.set_label_title(ref lbl_title_2, "MODEL", title_size);
            // Same placeholder as the name row.
            ui_utility.set_label_data(ref lbl_model, snum);

            StackLayout stk_2 = new StackLayout();
            stk_2.Orientation = StackOrientation.Horizontal;
            stk_2.Children.Add(lbl_title_2);
            stk_2.Children.Add(lbl_model);


            // Name above model, in one frame.
            StackLayout stk_3 = new StackLayout();
            stk_3.Orientation = StackOrientation.Vertical;
            stk_3.Children.Add(stk_1);
            stk_3.Children.Add(stk_2);


            ui_utility.set_menu_frame(ref frm_base, 24);
            frm_base.Content = stk_3;
        }


//---------------------------------------------------------------------

        private void make_frame_info(
            ref Frame frm_base,
            ref Label lbl_info,
            string row_name, string row_data = ""
        )
        {
            // Same frame styling as the other body frames.
            ui_utility.set_menu_frame(ref frm_base, 24);

            Label lbl_title_1 = new Label();
            ui_utility.set_label_title(ref lbl_title_1, row_name, title_size);

            // row_data is passed through unchanged, so the default "" leaves the label blank.
            ui_utility.set_label_data(ref lbl_info, row_data);

            StackLayout stk_1 = new StackLayout();
            // Vertical, unlike make_row: the value goes below the title.
            stk_1.Orientation = StackOrientation.Vertical;
            stk_1.Children.Add(lbl_title_1);
            stk_1.Children.Add(lbl_info);

            frm_base.Content = stk_1;
        }

//---------------------------------------------------------------------
       private void make_frame_start_stop(ref Frame frm_base)
       {
            // Passed to both buttons so they match.
            int  bt_size = 20;
            //---------------------------
            // riga titolo
            //---------------------------

            /*
             * Bottone start
             */
            Frame start = new Frame();
            // White, black, black and bold are the same for both buttons; only the text and
            // handler differ.
            ui_utility.set_menu_button(
                ref start,
                "START",
                btn_start_pressed,
                Color.White,
                Color.Black,
                Color.Black,
                bt_size,
                FontAttributes.Bold
            );

            /*
            * Bottone stop
            */
            Frame stop = new Frame();
            // Can be pressed at any time; the page does not disable it when no test is running.
            ui_utility.set_menu_button(
                ref stop,
                "STOP",
                btn_stop_pressed,
                Color.White,
                Color.Black,
                Color.Black,
                bt_size,
                FontAttributes.Bold
            );

            //---------------------------
            // riga titolo
            //---------------------------

            StackLayout line_title = new StackLayout();
            // Buttons placed side by side, START first.
            line_title.Orientation = StackOrientation.Horizontal;

            line_title.Children.Add(start);
            line_title.Children.Add(stop);

            // Same frame styling as the other body frames.
            ui_utility.set_menu_frame(ref frm_base, 24);
            frm_base.Content = line_title;
        }

    }
}
