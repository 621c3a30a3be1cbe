/*
 * Builds the DMX settings page for one node. It reads the node's DMX setup and its function-enable
 * map from node_list, then builds one labelled frame per setting into stk_top. Each user change is
 * written into the shared dsetup object, and the handler then calls update_DMX_setup, which passes
 * the whole setup to user_interface_API. When the page disappears the setup is also stored back
 * into node_list, but only if it was read successfully. The enable map decides which colour modes
 * and effects are offered, and whether the effects frame is built at all.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CyriLin.common_code;

namespace CyriLin.ui
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class dmx_options_page : ContentPage
    {
        /// <summary>
        /// Tag attached to every debug call this page makes; the constructor sets it before its
        /// first log call.
        /// </summary>
        private debug.my_debug.page_tag page_tag;
        static string msg_DMX_options       = "dmx_option_page";
        static string msg_save_panel_data   = "save_panel_data";
        /// <summary>
        /// Working copy of the node's DMX setup, shared by the whole page. load_panel_data fills
        /// it, the change handlers edit its fields, update_DMX_setup sends it, and save_panel_data
        /// stores it.
        /// </summary>
        DMX_setup_data dsetup = new DMX_setup_data();
        /// <summary>
        /// Re-entry guard for navigateBack; it is true while no pop is in progress.
        /// </summary>
        bool backEnabled = true;

        public dmx_options_page(int address)
        {
            // debug
            this.page_tag = debug.my_debug.page_tag.DMX_SETT;
            
            debug.my_debug.constructors_tag_start(true, msg_DMX_options, page_tag);

            // debug
            pickers_page.print_current_address(address, page_tag);
            // node_address must be set before load_panel_data runs, because both loads look the
            // node up by it.
            node_address = address;

            // InitializeComponent creates the XAML-declared controls that drawUI uses, such as
            // stk_top, title, close_icon and close_button. Loading comes next and must also
            // precede drawUI, because each frame takes its starting value from dsetup and
            // func_Map.
            InitializeComponent();
            load_panel_data();
            drawUI();
            
            debug.my_debug.constructors_tag_end(true, msg_DMX_options, page_tag);
        }

        protected override void OnAppearing()
        {
            // debug
            debug.my_debug.debug_CRLF();
            debug.my_debug.message_tag(true, "*-------------------------------*", this.page_tag);
            debug.my_debug.message_tag(true, "* Entrato in \"DMX_Setting\" page *", this.page_tag);
            debug.my_debug.message_tag(true, "*-------------------------------*", this.page_tag);
            debug.my_debug.event_tag_start(true, debug.my_debug.msg_OnAppearing, this.page_tag);

            base.OnAppearing();

            // Runs on every appearance, not only after construction, so coming back to this page
            // from another one reports the entry again.
            user_interface_API.on_page_DMX_setting_entry(true);

            // debug
            debug.my_debug.event_tag_end(true, debug.my_debug.msg_OnAppearing, this.page_tag);
        }

        protected override void OnDisappearing()
        {
            // debug
            debug.my_debug.event_tag_start(true, debug.my_debug.msg_OnDisappearing, this.page_tag);
            
            base.OnDisappearing();
            // The setup is saved to node_list before user_interface_API is told the page was left.
            save_panel_data();
            user_interface_API.on_page_exit();

            // debug
            debug.my_debug.event_tag_end(true, debug.my_debug.msg_OnDisappearing, this.page_tag);
        }

        /// <summary>
        /// Set by load_panel_data; a false value keeps save_panel_data from writing defaults back
        /// to the node.
        /// </summary>
        private bool DMX_sett_OK        = false;
        private bool func_map_OK        = false;
        /// <summary>
        /// Replaced through the out parameter in load_panel_data. Its flags choose the colour modes
        /// and effects that are listed, and whether the effects frame exists.
        /// </summary>
        common_code.func_enable_map func_Map = new func_enable_map();
        /// <summary>
        /// Set once in the constructor from its address argument, and used for both the load and
        /// the save.
        /// </summary>
        int node_address;

        void load_panel_data()
        {
            // Both calls fill their argument in place. The OK flags are not checked here, so
            // when a load fails the page is built from the defaults of a new DMX_setup_data and
            // func_enable_map, and save_panel_data does not store them.
            DMX_sett_OK = node_list.get_DMX_data(node_address, ref dsetup);
            func_map_OK = node_list.get_node_func_enable_map(node_address, out func_Map);
        }

        void save_panel_data()
        {
            // Defaults shown for settings that could not be read are not saved over the node.
            if (DMX_sett_OK)
            {
                node_list.set_DMX_setup(node_address, dsetup);
            }
        }
        
        void drawUI()
        {
            // On iOS the title is moved down by 7 units; other platforms leave it in place.
            title.TranslationY = Device.RuntimePlatform == Device.iOS ? 7 : 0;

            // colour mode
            frm_color_mode = new Frame();
            make_frame_color_mode(ref frm_color_mode);
            // Frames appear in stk_top in the order they are added here, so moving a block changes
            // the on-screen order of the settings.
            stk_top.Children.Add(frm_color_mode);

            // presets
            frm_presets = new Frame();
            make_frame_presets(ref frm_presets);
            stk_top.Children.Add(frm_presets);

            // effect
            if (func_Map.ena_effect)
            {
                frm_effects = new Frame();
                make_frame_effects(ref frm_effects);
                stk_top.Children.Add(frm_effects);
            }

            // DMX address
            frm_DMX_address = new Frame();
            make_frame_DMX_address(ref frm_DMX_address);
            stk_top.Children.Add(frm_DMX_address);

            // bits
            frm_bit = new Frame();
            make_frame_bit(ref frm_bit);
            stk_top.Children.Add(frm_bit);

            // DMX signal loss
            frm_DMX_signalloss = new Frame();
            make_frame_DMX_signalloss(ref frm_DMX_signalloss);
            stk_top.Children.Add(frm_DMX_signalloss);

            // Enable RDM
            frm_ena_RDM = new Frame();
            make_frame_ena_RDM(ref frm_ena_RDM);
            stk_top.Children.Add(frm_ena_RDM);

            close_icon.Source = ImageSource.FromResource("CyriLin.images.arrow-back.png");
            TapGestureRecognizer gesture = new TapGestureRecognizer();
            // Tapping the close button goes through navigateBack, the same guarded path the
            // hardware back button uses.
            gesture.Tapped += (s, e) =>
            {
                navigateBack();
            };
            close_button.GestureRecognizers.Add(gesture);
        }

        #region frame color mode
        Frame frm_color_mode;
        Label lbl_color_mode;
        Picker pic_color_mode;
        /// <summary>
        /// Each make_frame_ method builds the same shape: a black outer frame holding a
        /// StackLayout, with a bold white label above a rounded inner frame. The inner frame wraps
        /// the input control, which is kept in a field and given its starting value from dsetup.
        /// </summary>
        void make_frame_color_mode(ref Frame frm)
        {
            frm.BackgroundColor = Color.Black;
            frm.Padding = 0;

            lbl_color_mode = new Label();
            label_set_default("Select color mode", ref lbl_color_mode);

            Frame frm_val = new Frame();
            frame_set_default(ref frm_val);

            pic_color_mode = new Picker();
            pic_color_mode_init(ref pic_color_mode, dsetup.mode);
            frm_val.Content = pic_color_mode;

            StackLayout stk = new StackLayout();
            stk.Children.Add(lbl_color_mode);
            stk.Children.Add(frm_val);

            frm.Content = stk;

        }

        /// <summary>
        /// Lists only the modes the map enables, in a fixed order, then selects the item for the
        /// current mode by its text.
        /// </summary>
        void pic_color_mode_init(ref Picker pic, LED_mode mode)
        {
            picker_set_default(ref pic);
            if (func_Map.ena_CCT)
            {
                pic.Items.Add("CCT mode");
            }
            if (func_Map.ena_HSI)
            {
                pic.Items.Add("HSI mode");
            }
            if (func_Map.ena_RGBW)
            {
                pic.Items.Add("RGBW mode");
            }
            if (func_Map.ena_FRGBW)
            {
                pic.Items.Add("FRGBW mode");
            }
            if (func_Map.ena_preset)
            {
                pic.Items.Add("PRESET mode");
            }
            if (func_Map.ena_effect)
            {
                pic.Items.Add("EFFECT mode");
            }
            // A mode outside these six cases leaves the selection untouched. If the current mode
            // is one the map disables, no item matches and get_mode_index returns Items.Count
            // instead of an item's position.
            switch (mode)
            {
                case common_code.LED_mode.CCT:
                    pic.SelectedIndex = get_mode_index("CCT mode", pic);
                    break;

                case common_code.LED_mode.HSI:
                    pic.SelectedIndex = get_mode_index("HSI mode", pic);
                    break;

                case common_code.LED_mode.RGBW:
                    pic.SelectedIndex = get_mode_index("RGBW mode", pic);
                    break;

                case common_code.LED_mode.FRGBW:
                    pic.SelectedIndex = get_mode_index("FRGBW mode", pic);
                    break;

                case common_code.LED_mode.PRESET:
                    pic.SelectedIndex = get_mode_index("PRESET mode", pic);
                    break;

                case common_code.LED_mode.EFFECT:
                    pic.SelectedIndex = get_mode_index("EFFECT mode", pic);
                    break;
            }
            
            // The handler is attached only after the starting selection is set, so building the
            // picker does not fire color_mode_index_changed and send an update.
            pic.SelectedIndexChanged += color_mode_index_changed;
        }

        void color_mode_index_changed(object sender, EventArgs e)
        {
            var picker = (Picker)sender;
            int selected_index = picker.SelectedIndex;
            // Items are matched by text rather than by position, because which items exist depends
            // on the enable map.
            string curr_mode = picker.Items[selected_index];
            bool do_update = true;

            if (curr_mode.Contains("CCT mode"))
            {
                dsetup.mode = LED_mode.CCT;
            }
            else if (curr_mode.Contains("HSI mode"))
            {
                dsetup.mode = LED_mode.HSI;
            }
            else if (curr_mode.Contains("FRGBW mode"))
            {
                dsetup.mode = LED_mode.FRGBW;
            }
            else if (curr_mode.Contains("RGBW mode"))
            {
                dsetup.mode = LED_mode.RGBW;
                
            }
            else if (curr_mode.Contains("PRESET mode"))
            {
                dsetup.mode = LED_mode.PRESET;
            }
            else if (curr_mode.Contains("EFFECT mode"))
            {
                dsetup.mode = LED_mode.EFFECT;
            }

            if (do_update)
            {
                update_DMX_setup();
            }
        }

        /// <summary>
        /// Linear search that returns the position of the first item containing curr_mode; when no
        /// item matches, the loop runs out and the result is Items.Count. RGBW is added before
        /// FRGBW, so a search for "RGBW mode" finds the RGBW item when both are listed. For
        /// example, items CCT, RGBW, FRGBW give 1, not 2.
        /// </summary>
        int get_mode_index(string curr_mode, Picker pic)
        {
            int ret;
            int e_tot = pic.Items.Count;

            for (ret = 0; ret < e_tot; ret++)
            {
                if (pic.Items[ret].Contains(curr_mode))
                {
                    break;
                }
            }
            return ret;
        }
        #endregion

        #region frame presets
        Frame frm_presets;
        Label lbl_presets;
        Picker pic_presets;
        void make_frame_presets(ref Frame frm)
        {
            frm.BackgroundColor = Color.Black;
            frm.Padding = 0;

            lbl_presets = new Label();
            label_set_default("Presets", ref lbl_presets);

            Frame frm_val = new Frame();
            frame_set_default(ref frm_val);

            pic_presets = new Picker();
            pic_presets_init(ref pic_presets, dsetup.preset);
            frm_val.Content = pic_presets;

            StackLayout stk = new StackLayout();
            stk.Children.Add(lbl_presets);
            stk.Children.Add(frm_val);

            frm.Content = stk;
        }

        /// <summary>
        /// The first preset_color value in Enum.GetValues order is never listed, so picker item i
        /// stands for the enum value at position i+1. For example, values v0, v1, v2 give items v1,
        /// v2, and a current preset of v2 selects index 1. A current preset of v0 matches nothing,
        /// and the first item stays selected.
        /// </summary>
        void pic_presets_init(ref Picker pic, preset_color preset)
        {
            picker_set_default(ref pic);
            int e_index = 0;
            int e_selected_index = 0;
            Array enums = Enum.GetValues(typeof(preset_color));

            foreach (preset_color prs in enums)
            {
                if (e_index > 0)
                {
                    pic.Items.Add(prs.ToString());
                    if (prs.Equals(preset))
                    {
                        e_selected_index = e_index - 1;
                    }
                }
                e_index++;
            }
            pic.SelectedIndex = e_selected_index;
            pic.SelectedIndexChanged += preset_index_changed;
        }

        void preset_index_changed(object sender, EventArgs e)
        {
            int selected_preset = ((Picker)sender).SelectedIndex;
            int e_index;
            Array enums = Enum.GetValues(typeof(preset_color));

            e_index = 0;
            foreach (preset_color prs in enums)
            {

                // Reverses the shift made in pic_presets_init: index 0 stores the second enum
                // value, index 1 the third, and so on. Both methods walk the same GetValues order,
                // which keeps them aligned.
                if (e_index == selected_preset + 1)
                {
                    dsetup.preset = prs;
                }
                e_index++;
            }

            update_DMX_setup();
        }

        #endregion

        #region frame effects
        Frame frm_effects;

        Label lbl_effects;
        Picker pic_effects;

        void make_frame_effects(ref Frame frm)
        {
            frm.BackgroundColor = Color.Black;
            frm.Padding = 0;

            lbl_effects = new Label();
            label_set_default("Effects", ref lbl_effects);

            Frame frm_val = new Frame();
            frame_set_default(ref frm_val);

            pic_effects = new Picker();
            pic_effects_init(ref pic_effects, dsetup.effect);
            frm_val.Content = pic_effects;

            StackLayout stk = new StackLayout();
            stk.Children.Add(lbl_effects);
            stk.Children.Add(frm_val);

            frm.Content = stk;
        }

        /// <summary>
        /// Only effects allowed by get_ena_effect_by_index are listed, so an item's position counts
        /// enabled effects only. For example, if only PARTY and FIRE are enabled, the items are
        /// PARTY and FIRE, and a current effect of FIRE selects index 1. A current effect that is
        /// not listed leaves the first item selected.
        /// </summary>
        void pic_effects_init(ref Picker pic, panel_effect effect)
        {
            picker_set_default(ref pic);
            int e_index = 0;
            int e_selected_index = 0;
            Array enums = Enum.GetValues(typeof(panel_effect));

            foreach (panel_effect prs in enums)
            {
                if (get_ena_effect_by_index(prs))
                {
                    pic.Items.Add(prs.ToString());
                    if (prs.Equals(effect))
                    {
                        e_selected_index = pic.Items.Count - 1;
                    }
                }
                e_index++;
            }
            pic.SelectedIndex = e_selected_index;
            pic.SelectedIndexChanged += effect_index_changed;
        }

        /// <summary>
        /// Maps each of the ten named effects to its own flag in func_Map. Any other panel_effect
        /// value gets false, so it is never offered.
        /// </summary>
        bool get_ena_effect_by_index(panel_effect effect)
        {
            bool ret;

            switch(effect)
            {
                case common_code.panel_effect.PARTY:
                    ret = func_Map.ena_effect_party;
                    break;

                case common_code.panel_effect.COPCAR:
                    ret = func_Map.ena_effect_copcar;
                    break;

                case common_code.panel_effect.DISCO_1:
                    ret = func_Map.ena_effect_disco1;
                    break;

                case common_code.panel_effect.DISCO_2:
                    ret = func_Map.ena_effect_disco2;
                    break;

                case common_code.panel_effect.TELEVISION_BW:
                    ret = func_Map.ena_effect_television_bw;
                    break;

                case common_code.panel_effect.TELEVISION_COL:
                    ret = func_Map.ena_effect_television_col;
                    break;

                case common_code.panel_effect.PAPARAZZI:
                    ret = func_Map.ena_effect_paparazzi;
                    break;

                case common_code.panel_effect.EXPLOSION:
                    ret = func_Map.ena_effect_explosion;
                    break;

                case common_code.panel_effect.FIREWORKS:
                    ret = func_Map.ena_effect_fireworks;
                    break;

                case common_code.panel_effect.FIRE:
                    ret = func_Map.ena_effect_fire;
                    break;

                default:
                    ret = false;
                    break;
            }

            return ret;
        }

        /// <summary>
        /// The picker item is mapped back to a value by its position among the listed effects.
        /// </summary>
        void effect_index_changed(object sender, EventArgs e)
        {
            int selected_preset = ((Picker)sender).SelectedIndex;
            int e_index;
            Array enums = Enum.GetValues(typeof(panel_effect));

            e_index = 0;
            foreach (panel_effect prs in enums)
            {

                // The && skips the increment for disabled effects, so e_index counts positions
                // exactly as pic_effects_init built the list. With PARTY and FIRE enabled and
                // index 1 chosen, PARTY is compared as 0 and FIRE as 1, so FIRE is stored.
                if (get_ena_effect_by_index(prs) && e_index++ == selected_preset)
                {
                    dsetup.effect = prs;
                }
            }

            update_DMX_setup();
        }
        #endregion

        #region frame DMX address
        Frame frm_DMX_address;
        Label lbl_DMX_address;
        Entry ent_DMX_address;
        void make_frame_DMX_address(ref Frame frm)
        {
            frm.BackgroundColor = Color.Black;
            frm.Padding = 0;

            lbl_DMX_address = new Label();
            label_set_default("DMX address", ref lbl_DMX_address);

            Frame frm_val = new Frame();
            frame_set_default(ref frm_val);

            ent_DMX_address = new Entry();
            ent_DMX_init(ref ent_DMX_address, dsetup.DMX_addr);
            frm_val.Content = ent_DMX_address;

            StackLayout stk = new StackLayout();
            stk.Children.Add(lbl_DMX_address);
            stk.Children.Add(frm_val);

            frm.Content = stk;
        }

        void ent_DMX_init(ref Entry ent, byte addr)
        {
            
            ent.Keyboard = Keyboard.Numeric;
            ent.HorizontalOptions = LayoutOptions.FillAndExpand;
            ent.TextColor = Color.White;
            ent.BackgroundColor = Color.Transparent;
            ent.FontSize = 15;
            ent.Text = addr.ToString();
            // Completed fires when the user confirms the entry, so the address is taken then and
            // not on each keystroke.
            ent.Completed += address_changed;
        }

        void address_changed(object sender, EventArgs e)
        {
            string addr_val = ((Entry)sender).Text;
            // Text that is not a number from 0 to 255, the range the panel's address byte holds,
            // leaves DMX_addr as it was, but the setup is still sent.
            if (byte.TryParse(addr_val, out byte addr))
            {
                dsetup.DMX_addr = addr;
            }
            update_DMX_setup();          
        }

        #endregion

        #region bit
        Frame frm_bit;
        Label lbl_bit;
        Picker pic_bit;
        void make_frame_bit(ref Frame frm)
        {
            frm.BackgroundColor = Color.Black;
            frm.Padding = 0;

            lbl_bit = new Label();
            label_set_default("Bit", ref lbl_bit);

            Frame frm_val = new Frame();
            frame_set_default(ref frm_val);

            pic_bit = new Picker();
            pic_bit_init(ref pic_bit, dsetup.bit_8_16);
            frm_val.Content = pic_bit;

            StackLayout stk = new StackLayout();
            stk.Children.Add(lbl_bit);
            stk.Children.Add(frm_val);

            frm.Content = stk;
        }

        void pic_bit_init(ref Picker pic, byte bit)
        {
            picker_set_default(ref pic);

            pic.Items.Add("8 BIT");
            pic.Items.Add("16 BIT");
            // Any nonzero stored value shows as 16 BIT. The handler writes back only 0 or 1, so a
            // stored 2 becomes 1 once the user picks 8 BIT and then 16 BIT again.
            pic.SelectedIndex = bit != 0 ? 1 : 0;
            pic.SelectedIndexChanged += bits_index_changed;
        }

        void bits_index_changed(object sender, EventArgs e)
        {
            switch(((Picker)sender).SelectedIndex)
            {
                case 0:
                    dsetup.bit_8_16 = 0;
                    break;
                case 1:
                    dsetup.bit_8_16 = 1;
                    break;
                // Other indexes, such as -1 when nothing is selected, leave bit_8_16 unchanged,
                // but the setup is still sent.
                default:
                    break;
            }

            update_DMX_setup();
        }
 
        #endregion

        #region signal_loss
        Frame frm_DMX_signalloss;
        Label lbl_DMX_signallloss;
        Picker pic_DMX_signalloss;
        void make_frame_DMX_signalloss(ref Frame frm)
        {
            frm.BackgroundColor = Color.Black;
            frm.Padding = 0;

            lbl_DMX_signallloss = new Label();
            label_set_default("DMX Signal loss", ref lbl_DMX_signallloss);

            Frame frm_val = new Frame();
            frame_set_default(ref frm_val);

            pic_DMX_signalloss = new Picker();
            pic_DMX_signalloss_init(ref pic_DMX_signalloss, dsetup.signal_loss);
            frm_val.Content = pic_DMX_signalloss;

            StackLayout stk = new StackLayout();
            stk.Children.Add(lbl_DMX_signallloss);
            stk.Children.Add(frm_val);

            frm.Content = stk;
        }

        void pic_DMX_signalloss_init(ref Picker pic, byte signalloss)
        {
            picker_set_default(ref pic);

            pic.Items.Add("BLACK OUT");
            pic.Items.Add("SET LAST");
            pic.Items.Add("SET 1 MIN");
            // The stored byte is used directly as the item position: 0 black out, 1 set last, 2
            // set 1 min. The handler stores the position back the same way, so reordering these
            // items changes the values that get saved.
            pic.SelectedIndex = signalloss;
            pic.SelectedIndexChanged += signalloss_index_changed;
        }

        void signalloss_index_changed(object sender, EventArgs e)
        {
            int signalloss_index = ((Picker)sender).SelectedIndex;
            dsetup.signal_loss = (byte)signalloss_index;
            update_DMX_setup();
        }
        #endregion

        #region ena_RDM
        Frame frm_ena_RDM;
        Label lbl_ena_RDM;
        Picker pic_ena_RDM;
        void make_frame_ena_RDM(ref Frame frm)
        {
            frm.BackgroundColor = Color.Black;
            frm.Padding = 0;

            lbl_ena_RDM = new Label();
            label_set_default("Enable RDM", ref lbl_ena_RDM);

            Frame frm_val = new Frame();
            frame_set_default(ref frm_val);

            pic_ena_RDM = new Picker();
            pic_ena_RDM_init(ref pic_ena_RDM, dsetup.ena_RDM);
            frm_val.Content = pic_ena_RDM;

            StackLayout stk = new StackLayout();
            stk.Children.Add(lbl_ena_RDM);
            stk.Children.Add(frm_val);

            frm.Content = stk;
        }

        void pic_ena_RDM_init(ref Picker pic, bool ena_RDM)
        {
            picker_set_default(ref pic);

            pic.Items.Add("RDM enabled");
            pic.Items.Add("RDM disabled");
            // Item 0 means enabled, so true maps to index 0 and false to index 1, both here and in
            // ena_RDM_index_changed.
            pic.SelectedIndex = ena_RDM ? 0 : 1;
            pic.SelectedIndexChanged += ena_RDM_index_changed;
        }

        void ena_RDM_index_changed(object sender, EventArgs e)
        {
            // An index other than 0 or 1 leaves ena_RDM unchanged, but the setup is still sent.
            switch (((Picker)sender).SelectedIndex)
            {
                case 0:
                    dsetup.ena_RDM = true;
                    break;

                case 1:
                    dsetup.ena_RDM = false;
                    break;
            }
            update_DMX_setup();
        }
        #endregion

        #region defaults
        void frame_set_default(ref Frame frm)
        {
            frm.HasShadow = false;
            frm.BackgroundColor = Color.FromHex("#333");
            // The corner radius of 27 is half the 54-unit height, which gives the inner frame
            // fully rounded ends. The bottom margin of 15 separates it from the next setting.
            frm.CornerRadius = 27;
            frm.BorderColor = Color.FromHex("#666");
            frm.HeightRequest = 54;
            frm.Padding = new Thickness(21, 0);
            frm.Margin = new Thickness(0, 0, 0, 15);
        }

        void label_set_default(string label_text, ref Label lbl)
        {
            lbl.Text = label_text;
            lbl.TextColor = Color.White;
            lbl.FontAttributes = FontAttributes.Bold;
        }

        void picker_set_default(ref Picker pic)
        {
            // Shared styling for every picker on this page; each init method applies it before
            // adding items, so the picker fills the width of its inner frame.
            pic.HorizontalOptions = LayoutOptions.FillAndExpand;
            pic.TextColor = Color.White;
            pic.BackgroundColor = Color.Transparent;
            pic.TitleColor = Color.FromHex("#999999");
        }

        /// <summary>
        /// A second tap or back press while the page is leaving is ignored; the guard is set
        /// again once the pop has completed.
        /// </summary>
        async void navigateBack()
        {
            if (backEnabled == true)
            {
                backEnabled = false;
                await Navigation.PopAsync();
                backEnabled = true;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            navigateBack();

            // Returning true stops the platform's own back handling, so the hardware back button
            // pops only through navigateBack and its guard.
            return true;
        }
        #endregion
        
        /// <summary>
        /// Every change handler calls this after editing dsetup. It logs the fields to the console,
        /// then passes the whole setup, not just the changed field, to
        /// user_interface_API.DMX_setting_update. Each edit is therefore sent at once, while
        /// node_list is written only by save_panel_data when the page disappears.
        /// </summary>
        public void update_DMX_setup()
        {
            Console.WriteLine(dsetup.preset.ToString() + " " +
                dsetup.effect.ToString() + " " +
                dsetup.bit_8_16.ToString() + " " +
                dsetup.signal_loss.ToString() + " " +
                dsetup.DMX_addr.ToString() + " " +
                dsetup.ena_RDM.ToString() + " " +
                dsetup.mode.ToString() + 
                dsetup.effect.ToString());
            
            user_interface_API.DMX_setting_update(dsetup);
        }

    }
}
