/*
 * Builds and runs the light-control screen for one node address. The constructor loads the stored
 * LED mode and per-mode data from node_list, falling back to CCT when that mode's feature flag is
 * off. It then draws one button per enabled mode and fills the pickers stack for the current mode.
 * Each slider reports through the update_slider callback, which scales the value by 65535 into a
 * 16-bit field of the matching data object and pushes it out through user_interface_API. Preset
 * rows and COPCAR colours are encoded into that same 16-bit range. All data is written back to
 * node_list whenever the page disappears.
 */
using CyriLin.common_code;
using CyriLin.debug;
using CyriLin.my_code;
using CyriLin.ui.buttons;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Timers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static CyriLin.common_code.panel_utility;
using Color = Xamarin.Forms.Color;

namespace CyriLin.ui
{    


    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class pickers_page : ContentPage
    {
        /// <summary>
        /// Tag text for the my_debug start/end calls of build_CCT, COPCAR_color_changed and
        /// buildHsi; only log output depends on these strings.
        /// </summary>
        string msg_buildCCT = "build CCT";
        string msg_COPCAR_box_changed = "COPCAR_color_changed";
        string msg_builHSI = "build HSI";
     
        /// <summary>
        /// True until the first update_UI call finishes. While true, update_UI redraws even though
        /// the mode has not changed. It also calls the update_* senders with false, so building the
        /// page from stored data does not push those values back out through user_interface_API.
        /// </summary>
        bool isFirstMode = true;

        /// <summary>
        /// Set by make_copcar_effect each time the COPCAR picker is built. COPCAR_color_changed
        /// reads its SelectedIndex, so the handler must only run once that picker exists.
        /// </summary>
        Picker selectBox;
        /// <summary>
        /// Set first in the constructor because every my_debug call in this class passes it.
        /// </summary>
        my_debug.page_tag page_tag;
        /// <summary>
        /// The LED mode whose pickers are currently shown. update_UI compares a requested mode with
        /// it to decide whether to redraw, and save_panel_data stores it.
        /// </summary>
        common_code.LED_mode LED_mode_selection;

        /// <summary>
        /// One data object per mode. load_panel_data overwrites those whose feature flag is on with
        /// the node's stored values; the rest keep these fresh instances. Sliders take their start
        /// values from these objects, and update_slider writes into them.
        /// </summary>
        CyriLin.common_code.HSI_data    hsi_data    = new CyriLin.common_code.HSI_data();
        CyriLin.common_code.CCT_data    cct_data    = new CyriLin.common_code.CCT_data();
        CyriLin.common_code.RGBW_data   rgbw_data   = new CyriLin.common_code.RGBW_data();
        CyriLin.common_code.preset_data preset_data = new CyriLin.common_code.preset_data();
        CyriLin.common_code.effect_data effect_data = new CyriLin.common_code.effect_data();

        /// <summary>
        /// Replaced by the constructor's panel_func_map. Its flags decide which mode buttons,
        /// sliders and effects are shown, and whether a picker stack is enabled.
        /// </summary>
        common_code.func_enable_map func_map = new common_code.func_enable_map();

        /// <summary>
        /// drawUI creates only the buttons whose mode flag is on; the others stay null. update_UI
        /// therefore checks the same flags before calling button_selection.
        /// </summary>
        MyButtonText rgbButton, cctButton, hsiButton, presetButton, effectButton;

        /// <summary>
        /// The effect last tapped or reloaded from effect_data. build_effect_list highlights it and
        /// build_effect_picker titles the overlay with its name.
        /// </summary>
        common_code.panel_effect selected_effect;
        /// <summary>
        /// Zero-based position of selected_effect in the panel_effect enumeration. It indexes the
        /// effects_ui table in build_effect_picker, make_param1 and make_param2.
        /// </summary>
        int selected_effect_index = 0;
        /// <summary>
        /// Preset value decoded from preset_data.colore by build_list_view; the row holding it is
        /// drawn selected.
        /// </summary>
        common_code.preset_color selected_preset;
        bool broad_mode = false;

        /// <summary>
        /// Address given to the constructor; every node_list read and write on this page uses it.
        /// </summary>
        int node_address;

        /// <summary>
        /// Tag text for the navigation handlers and for update_slider logging.
        /// </summary>
        string msg_icon_device_selection_tapped = "icon_device_selection_tapped";
        string msg_icon_back_page_tapped = "icon_back_page_tapped";
        string msg_botton_back = "on_back_button_pressed";
        string msg_hide_effect_picker = "hide_effect_picker";
        string msg_upddate_slider = "update_slider";

        List<Frame> preset_Views_list;
        /// <summary>
        /// Replaced by build_list_view on every preset build; scroll_iniziale scrolls whichever
        /// instance is current.
        /// </summary>
        Xamarin.Forms.ListView list_view_preset = new Xamarin.Forms.ListView();

        /// <summary>
        /// List index of the preset row drawn as selected. item_selected_hand un-highlights this
        /// row before highlighting the tapped one.
        /// </summary>
        int old_select_index = new int();

        string msg_build_preset = "build preset";
        string msg_build_list_view = "build_list_view";
        string msg_item_selected_hand = "item_selected_hand";

        /// <summary>
        /// Rows of the preset ListView. build_preset recreates the collection and build_list_view
        /// fills it. It has no row for preset_color.OFF, so it holds one entry fewer than the
        /// enumeration.
        /// </summary>
        ObservableCollection<PresetCell.preset_cell_model> preset_item_list;
        /// <summary>
        /// List index that scroll_iniziale brings into view when the preset list gains focus.
        /// </summary>
        int selected_index = 0;

        string msg_build_RGBW = "build_RGBW";

        /// <summary>
        /// These five strings serve both as the COPCAR picker items and as the titles returned by
        /// get_COPCAR_color, so a title always matches one of the items. Their order in
        /// make_copcar_effect fixes which index stands for which colour.
        /// </summary>
        static string msg_COPCAR_blu = "blu";
        static string msg_COPCAR_rosso = "rosso";
        static string msg_COPCAR_rosso_blu = "rosso + blu";
        static string msg_COPCAR_blu_bianco = "blu + bianco";
        static string msg_COPCAR_rosso_blu_bianco = "rosso + blu + bianco";
        static string msg_build_effect_picker = "build_effect_picker";
        static string msg_update_HSI = "update_HSI";
        static string msg_load_panel_data = "load_panel_data";
        static string msg_update_UI = "update_UI";
        static string msg_update_preset = "update_preset";

        /// <summary>
        /// Appends the CCT sliders to pickers: intensity always, then colour temperature,
        /// green/magenta and strobe only when their flags are on. Each Slider gets a gradient, a
        /// label, the Modes_param tag that update_slider switches on, a range, a flag and the
        /// current cct_data value. It only appends, so callers clear pickers first, as update_UI
        /// does.
        /// </summary>
        public void build_CCT(StackLayout pickers, bool ena_dbg)
        {            
            my_debug.metod_tag_start(ena_dbg, msg_buildCCT, page_tag);
            print_current_address(node_address, page_tag);


            // clow and chigh are the node's colour temperature limits and become the temperature
            // slider's minimum and maximum.
            common_code.node_list.get_CCT_limit(node_address, out int clow, out int chigh);
            //----------------------------------------------------------
            Frame frameLuminosity = new Frame
            {
                HeightRequest = 94,
                Margin = new Thickness(0, 20, 0, 0),
                Padding = 0,
                BackgroundColor = Color.Black,
                Content = new Slider(
                    new List<Xamarin.Forms.Color> { Color.White, Color.Gray},
                    "Light Intensity",
                    Modes_param.colorIntensity,
                    update_slider,
                    0,
                    100,
                    false,
                    cct_data.luminosity)
            };
            pickers.Children.Add(frameLuminosity);

            if (func_map.ena_CT)
            {
                Frame frameColorTemperature = new Frame
                {
                    HeightRequest = 94,
                    Margin = new Thickness(0, 10, 0, 0),
                    Padding = 0,
                    BackgroundColor = Color.Black,
                    Content = new Slider(
                        new List<Xamarin.Forms.Color> { Color.Azure, Color.IndianRed },
                        "Color Temperature",
                        Modes_param.temperature,
                        update_slider,
                        clow, // min
                        chigh, // max
                        false,
                        cct_data.colour_temp)
                };
                pickers.Children.Add(frameColorTemperature);
            }

            if (func_map.ena_GN)
            {
                // Green/magenta is the only CCT slider with a signed -1..1 range and the flag set
                // to true; update_slider stores its value inverted.
                Frame frameGreenMagenta = new Frame
                {
                    HeightRequest = 94,
                    Margin = new Thickness(0, 10, 0, 0),
                    Padding = 0,
                    BackgroundColor = Color.Black,
                    Content = new Slider(
                        new List<Xamarin.Forms.Color> { Color.Magenta, Color.Green },
                        "Green/Magenta",
                        Modes_param.greenMagenta,
                        update_slider,
                        -1, // min
                        1, // max
                        true,
                        cct_data.green_mag_comp)
                };
                pickers.Children.Add(frameGreenMagenta);
            }

            if (func_map.ena_strobe)
            {
                // Strobe uses the range 0..25, like the HSI, RGBW and preset strobe sliders.
                Frame frameStrobe = new Frame
                {
                    HeightRequest = 94,
                    Margin = new Thickness(0, 10, 0, 0),
                    Padding = 0,
                    BackgroundColor = Color.Black,
                    Content = new Slider(
                        new List<Xamarin.Forms.Color> { Color.White, Color.Gray },
                        "Strobe",
                        Modes_param.cctStrobe,
                        update_slider,
                        0,   // min
                        25,  // max
                        false,
                        cct_data.strobe)
                };
                pickers.Children.Add(frameStrobe);
            }

            // With CCT disabled, the sliders are still built but drawn at half opacity and made
            // untappable.
            pickers.Opacity = func_map.ena_CCT ? 1.00 : 0.5;
            pickers.IsEnabled = func_map.ena_CCT;

            my_debug.metod_tag_end(ena_dbg, msg_buildCCT, page_tag);
        }


        /// <summary>
        /// Sends cct_data to the node. It first stores the data in node_list for this address, then
        /// passes it to user_interface_API.CCT_update. Nothing happens when ena_update is false,
        /// which is what update_UI passes on the first draw.
        /// </summary>
        public void update_CCT(bool ena_update)
        {            
            if (ena_update)
            {
                bool ena_dbg = global_data.dbg_picker_print;
                my_debug.message_tag_start(ena_dbg, msg_update_CCT, page_tag);
                common_code.node_list.set_CCT_data(node_address, cct_data);
                common_code.user_interface_API.CCT_update(cct_data);
                if (ena_dbg) { common_code.node_list.print_CCT_data(cct_data); }
                my_debug.message_tag_end(ena_dbg, msg_update_CCT, page_tag);
            }
        }
        static string msg_update_CCT = "update_CCT";

        //------------------------------
        // EFFECTS PICKER
        //------------------------------
        public void build_effect_list(StackLayout pickers, bool ena_dbg)
        {           
            my_debug.metod_tag_start(ena_dbg, msg_build_effect, page_tag);
            print_current_address(node_address, page_tag);


            IEnumerable<common_code.panel_effect> effects = Enum.GetValues(typeof(common_code.panel_effect)).Cast<common_code.panel_effect>();

            StackLayout gridFrameEffect = new StackLayout() { Orientation = StackOrientation.Vertical, Padding = 0 };

            int i = 0;

            // selected_effect is reset from effect_data here, so every rebuild highlights the
            // stored effect.
            selected_effect = effect_data.effect;
            string msg = "Effetto corrente ";
            // Casting to UInt16 prints the enum as its number in two digits, for example 3 as 03.
            msg += String.Format("{0:D2} -> ", (UInt16)selected_effect);
            msg += panel_utility.effect_type_to_string(selected_effect);
            my_debug.message_tag(true, msg, page_tag);

            foreach (common_code.panel_effect effetto in effects)
            {

                // i still advances for skipped values, so positions stay aligned with the
                // enumeration order.
                if (effetto != common_code.panel_effect.NONE && getEnaEffectByIndex(i))
                {
                    string msg1 = "<effect> " + String.Format("{0:D2} -> ", i);
                    msg1 += (effetto == selected_effect) ? "-> " : "   ";
                    msg1 += panel_utility.effect_type_to_string((common_code.panel_effect)i);
                    my_debug.message_tag(true, msg1, page_tag);

                    TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                    string msg_effect_list_tapped = "effect_list_tapped";
                    tapGestureRecognizer.Tapped += (s, e) =>
                    {
                        my_debug.debug_CRLF();
                        my_debug.event_tag_start(true, msg_effect_list_tapped, page_tag);

                        // Each handler captures its own effetto from the foreach, so a tap selects
                        // exactly the effect of that button.
                        selected_effect = effetto;
                        string msg2 = "selected_effect : ";
                        msg2 += String.Format("{0:D2} -> ", (UInt16)selected_effect);
                        msg2 += panel_utility.effect_type_to_string(selected_effect);
                        my_debug.message_tag(true, msg2, page_tag);


                        // Choosing a different effect resets par1 and par2 to that effect's
                        // defaults before the overlay builds its sliders from them. Tapping the
                        // current effect again keeps the tuned values.
                        if (selected_effect != effect_data.effect)
                        {
                            init_effect_data(selected_effect);
                        }
                        effect_data.effect = selected_effect;

                        // Called with the unchanged LED_mode_selection. Since isFirstMode is
                        // already false and the mode is not PRESET, update_UI does not rebuild the
                        // list here. The highlight is refreshed when hide_effect_pickers rebuilds
                        // the list.
                        update_UI(LED_mode_selection, true);
                        show_effect_picker();
                                         

                        my_debug.event_tag_end(true, msg_effect_list_tapped, page_tag);
                    };


                    // #666/#999 mark the selected effect; #000/#333 mark the others.
                    Frame frame = new Frame
                    {
                        BackgroundColor = Color.FromHex((selected_effect == effetto) ? "#666" : "#000"),
                        BorderColor = Color.FromHex((selected_effect == effetto) ? "#999" : "#333"),
                        CornerRadius = 24,
                        Padding = new Thickness(15, 12, 15, 12),
                        Margin = new Thickness(15, 0, 15, 6),
                        WidthRequest = 32,
                        MinimumWidthRequest = 32,
                        HeightRequest = 45,
                        Content = new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            VerticalOptions = LayoutOptions.Center,
                            Children =
                            {
                                new Label
                                {
                                    // The button shows the enum name exactly as declared.
                                    Text = effetto.ToString(),
                                    FontSize = 18,
                                    TextColor = Color.White
                                }
                            }
                        },
                        GestureRecognizers = { tapGestureRecognizer }
                    };
                    gridFrameEffect.Children.Add(frame);

                }
                i++;
            }

           


            pickers.Children.Add(gridFrameEffect);
          
            // As in the other builders, the list is still drawn when effects are disabled, but
            // dimmed and made untappable.
            pickers.Opacity = func_map.ena_effect ? 1.00 : 0.5;
            pickers.IsEnabled = func_map.ena_effect;

            my_debug.metod_tag_end(ena_dbg, msg_build_effect, page_tag);
        }
        static string msg_build_effect = "build_effect_list";

