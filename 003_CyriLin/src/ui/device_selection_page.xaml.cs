/*
 * Shows the BLE devices found by the background loop and lets the user open one device, or all of
 * them, in the top menu page. While the page is visible it subscribes to the bgloop event. A
 * device_list_updated event rebuilds panel_list from node_list and then rebuilds the whole page
 * through draw_UI. A lost connection moves to nodevice_page. Each draw_UI creates a new ListView
 * and All button, both bound to the same panel_list, so row state kept in the ItemCell objects
 * survives a redraw. A row tap or the All button goes through gestione_item_selezionato, which
 * selects the node through user_interface_API and unsubscribes before pushing the next page.
 */
using CyriLin.common_code;
using CyriLin.my_code;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static CyriLin.common_code.node_list;
using static CyriLin.common_code.node_utility;
using static CyriLin.debug.my_debug;
using static CyriLin.my_code.global_data;

namespace CyriLin.ui
{
    /// <summary>
    /// pagina di visualizzazione caratteristiche dispositivo
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class device_selection_page : ContentPage
    {
        static public string msg_firmware_old = "<firmware con versione minore di 2.4.1>";

        static string msg_device_selection_page = "costruttore device_selection_page";
        static string msg_draw_UI = "draw_UI";
        static string msg_crea_list_pannelli = "crea_lista_pannelli";
        static string msg_aggiorna_nome_pannello = "aggiorna_nome_pannello";
        static string msg_identify_hand = "set_identify";

        /// <summary>
        /// Static, so every instance shares it. The constructor sets it to DEVICE_SEL, and every
        /// log call on this page passes it.
        /// </summary>
        public static page_tag page_tag;

        /// <summary>
        /// True from construction until the first OnAppearing clears it.
        /// </summary>
        private bool first_load;
        /// <summary>
        /// Empty at construction, so the first draw shows no count. bg_loop_event_hand sets it to
        /// the used-node count, e.g. "3 device found", before each redraw.
        /// </summary>
        private string subtitle_label = "";

        /// <summary>
        /// Replaced by crea_listview on every draw_UI, so the instance from this initializer is
        /// dropped at the first draw.
        /// </summary>
        private ListView listview = new ListView();

        List<bool> isPanelEnlighted;
        /// <summary>
        /// Number of rows built by crea_lista_pannelli, that is, nodes with used set. This can be
        /// lower than node_list.get_node_num().
        /// </summary>
        int node_num;
        /// <summary>
        /// One collection for the page's lifetime. crea_lista_pannelli clears and refills it, and
        /// every rebuilt ListView binds to it as ItemsSource.
        /// </summary>
        ObservableCollection<ItemCell> panel_list;

        /// <summary>
        /// Screen height in device-independent units minus 120. draw_UI sets it and make_page uses
        /// it as the list frame height.
        /// </summary>
        double scrollViewHeight;

        long draw_UI_start_ms;
        long draw_UI_end_ms;

        /// <summary>
        /// Rename request written by on_name_changed. These fields are static, so all instances
        /// share them.
        /// </summary>
        static bool name_changed = false;
        static int change_index = 0;
        static string change_name;

        /// <summary>
        /// Time of the last ItemTapped, whether it was acted on or ignored. It drives the 200 ms
        /// debounce in crea_listview.
        /// </summary>
        long last_event_time;

        string msg_bg_event_hand = "bg_loop_event_hand";
        string msg_gestione_item_selezionato = "gestione_item_selezionato";
        public static int identify_count = 0;

        /// <summary>
        /// componente costruttore, per disegnare la pagina selezione dispositivo
        /// </summary>
        public device_selection_page()
        {
            // Set before the first log call so the start message carries this page's tag.
            page_tag = page_tag.DEVICE_SEL;
            message_tag_start(true, msg_device_selection_page, page_tag);
            InitializeComponent();
            this.isPanelEnlighted = new List<bool>();
            //rimuove il layout di default
            NavigationPage.SetHasNavigationBar(this, false);
            //costruisce la lista dei pannelli
            this.panel_list = new ObservableCollection<ItemCell>();
            subtitle_label = "";
            // The first draw runs with an empty panel_list and subtitle, so the list stays empty
            // until the bgloop raises device_list_updated. The All button's visibility is decided
            // from the node count at this moment.
            draw_UI();
            first_load = true;

            message_tag_end(true, msg_device_selection_page, page_tag);
        }

        protected override void OnAppearing()
        {
            // Every appearance adds a subscription and only OnDisappearing removes it. The two
            // must stay paired, or each bgloop event would run this handler once per extra
            // subscription. It comes before the page change, so the list event that the bgloop
            // raises on entering this page always reaches the handler.
            bg_loop_event_enable();
            global_data.update_page(common_code.page_select.DEVICE_SELECTION);

            debug_CRLF();
            ident_set_level(1);
            message_tag(true, "*------------------------------------*", page_tag);
            message_tag(true, "* Entrato in \"Device_selection\" page *", page_tag);
            message_tag(true, "*------------------------------------*", page_tag);

            event_tag_start(true, msg_OnAppearing, page_tag);

            if (first_load)
            {
                first_load = false;
            }

            base.OnAppearing();
            event_tag_end(true, msg_OnAppearing, page_tag);
        }

        /// <summary>
        /// UI work is posted with Device.BeginInvokeOnMainThread because Xamarin.Forms views must
        /// be changed on the main thread. The two flags are checked independently, so one event can
        /// both push nodevice_page and rebuild the list.
        /// </summary>
        private void bg_loop_event_hand(object s, bgloop_EventArgs e)
        {
            event_tag_start(true, msg_bg_event_hand, page_tag);
            if (e.BLE_connection_lost)
            {
                message_tag(true, "<event> BLE_connection_lost", page_tag);
                Device.BeginInvokeOnMainThread(async () =>
                {
                    message_tag(true, "<passo in pagina no_device_page>", page_tag);
                    debug_CRLF();
                    // Pushing leaves this page, so OnDisappearing removes the subscription.
                    await Navigation.PushAsync(new nodevice_page());
                });
            }
            if (e.device_list_updated)
            {
                message_tag(true, "<event> device_list_updated..", page_tag);
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Order matters: crea_lista_pannelli sets node_num, the subtitle reads
                    // node_num, and draw_UI then reads the subtitle and the node count for the All
                    // button.
                    crea_lista_pannelli();
                    subtitle_label = node_num.ToString() + " device found";
                    draw_UI();
                });
            }
            event_tag_end(true, msg_bg_event_hand, page_tag);
        }

        /// <summary>
        /// disattiva il gestore del gestore eventi
        /// </summary>
        private void bg_loop_event_disable()
        {
            message_tag(true, "<disattivo gestore eventi bgloop>", page_tag);
            App.app_bgloop.bgloop_event -= bg_loop_event_hand;
        }
        /// <summary>
        /// attiva il gestore del gestore eventi
        /// </summary>
        private void bg_loop_event_enable()
        {
            message_tag(true, "<attivo gestore eventi bgloop>", page_tag);
            App.app_bgloop.bgloop_event += bg_loop_event_hand;
        }

        protected override void OnDisappearing()
        {
            event_tag_start(true, msg_OnDisappearing, page_tag);
            // Stops bgloop events while another page is on top. OnAppearing subscribes again on
            // return.
            bg_loop_event_disable();

            base.OnDisappearing();
            event_tag_end(true, msg_OnDisappearing, page_tag);
        }

        protected override bool OnBackButtonPressed()
        {
            event_tag_start(true, msg_OnBackButtonPressed, page_tag);
            event_tag_end(true, msg_OnBackButtonPressed, page_tag);
            // Returning true marks the hardware back press as handled, so the platform does not
            // pop this page.
            return (true);
        }

        private void draw_UI()
        {
            metod_tag_start(true, msg_draw_UI, page_tag);
            draw_UI_start_ms = timebase_ms.ElapsedMilliseconds;


            DisplayInfo mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
            // Display sizes are in pixels, and dividing by Density gives device-independent units.
            // Example: 1080 x 2340 px at density 3 gives 360 x 780, so scrollViewHeight becomes
            // 660.
            double height_dip = mainDisplayInfo.Height / mainDisplayInfo.Density;
            double width_dip = mainDisplayInfo.Width / mainDisplayInfo.Density;
            this.scrollViewHeight = height_dip - 120;

            // Passed by ref so this.listview is replaced by the new ListView, which make_page then
            // places in the list frame.
            crea_listview(ref this.listview);

            Button all_button = new Button();
            // A fresh button is built on each draw, so each one gets its Clicked handler once and
            // handlers never stack.
            crea_bottone_ALL(ref all_button);
            posiziona_bottone_ALL(ref all_button, width_dip);

            Image signature_logo = new Image();
            
            Frame signature_box = new Frame();
            
            signature_box.TranslationX = Device.RuntimePlatform == Device.iOS ? 18 : 12;
            signature_box.TranslationY = Device.RuntimePlatform == Device.iOS ? 34 : 28;
            signature_box.Scale = 0.9;
            signature_box.WidthRequest = 18;
            signature_box.Margin = new Thickness(0, 0, 9, 0);
            signature_box.HeightRequest = 58;
            signature_box.Padding = new Thickness(20, 20, 20, 20);
            signature_box.CornerRadius = 29;
            signature_box.BackgroundColor = Color.FromHex("#333333");
            signature_box.BorderColor = Color.FromHex("#666666");
            signature_box.Content = signature_logo;


            Frame setting_container = new Frame();
            make_setting_button(ref setting_container);

            StackLayout right_title_position = new StackLayout();
            right_title_position.Orientation = StackOrientation.Horizontal;
            right_title_position.Children.Add(setting_container);
            // PositionProportional with x 1 and y 0 anchors the settings stack at the top-right
            // corner at its natural size.
            AbsoluteLayout.SetLayoutBounds(right_title_position, new Rectangle(1, 0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(right_title_position, AbsoluteLayoutFlags.PositionProportional);

            make_page(ref right_title_position, ref all_button);

            draw_UI_end_ms = timebase_ms.ElapsedMilliseconds;
            // Elapsed time of this draw. D4 pads it to four digits, e.g. 37 prints as 0037.
            int execution_ms = (int)(draw_UI_end_ms - draw_UI_start_ms);
            string msg = "draw_UI execution time : " + string.Format("{0:D4}", execution_ms);
            message_tag(true, msg, page_tag);

            metod_tag_end(true, msg_draw_UI, page_tag);
        }

        /// <summary>
        /// Builds the page as an AbsoluteLayout with three children, in this order: the content
        /// frame (header, spacer, list), the settings stack and the All button. Later children are
        /// drawn above earlier ones, so the settings frame and the All button float over the list.
        /// Assigning Content replaces the previous page tree on every redraw.
        /// </summary>
        private void make_page(ref StackLayout title, ref Button all_button)
        {
            Label stack_title = new Label();
            stack_title.Text = "Devices list";
            stack_title.TextColor = Color.White;
            stack_title.FontSize = 28;
            stack_title.FontAttributes = FontAttributes.Bold;

            Label stack_subtitle = new Label();
            stack_subtitle.Text = subtitle_label;
            stack_subtitle.TextColor = Color.FromHex("#99ffffff");
            stack_subtitle.FontSize = 15;
            stack_subtitle.TranslationY = -12;

            StackLayout stack = new StackLayout();
            stack.Margin = 0;
            stack.Padding = new Thickness(12, 12, 0, 0);
            stack.Children.Add(stack_title);
            stack.Children.Add(stack_subtitle);

            Frame frame1 = new Frame();
            frame1.Padding = new Thickness(12, (Device.RuntimePlatform == Device.iOS ? 24 : 24), 0, 0);
            frame1.Margin = 0;
            frame1.BackgroundColor = Color.Transparent;
            frame1.Content = stack;

            FlexLayout header = new FlexLayout();
            header.Padding = 0;
            header.VerticalOptions = LayoutOptions.Start;
            header.JustifyContent = FlexJustify.Start;
            header.Children.Add(frame1);

            Frame frame2 = new Frame();
            frame2.BackgroundColor = Color.Transparent;
            frame2.Padding = new Thickness(0, 12, 0, 0);
            Frame frame3 = new Frame();
            frame3.Padding = new Thickness(0, 0, 0, 0);
            // A fixed height, so the list scrolls inside this frame instead of growing the page.
            frame3.HeightRequest = scrollViewHeight;
            frame3.BackgroundColor = Color.Black;
            frame3.Content = listview;
            StackLayout stack2 = new StackLayout();
            stack2.VerticalOptions = LayoutOptions.Start;
            stack2.HorizontalOptions = LayoutOptions.Start;
            stack2.BackgroundColor = Color.Black;
            stack2.Padding = 0;
            stack2.Children.Add(header);
            stack2.Children.Add(frame2);
            stack2.Children.Add(frame3);

            Frame framecontent = new Frame();
            framecontent.Padding = 0;
            framecontent.HorizontalOptions = LayoutOptions.Start;
            framecontent.BackgroundColor = Color.Black;
            framecontent.Content = stack2;

            AbsoluteLayout layout = new AbsoluteLayout();
            layout.Padding = 0;
            layout.BackgroundColor = Color.Black;
            layout.Children.Add(framecontent);
            layout.Children.Add(title);
            layout.Children.Add(all_button);

            this.Content = layout;
        }

        private void posiziona_bottone_ALL(ref Button all_button, double maxSizeWidth)
        {
            // X 0.5 and Y 1 with PositionProportional centre the button horizontally on the bottom
            // edge. Width 280 and height 80 stay absolute.
            AbsoluteLayout.SetLayoutBounds(all_button, new Rectangle(0.5, 1, 280, 80));
            AbsoluteLayout.SetLayoutFlags(all_button, AbsoluteLayoutFlags.PositionProportional);

            Frame frame = new Frame();
            frame.WidthRequest = maxSizeWidth;
            frame.BackgroundColor = Color.Black;

            AbsoluteLayout.SetLayoutBounds(all_button, new Rectangle(0.5, 1, 280, 80));
            AbsoluteLayout.SetLayoutFlags(all_button, AbsoluteLayoutFlags.PositionProportional);

            AbsoluteLayout.SetLayoutBounds(frame, new Rectangle(0.5, 1, maxSizeWidth, 320));
            AbsoluteLayout.SetLayoutFlags(frame, AbsoluteLayoutFlags.PositionProportional);
        }

        private void crea_bottone_ALL(ref Button all_button)
        {
            all_button.ImageSource = ImageSource.FromResource("CyriLin.images.forward_black.png");
            all_button.ContentLayout = new Button.ButtonContentLayout(Button.ButtonContentLayout.ImagePosition.Left, 20);
            all_button.Text = "Select all devices";

            all_button.Padding = new Thickness(24, 18, 24, 18);
            all_button.Margin = new Thickness(0, 0, 0, 24);
            all_button.CornerRadius = 23;
            all_button.BackgroundColor = Color.White;
            all_button.TextColor = Color.Black;

            // With exactly one node the button is hidden and no Clicked handler is attached. With
            // zero nodes it is still shown, and the handler's own count check then only logs.
            if (node_list.get_node_num() == 1)
            {
                all_button.IsVisible = false;
                return;
            }
            else
            {
                all_button.IsVisible = true;
            }

            TapGestureRecognizer button_miscell = new TapGestureRecognizer();

            string msg_all_device_button = "all_device_button";
            // The count is read again at click time, because node_list can change after the button
            // is drawn.
            all_button.Clicked += (s,e) => {
                event_tag_start(true, msg_all_device_button, page_tag);
                int num = node_list.get_node_num();
                string loc_msg = "numero nodi : ";
                loc_msg += string.Format("{0:D2}", num);
                message_tag(true, loc_msg, page_tag);
                if (node_list.get_node_num() >= 2)
                {
                    // 255 goes through gestione_item_selezionato like a row index. A resulting
                    // node address of 255 takes the select-all path there.
                    gestione_item_selezionato(255);
                }
                else
                {
                    message_tag(true, "<funzione disponibile solo con due o piu pannelli>", page_tag);
                }
                event_tag_end(true, msg_all_device_button, page_tag);
            };
            all_button.GestureRecognizers.Add(button_miscell);
        }

        private void make_setting_button(ref Frame frm)
        {
            frm.Padding = 0;
            frm.Margin = new Thickness(0, 40, 18, 0);
            // The frame colour is red when customer_name starts with "Galmetro_", otherwise yellow
            // when dbg_on_file is set, otherwise transparent. Red takes precedence.
            frm.BackgroundColor = global_data.customer_name.StartsWith("Galmetro_") ? Color.Red : 
                                global_data.dbg_on_file ? Color.Yellow : Color.Transparent;

            frm.Content = new MyButtonSettings();
            TapGestureRecognizer button_miscell = new TapGestureRecognizer();
            frm.GestureRecognizers.Add(button_miscell);
            string msg_button_miscell_page = "button_miscell_tapped";

            button_miscell.Tapped += async (s, e) =>
            {
                event_tag_start(true, msg_button_miscell_page, page_tag);
                // Unsubscribing before the push keeps a bgloop event from redrawing this page
                // during navigation. OnAppearing subscribes again on return.
                bg_loop_event_disable();
                await Navigation.PushAsync(new miscell_page());
                event_tag_end(true, msg_button_miscell_page, page_tag);
            };

        }


        /// <summary>
        /// Rebuilds panel_list from node_list. Entries that get_nodedata_listpos cannot read, or
        /// whose used flag is false, get no row. From the first skipped entry on, row positions and
        /// node-list positions differ, and ItemCell.ID keeps the node-list position. Example: with
        /// nodes 0, 1 and 2, and node 1 unused, rows 0 and 1 carry IDs 0 and 2, and node_num ends
        /// at 2.
        /// </summary>
        private void crea_lista_pannelli()
        {
            node_item device_data = new node_item();

            metod_tag_start(true, msg_crea_list_pannelli, page_tag);
            message_tag(true, "totale nodi trovati : " + string.Format("{0:D3}", node_list.get_node_num()), page_tag);
            // Clearing the shared collection also empties any ListView bound to it until rows are
            // added back.
            this.panel_list.Clear();
            this.node_num = 0;
            for (ushort i = 0; i < node_list.get_node_num(); i++)
            {
                if(get_nodedata_listpos(i, ref device_data) == true)
                {
                    // The log number is 1-based: position 0 prints as 001.
                    string msg = $"{(i + 1):D3} ";
                    msg = msg + "User_name:" + device_data.user_name.PadRight(18);
                    msg = msg + "BLE_name:" + device_data.BLE_name;
                    message_tag(true, msg, page_tag);
                    if (device_data.used == true)
                    {
                        ImageSource icon_enlight = ImageSource.FromResource("CyriLin.images.light_off.png");

                        // The row's light icon calls this with an ID, and identify_hand finds the
                        // row by that ID.
                        Action<int> custom_operation = selectedID =>
                        {
                            identify_hand(selectedID);
                        };

                        ItemCell itemCell = new ItemCell();
                        itemCell.name = device_data.user_name;
                        // A new row starts with identify off: start_stop is false and opacity is
                        // the dim 0.6 that identify_hand treats as off.
                        itemCell.start_stop = false;
                        itemCell.model = device_data.model;
                        itemCell.address = device_data.address;
                        itemCell.enlight_opacity = 0.6;
                        itemCell.enlight_source = icon_enlight;
                        // ID is the node-list position i, not the row position in panel_list;
                        // identify_hand finds the row by it.
                        itemCell.ID = i;
                        itemCell.enlight_action = custom_operation;
                        itemCell.FW_major_24X = device_data.FW_major_24X;
                        // The badge shows the node's command mode: the DMX icon when
                        // is_command_DMX accepts it, the Bluetooth icon otherwise.
                        if (is_command_DMX(device_data.command_mode))
                        {
                            itemCell.command_mode = ImageSource.FromResource("CyriLin.images.DMX_icon.png");
                        }
                        else
                        {
                            itemCell.command_mode = ImageSource.FromResource("CyriLin.images.BT_icon.png");
                        }

                        this.panel_list.Add(itemCell);

                        this.node_num++;
                    }
                }
            }
            metod_tag_end(true, msg_crea_list_pannelli, page_tag);
        }

        private void aggiorna_nome_pannello()
        {
        }

        /// <summary>
        /// Stores a rename request in the static fields and raises name_changed. Being static, it
        /// can be called without a page instance.
        /// </summary>
        public static void on_name_changed(string name, int index)
        {
            change_name = name;
            change_index = index;
            name_changed = true;
        }

        private void crea_listview(ref ListView loc_listview)
        {
            // A new list on every draw_UI, as for the All button, so tap handlers never accumulate.
            loc_listview = new ListView();
            loc_listview.VerticalOptions = LayoutOptions.FillAndExpand;
            loc_listview.HorizontalOptions = LayoutOptions.FillAndExpand;

            loc_listview.SeparatorVisibility = SeparatorVisibility.None;
            loc_listview.RowHeight = 64;
            loc_listview.BackgroundColor = Color.Transparent;
            loc_listview.SelectionMode = ListViewSelectionMode.Single;
            loc_listview.SeparatorColor = Color.Transparent;
            loc_listview.GroupHeaderTemplate = null;
            // A blank 120-unit footer leaves space below the last row. The All button at the
            // bottom covers about 104 units of the page (80 high plus a 24 margin).
            loc_listview.Footer = new Frame() {BackgroundColor = Color.Transparent, HeightRequest = 120};
            loc_listview.BackgroundColor = Color.Transparent;
            // Each row is a panelcell bound to one ItemCell from panel_list.
            loc_listview.ItemTemplate = new DataTemplate(typeof(panelcell));

            string msg_item_tapped = "device_selection_item_tapped";
            loc_listview.ItemTapped += (a, e) =>
            {
                event_tag_start(true, msg_item_tapped, page_tag);
                long current_event_time = timebase_ms.ElapsedMilliseconds;
                // Debounce: a tap less than 200 ms after the previous tap is ignored.
                // last_event_time is updated even for ignored taps, so with taps at 1000, 1150 and
                // 1300 ms only the first acts, while a further tap at 1550 ms acts again.
                if( (current_event_time - last_event_time) > 200)
                {
                    // e.ItemIndex is the row position in panel_list. That position, not the row's
                    // ID, is what gestione_item_selezionato receives.
                    int select_index = e.ItemIndex;
                    ItemCell dato_sel = e.Item as ItemCell;
                    visualizza_selezione(select_index, dato_sel);
                    gestione_item_selezionato(select_index);
                }
                last_event_time = current_event_time;
                event_tag_end(true, msg_item_tapped, page_tag);

            };
            loc_listview.ItemsSource = this.panel_list;
        }

        /// <summary>
        /// gestisce l'azione del primo tocco su un item
        /// </summary>
        /// <param name="selected_index">indice item toccato</param>
        async void gestione_item_selezionato(int selected_index)
        {
            metod_tag_start(true, msg_gestione_item_selezionato, page_tag);

            node_item selected_device;
            int node_addr;

            // index_to_node_address turns the index into a node address. An address of 0 counts as
            // invalid and ends with an error log.
            node_addr = index_to_node_address(selected_index);
            if(node_addr != 0)
            {
                selected_device = new node_item();
                get_node_data_addr((byte)node_addr, ref selected_device);

                // Only nodes flagged FW_major_24X open the menu. For the others a message is
                // logged that firmware older than 2.4.1 is not handled.
                if (selected_device.FW_major_24X == true)
                {
                    if (selected_device != null)
                    {
                        if (node_addr == 255)
                        {
                            // Address 255 selects every node, and any other address selects only
                            // that node. Both calls pass false as the second argument.
                            user_interface_API.select_tutti(false);
                        }
                        else
                        {
                            user_interface_API.select_singolo((byte)node_addr, false);
                        }
                        //disattiva gestore eventi pagina
                        bg_loop_event_disable();
                        // top_menu_page receives the address, 255 meaning all nodes. Because the
                        // method is async void, callers do not wait for this push.
                        await Navigation.PushAsync(new top_menu_page(node_addr));
                    }
                    else
                    {
                        appl_error("invalid node data", page_tag);
                    }
                }
                else
                {
                    message_tag(true, "<non con versione minore di 2.4.1>", page_tag);
                }

            }
            else
            {
                appl_error("invalid node address", page_tag);
            }

            metod_tag_end(true, msg_gestione_item_selezionato, page_tag);
        }

        private void visualizza_selezione(int selection, ItemCell dato_selezionato)
        {
            string seltext;

            seltext = "selezionato pannello index:";
            // The index is padded to two digits and the address to three, e.g. index 3 and address
            // 7 log as 03 and 007.
            seltext += $"{selection:D2}";
            seltext += " nome:";
            seltext += dato_selezionato.name;
            seltext += " indirizzo:";
            seltext += $"{dato_selezionato.address:D3}";

            message_tag(true, seltext, page_tag);
        }

        private void crea_bottoni()
        {
            var button = new Button();
            button.ImageSource = ImageSource.FromResource("CyriLin.images.forward_black.png");
            button.ContentLayout = new Button.ButtonContentLayout(Button.ButtonContentLayout.ImagePosition.Left, 20);
            button.Text = "Select all devices";
            button.Padding = new Thickness(24, 18, 24, 18);
            button.Margin = new Thickness(0, 0, 0, 24);
            button.CornerRadius = 23;
            button.BackgroundColor = Color.White;
            button.TextColor = Color.Black;
        }

        /// <summary>
        /// Toggles identify mode for one row. It flips the icon opacity between 1 (on) and 0.6
        /// (off), flips start_stop, and sends the new state to the node's address.
        /// </summary>
        void identify_hand(int i)
        {
            // i is the node-list position kept in the row's ID.
            ItemCell tmp_item = panel_list.First(item => item.ID == i);
            int row = panel_list.IndexOf(tmp_item);

            // Any opacity other than exactly 1, including the starting 0.6, counts as off and
            // switches on.
            if (tmp_item.enlight_opacity == 1)
            {
                tmp_item.enlight_opacity = 0.6;
            }
            else
            {
                tmp_item.enlight_opacity = 1;
            }

            tmp_item.start_stop = !tmp_item.start_stop;
            // Writing the same item back through the indexer makes ObservableCollection raise a
            // Replace change, so the bound ListView redraws that row.
            panel_list[row] = tmp_item;

            // set_identify is sent only while node_list holds at least one node.
            if (node_list.get_node_num() > 0)
            {
                user_interface_API.set_identify(tmp_item.start_stop, tmp_item.address);
            }
        }
    }
}
