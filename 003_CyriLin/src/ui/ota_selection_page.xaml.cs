/*
 * Shows a page that lists the nodes held by node_list with their radio firmware version, and lets
 * the user start a firmware upload for one node or for all of them. The constructor fills the
 * static itemList from node_list, then draw_UI builds the layout and binds a ListView to that
 * list. Tapping a row, or the bottom button, compares versions against global_data.OTA_FW_vers and
 * then either pushes OTA_upload_page or shows a warning. The enlight callback stored in each row
 * calls set_enlight, which asks the background loop to identify the node and lights the row for
 * three seconds through the static set_enlight_opacity.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using CyriLin.common_code;
using CyriLin.debug;
using CyriLin.my_code;

namespace CyriLin.ui
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OTA_selection_page : ContentPage
    {
        /// <summary>
        /// Debug label passed to both message_tag_start and message_tag_end, so the constructor's
        /// log entries come out paired.
        /// </summary>
        private static string msg_OTA_selection_page = "costruttore OTA_selection_page";

        List<bool> isPanelEnlighted;
        private string subtitle_label = "";
        /// <summary>
        /// Static so the static set_enlight_opacity can tag its log line with it; each constructor
        /// sets it again.
        /// </summary>
        static my_debug.page_tag loc_page_tag;

        Frame activityIndicator;

        /// <summary>
        /// Static and replaced by each constructor, so set_enlight_opacity works on the list of the
        /// most recently built page. It holds one entry per node whose used flag is set.
        /// </summary>
        public static ObservableCollection<OTA_panelcell.OTA_ItemCell> itemList;
        /// <summary>
        /// One flag per list row index, marking rows already tapped. It has 128 entries, so a
        /// tapped row index must stay below 128. Both the constructor and OnAppearing clear it.
        /// </summary>
        bool[] selected_flg;

        ListView listview = new ListView();

        private string msg_gestione_item_selezionato = "OTA_item_selezionato";

        public OTA_selection_page()
        {
            // Set first because every debug call below, including those in draw_UI and in the list
            // builder, tags its output with it.
            loc_page_tag = my_debug.page_tag.OTA_SELECTION;

            my_debug.message_tag_start(my_debug.DEBUG_OTA_SELECTION_PAGE, msg_OTA_selection_page, loc_page_tag);

            InitializeComponent();

            // The null check lets the constructor go on when no indicator has been assigned.
            if (activityIndicator != null)
                activityIndicator.IsVisible = false;

            isPanelEnlighted = new List<bool>();
            /* oscuro la barra di navigazione */
            NavigationPage.SetHasNavigationBar(this, false);

            // The collection must exist before crea_lista_pannelli_reale adds to it and before
            // draw_UI binds the ListView's ItemsSource to it.
            itemList = new ObservableCollection<OTA_panelcell.OTA_ItemCell>();
            crea_lista_pannelli_reale();
            // Cleared before draw_UI because the subtitle Label copies this text once, when it is
            // built; changing the field later does not update the label.
            subtitle_label = "";

            selected_flg = new bool[128];

            draw_UI();


            my_debug.message_tag_end(my_debug.DEBUG_OTA_SELECTION_PAGE, msg_OTA_selection_page, loc_page_tag);
        }

        protected override void OnAppearing()
        {
            my_debug.debug_CRLF();
            my_debug.ident_set_level(1);

            my_debug.message_tag(my_debug.DEBUG_OTA_SELECTION_PAGE, "*---------------------------------*", loc_page_tag);
            my_debug.message_tag(my_debug.DEBUG_OTA_SELECTION_PAGE, "* Entrato in \"OTA selection\" page *", loc_page_tag);
            my_debug.message_tag(my_debug.DEBUG_OTA_SELECTION_PAGE, "*---------------------------------*", loc_page_tag);

            my_debug.event_tag_start(my_debug.DEBUG_OTA_SELECTION_PAGE, my_debug.msg_OnAppearing, loc_page_tag);

            // Records this page as the current one in global_data before the base handler runs.
            global_data.update_page(page_select.OTA_SELECTION);
            // Back on this page, every row takes a new tap.
            selected_flg = new bool[128];

            base.OnAppearing();

            my_debug.event_tag_end(my_debug.DEBUG_OTA_SELECTION_PAGE, my_debug.msg_OnAppearing, loc_page_tag);
        }

        protected override void OnDisappearing()
        {
            my_debug.event_tag_start(my_debug.DEBUG_OTA_SELECTION_PAGE, my_debug.msg_OnDisappearing, loc_page_tag);

            base.OnDisappearing();

            my_debug.event_tag_end(my_debug.DEBUG_OTA_SELECTION_PAGE, my_debug.msg_OnDisappearing, loc_page_tag);
        }

        protected override bool OnBackButtonPressed()
        {
            my_debug.event_tag_start(my_debug.DEBUG_OTA_SELECTION_PAGE, my_debug.msg_OnBackButtonPressed, loc_page_tag);
            my_debug.event_tag_end(my_debug.DEBUG_OTA_SELECTION_PAGE, my_debug.msg_OnBackButtonPressed, loc_page_tag);
            // Returning true marks the hardware back button as handled, so it does not leave this
            // page; the back icon built in draw_UI is the way out.
            return true;
        }

        private static string msg_crea_layout_originale = "crea_layout_originale";
        void draw_UI()
        {
            my_debug.metod_tag_start(my_debug.DEBUG_OTA_SELECTION_PAGE, msg_crea_layout_originale, loc_page_tag);

            var displayInfo = DeviceDisplay.MainDisplayInfo;
            // Converts pixels to device-independent units. For example, a 2400 px tall screen at
            // density 3 gives 800, so the list frame below gets a height of 680.
            double Height = displayInfo.Height / displayInfo.Density;
            double Width = displayInfo.Width / displayInfo.Density;
            double HeightListView = Height - 120;

            var mainStackLayout = new StackLayout { Spacing = 0 };
            mainStackLayout.BackgroundColor = Color.Black;
            var scrollable = new ScrollView { Content = mainStackLayout };
            scrollable.BackgroundColor = Color.Transparent;


            // This local ListView, not the listview field, is the one that crea_listview
            // configures and that is placed on the page.
            var listView = new ListView();
            crea_listview(ref listView);
         
            mainStackLayout.Children.Add(listView);
            my_debug.message_tag(my_debug.DEBUG_OTA_SELECTION_PAGE, "listview creata ...", loc_page_tag);

            Button all_button = new Button();
            crea_bottone_ALL(ref all_button);
            // PositionProportional makes 0.5 and 1 fractions of the free space, so the 280 by 80
            // button sits centred on the bottom edge; its width and height stay absolute.
            AbsoluteLayout.SetLayoutBounds(all_button, new Rectangle(0.5, 1, 280, 80));
            AbsoluteLayout.SetLayoutFlags(all_button, AbsoluteLayoutFlags.PositionProportional);

            Frame overlay_frame = new Frame();
            overlay_frame.WidthRequest = Width;
            overlay_frame.BackgroundColor = Color.Black;
            AbsoluteLayout.SetLayoutBounds(overlay_frame, new Rectangle(0.5, 1, Width, 320));
            AbsoluteLayout.SetLayoutFlags(overlay_frame, AbsoluteLayoutFlags.PositionProportional);

            my_debug.message_tag(my_debug.DEBUG_OTA_SELECTION_PAGE, "After devices button create", loc_page_tag);

            var icon = new Image();
            Frame button_back = new Frame
            {
                TranslationX = Device.RuntimePlatform == "iOS" ? 18 : 12,
                TranslationY = Device.RuntimePlatform == "iOS" ? 34 : 28,
                Scale = 0.9,
                WidthRequest = 18,
                Margin = new Thickness(0, 0, 9, 0),
                HeightRequest = 58,
                Padding = 20,
                CornerRadius = 29,
                BackgroundColor = Color.FromHex("#333333"),
                BorderColor = Color.FromHex("#666666"),
                Content = icon,
            };
            my_debug.message_tag(my_debug.DEBUG_OTA_SELECTION_PAGE, "After icon create", loc_page_tag);

            icon.Source = ImageSource.FromResource("CyriLin.images.arrow-back.png");
            string msg_close_icon = "close icon tapped";
            TapGestureRecognizer handleTaps = new TapGestureRecognizer();
            // Leaving through the icon puts the app back into normal operation and pushes the
            // autoconnection page onto the stack instead of popping this one.
            handleTaps.Tapped += (s, e) => {
                my_debug.event_tag_start(my_debug.DEBUG_OTA_SELECTION_PAGE, msg_close_icon, loc_page_tag);
                global_data.APP_mode = global_app_mode.NORMAL_OPERATION;
                Navigation.PushAsync(new BLE_device.autoconnection_page());
                my_debug.event_tag_end(my_debug.DEBUG_OTA_SELECTION_PAGE, msg_close_icon, loc_page_tag);
            };

            button_back.GestureRecognizers.Add(handleTaps);
          
            my_debug.message_tag(my_debug.DEBUG_OTA_SELECTION_PAGE, "before content create", loc_page_tag);
            var info_content = new Frame
            {
                Padding = 0,
                Margin = new Thickness(0, 40, 18, 0),
                BackgroundColor = Color.Transparent,
                Content = new MyButtonSettings()
            };

            TapGestureRecognizer terms_page_button_taps = new TapGestureRecognizer();
            info_content.GestureRecognizers.Add(terms_page_button_taps);

            string msg_button_terms_page = "button terms_page";
            terms_page_button_taps.Tapped += (s, e) => {
                my_debug.event_tag_start(my_debug.DEBUG_OTA_SELECTION_PAGE, msg_button_terms_page, loc_page_tag);
                Navigation.PushAsync(new terms_page());
                my_debug.event_tag_end(my_debug.DEBUG_OTA_SELECTION_PAGE, msg_button_terms_page, loc_page_tag);

            };

            // The proportional position (1, 0) puts the settings frame in the top-right corner at
            // its natural size.
            AbsoluteLayout.SetLayoutBounds(info_content, new Rectangle(1, 0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(info_content, AbsoluteLayoutFlags.PositionProportional);

            // The root AbsoluteLayout holds three children: the header-and-list frame at the
            // default position, the settings frame at the top right, and the update-all button at
            // the bottom. Later children are drawn over earlier ones.
            var page_root_aslt = new AbsoluteLayout //  page_root
            {
                Padding = 0,
                BackgroundColor = Color.Black,

                Children = {
                    new Frame{ Padding = 0,
                        HorizontalOptions = LayoutOptions.Start,
                        BackgroundColor = Color.Black, Content = new StackLayout { VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Start,BackgroundColor = Color.Black, Padding = 0, Children =
                        { new FlexLayout { Padding = 0, VerticalOptions = LayoutOptions.Start, JustifyContent = FlexJustify.Start, Children =
                        {
                            button_back,
                            new Frame { Padding = new Thickness(12, Device.RuntimePlatform == "iOS" ? 24 : 24, 0, 0), Margin = 0, BackgroundColor = Color.Transparent, Content = new StackLayout { Margin = 0, Padding = new Thickness(12, 12, 0, 0) , Children =
                                    {
                                        new Label {Text = "OTA list",
                                            TextColor = Color.White,FontSize = 28, FontAttributes = FontAttributes.Bold},
                                        new Label {Text = subtitle_label, TextColor = Color.FromHex("#99ffffff"),FontSize = 15 , TranslationY = -12}

                                    }}}}},
                    new Frame { BackgroundColor = Color.Transparent , Padding= new Thickness(0,12,0,0)},
                    new Frame {Padding = 0, HeightRequest = HeightListView,
                        BackgroundColor = Color.Black ,
                        Content= listView}
                }}},
                    info_content,
                    all_button
                }
            };

            Content = page_root_aslt;
            my_debug.message_tag_end(my_debug.DEBUG_OTA_SELECTION_PAGE, msg_crea_layout_originale, loc_page_tag);
        }

        void crea_bottone_ALL(ref Button all_button)
        {
            all_button.ImageSource = ImageSource.FromResource("CyriLin.images.forward_black.png");
            all_button.ContentLayout = new Button.ButtonContentLayout(Button.ButtonContentLayout.ImagePosition.Left, 20);
            all_button.Text = "Update all devices";
            all_button.Padding = new Thickness(24, 18, 24, 18);
            all_button.Margin = new Thickness(0, 0, 0, 24);
            all_button.CornerRadius = 23;
            all_button.BackgroundColor = Color.White;
            all_button.TextColor = Color.Black;

            // Hidden when exactly one node exists. It is shown for any other count, zero included,
            // and the click handler below checks for at least two.
            if (node_list.get_node_num() == 1)
            {
                all_button.IsVisible = false; // elminated the "update all elements" whether only one device is available
            }
            else
            {
                all_button.IsVisible = true;
                TapGestureRecognizer handleTaps = new TapGestureRecognizer();

                string msg_all_device_button = "all_device_button";
                all_button.Clicked += (s, e) => {
                    my_debug.event_tag_start(true, msg_all_device_button, loc_page_tag);
                    // The count is read again at click time, so with fewer than two nodes at that
                    // moment the click does nothing.
                    if (node_list.get_node_num() >= 2)
                    {
                        // Unlike the row tap, this check ignores beta_version_mode. The upload
                        // page opens unless every node already runs global_data.OTA_FW_vers.
                        if (!vedi_se_target_aggiornati())
                        {
                            OTA_gestione_item_selezionato(255);
                        }
                        else
                        {
                            pannello_gia_aggiornato();
                        }
                    }
                    my_debug.event_tag_end(true, msg_all_device_button, loc_page_tag);
                };
                all_button.GestureRecognizers.Add(handleTaps);
            }
        }

        /// <summary>
        /// Returns true only when every position in node_list reports radio firmware equal to
        /// global_data.OTA_FW_vers. Example: three nodes with two current give cont_pan 3 and
        /// cont_pan_new 2, so the result is false. A node whose data cannot be read counts as not
        /// current. With no nodes both counters stay 0 and the result is true.
        /// </summary>
        private bool vedi_se_target_aggiornati()
        {
            var i = 0;
            var cont_pan = 0;
            var cont_pan_new = 0;
            node_list.node_item il_nodo = new node_list.node_item();
            for (i = 0; i < node_list.get_node_num(); i++)
            {
                // Counts every position, including nodes whose used flag is false, which the list
                // itself leaves out.
                cont_pan++;
                if (node_list.get_nodedata_listpos(i, ref il_nodo) && il_nodo != null && node_list.FW_vers_to_str(il_nodo.FW_radio) == global_data.OTA_FW_vers)
                {
                    cont_pan_new ++;
                }
            }

            // non e' possibilr aggiornare il firmware a dispositivi che hanno gia' l'ultima versione
            if (cont_pan == cont_pan_new)
                return true;
            else
                return false;
        }
        private static string msg_crea_list_pannelli_reale = "crea_lista_pannelli_reale";

        /// <summary>
        /// Adds one row per node whose used flag is set, in node-list order. A row's ID is the
        /// node's position, so it can differ from the row index: with nodes 0 and 2 used and node 1
        /// unused, the rows are 0 and 1, with IDs 0 and 2.
        /// </summary>
        void crea_lista_pannelli_reale()
        {
            my_debug.metod_tag_start(my_debug.DEBUG_COMMON, msg_crea_list_pannelli_reale, loc_page_tag);
            var n_nodi = node_list.get_node_num();

            my_debug.message_tag(my_debug.DEBUG_OTA_SELECTION_PAGE, "totale nodi trovati : " + String.Format("{0:D3}", n_nodi), loc_page_tag);

            for (ushort i = 0; i < node_list.get_node_num(); i++)
            {
                node_list.node_item il_nodo = new node_list.node_item();
                if (node_list.get_nodedata_listpos(i, ref il_nodo))
                {
                    // The log line numbers nodes from 1 with three digits, so position 4 prints
                    // 005, and pads the user name to 18 characters to keep the columns aligned.
                    string type = String.Format("{0:D3} ", i + 1);
                    type += "User_name:" + il_nodo.user_name.PadRight(18);
                    type += "BLE_name:" + il_nodo.BLE_name;
                    my_debug.message_tag(my_debug.DEBUG_OTA_SELECTION_PAGE, type, loc_page_tag);

                    if (true == il_nodo.used)
                    {
                        var _temp_enlightSource = ImageSource.FromResource("CyriLin.images.light_off.png");


                        // Each row gets a callback that passes whatever ID it is called with on to
                        // set_enlight.
                        Action<int> callback = selectedID =>
                                                 {
                                                     set_enlight(selectedID);
                                                 };
                        itemList.Add(new OTA_panelcell.OTA_ItemCell()
                        {
                            Name = il_nodo.user_name,
                            Version = node_list.FW_vers_to_str(il_nodo.FW_radio),

                            Identify = false,
                            EnlightOpacity = 0.6,
                            EnlightSource = _temp_enlightSource,
                            ID = i,
                            enlight = callback
                        });
                    }
                }

            }
            my_debug.metod_tag_end(my_debug.DEBUG_OTA_SELECTION_PAGE, msg_crea_list_pannelli_reale, loc_page_tag);
        }

        void crea_listview(ref ListView loc_listview)
        {
            loc_listview.VerticalOptions = LayoutOptions.FillAndExpand;
            loc_listview.HorizontalOptions = LayoutOptions.FillAndExpand;
            loc_listview.SeparatorVisibility = SeparatorVisibility.None;
            loc_listview.RowHeight = 64;
            loc_listview.BackgroundColor = Color.Transparent;
            loc_listview.SelectionMode = ListViewSelectionMode.Single;
            loc_listview.SeparatorColor = Color.Transparent;
            loc_listview.GroupHeaderTemplate = null;
            // The empty 120-unit footer lets the last rows scroll up past the update-all button
            // that sits over the bottom of the page.
            loc_listview.Footer = new Frame { BackgroundColor = Color.Transparent, HeightRequest = 120 };
            loc_listview.BackgroundColor = Color.Transparent;
            // Each row is drawn by an OTA_panelcell bound to one OTA_ItemCell.
            loc_listview.ItemTemplate = new DataTemplate(typeof(OTA_panelcell));

            string msg_item_tapped = "item_tapped";
            loc_listview.ItemTapped += ((a, e) =>
            {
                my_debug.event_tag_start(my_debug.DEBUG_OTA_SELECTION_PAGE, msg_item_tapped, loc_page_tag);
                // e.ItemIndex is the row's position in itemList, not the item's ID. This row index
                // is what gets passed on to OTA_upload_page.
                int i = e.ItemIndex;
                // Each row is handled only on its first tap until this page appears again, when
                // selected_flg is cleared. Later taps on the same row only log.
                if (selected_flg[i] == false)
                {
                    selected_flg[i] = true;
                    var item = e.Item as OTA_panelcell.OTA_ItemCell;
                    visualizza_selezione(i, item);
                    // A true result means the row already runs the target firmware and beta mode
                    // is off; in every other case the upload page opens.
                    if (!verifica_versione_pannello(item.Version))
                    {
                        OTA_gestione_item_selezionato(i);
                    }
                    else
                        pannello_gia_aggiornato();
                }
                else
                    my_debug.message_tag(my_debug.DEBUG_OTA_SELECTION_PAGE, "<doppia selezione>", loc_page_tag);

                my_debug.event_tag_end(my_debug.DEBUG_OTA_SELECTION_PAGE, msg_item_tapped, loc_page_tag);
            });

            loc_listview.ItemsSource = itemList;
        }

        /// <summary>
        /// Being async void, callers start the alert without waiting for it; control returns to
        /// them at the await.
        /// </summary>
        async void pannello_gia_aggiornato()
        {
            await DisplayAlert("Warning", "The version is already updated", "OK");
        }

        /// <summary>
        /// Returns true, meaning no update is needed, only when the version equals
        /// global_data.OTA_FW_vers and beta_version_mode is off. Example: a matching version with
        /// beta mode on gives false, so the same firmware can be uploaded again.
        /// </summary>
        bool verifica_versione_pannello(string version)
        {
            string ver = global_data.OTA_FW_vers;
            if (version == ver && !global_data.beta_version_mode)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Receives either a row index from the list or 255 from the update-all button, and hands
        /// it unchanged to OTA_upload_page. PushAsync is not awaited, so the end log mark can
        /// appear before the navigation finishes.
        /// </summary>
        private void OTA_gestione_item_selezionato(int selected_index)
        {
            my_debug.metod_tag_start(my_debug.DEBUG_OTA_SELECTION_PAGE, msg_gestione_item_selezionato, loc_page_tag);

            Navigation.PushAsync(new OTA_upload_page(selected_index));

            my_debug.metod_tag_end(my_debug.DEBUG_OTA_SELECTION_PAGE, msg_gestione_item_selezionato, loc_page_tag);
        }
        /// <summary>
        /// Only logs the selection. For example, index 2 gives "selezione index:002 nome:" followed
        /// by the item's name.
        /// </summary>
        void visualizza_selezione(int selection, OTA_panelcell.OTA_ItemCell dato_selezionato)
        {
            String s;
            s = "selezione index:";
            s += String.Format("{0:D3}", selection);
            s += " nome:";
            s += dato_selezionato.Name;
            my_debug.message_tag(my_debug.DEBUG_OTA_SELECTION_PAGE, s, loc_page_tag);
        }

        void crea_bottoni()
        {
            Button psel_button = new Button();
            psel_button.ImageSource = ImageSource.FromResource("CyriLin.images.forward_black.png");
            psel_button.ContentLayout = new Button.ButtonContentLayout(Button.ButtonContentLayout.ImagePosition.Left, 20);
            psel_button.Text = "Select all devices";
            psel_button.Padding = new Thickness(24, 18, 24, 18);
            psel_button.Margin = new Thickness(0, 0, 0, 24);
            psel_button.CornerRadius = 23;
            psel_button.BackgroundColor = Color.White;
            psel_button.TextColor = Color.Black;

        }

        private static string msg_setenlight = "set_enlight";
        /// <summary>
        /// Static scratch reference that set_enlight_opacity reuses to hold the row it last
        /// updated.
        /// </summary>
        private static OTA_panelcell.OTA_ItemCell temp = new OTA_panelcell.OTA_ItemCell();
        /// <summary>
        /// i is a row ID, which is a node-list position, as supplied by the row's callback.
        /// </summary>
        void set_enlight(int i)
        {
            my_debug.metod_tag_start(true, msg_setenlight, loc_page_tag);

            // Full opacity lasts the 3 s that the background loop keeps identify on.
            set_enlight_opacity(i, true);
            // Sends the identify command for the same ID to the background loop.
            App.app_bgloop.set_command_identify(i);

            // Returning false from the timer callback makes it run once: after 3 s the row drops
            // back to the resting 0.6 opacity. Taps within those 3 s start further timers, and
            // each one restores 0.6 when it ends.
            Device.StartTimer(TimeSpan.FromSeconds(3), () =>
            {
                set_enlight_opacity(i, false);
                return false;
            });
            my_debug.metod_tag_end(true, msg_setenlight, loc_page_tag);
        }

        /// <summary>
        /// Static, so it can be called without a page instance; it acts on the static itemList.
        /// First throws InvalidOperationException when no item has the given ID.
        /// </summary>
        public static void set_enlight_opacity(int selection, bool mode)
        {
            my_debug.message_tag(true, "<set_enlight_opacity>", loc_page_tag);
            // selection is the item's ID, which is the node's position in the node list; the row
            // is the item with that ID. Assigning the item back through the indexer raises a
            // Replace notification on the ObservableCollection, so the bound cell redraws.
            temp = itemList.First(item => item.ID == selection);
            // An opacity of 1 lights the row fully; 0.6 matches the opacity every row starts with.
            temp.EnlightOpacity = mode == true ? 1 : 0.6;
            itemList[itemList.IndexOf(temp)] = temp;
        }

       
    }
}