        /// <summary>
        /// Sets the starting par1 and par2 for a newly chosen effect. EXPLOSION and FIREWORKS start
        /// with par1 = 30; the other listed effects start with both at 0. Any effect without a case
        /// keeps its previous parameters. The result is logged as five-digit numbers.
        /// </summary>
        void init_effect_data(common_code.panel_effect new_effect)
        {
            switch (new_effect)
            {
                case common_code.panel_effect.PARTY:        effect_data.par1 = 0;  effect_data.par2 =   0; break;
                case common_code.panel_effect.COPCAR:       effect_data.par1 = 0;  effect_data.par2 =   0; break;
                case common_code.panel_effect.DISCO_1:      effect_data.par1 = 0;  effect_data.par2 =   0; break;                               
                case common_code.panel_effect.TELEVISION_BW:  effect_data.par1 = 0;  effect_data.par2 =   0; break;
                case common_code.panel_effect.TELEVISION_COL: effect_data.par1 = 0;  effect_data.par2 =   0; break;
                case common_code.panel_effect.PAPARAZZI:    effect_data.par1 = 0;  effect_data.par2 =   0; break;
                case common_code.panel_effect.LIGHTNING:    effect_data.par1 = 0;  effect_data.par2 =   0; break;
                case common_code.panel_effect.EXPLOSION:    effect_data.par1 = 30; effect_data.par2 =   0; break;
                case common_code.panel_effect.FIREWORKS:    effect_data.par1 = 30; effect_data.par2 =   0; break;
                case common_code.panel_effect.FIRE:         effect_data.par1 = 0;  effect_data.par2 =   0; break;
            }
            string msg = "<init effect data>";
            msg += " par1=" + String.Format("{0:D5}", effect_data.par1);
            msg += " par2=" + String.Format("{0:D5}", effect_data.par2);
            my_debug.message_tag(true, msg, page_tag);
        }

        /// <summary>
        /// Maps an enumeration position to its feature flag. Positions 0 to 10 run party, copcar,
        /// disco1, disco2, television_bw, television_col, paparazzi, lightning, explosion,
        /// fireworks, fire. Any other position returns false, so its effect is not listed.
        /// </summary>
        bool getEnaEffectByIndex(int i)
        {
            switch (i)
            {
                case 0: return func_map.ena_effect_party;
                case 1: return func_map.ena_effect_copcar;
                case 2: return func_map.ena_effect_disco1;
                case 3: return func_map.ena_effect_disco2;
                case 4: return func_map.ena_effect_television_bw;
                case 5: return func_map.ena_effect_television_col;
                case 6: return func_map.ena_effect_paparazzi;
                case 7: return func_map.ena_effect_lightning;
                case 8: return func_map.ena_effect_explosion;
                case 9: return func_map.ena_effect_fireworks;
                case 10: return func_map.ena_effect_fire;
                default: return false;
            }
        }




        /// <summary>
        /// Sends effect_data through user_interface_API.effect_update when ena_update is true.
        /// Unlike update_CCT and update_HSI, it does not store the data in node_list;
        /// save_panel_data does that later.
        /// </summary>
        public void update_effect(bool ena_update)
        {
            if (ena_update)
            {
                bool ena_dbg = global_data.dbg_picker_print;
                my_debug.metod_tag_start(ena_dbg, msg_update_effect, page_tag);
                common_code.user_interface_API.effect_update(effect_data);
                if (ena_dbg) { common_code.node_list.print_effect_data(effect_data); }
                my_debug.metod_tag_end(ena_dbg, msg_update_effect, page_tag);
            }
        }
        static string msg_update_effect = "update_effect";

