/*
 * Shows and edits the device settings of one node, found by its address, on a Xamarin.Forms page
 * of pickers. The constructor reads the settings record and the function map from node_list, then
 * sets each picker from the record's enum values while the change handlers are switched off. After
 * that, each picker change writes its enum into dsetup and sends the whole record through
 * user_interface_API right away. When the page disappears, the record is written back to
 * node_list, but only if the first read succeeded. The private get*SelectedIndex helpers must use
 * the same index order as the matching handlers.
 */
using MagicGradients;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Talralor.BleLibrary;
using CyriLin.common_code;
using CyriLin.debug;
using System;

namespace CyriLin.ui
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class device_settings : ContentPage
    {
        /// <summary>
        /// Labels passed to my_debug so that trace output can be matched to the method or event
        /// that wrote it.
        /// </summary>
        private static string msg_device_settings = "device_setting";
        private string msg_update_device_setup = "update_device_setup";
        private string msg_display_opzion_changed = "display_opzion_changed";
        private string msg_menu_view_changed = "menu_view_changed";
        private string msg_menu_filter_changed = "menu_filter_changed";
        private string msg_menu_linearization_changed = "menu_linearization_changed";
        private string msg_menu_CCT_limit_changed = "menu_CCT_limit_changed";


        /// <summary>
        /// Starts false, so a SelectedIndexChanged raised before draw_UI has finished is ignored
        /// and does not send an update built from half-loaded state.
        /// </summary>
        bool selection_change_ena = false;
        private my_debug.page_tag page_tag;
        dev_sett_data dsetup;
        func_enable_map func_Map;
        /// <summary>
        /// Holds the result of the settings read; save_panel_data checks it.
        /// </summary>
        bool dev_sett_OK = false;
        bool func_map_OK = false;
        /// <summary>
        /// The key for every node_list call on this page; it is set once in the constructor.
        /// </summary>
        int node_address;


        /// <summary>
        /// The order matters here. node_address must be set before load_panel_data.
        /// InitializeComponent must run before load_panel_data, which sets cct_limit_container.
        /// load_panel_data must run before draw_UI, which reads dsetup.
        /// </summary>
        public device_settings(int address)
        {
            page_tag = my_debug.page_tag.DEV_SETT;
            my_debug.constructors_tag_start(true, msg_device_settings, page_tag);
            pickers_page.print_current_address(address, page_tag);
            node_address = address;
            InitializeComponent();
            load_panel_data();
            draw_UI();
            my_debug.constructors_tag_end(true, msg_device_settings, page_tag);
        }


        protected override void OnAppearing()
        {

            my_debug.debug_CRLF();
            my_debug.message_tag(true, "*----------------------------------*", page_tag);
            my_debug.message_tag(true, "* Entrato in \"Device_Setting\" page *", page_tag);
            my_debug.message_tag(true, "*----------------------------------*", page_tag);
            my_debug.event_tag_start(true, my_debug.msg_OnAppearing, page_tag);
            base.OnAppearing();
            user_interface_API.on_page_device_setting_entry(true);
            my_debug.event_tag_end(true, my_debug.msg_OnAppearing, page_tag);

        }

        /// <summary>
        /// Xamarin.Forms also calls this when another page is pushed on top, so the settings are
        /// saved then too, not only when the page closes.
        /// </summary>
        protected override void OnDisappearing()
        {
            my_debug.event_tag_start(true, my_debug.msg_OnDisappearing, page_tag);
            base.OnDisappearing();
            save_panel_data();
            user_interface_API.on_page_exit();
            my_debug.event_tag_end(true, my_debug.msg_OnDisappearing, page_tag);
        }


        void load_panel_data()
        {
            // dsetup and func_Map are shown whatever these calls return; save_panel_data stores
            // dsetup only when it was read.
            dev_sett_OK = node_list.get_device_setting_data(node_address, out dsetup);
            func_map_OK = node_list.get_node_func_enable_map(node_address, out func_Map);
            node_list.print_device_setting_data(dsetup);
            // The CCT limit row appears only when the node's function map enables it. func_Map is
            // used even when its read reported failure.
            cct_limit_container.IsVisible = func_Map.ena_menu_CCT_limit;
        }
        void save_panel_data()
        {
            // Defaults shown for settings that could not be read are not saved over the node.
            if (dev_sett_OK)
            {
                node_list.set_device_setting(node_address, dsetup);
            }
        }

        /// <summary>
        /// Only writes a trace line; tapping does nothing else.
        /// </summary>
        void OnTapGestureRecognizerTapped(object sender, EventArgs args)
        {
            my_debug.message_tag(true, "<bottone faccia avanti>", page_tag);
        }

        /// <summary>
        /// Returning true tells Xamarin.Forms that the press is handled, so the page is popped only
        /// once, here. PopAsync is not awaited.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            my_debug.message_tag(true, "<bottone indietro>", page_tag);
            Navigation.PopAsync();
            return true;
        }

        void draw_UI()
        {
            DisplayInfo displayInfo = DeviceDisplay.MainDisplayInfo;
            // Moves the title down 5 units on iOS only.
            title.TranslationY = Device.RuntimePlatform == "iOS" ? 5 : 0;


            // The handlers are off while the indexes are set, so loading the saved values does not
            // echo them back to the device. An enum value with no mapping gives -1, which leaves
            // that picker with no selection.
            selection_change_ena = false;
            display.SelectedIndex = getDisplayOptionsSelectedIndex(dsetup.display_opzion);
            filter.SelectedIndex = getFilterSelectedIndex(dsetup.filter);
            linearization.SelectedIndex = getLinearizationSelectedIndex(dsetup.linearization);
            menuview.SelectedIndex = getMenuViewSelectedIndex(dsetup.menu_view);
            cct_limit.SelectedIndex = getCCTLimitSelectedIndex(dsetup.cct_limit);
            selection_change_ena = true;

            // The back arrow is an embedded resource. Tapping it pops the page, the same as the
            // hardware back button, which in turn runs OnDisappearing and the save.
            close_icon.Source = ImageSource.FromResource("CyriLin.images.arrow-back.png");
            {
                TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                string msg_close_button_tapped = "close button";
                tapGestureRecognizer.Tapped += (s, e) =>
                {
                    my_debug.event_tag_start(true, msg_close_button_tapped, page_tag);
                    Navigation.PopAsync();
                    my_debug.event_tag_end(true, msg_close_button_tapped, page_tag);
                };
                close_button.GestureRecognizers.Add(tapGestureRecognizer);
            }


        }

        Frame buildModeItem(String name, bool focused)
        {

            DisplayInfo displayInfo = DeviceDisplay.MainDisplayInfo;
            // Half the screen width in device-independent units after 31 units are taken off. For
            // example, 1080 px at density 3 gives 360, then 329, then 164.5.
            Double width = ((displayInfo.Width / displayInfo.Density) - 31) / 2;
            Frame frame = new Frame()
            {
                Opacity = focused ? 1 : 0.6,
                Padding = new Thickness(0, 15),
                Margin = new Thickness(0, 6, 0, 0),
                WidthRequest = width,
                BackgroundColor = Color.FromHex("#333333"),
                BorderColor = Color.FromHex("#666666"),
                HorizontalOptions = LayoutOptions.Center,
                CornerRadius = 24,
                Content = new Label()
                {
                    Text = name,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Center,
                    TextColor = Color.White,
                }
            };
            return frame;
        }


        /// <summary>
        /// Sends the full record on every single picker change, not just the field that changed.
        /// </summary>
        void update_device_setup()
        {
            my_debug.metod_tag_start(true, msg_update_device_setup, page_tag);
            node_list.print_device_setting_data(dsetup);
            user_interface_API.device_setting_update(dsetup);
            my_debug.metod_tag_end(true, msg_update_device_setup, page_tag);
        }

        void DisplayOptions_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!selection_change_ena) return;

            my_debug.event_tag_start(true, msg_display_opzion_changed, page_tag);
            // Each case index must match getDisplayOptionsSelectedIndex and the item order of the
            // picker. An index outside the cases leaves the field as it is, but the update is
            // still sent.
            switch ((sender as Picker).SelectedIndex)
            {
                case 0: dsetup.display_opzion = devset_display.SEC30; break;
                case 1: dsetup.display_opzion = devset_display.MIN1; break;
                case 2: dsetup.display_opzion = devset_display.ALWAYS; break;
            }
            update_device_setup();
            my_debug.event_tag_end(true, msg_display_opzion_changed, page_tag);
        }

        /// <summary>
        /// The mapping is MANUAL_DMX, ONLY_MANUAL, ONLY_DMX for indexes 0 to 2. It is the inverse
        /// of getMenuViewSelectedIndex, and the two must stay in step.
        /// </summary>
        void MenuView_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!selection_change_ena) return;

            my_debug.event_tag_start(true, msg_menu_view_changed, page_tag);
            switch ((sender as Picker).SelectedIndex)
            {
                case 0: dsetup.menu_view = devset_menu.MANUAL_DMX; break;
                case 1: dsetup.menu_view = devset_menu.ONLY_MANUAL; break;
                case 2: dsetup.menu_view = devset_menu.ONLY_DMX; break;
            }
            update_device_setup();
            my_debug.event_tag_end(true, msg_menu_view_changed, page_tag);
        }

        /// <summary>
        /// The filter indexes are not in speed order: 2 is HIGH_SPEED and 3 is LOW_SPEED.
        /// getFilterSelectedIndex uses the same order.
        /// </summary>
        void Filter_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!selection_change_ena) return;

            my_debug.event_tag_start(true, msg_menu_filter_changed, page_tag);
            switch ((sender as Picker).SelectedIndex)
            {
                case 0: dsetup.filter = devset_filter.FULL_SPEED; break;
                case 1: dsetup.filter = devset_filter.NORMAL_SPEED; break;
                case 2: dsetup.filter = devset_filter.HIGH_SPEED; break;
                case 3: dsetup.filter = devset_filter.LOW_SPEED; break;
            }
            update_device_setup();
            my_debug.event_tag_end(true, msg_menu_filter_changed, page_tag);
        }

        /// <summary>
        /// Indexes 0 to 2 map to LINEAR, EXPONENTIAL and LOGARITMIC, the same order
        /// getLinearizationSelectedIndex returns.
        /// </summary>
        void Linearization_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!selection_change_ena) return;

            my_debug.event_tag_start(true, msg_menu_linearization_changed, page_tag);
            switch ((sender as Picker).SelectedIndex)
            {
                case 0: dsetup.linearization = devset_linearization.LINEAR; break;
                case 1: dsetup.linearization = devset_linearization.EXPONENTIAL; break;
                case 2: dsetup.linearization = devset_linearization.LOGARITMIC; break;
            }
            update_device_setup();
            my_debug.event_tag_end(true, msg_menu_linearization_changed, page_tag);
        }

        /// <summary>
        /// The picker has only two entries: index 0 means no limit and index 1 means limited. Any
        /// other index leaves cct_limit unchanged.
        /// </summary>
        void CCT_limit_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!selection_change_ena) return;

            my_debug.event_tag_start(true, msg_menu_CCT_limit_changed, page_tag);
            switch ((sender as Picker).SelectedIndex)
            {
                case 0: dsetup.cct_limit = devset_cct_limit.NO_LIMIT; break;
                case 1: dsetup.cct_limit = devset_cct_limit.LIMITED; break;
            }
            update_device_setup();
            my_debug.event_tag_end(true, msg_menu_CCT_limit_changed, page_tag);
        }

        /// <summary>
        /// Turns a stored enum into a picker index. -1 means the value has no entry, and the picker
        /// then shows nothing selected.
        /// </summary>
        public int getDisplayOptionsSelectedIndex(devset_display display)
        {
            switch (display)
            {
                case devset_display.SEC30: return 0;
                case devset_display.MIN1: return 1;
                case devset_display.ALWAYS: return 2;
                default: return -1;
            }
        }
        /// <summary>
        /// This mapping is reversed from the enum names: ON gives index 0 and OFF gives index 1.
        /// </summary>
        public int getFanSelectedIndex(devset_fan fan)
        {
            switch (fan)
            {
                case devset_fan.OFF: return 1;
                case devset_fan.ON: return 0;
                default: return -1;
            }
        }
        public int getMenuViewSelectedIndex(devset_menu menu)
        {
            switch (menu)
            {
                case devset_menu.MANUAL_DMX: return 0;
                case devset_menu.ONLY_MANUAL: return 1;
                case devset_menu.ONLY_DMX: return 2;
                default: return -1;
            }
        }

        /// <summary>
        /// Returns 0 to 3 in the same order as Filter_SelectedIndexChanged. For example, LOW_SPEED
        /// gives 3.
        /// </summary>
        public int getFilterSelectedIndex(devset_filter filter)
        {
            switch (filter)
            {
                case devset_filter.FULL_SPEED: return 0;
                case devset_filter.NORMAL_SPEED: return 1;
                case devset_filter.HIGH_SPEED: return 2;
                case devset_filter.LOW_SPEED: return 3;
                default: return -1;
            }
        }
        int getLinearizationSelectedIndex(devset_linearization elem)
        {
            switch (elem)
            {
                case devset_linearization.LINEAR: return 0;
                case devset_linearization.EXPONENTIAL: return 1;
                case devset_linearization.LOGARITMIC: return 2;
                default: return -1;
            }
        }
        /// <summary>
        /// NO_LIMIT gives 0 and LIMITED gives 1. Any other value gives -1.
        /// </summary>
        int getCCTLimitSelectedIndex(devset_cct_limit elem)
        {
            switch (elem)
            {
                case devset_cct_limit.NO_LIMIT: return 0;
                case devset_cct_limit.LIMITED: return 1;
                default: return -1;
            }
        }
    }
}