        //------------------------------
        //------------------------------
        public void COPCAR_color_changed(object sender, EventArgs e)
        {
            my_debug.message_tag_start(true, msg_COPCAR_box_changed, page_tag);
            double value = selectBox.SelectedIndex / 4.0;
            string msg = "color_COPCAR select_idx=";
            msg += String.Format("{0:D2}", selectBox.SelectedIndex);
            msg += " i=" + value.ToString();
            my_debug.message_tag(true, msg, page_tag);
            // Routing through update_slider makes the COPCAR choice share the same encoding and
            // sending path as a slider parameter.
            update_slider(value, Modes_param.effectPar1);
            my_debug.message_tag_end(true, msg_COPCAR_box_changed, page_tag);
        }

        //------------------------------
        //------------------------------
        public void build_effect_picker(Frame frm_top_container)
        {
            my_debug.metod_tag_start(true, msg_build_effect_picker, page_tag);
            new common_code.dev_sett_data();
            // Fixed bounds for the table entry whose first parameter is labelled Color
            // temperature, unlike the CCT and RGBW pickers, which take theirs from get_CCT_limit.
            int ct_low = 2800;
            int ct_high = 10000;

            // One entry per effect position: parameter 1 label, minimum and maximum, then the same
            // three for parameter 2. An empty label means that slider is not built. The table has
            // 11 entries, so selected_effect_index must stay below 11.
            List<effect_ui> effects_ui = new List<effect_ui>
            {
                new effect_ui("Frequency", 1, 25, "", 0, 0),
                new effect_ui("Colori", 0, 0, "N. Flash", 1, 100),
                new effect_ui("Speed", 1, 100, "", 0, 0),
                new effect_ui("Speed", 1, 100, "", 0, 0),
                new effect_ui("Range", 1, 4, "Frequency", 4, 24),
                new effect_ui("Range", 1, 4, "Frequency", 4, 24),
                new effect_ui("Flashing interval", 1, 10, "Bulb type", 0, 2),
                new effect_ui("Color temperature", ct_low, ct_high, "Lightnings interval", 1, 20),
                new effect_ui("Speed", 1, 60, "", 0, 0),
                new effect_ui("Speed", 1, 60, "", 0, 0),
                new effect_ui("Speed", 1, 3, "", 0, 0)
            };

            IEnumerable<common_code.panel_effect> effects = Enum.GetValues(typeof(common_code.panel_effect)).Cast<common_code.panel_effect>();

            // Finds the 1-based position of selected_effect in Enum.GetValues order; subtracting 1
            // gives the table index. If no value matches, the previous selected_effect_index stays
            // in use.
            int position = 1;
            foreach (common_code.panel_effect effetto in effects)
            {
                if (effetto == selected_effect)
                {
                    selected_effect_index = position - 1;
                }
                position++;
            }

            // Passed as the last Slider argument; true only when the first parameter is labelled
            // Color temperature.
            bool reversed = effects_ui[selected_effect_index].param1 == "Color temperature";

            StackLayout effect_stack = new StackLayout();

            Image img_close = new Image();
            img_close.Source = ImageSource.FromResource("CyriLin.images.close.png");

            Frame frm_close = new Frame
            {
                TranslationX = -24,
                TranslationY = 18,
                WidthRequest = 18,
                HeightRequest = 58,
                Padding = new Thickness(20),
                CornerRadius = 29,
                BackgroundColor = Color.FromHex("#333333"),
                BorderColor = Color.FromHex("#666666"),
                Content = img_close,
                Scale = 0.88
            };

            // Both the close button and a tap on the dark layer end in hide_effect_pickers.
            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            string msg_close_botton = "close_botton";
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                my_debug.metod_tag_start(true, msg_close_botton, page_tag);
                hide_effect_pickers();
                my_debug.metod_tag_end(true, msg_close_botton, page_tag);
            };
            frm_close.GestureRecognizers.Add(tapGestureRecognizer);

            FlexLayout title_layout = new FlexLayout
            {
                Padding = 0,
                VerticalOptions = LayoutOptions.Start,
                JustifyContent = FlexJustify.SpaceBetween,
                Children =
                {
                    new Frame
                    {
                        Padding = new Thickness(24, 24, 0, 0),
                        Margin = 0,
                        BackgroundColor = Color.Transparent,
                        Content = new Label
                        {
                            Text = selected_effect.ToString(),
                            TextColor = Color.White,
                            FontSize = 27,
                            FontAttributes = FontAttributes.Bold
                        }
                    }
                }
            };
            // Added after the title so that FlexJustify.SpaceBetween places it at the far end of
            // the row.
            title_layout.Children.Add(frm_close);

            effect_stack.Children.Add(title_layout);

            // Intensity is always shown; the parameter sliders below are optional.
            make_luminosity(ref effect_stack);

            if (func_map.ena_effect_param && effects_ui[selected_effect_index].param1 != "")
            {
                make_param1(ref effect_stack, reversed, effects_ui);
            }

            if (func_map.ena_effect_param && effects_ui[selected_effect_index].param2 != "")
            {
                make_param2(ref effect_stack, effects_ui);
            }

            my_debug.message_tag(true, "Effetto selezionato : " + selected_effect_index.ToString(), page_tag);

            // Assigning Content replaces whatever the container held, so reopening the overlay
            // never stacks old sliders.
            ScrollView scroll_effect = new ScrollView();
            scroll_effect.Content = effect_stack;
            frm_top_container.Content = scroll_effect;

            my_debug.metod_tag_end(true, msg_build_effect_picker, page_tag);
        }

        /// <summary>
        /// Adds the 0..100 effect intensity slider, tagged effectIntensity and starting from
        /// effect_data.luminosity.
        /// </summary>
        private void make_luminosity(ref StackLayout pickers)
        {
            Slider slider_luminosity = new Slider(
                    new List<Xamarin.Forms.Color> { Color.White, Color.Gray },
                    "Intensity",
                    Modes_param.effectIntensity,
                    update_slider,
                    0,
                    100,
                    false,
                    effect_data.luminosity);

            Frame frame = new Frame
            {
                HeightRequest = 94,
                Margin = new Thickness(0, 20, 0, 0),
                Padding = 0,
                BackgroundColor = Color.Black,
                Content = slider_luminosity
            };
            pickers.Children.Add(frame);
        }

        /// <summary>
        /// COPCAR is recognised by its enum name and gets the colour picker instead of a slider.
        /// Every other effect gets a slider tagged effectPar1, with the table's label and bounds
        /// for parameter 1, starting from effect_data.par1 and using the reversed flag.
        /// </summary>
        private void make_param1(ref StackLayout pickers, bool reversed, List<effect_ui> effects_ui)
        {
            if (selected_effect.ToString() == "COPCAR")
            {
                make_copcar_effect(ref pickers);
                return;
            }

            Slider slider_param1 = new Slider(
                    new List<Xamarin.Forms.Color> { Color.White, Color.Black },
                    effects_ui[selected_effect_index].param1,
                    Modes_param.effectPar1,
                    update_slider,
                    effects_ui[selected_effect_index].lowerBound1,
                    effects_ui[selected_effect_index].upperBound1,
                    false,
                    effect_data.par1,
                    reversed);

            Frame frame = new Frame
            {
                HeightRequest = 94,
                Margin = new Thickness(0, 20, 0, 0),
                Padding = 0,
                BackgroundColor = Color.Black,
                Content = slider_param1
            };
            pickers.Children.Add(frame);
        }

        /// <summary>
        /// Adds the parameter 2 slider from the table's second label and bounds, tagged effectPar2
        /// and starting from effect_data.par2.
        /// </summary>
        private void make_param2(ref StackLayout pickers, List<effect_ui> effects_ui)
        {
            Slider slider_param2 = new Slider(
                    new List<Xamarin.Forms.Color> { Color.White, Color.Black },
                    effects_ui[selected_effect_index].param2,
                    Modes_param.effectPar2,
                    update_slider,
                    effects_ui[selected_effect_index].lowerBound2,
                    effects_ui[selected_effect_index].upperBound2,
                    false,
                    effect_data.par2);

            Frame frame = new Frame
            {
                HeightRequest = 94,
                Margin = new Thickness(0, 20, 0, 0),
                Padding = 0,
                BackgroundColor = Color.Black,
                Content = slider_param2
            };
            pickers.Children.Add(frame);
        }

        /// <summary>
        /// Builds the COPCAR colour choice: a Picker whose title names the colour currently encoded
        /// in par1, with the five colour strings as items in a fixed order. That order must match
        /// both the index/4.0 scaling in COPCAR_color_changed and the bands in get_COPCAR_color.
        /// Its frame is as wide as the screen.
        /// </summary>
        private void make_copcar_effect(ref StackLayout pickers)
        {
            DisplayInfo mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
            // Dividing the pixel width by the density gives the width in the device-independent
            // units used by Xamarin.Forms sizes.
            double width_dp = mainDisplayInfo.Width / mainDisplayInfo.Density;

            // A new Picker replaces the previous one in selectBox, so the change handler reads
            // only the latest picker.
            selectBox = new Picker();
            selectBox.Title = get_COPCAR_color(effect_data.par1);
            selectBox.Items.Add(msg_COPCAR_blu);
            selectBox.Items.Add(msg_COPCAR_rosso);
            selectBox.Items.Add(msg_COPCAR_rosso_blu);
            selectBox.Items.Add(msg_COPCAR_blu_bianco);
            selectBox.Items.Add(msg_COPCAR_rosso_blu_bianco);
            selectBox.TextColor = Color.White;
            selectBox.TitleColor = Color.FromHex("#999");
            selectBox.FontSize = 15;
            selectBox.BackgroundColor = Color.FromHex("#333");
            selectBox.SelectedIndexChanged += COPCAR_color_changed;

            Label lbl_colors = new Label
            {
                Text = "Colori interessati",
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White
            };

            Frame frm_select = new Frame
            {
                Content = selectBox,
                Padding = new Thickness(21, 5),
                Margin = new Thickness(0),
                CornerRadius = 21,
                BackgroundColor = Color.FromHex("#333"),
                BorderColor = Color.FromHex("#666"),
                WidthRequest = width_dp
            };

            StackLayout stck_copcar = new StackLayout
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Padding = new Thickness(0),
                Margin = new Thickness(21, 13, 21, 3)
            };
            stck_copcar.Children.Add(lbl_colors);
            stck_copcar.Children.Add(frm_select);

            pickers.Children.Add(stck_copcar);
        }

        /// <summary>
        /// Decodes par1 into a colour name. It splits 0..65534 into four equal bands and gives the
        /// single top value its own name. For example, 20000 lies in 16383..32766 and returns
        /// rosso, while only 65535 returns rosso + blu + bianco. Negative values fall in the first
        /// band; only values above 65535 return the dashes.
        /// </summary>
        private static string get_COPCAR_color(int par1)
        {
            string color = "------";
            if (par1 < 16383)
            {
                color = msg_COPCAR_blu;
            }
            else if (par1 >= 16383 && par1 < 32767)
            {
                color = msg_COPCAR_rosso;
            }
            else if (par1 >= 32767 && par1 < 49151)
            {
                color = msg_COPCAR_rosso_blu;
            }
            else if (par1 >= 49151 && par1 < 65535)
            {
                color = msg_COPCAR_blu_bianco;
            }
            else if (par1 == 65535)
            {
                color = msg_COPCAR_rosso_blu_bianco;
            }
            return color;
        }




        //------------------------------
        // HSI PICKER
        //------------------------------
        public void buildHsi(StackLayout pickers, bool ena_dbg)
        {
        
            my_debug.metod_tag_start(ena_dbg, msg_builHSI, page_tag);
            print_current_address(node_address, page_tag);


            //------------------------------------------------
            //  data init
            //------------------------------------------------
            DisplayInfo mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
            double width_dp = mainDisplayInfo.Width / mainDisplayInfo.Density;

            //----------------------------------------------------------
            Frame frameIntensity = new Frame
            {
                HeightRequest = 94,
                Margin = new Thickness(0, 20, 0, 0),
                Padding = 0,
                BackgroundColor = Color.Black,
                Content = new Slider(
                    new List<Xamarin.Forms.Color> { Color.White, Color.Gray},
                    "Light Intensity",
                    Modes_param.intensity,
                    update_slider,
                    0,
                    100,
                    false,
                    hsi_data.luminosity)
            };
            pickers.Children.Add(frameIntensity);

            //----------------------------------------------------------
            Frame frameHue = new Frame
            {
                HeightRequest = 94,
                Margin = new Thickness(0, 10, 0, 0),
                Padding = 0,
                BackgroundColor = Color.Black,
                Content = new Slider(
                    new List<Xamarin.Forms.Color> { Color.Red, Color.Yellow, Color.Green, Color.Blue, Color.Purple, Color.Pink },
                    "Hue",
                    Modes_param.hue,
                    update_slider,
                    0,   // min
                    360, // max
                    false,
                    hsi_data.HUE)
            };
            pickers.Children.Add(frameHue);

            //----------------------------------------------------------
            Frame frameSaturation = new Frame
            {
                HeightRequest = 94,
                Margin = new Thickness(0, 10, 0, 0),
                Padding = 0,
                BackgroundColor = Color.Black,
                Content = new Slider(
                    new List<Xamarin.Forms.Color> { Color.White, Color.Black },
                    "Saturation",
                    Modes_param.saturation,
                    update_slider,
                    0,   // min
                    100, // max
                    false,
                    hsi_data.saturation)
            };
            pickers.Children.Add(frameSaturation);

            //----------------------------------------------------------
            if (func_map.ena_strobe)
            {
                Frame frameStrobe = new Frame
                {
                    HeightRequest = 94,
                    Margin = new Thickness(0, 10, 0, 0),
                    Padding = 0,
                    BackgroundColor = Color.Black,
                    Content = new Slider(
                        new List<Xamarin.Forms.Color> { Color.White, Color.Gray },
                        "Strobe",
                        Modes_param.hsiStrobe,
                        update_slider,
                        0,   // min
                        25,  // max
                        false,
                        hsi_data.strobe)
                };
                pickers.Children.Add(frameStrobe);
            }

            pickers.Opacity = func_map.ena_HSI ? 1.00 : 0.5;
            pickers.IsEnabled = func_map.ena_HSI;

            my_debug.message_tag_end(ena_dbg, msg_builHSI, page_tag);
        }

        /// <summary>
        /// Works like update_CCT: when ena_update is true, it stores hsi_data in node_list for this
        /// address and then sends it through HSI_update.
        /// </summary>
        public void update_HSI(bool ena_update)
        {
            if (ena_update)
            {
                bool ena_dbg = global_data.dbg_picker_print;
                my_debug.metod_tag_start(ena_dbg, msg_update_HSI, page_tag);
                common_code.node_list.set_HSI_data(node_address, hsi_data);
                common_code.user_interface_API.HSI_update(hsi_data);
                if (ena_dbg) { common_code.node_list.print_HSI_data(hsi_data); }
                my_debug.metod_tag_end(ena_dbg, msg_update_CCT, page_tag);
            }
        }

        //------------------------------
        //------------------------------
      
        public pickers_page(int panel_addr, common_code.func_enable_map panel_func_map)
        {
                       
            // Order matters here. page_tag comes first because all logging uses it.
            // InitializeComponent must run before drawUI, which reaches the XAML elements.
            // load_panel_data must run before drawUI so the stored mode's button is drawn
            // selected.
            page_tag = my_debug.page_tag.PICKERS;

            my_debug.constructors_tag_start(true, msg_pickers_page, page_tag);
            InitializeComponent();

            node_address = panel_addr;
            func_map = panel_func_map;

            string msg = "node_address:";
            msg += String.Format("{0:D3}", node_address);
            my_debug.message_tag(true, msg, page_tag);

            // Returns the stored mode, already replaced by CCT when that mode's feature is off.
            LED_mode_selection = load_panel_data();
            bool ena_print = false;
            drawUI(ena_print);
            // The mode passed here equals LED_mode_selection, so only isFirstMode makes update_UI
            // build the pickers. Its update_* calls then receive false, so nothing is sent to the
            // node while the page opens.
            update_UI(LED_mode_selection, false);

            my_debug.constructors_tag_end(true, msg_pickers_page, page_tag);
        }
        static string msg_pickers_page = "picker_page";

        //------------------------------
        //------------------------------
        protected override void OnAppearing()
        {
            // Records this page as the current one in global_data each time it appears.
            global_data.update_page(page_select.PICKERS);
            my_debug.debug_CRLF();
            my_debug.ident_set_level(1);
            my_debug.message_tag(true, "*---------------------------*", page_tag);
            my_debug.message_tag(true, "* Entrato in \"Pickers\" page *", page_tag);
            my_debug.message_tag(true, "*---------------------------*", page_tag);
            my_debug.event_tag_start(true, my_debug.msg_OnAppearing, page_tag);
            base.OnAppearing();
            my_debug.event_tag_end(true, my_debug.msg_OnAppearing, page_tag);
        }
 
        /// <summary>
        /// Writing back here saves the mode and every data object whenever the page leaves the
        /// screen.
        /// </summary>
        protected override void OnDisappearing()
        {
            my_debug.event_tag_start(true, my_debug.msg_OnDisappearing, page_tag);
            save_panel_data();
            base.OnDisappearing();
            my_debug.event_tag_end(true, my_debug.msg_OnDisappearing, page_tag);
        }

        //------------------------------
        //------------------------------
        async void on_icon_device_selection_tapped(Object sender, EventArgs e)
        {
            my_debug.event_tag_start(true, msg_icon_device_selection_tapped, page_tag);
            // Awaiting keeps the end tag after the push has completed.
            await Navigation.PushAsync(new device_selection_page());
            my_debug.event_tag_end(true, msg_icon_device_selection_tapped, page_tag);
        }

        //------------------------------
        //------------------------------
        void on_icon_back_page_tapped(Object sender, EventArgs e)
        {
            my_debug.event_tag_start(true, msg_icon_back_page_tapped, page_tag);
            // PopAsync is not awaited, so the end tag is logged before the pop completes.
            Navigation.PopAsync();
            my_debug.event_tag_end(true, msg_icon_back_page_tapped, page_tag);
        }

        //------------------------------
        //------------------------------
        protected override bool OnBackButtonPressed()
        {
            my_debug.event_tag_start(true, msg_botton_back, page_tag);
            Navigation.PopAsync();
            my_debug.event_tag_end(true, msg_botton_back, page_tag);
            // Returning true tells Xamarin.Forms that the back press is handled, so the PopAsync
            // above is the only navigation that happens.
            return true;
        }

        //------------------------------
        //------------------------------
        common_code.LED_mode load_panel_data()
        {
            common_code.LED_mode led_mode = common_code.LED_mode.INVALID;

            common_code.node_list.get_LED_mode(node_address, ref led_mode);
            switch (led_mode)
            {

                case common_code.LED_mode.RGBW:
                    if (func_map.ena_RGBW == false)
                    {
                        led_mode = common_code.LED_mode.CCT;
                    }
                    break;

                case common_code.LED_mode.FRGBW:
                    if (func_map.ena_FRGBW == false)
                    {
                        led_mode = common_code.LED_mode.CCT;
                    }
                    break;

                case common_code.LED_mode.HSI:
                    if (func_map.ena_HSI == false)
                    {
                        led_mode = common_code.LED_mode.CCT;
                    }
                    break;

                case common_code.LED_mode.PRESET:
                    if (func_map.ena_preset == false)
                    {
                        led_mode = common_code.LED_mode.CCT;
                    }
                    break;

                case common_code.LED_mode.EFFECT:
                    if (func_map.ena_effect == false)
                    {
                        led_mode = common_code.LED_mode.CCT;
                    }
                    break;

                case common_code.LED_mode.CCT:
                    break;
            }

            // Data is loaded only for enabled modes, so the sliders of a disabled mode start from
            // default values.
            if (func_map.ena_CCT == true)
            {
                common_code.node_list.get_CCT_data(node_address, ref cct_data);
            }

            if (func_map.ena_HSI == true)
            {
                common_code.node_list.get_HSI_data(node_address, ref hsi_data);
            }

            if (func_map.ena_RGBW == true)
            {
                common_code.node_list.get_RGBW_data(node_address, ref rgbw_data);
            }

            if (func_map.ena_preset == true)
            {
                common_code.node_list.get_preset_data(node_address, ref preset_data);
            }

            if (func_map.ena_effect == true)
            {
                common_code.node_list.get_effect_data(node_address, ref effect_data);
            }

            return led_mode;
        }
       
        //------------------------------
        //------------------------------
        void save_panel_data()
        {
            // Writes the mode and all five data objects to node_list, whatever the feature flags.
            // This also keeps values changed through update_RGBW, update_preset and update_effect,
            // which send without storing.
            my_debug.metod_tag_start(true, msg_save_panel_data, page_tag);
            common_code.node_list.set_LED_mode(node_address, LED_mode_selection);
            common_code.node_list.set_CCT_data(node_address, cct_data);
            common_code.node_list.set_HSI_data(node_address, hsi_data);
            common_code.node_list.set_RGBW_data(node_address, rgbw_data);
            common_code.node_list.set_preset_data(node_address, preset_data);
            common_code.node_list.set_effect_data(node_address, effect_data);
            my_debug.metod_tag_end(true, msg_save_panel_data, page_tag);
        }
        static string msg_save_panel_data = "save_panel_data";

        //------------------------------
        //------------------------------
        public void drawUI(bool ena_print)
        {
            my_debug.metod_tag_start(ena_print, msg_drawUI, page_tag);
            DisplayInfo mainDisplayInfo = DeviceDisplay.MainDisplayInfo;

            modes_container.IsVisible = false;
            // The minimum height is 28% of the screen width in device-independent units; for
            // example, 1080 px at density 3 gives 360 × 0.28 = 100.8.
            modes_container.MinimumHeightRequest = (mainDisplayInfo.Width / mainDisplayInfo.Density) * 0.28;
            double current_width_dp = mainDisplayInfo.Width / mainDisplayInfo.Density;

            Image imgLogo = this.FindByName<Image>("logo");
            imgLogo.Source = ImageSource.FromResource("CyriLin.images.logo.png");

            frm_device_selection.Content = new MyButtonBluetooth(true);

            frm_back_page.Content = new MyButtonIndietro();

            //----------------------
            StackLayout stck_mode_layout = this.FindByName<StackLayout>("modes_stack");
            // Cleared first so that a second drawUI call does not duplicate the buttons.
            stck_mode_layout.Children.Clear();

            if (func_map.ena_CCT)
            {
                cctButton = new MyButtonText("CCT", LED_mode_selection == common_code.LED_mode.CCT);
                set_LED_mode_button_gesture(cctButton, common_code.LED_mode.CCT, false);
                stck_mode_layout.Children.Add(cctButton);
            }

            if (func_map.ena_RGBW)
            {
                rgbButton = new MyButtonText("RGBW", LED_mode_selection == common_code.LED_mode.RGBW);
                set_LED_mode_button_gesture(rgbButton, common_code.LED_mode.RGBW, false);
                stck_mode_layout.Children.Add(rgbButton);
            }

            if (func_map.ena_HSI)
            {
                hsiButton = new MyButtonText("HSI", LED_mode_selection == common_code.LED_mode.HSI);
                set_LED_mode_button_gesture(hsiButton, common_code.LED_mode.HSI, false);
                stck_mode_layout.Children.Add(hsiButton);
            }

            if (func_map.ena_preset)
            {
                presetButton = new MyButtonText("Preset", LED_mode_selection == common_code.LED_mode.PRESET);
                set_LED_mode_button_gesture(presetButton, common_code.LED_mode.PRESET, false);
                stck_mode_layout.Children.Add(presetButton);
            }

            if (func_map.ena_effect)
            {
                effectButton = new MyButtonText("Effects", LED_mode_selection == common_code.LED_mode.EFFECT);
                set_LED_mode_button_gesture(effectButton, common_code.LED_mode.EFFECT, false);
                stck_mode_layout.Children.Add(effectButton);
            }

            stck_mode_layout.IsVisible = true;
            modes_container.IsVisible = true;
            my_debug.metod_tag_end(ena_print, msg_drawUI, page_tag);
        }
        static string msg_drawUI = "draw_UI";

        //------------------------------
        //------------------------------
        void update_UI(common_code.LED_mode mode, bool ena_dbg)
        {
            my_debug.metod_tag_start(ena_dbg, msg_update_UI, page_tag);

            string msg = "modo LED selezionato -> " + String.Format("{0:D2}", ((UInt16)mode));
            msg += "-" + LED_mode_to_string(mode);
            my_debug.message_tag(true, msg, page_tag);

            DisplayInfo mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
            double current_height_dp = mainDisplayInfo.Height / mainDisplayInfo.Density;
            double current_width_dp = mainDisplayInfo.Width / mainDisplayInfo.Density;


            Frame frm_container = this.FindByName<Frame>("pickers_container");
            // Screen height in device-independent units minus 120; for example, 2340 px at density
            // 3 is 780, so the container asks for 660.
            frm_container.HeightRequest = (current_height_dp - 120);
            frm_container.BackgroundColor = Color.Transparent;

            ScrollView scr_view = this.FindByName<ScrollView>("scrollView");

            // PRESET always redraws, so tapping Preset again rebuilds the list and build_list_view
            // recomputes the highlighted row from preset_data.
            if ((LED_mode_selection != mode) || (isFirstMode == true) || (mode == common_code.LED_mode.PRESET))
            {
                my_debug.message_tag(true, "<modo cambiato> effettuo redraw", page_tag);
                // Old sliders are removed first, because each builder only appends.
                pickers.Children.Clear();
                LED_mode_selection = mode;
                // Stored in node_list at once, not only when the page disappears.
                common_code.node_list.set_LED_mode(node_address, mode);
                scr_view.IsEnabled = true;
                // Scrolls back to the top without animation; the returned task is not awaited.
                scr_view.ScrollToAsync(0, 0, false);

                switch (LED_mode_selection)
                {
                    case common_code.LED_mode.CCT:
                        global_data.update_LED_mode(LED_mode.CCT);   
                        build_CCT(pickers, ena_dbg);
                        // isFirstMode == false is false only on the constructor's call, so later
                        // redraws send the data.
                        update_CCT(isFirstMode == false);                        
                        break;
                                           
                    case common_code.LED_mode.HSI:
                        global_data.update_LED_mode(LED_mode.HSI);                        
                        buildHsi(pickers, ena_dbg);
                        update_HSI(isFirstMode == false);
                        break;
                                            
                    case common_code.LED_mode.RGBW:
                    // FRGBW shares the RGBW pickers and data and is reported to global_data as
                    // RGBW.
                    case common_code.LED_mode.FRGBW:
                        global_data.update_LED_mode(LED_mode.RGBW);                      
                        buildRgbw(pickers, ena_dbg);
                        update_RGBW(isFirstMode == false);
                        break;

                    case common_code.LED_mode.PRESET:
                        global_data.update_LED_mode(LED_mode.PRESET);  
                        build_preset(pickers, ena_dbg);
                        update_preset(isFirstMode == false);                        
                        break;

                    case common_code.LED_mode.EFFECT:

                        // With effects disabled, the CCT pickers are shown instead, and their data
                        // is sent even on a first call.
                        if (func_map.ena_effect == true)
                        {
                            global_data.update_LED_mode(LED_mode.EFFECT);   
                            build_effect_list(pickers, ena_dbg);
                            update_effect(isFirstMode == false);
                        }
                        else
                        {
                            global_data.update_LED_mode(LED_mode.CCT); 
                            build_CCT(pickers, ena_dbg);
                            update_CCT(true); 
                        }
                        break;

                    // INVALID and any unlisted mode leave the stack empty and only log an error.
                    default:
                        global_data.update_LED_mode(LED_mode.INVALID); 
                        my_debug.message_tag(true, "<error> invalid LED mode", page_tag);

                        break;
                }

                // The flags here are the same ones that decided in drawUI whether each button was
                // created, so no null button is touched.
                if (func_map.ena_CCT)
                {
                    button_selection(cctButton, LED_mode_selection == common_code.LED_mode.CCT);
                }

                if (func_map.ena_HSI)
                {
                    button_selection(hsiButton, LED_mode_selection == common_code.LED_mode.HSI);
                }

                if (func_map.ena_RGBW)
                {
                    button_selection(rgbButton, LED_mode_selection == common_code.LED_mode.RGBW);
                }

                if (func_map.ena_preset)
                {
                    button_selection(presetButton, LED_mode_selection == common_code.LED_mode.PRESET);
                }

                if (func_map.ena_effect)
                {
                    button_selection(effectButton, LED_mode_selection == common_code.LED_mode.EFFECT);
                }
            }
            // From here on, redraws send their data.
            isFirstMode = false;
            my_debug.metod_tag_end(ena_dbg, msg_update_UI, page_tag);
        }




        //------------------------------
        // EFFECTS
        //------------------------------
        public void show_effect_picker()
        {
            // Opens the effect overlay. It shows frm_effect_container 74 units down and shows the
            // dark layer, making a tap on that layer close the overlay. Then it builds the overlay
            // content for selected_effect.
            my_debug.metod_tag_start(true, msg_show_effect_picker, page_tag);
            DisplayInfo mainDisplayInfo = DeviceDisplay.MainDisplayInfo;

            frm_effect_container.IsVisible = true;
            frm_effect_container.TranslationY = 74;

            Frame darkLayer = this.FindByName<Frame>("darkLayer");
            darkLayer.IsVisible = true;
            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            string msg_hide_effect_picker = "close_effect_picker";
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                my_debug.event_tag_start(true, msg_hide_effect_picker, page_tag);
                hide_effect_pickers();
                my_debug.event_tag_end(true, msg_hide_effect_picker, page_tag);
            }; 

            // Clearing before adding keeps exactly one close handler on the dark layer, however
            // often the overlay is opened.
            darkLayer.GestureRecognizers.Clear();
            darkLayer.GestureRecognizers.Add(tapGestureRecognizer);        

            build_effect_picker(frm_effect_container);

            my_debug.metod_tag_start(true, msg_show_effect_picker, page_tag);
        }
        static string msg_show_effect_picker = "show_effect_picker";



        public void hide_effect_pickers()
        {
            // Closes the overlay and rebuilds the effect list so its highlight follows
            // effect_data.effect, which the tap handler has already set. It then calls
            // user_interface_API.on_page_exit.
            my_debug.metod_tag_start(true, msg_hide_effect_picker, page_tag);

            frm_effect_container.IsVisible = false;
            darkLayer.IsVisible = false;
            pickers.Children.Clear(); 
            // Rebuilt with logging off; pickers then holds only the effect list.
            build_effect_list(pickers, false);
            common_code.user_interface_API.on_page_exit();
            my_debug.metod_tag_end(true, msg_hide_effect_picker, page_tag);
        }     

        public Frame buildColorPickerFrame(common_code.LED_mode mode)
        {
            // Builds a rounded "Color picker" button with a wheel image and a bold label. Its tap
            // handler returns without doing anything.
            var frame = new Frame
            {
                HeightRequest = 54,
                Margin = new Thickness(15, 15, 15, 0),
                Padding = new Thickness(18, 9),
                BorderColor = Xamarin.Forms.Color.FromHex("#666"),
                CornerRadius = 27,
                BackgroundColor = Xamarin.Forms.Color.FromHex("#333"),
                Content = new FlexLayout
                {
                    JustifyContent = FlexJustify.Start,
                    AlignItems = FlexAlignItems.Center,
                    Children =
                    {
                        new Image()
                        {
                            Source = ImageSource.FromResource("CyriLin.images.wheel.png"),
                            HeightRequest = 27,
                            Margin = new Thickness(6, 0),
                        },
                        new Label()
                        {
                            Margin = new Thickness(15,0,0,0),
                            Text = "Color picker",
                            TextColor = Xamarin.Forms.Color.White,
                            FontAttributes = FontAttributes.Bold
                        }
                    }
                }
            };

            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                return;
            };
            frame.GestureRecognizers.Add(tapGestureRecognizer);

            return frame;
        }

        //------------------------------
        //------------------------------
        public static void print_current_address(int address, my_debug.page_tag page_tag)
        {
            // Logs the address as three digits, for example 7 as 007.
            string msg = "Node address = " + String.Format("{0:D3}", address);
            my_debug.message_tag(true, msg, page_tag);
        }

        //------------------------------
        //------------------------------
        private void set_LED_mode_button_gesture(MyButtonText button, common_code.LED_mode mode, bool ena_print = false)
        {
            // Attaches a tap recognizer that calls update_UI with the captured mode. update_UI
            // skips the redraw when that mode is already shown, except for PRESET. Each call adds
            // another recognizer, so each button should be passed here once.
            my_debug.metod_tag_start(ena_print, msg_LED_mode_button_gesture, page_tag);
            string msg = "modo : " + LED_mode_to_string(mode);
            my_debug.message_tag(ena_print, msg, page_tag);
            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();            
            tapGestureRecognizer.Tapped += (sender, e) =>
            {
                my_debug.message_tag(true, "<event> bottone modo LED : " + LED_mode_to_string(mode), page_tag);
                update_UI(mode, false);
            };
            button.GestureRecognizers.Add(tapGestureRecognizer);
            my_debug.metod_tag_end(ena_print, msg_LED_mode_button_gesture, page_tag);
        }
        static string msg_LED_mode_button_gesture = "set_LED_mode_button_gesture";

        static string msg_selezione_modo_LED = "bottone selezione_modo_LED";

        //------------------------------
        //------------------------------
        void button_selection(MyButtonText button, bool selected)
        {
            if (selected == true) button.set_selected();
            else button.set_unsselected();
        }

        //------------------------------
        //------------------------------
        public void update_slider(double i, Modes_param type)
        {
            // update_slider is the single callback for every slider and for COPCAR_color_changed.
            // It multiplies the value by 65535, truncates it to a UInt16, stores it in the field
            // chosen by type and calls the matching update_* sender. For example, 0.5 becomes
            // 32767 (32767.5 truncated). A tag without a case changes nothing. Logging happens
            // only when global_data.dbg_slider is on.
            if (global_data.dbg_slider)
            {
                my_debug.metod_tag_start(true, msg_upddate_slider, page_tag);
                string msg = "value=" + String.Format("{0:0.000}", i);
                msg += " type=" + String.Format("{0:D3} -> ", (UInt16)type);
                msg += param_type_to_str(type);
                my_debug.message_tag(true, msg, page_tag);
            }

            switch (type)
            {
                /*****************/
                case Modes_param.hue:
                    // The 0..360 range given to the hue slider does not enter this formula; the
                    // stored value is always the received value × 65535.
                    hsi_data.HUE = (UInt16)(65535.00 * i);
                    update_HSI(true);
                    break;

                /*****************/
                case Modes_param.intensity:
                    hsi_data.luminosity = (UInt16)(65535.00 * i);
                    update_HSI(true);
                    break;

                /*****************/
                case Modes_param.saturation:
                    hsi_data.saturation = (UInt16)(65535.00 * i);
                    update_HSI(true);
                    break;

                /*****************/
                case Modes_param.colorIntensity:
                    cct_data.luminosity = (UInt16)(65535.00 * i);
                    update_CCT(true);
                    break;

                /*****************/
                case Modes_param.greenMagenta:
                    // Stored inverted: 0.25 gives 65535 - 16383.75 = 49151.25, truncated to 49151.
                    cct_data.green_mag_comp = (UInt16)(65535.00 - 65535.00 * i);
                    update_CCT(true);
                    break;

                /*****************/
                case Modes_param.temperature:
                    cct_data.colour_temp = (UInt16)(65535.00 * i);
                    update_CCT(true);
                    break;

                /*****************/
                case Modes_param.rgbColorIntensity:
                    rgbw_data.luminosity = (UInt16)(65535.00 * i);
                    update_RGBW(true);
                    break;

                /*****************/
                case Modes_param.rgbGreenMagenta:
                    // Same inversion as the CCT green/magenta value.
                    rgbw_data.green_mag_comp = (UInt16)(65535.00 - 65535.00 * i);
                    update_RGBW(true);
                    break;

                /*****************/
                case Modes_param.rgbTemperature:
                    rgbw_data.colour_temp = (UInt16)(65535.00 * i);
                    update_RGBW(true);
                    break;

                /*****************/
                case Modes_param.red:
                    rgbw_data.R = (UInt16)(65535.00 * i);
                    update_RGBW(true);
                    break;

                /*****************/
                case Modes_param.green:
                    rgbw_data.G = (UInt16)(65535.00 * i);
                    update_RGBW(true);
                    break;

                /*****************/
                case Modes_param.blue:
                    rgbw_data.B = (UInt16)(65535.00 * i);
                    update_RGBW(true);
                    break;

                /*****************/
                case Modes_param.white:
                    rgbw_data.W = (UInt16)(65535.00 * i);
                    update_RGBW(true);
                    break;

                /*****************/
                case Modes_param.presetIntensity:
                    preset_data.luminosity = (UInt16)(65535.00 * i);
                    update_preset(true);
                    break;

                /*****************/
                case Modes_param.effectIntensity:
                    effect_data.luminosity = (UInt16)(65535.00 * i);
                    update_effect(true);
                    break;

                /*****************/
                case Modes_param.effectPar1:
                    effect_data.par1 = (UInt16)(65535.00 * i);
                    update_effect(true);
                    // Also written to the console on every change, including COPCAR picker
                    // changes.
                    Console.WriteLine("par1:" + effect_data.par1.ToString());
                    break;

                /*****************/
                case Modes_param.effectPar2:
                    effect_data.par2 = (UInt16)(65535.00 * i);
                    update_effect(true);
                    break;

                /*****************/
                case Modes_param.cctStrobe:
                    cct_data.strobe = (UInt16)(65535.00 * i);
                    update_CCT(true);
                    break;

                /*****************/
                case Modes_param.hsiStrobe:
                    hsi_data.strobe = (UInt16)(65535.00 * i);
                    update_HSI(true);
                    break;

                /*****************/
                case Modes_param.rgbwStrobe:
                    rgbw_data.strobe = (UInt16)(65535.00 * i);
                    update_RGBW(true);
                    break;

                /*****************/
                case Modes_param.presetStrobe:
                    preset_data.strobe = (UInt16)(65535.00 * i);
                    update_preset(true);
                    break;
            }
            if (global_data.dbg_slider) { my_debug.metod_tag_end(true, msg_upddate_slider, page_tag); }
        }

        //------------------------------
        //------------------------------
        private static string param_type_to_str(Modes_param type)
        {
            // Returns the name of a Modes_param for the debug log; an unlisted value gives a row
            // of dashes.
            string stype = "------------";
            switch (type)
            {
                case Modes_param.hue: stype = "hue"; break;
                case Modes_param.intensity: stype = "intensity"; break;
                case Modes_param.saturation: stype = "saturation"; break;
                case Modes_param.colorIntensity: stype = "colorIntensity"; break;
                case Modes_param.greenMagenta: stype = "greenMagenta"; break;
                case Modes_param.temperature: stype = "temperature"; break;
                case Modes_param.rgbColorIntensity: stype = "rgbColorIntensity"; break;
                case Modes_param.rgbGreenMagenta: stype = "rgbGreenMagenta"; break;
                case Modes_param.rgbTemperature: stype = "rgbTemperature"; break;
                case Modes_param.red: stype = "red"; break;
                case Modes_param.green: stype = "green"; break;
                case Modes_param.blue: stype = "blue"; break;
                case Modes_param.white: stype = "white"; break;
                case Modes_param.presetIntensity: stype = "presetIntensity"; break;
                case Modes_param.effectIntensity: stype = "effectIntensity"; break;
                case Modes_param.effectPar1: stype = "effectPar1"; break;
                case Modes_param.effectPar2: stype = "effectPar2"; break;
                case Modes_param.cctStrobe: stype = "cctStrobe"; break;
                case Modes_param.hsiStrobe: stype = "hsiStrobe"; break;
                case Modes_param.rgbwStrobe: stype = "rgbwStrobe"; break;
                case Modes_param.presetStrobe: stype = "presetStrobe"; break;
            }

            return stype;
        }

        //------------------------------
        // PRESET
        //------------------------------     
        public void build_preset(StackLayout pickers, bool ena_dbg)
        {           
            // Appends the preset intensity slider, the strobe slider when ena_strobe is on, and a
            // new list of preset colours. The stack is dimmed and made untappable when ena_preset
            // is off.
            my_debug.metod_tag_start(ena_dbg, msg_build_preset, page_tag);
            BindingContext = this;

            Frame frameLuminosity = new Frame();
            build_frame_preset_intensity(ref frameLuminosity);
            pickers.Children.Add(frameLuminosity);

            if(func_map.ena_strobe)
            {
                Frame frameStrobe = new Frame();
                build_frame_strobe(ref frameStrobe);
                pickers.Children.Add(frameStrobe);
            }
     

            // Created before build_list_view, which fills it and sets it as the list's
            // ItemsSource.
            preset_item_list = new ObservableCollection<PresetCell.preset_cell_model>();
            build_list_view(ref list_view_preset);
            pickers.Children.Add(list_view_preset);

            pickers.Opacity = func_map.ena_preset ? 1.00 : 0.5;
            pickers.IsEnabled = func_map.ena_preset;

            my_debug.metod_tag_end(ena_dbg, msg_build_preset, page_tag);
        }


        private void build_frame_preset_intensity(ref Frame frame)
        {
            // Styles the frame with fill_frame, then holds the 0..100 intensity slider tagged
            // presetIntensity.
            fill_frame(ref frame);

            Slider slider_intensity = new Slider(
                    new List<Xamarin.Forms.Color> { Color.White, Color.Gray},
                    "Light intensity",
                    Modes_param.presetIntensity,
                    update_slider,                    
                    0,
                    100,
                    false,
                    preset_data.luminosity);
            frame.Content = slider_intensity;
            
        }
        private void build_frame_strobe(ref Frame frame)
        {
            // Styles the frame with fill_frame, then holds the 0..25 strobe slider tagged
            // presetStrobe.
            fill_frame(ref frame);

            Slider slider_intensity = new Slider(
                    new List<Xamarin.Forms.Color> { Color.White, Color.Gray },
                    "Strobe",
                    Modes_param.presetStrobe,
                    update_slider,
                    0,
                    25,
                    false,
                    preset_data.strobe);
            frame.Content = slider_intensity;

        }

        private void build_list_view(ref Xamarin.Forms.ListView list_view)
        {
            // Builds the preset ListView and finds the row to highlight by decoding
            // preset_data.colore, reversing the encoding in item_selected_hand. The new list is
            // assigned back through ref to list_view_preset. It sets old_select_index and
            // selected_index and adds one row per preset_color except OFF.
            my_debug.metod_tag_start(true, msg_build_list_view, page_tag);

            int i = 0;

            // A new list on each build, so the selection and focus handlers never accumulate.
            list_view = new Xamarin.Forms.ListView();
            list_view.VerticalOptions = LayoutOptions.FillAndExpand;
            list_view.HorizontalOptions = LayoutOptions.FillAndExpand;
            list_view.SeparatorVisibility = SeparatorVisibility.None;
            list_view.RowHeight = 84;
            list_view.BackgroundColor = Color.Black;
            list_view.SelectionMode = ListViewSelectionMode.Single;
            list_view.SeparatorColor = Xamarin.Forms.Color.Transparent;
            list_view.Header = null;
            list_view.ItemTemplate = new DataTemplate(typeof(PresetCell));
            string msg_preset_item_selected = "preset_selected";
            list_view.ItemSelected += (s, e) =>
            {
                my_debug.event_tag_start(true, msg_preset_item_selected, page_tag);
                // The index of the selected row in preset_item_list; item_selected_hand turns it
                // into preset_data.colore.
                int j = e.SelectedItemIndex;
                item_selected_hand(j);               
                my_debug.event_tag_end(true, msg_preset_item_selected, page_tag);
            };

            string msg_preset_focused = "focused";
            // On focus, the list scrolls to the highlighted row.
            list_view.Focused += (s, e) =>
            {
                my_debug.event_tag_start(true, msg_preset_focused, page_tag);
                scroll_iniziale();           
                my_debug.event_tag_start(true, msg_preset_focused, page_tag);
            };

            // calcolo della posizione iniziale
            string msg;

            // 0 <= preset_data.colore <= 65535, over the listed rows as item_selected_hand encodes it
            int selezione = ((int)(preset_data.colore) * (Enum.GetValues(typeof(preset_color)).Length - 2) / 65535) + 1;
            // With N preset values the list has N-1 rows. Row r was stored as r*65535/(N-2), plus
            // 1 below the top. Multiplying by N-2 and dividing by 65535 gives r back, and the +1
            // turns it into an enum position, which assumes the single OFF value comes first. For
            // example, with N-2 = 10 and r = 3, colore is 19661 and 196610/65535 = 3, so selezione
            // is 4 and old_select_index is 3.
            old_select_index = selezione - 1;
                       

            msg = "preset.colore      = " + String.Format("{0:D5}", preset_data.colore);
            my_debug.message_tag(true, msg, page_tag);
            msg = "select_color_index = " + String.Format("{0:D5}", selezione);
            my_debug.message_tag(true, msg, page_tag);

            preset_color[] color_values = (preset_color[])Enum.GetValues(typeof(preset_color));
            // selezione indexes the full enum array, which still includes OFF.
            selected_preset = color_values.ElementAt(selezione);

            msg = "selected_preset    = " + selected_preset.ToString();
            my_debug.message_tag(true, msg, page_tag);

            foreach (preset_color i_col in color_values)
            {
                bool isSelected = (selected_preset == i_col);
                string bg_color_sel = isSelected ? "#333" : "#000";

                if (isSelected)
                {
                    // The row index is the enum position minus 1, for the same reason as
                    // old_select_index; scroll_iniziale uses it.
                    selected_index = i - 1;
                }

                // OFF gets no row, so list indexes and enum positions differ by one.
                if (i_col.Equals(preset_color.OFF)== false)
                {
                    preset_item_list.Add(new PresetCell.preset_cell_model
                    {
                        Name = i_col.ToString(),
                        isSelected = isSelected,
                        isVisible = !i_col.Equals(preset_color.OFF),
                        backgroundColor = Color.FromHex(bg_color_sel),
                        borderColor = Xamarin.Forms.Color.FromHex(isSelected ? "#999" : "#333")
                    });
                    msg = "  color index=" + String.Format("{0:D2}", i);
                    msg += " name:" + i_col.ToString().PadRight(16);
                    msg += " sel->" + isSelected.ToString();

                    my_debug.message_tag(true, msg, page_tag);
                }
                i++;
            }

            list_view.ItemsSource = preset_item_list;
            my_debug.metod_tag_end(true, msg_build_list_view, page_tag);
        }    

        private void  scroll_iniziale()
        {

            string msg;
            // Scrolls to the row at selected_index with animation, then logs its name and
            // selection flag.
            PresetCell.preset_cell_model model = preset_item_list[selected_index];
            list_view_preset.ScrollTo(model, ScrollToPosition.MakeVisible, true);

            string msg_titolo = "posizione iniziale";
            my_debug.message_tag_start(true, msg_titolo, page_tag);
            msg = "posizione iniziale = " + String.Format("{0:D2}", selected_index);
            my_debug.message_tag(true, msg, page_tag);
            msg = "nome colore        = " + model.Name;
            my_debug.message_tag(true, msg, page_tag);
            msg = "selezione          = " + model.isSelected.ToString();
            my_debug.message_tag(true, msg, page_tag);
            my_debug.message_tag_end(true, msg_titolo, page_tag);

        }


        private void item_selected_hand(int index)
        {
            // Encodes the tapped row index into preset_data.colore, sends it, and moves the
            // highlight from old_select_index to index. With fewer than two rows, colore is left
            // unchanged.
            my_debug.metod_tag_start(true, msg_item_selected_hand, page_tag);
            int num_of_cell = preset_item_list.Count;
            if (num_of_cell >= 2)
            {
                // 0 < preset_data.colore <= 65535
                preset_data.colore = (UInt16)((index * 65535) / (num_of_cell - 1));
                // The +1 stops decoding in build_list_view from landing one row low. With 11 rows,
                // index 3 gives 196605/10 = 19660, and 19660*10/65535 truncates to 2, while 19661
                // gives 3. The last row already encodes 65535 and is left there.
                if (preset_data.colore < 65535)
                {
                    preset_data.colore += 1;
                }
            }
            String msg;
            msg = "index = " + String.Format("{0:D2}", index);
            msg += "  name=" + preset_item_list[index].Name;
            msg += "  colore_65K=" + String.Format("{0:D5}", preset_data.colore);
            my_debug.message_tag(true, msg, page_tag);
            msg = "numero voci preset = " + String.Format("{0:D2}", preset_item_list.Count);
            my_debug.message_tag(true, msg, page_tag);

            // The new value is sent before the highlight moves.
            update_preset(true);


            //  deselect old item
            PresetCell.preset_cell_model model_old = preset_item_list[old_select_index];
            // Writing the changed model back through the indexer makes the ObservableCollection
            // raise a replace notification, so the ListView redraws that row.
            model_old.isSelected = false;
            model_old.backgroundColor = Color.FromHex("#000");
            model_old.borderColor = Xamarin.Forms.Color.FromHex("#333");
            preset_item_list[old_select_index] = model_old;

            //  select new item
            PresetCell.preset_cell_model model_new = preset_item_list[index];
            model_new.backgroundColor = Color.FromHex("#333");
            model_new.borderColor = Xamarin.Forms.Color.FromHex("#666");
            preset_item_list[index] = model_new;

            // The tapped row becomes the one to un-highlight on the next selection.
            old_select_index = index;

            my_debug.metod_tag_end(true, msg_item_selected_hand, page_tag);
        }

        public void update_preset(bool ena_update)
        {
            // Sends preset_data through page_preset_update when ena_update is true; node_list is
            // updated only by save_panel_data.
            if (ena_update)
            {
                bool ena_dbg = global_data.dbg_picker_print;
                my_debug.message_tag_start(ena_dbg, msg_update_preset, page_tag);
                common_code.user_interface_API.page_preset_update(preset_data);
                if (ena_dbg) { common_code.node_list.print_preset_data(preset_data); }
                my_debug.message_tag_end(ena_dbg, msg_update_preset, page_tag);
            }
        }                

        //-------------------------------
        // private function
        //-------------------------------
        private void fill_frame(ref Frame frame)
        {
            // Common style for the preset slider frames: height 94, a 5-unit top margin, no
            // padding, black background.
            frame.HeightRequest = 94;
            frame.Margin = new Thickness(0, 5, 0, 0);
            frame.Padding = 0;
            frame.BackgroundColor = Xamarin.Forms.Color.Black;
        }

        //------------------------------
        // RBGW PICKER
        //------------------------------
        public void buildRgbw(StackLayout pickers, bool ena_dbg)
        {           
            // Appends the RGBW sliders: intensity 0..100, red, green, blue and white each 0..255,
            // colour temperature within the node's get_CCT_limit range, a signed green/magenta
            // slider, and strobe when ena_strobe is on. FRGBW mode builds these too. The stack is
            // dimmed and made untappable when ena_RGBW is off.
            my_debug.message_tag_start(ena_dbg, msg_build_RGBW, page_tag);

            common_code.node_list.get_CCT_limit(node_address, out int clow, out int chigh);

            /*_________________________________________________________*/
            Frame frameLuminosity = new Frame
            {
                HeightRequest = 94,
                Margin = new Thickness(0, 20, 0, 0),
                Padding = 0,
                BackgroundColor = Xamarin.Forms.Color.Black,
                Content = new Slider(
                    new List<Xamarin.Forms.Color> { Color.White, Color.Gray},
                    "Light Intensity",
                    Modes_param.rgbColorIntensity,
                    update_slider,
                    0,
                    100,
                    false,
                    rgbw_data.luminosity)
            };
            pickers.Children.Add(frameLuminosity);

            /*_________________________________________________________*/
            Frame frameR = new Frame
            {
                HeightRequest = 94,
                Margin = new Thickness(0, 10, 0, 0),
                Padding = 0,
                BackgroundColor = Xamarin.Forms.Color.Black,
                Content = new Slider(
                    new List<Xamarin.Forms.Color> { Color.Red, Color.Black },
                    "Red",
                    Modes_param.red,
                    update_slider,
                    0,   // min
                    255, // max
                    false,
                    rgbw_data.R)
            };
            pickers.Children.Add(frameR);

            /*_________________________________________________________*/
            Frame frameG = new Frame
            {
                HeightRequest = 94,
                Margin = new Thickness(0, 10, 0, 0),
                Padding = 0,
                BackgroundColor = Xamarin.Forms.Color.Black,
                Content = new Slider(
                    new List<Xamarin.Forms.Color> { Color.Green, Color.Black },
                    "Green",
                    Modes_param.green,
                    update_slider,
                    0,   // min
                    255, // max
                    false,
                    rgbw_data.G)
            };
            pickers.Children.Add(frameG);

            /*_________________________________________________________*/
            Frame frameB = new Frame
            {
                HeightRequest = 94,
                Margin = new Thickness(0, 10, 0, 0),
                Padding = 0,
                BackgroundColor = Xamarin.Forms.Color.Black,
                Content = new Slider(
                    new List<Xamarin.Forms.Color> {  Color.Blue, Color.Black },
                    "Blue",
                    Modes_param.blue,
                    update_slider,
                    0,   // min
                    255, // max
                    false,
                    rgbw_data.B)
            };
            pickers.Children.Add(frameB);

            /*_________________________________________________________*/
            Frame frameW = new Frame
            {
                HeightRequest = 94,
                Margin = new Thickness(0, 10, 0, 0),
                Padding = 0,
                BackgroundColor = Xamarin.Forms.Color.Black,
                Content = new Slider(
                    new List<Xamarin.Forms.Color> { Color.White, Color.Black },
                    "White",
                    Modes_param.white,
                    update_slider,
                    0,   // min
                    255, // max
                    false,
                    rgbw_data.W)
            };
            pickers.Children.Add(frameW);

            /*_________________________________________________________*/
            Frame frameColorTemperature = new Frame
            {
                HeightRequest = 94,
                Margin = new Thickness(0, 10, 0, 0),
                Padding = 0,
                BackgroundColor = Xamarin.Forms.Color.Black,
                Content = new Slider(
                    new List<Xamarin.Forms.Color> { Color.Azure, Color.IndianRed},
                    "Color Temperature",
                    Modes_param.rgbTemperature,
                    update_slider,
                    clow, // min
                    chigh, // max
                    false,
                    rgbw_data.colour_temp)
            };
            pickers.Children.Add(frameColorTemperature);

            /*_________________________________________________________*/
            Frame frameGreenMagenta = new Frame
            {
                HeightRequest = 94,
                Margin = new Thickness(0, 10, 0, 0),
                Padding = 0,
                BackgroundColor = Xamarin.Forms.Color.Black,
                Content = new Slider(
                    new List<Xamarin.Forms.Color> { Color.Magenta, Color.Green},
                    "Green/Magenta",
                    Modes_param.rgbGreenMagenta,
                    update_slider,
                    -1, // min
                    1, // max
                    true,
                    rgbw_data.green_mag_comp)
            };
            pickers.Children.Add(frameGreenMagenta);

            /*_________________________________________________________*/
            if (func_map.ena_strobe)
            {
                // This strobe frame alone has a 20-unit bottom margin, leaving space below the
                // last slider.
                Frame frameStrobe = new Frame
                {
                    HeightRequest = 94,
                    Margin = new Thickness(0, 10, 0, 20),
                    Padding = 0,
                    BackgroundColor = Xamarin.Forms.Color.Black,
                    Content = new Slider(
                        new List<Xamarin.Forms.Color> { Color.White, Color.Gray },
                        "Strobe",
                        Modes_param.rgbwStrobe,
                        update_slider,
                        0,   // min
                        25,  // max
                        false,
                        rgbw_data.strobe)
                };
                pickers.Children.Add(frameStrobe);
            }

            pickers.Opacity = func_map.ena_RGBW ? 1.00 : 0.5;
            pickers.IsEnabled = func_map.ena_RGBW;

            my_debug.message_tag_end(ena_dbg, msg_build_RGBW, page_tag);
        }

        public void update_RGBW(bool ena_update)
        {
            // Sends rgbw_data through RBGW_update when ena_update is true, without storing it in
            // node_list.
            if (ena_update)
            {
                bool ena_dbg = global_data.dbg_picker_print;
                my_debug.message_tag_start(ena_dbg, msg_update_RGBW, page_tag);
                common_code.user_interface_API.RBGW_update(rgbw_data);
                if (ena_dbg) { common_code.node_list.print_RGBW_data(rgbw_data); }
                my_debug.message_tag_end(ena_dbg, msg_update_RGBW, page_tag);
            }
        }

        static string msg_update_RGBW = "update_RGBW";

    }
}
