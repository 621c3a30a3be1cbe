/*
 * Drives a full-screen progress view while the app's background loop finds and connects to a
 * Bluetooth LE panel, then moves on to whichever page matches the outcome. The constructor builds
 * a spinner and three white text lines in code, placing them inside a frame declared in XAML. The
 * first OnAppearing clears the connection flags in global_data, subscribes discovery_update to the
 * loop's discovery event and starts discovery. Each event's state is turned into status text.
 * Terminal states unsubscribe the handler and push the next page, some only after an alert. Label
 * changes and navigation are posted to the main thread, and the screen is kept awake while the
 * page is visible.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CyriLin.common_code;
using CyriLin.my_code;
using CyriLin.debug;
using CyriLin.ui;
using Xamarin.Essentials;
using Xamarin;
using static CyriLin.common_code.application_bgloop;

namespace CyriLin.BLE_device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class autoconnection_page : ContentPage
    {
        // definizione oggetto per invio mesaggi a finestra di dibattito
        private static my_debug.page_tag page_tag; // da "tag_tools" per identificazione messaggi

        /// <summary>
        /// The three status lines are created in draw_UI rather than in XAML and are written only
        /// by connection_state_update. lbl_state shows the "Status : " line, and the two auxiliary
        /// labels show the details that belong to that state.
        /// </summary>
        private Label lbl_state = null;
        private Label lbl_aux1;
        private Label lbl_aux2;
        /// <summary>
        /// These strings serve only as names in the my_debug start and end trace calls.
        /// </summary>
        public string msg_autoconnection_page = "autoconnection_page";                                // messaggio metodi
        private string msg_hand_old_panel_detect = "hand_old_panel_detect";                             // messaggio metodo
        private string msg_draw_page = "draw_UI";                                 // messaggio metodo
        private string msg_update_UI = "update_UI";                               // messaggio metodo

        /// <summary>
        /// The spinner is rebuilt by updateUI and started there; nothing on this page stops it.
        /// </summary>
        private ActivityIndicator activityIndicator;
        /// <summary>
        /// Holds the node count from the most recent discovery event and feeds the "Node find"
        /// line.
        /// </summary>
        private int total_node_find = 0;
        /// <summary>
        /// A later OnAppearing, for example when a pushed page is popped back to this one, skips
        /// the setup block. Without this guard the handler would be attached twice and discovery
        /// restarted.
        /// </summary>
        private bool first_load;  // indica primo ingresso nella pagina


        /****************************************************************************
        *  Costruttore                                                              *
        *        : chiamato alla creazione della pagina /  trasparente              *
        *****************************************************************************/
        public autoconnection_page()
        {
            // page_tag is static, so every new instance writes the same value into it before
            // tracing begins.
            page_tag = my_debug.page_tag.AUTOCONNECT;
            my_debug.constructors_tag_start(true, msg_autoconnection_page, page_tag);

            //modo1 : utilizzo codice XAML in abbinamento con codice c# (fatto!)
            InitializeComponent();
            // draw_UI must follow InitializeComponent, because updateUI looks up the XAML frame
            // "loaderContainer" by name and that element exists only once the XAML has loaded.
            draw_UI();

            first_load = true;

            my_debug.constructors_tag_end(true, msg_autoconnection_page, page_tag);
        }


        /****************************************************************************
        *  Override su OnAppearing                                                  *
        *        : chiamato all'apparizione della pagina / prima di premere tasti   *
        *****************************************************************************/
        protected override void OnAppearing()
        {
            global_data.update_page(page_select.AUTO_CONNECTION);

            my_debug.debug_CRLF();
            my_debug.ident_set_level(1);
            my_debug.message_tag(true, "*----------------------------------*", page_tag);
            my_debug.message_tag(true, "* Entrato in \"Autoconnection\" page *", page_tag);
            my_debug.message_tag(true, "*----------------------------------*", page_tag);
            my_debug.event_tag_start(true, my_debug.msg_OnAppearing, page_tag);

            if (first_load)
            {
                first_load = false;

                if (global_data.is_OTA_mode())
                    my_debug.message_tag(true, "<modalita OTA>", page_tag);
                else
                    my_debug.message_tag(true, "<modalita normale>", page_tag);

                // The four flags are cleared before discovery starts, so each attempt begins with
                // all of them false.
                global_data.connection_error = false;
                global_data.fw_prev_242_detect = false;
                global_data.fw_vers_2255_detect = false;
                global_data.BLE_connection_lost = false;

                // The handler is subscribed before enable_discovery, so events raised as soon as
                // discovery starts already reach discovery_update.
                App.app_bgloop.bg_discovery_event += discovery_update;
                App.app_bgloop.enable_discovery();

                // mantieni display acceso
                Xamarin.Essentials.DeviceDisplay.KeepScreenOn = true;
            }

            base.OnAppearing();

            my_debug.event_tag_end(true, my_debug.msg_OnAppearing, page_tag);
        }



        /****************************************************************************
        *  OnDisappearing override                                                  *
        *        : evento chiamato alla chiusura della pagina completa              *
        *****************************************************************************/
        protected override void OnDisappearing()
        {
            my_debug.event_tag_start(true, my_debug.msg_OnDisappearing, page_tag);
            base.OnDisappearing();

            // consenti blocco schermo per risparmio energetico
            Xamarin.Essentials.DeviceDisplay.KeepScreenOn = false;

            my_debug.event_tag_end(true, my_debug.msg_OnDisappearing, page_tag);
        }


        /****************************************************************************
        *  Aggiornamento stato connessione                                          *
        *        : in base allo stato aggiorna interfaccia utente                   *
        *****************************************************************************/
        public void discovery_update(object s, bg_discovery_EventArgs e)
        {
            // This is the handler for the loop's discovery event. It stores the node count and
            // formats it with two digits, so a node_find of 7 gives "Node find : 07", while the
            // log line for IN_PROGRESS uses three digits ("007"). It then maps the state to three
            // label texts. In the seven terminal cases it unsubscribes itself before navigating.
            this.total_node_find = e.node_find;

            // stampa numero nodi trovati
            string msg_node_find = "Node find : " + string.Format("{0:D2}", total_node_find);

            my_debug.ident_set_level(2);

            string msg;

            // Non-terminal states only rewrite the labels. A state with no case here changes
            // nothing on screen.
            switch (e.state)
            {
                case bg_conn_state.INIT:
                    my_debug.message_tag(true, "(ST_INIT   ) condizione iniziale", page_tag);
                    connection_state_update("init", "", "");
                    break;
                case bg_conn_state.TEARDOWN:
                    my_debug.message_tag(true, "(ST_TEARDOWN) attesa disconnessione", page_tag);
                    connection_state_update("connection down", "", "");
                    break;
                case bg_conn_state.START:
                    my_debug.message_tag(true, "(ST_START  ) avviata ricerca dispositivi", page_tag);
                    connection_state_update("search", msg_node_find, "");
                    break;
                case bg_conn_state.IN_PROGRESS:
                    msg = "(ST_PROGRESS) dispositivi trovati " + string.Format("{0:D3}", e.node_find);
                    my_debug.message_tag(true, msg, page_tag);
                    connection_state_update("search", msg_node_find, "");
                    break;
                case bg_conn_state.SCAN_COMPLETE:
                    my_debug.message_tag(true, "(ST_SCAN_COMPETE) fine procedura discovery", page_tag);
                    connection_state_update("scan complete", msg_node_find, "");
                    break;
                case bg_conn_state.DEV_SELECTED:
                    my_debug.message_tag(true, "(ST_DEV_SELECTED) dispositivo selezionato", page_tag);

                    string label_status = "name : " + e.name ;

                    // In OTA operation, conn_info goes on the first auxiliary line and the name on
                    // the second. Otherwise the name takes the first line and the second is
                    // cleared.
                    if (global_data.APP_mode == global_app_mode.OTA_OPERATION)
                        connection_state_update("selecting", e.conn_info, label_status);
                    else
                        connection_state_update("selecting", label_status, "");
                        
                    break;

                case bg_conn_state.CONNECTING:
                    msg = "(ST_CONNECTING) : ";
                    msg += "name : " + e.name;
                    msg += "  conn_state : " + e.conn_info;
                    my_debug.message_tag(true, msg, page_tag);
                    connection_state_update("connetting", e.name , e.conn_info);
                    break;
                case bg_conn_state.GET_NODETAB:
                    string w3 = "time remainig " + e.timeout_count.ToString();
                    connection_state_update("read status ...", w3, "");
                    break;
                case bg_conn_state.GET_NODE_LIST:
                    // With read_block 3 and max_block 12, this yields "panel 03 of 12". The
                    // timeout count on the next line is shown without padding.
                    string label1 = "panel " + string.Format("{0:D2}", e.read_block);
                    label1 += " of " + string.Format("{0:D2}", e.max_block);
                    string label2 = "time remainig " + e.timeout_count.ToString();
                    connection_state_update("read info ...", label1, label2);
                    break;
                // Both slave states share one display. label1 and label2 reuse the variables
                // declared in the GET_NODE_LIST section, since all switch sections share one
                // scope. For example, nodi_in_rx 2 and nodi_visibili 5 give "set node 02 of 05".
                case bg_conn_state.SET_SLAVE:
                case bg_conn_state.SET_SLAVE_END:
                    label1 = "set node " + string.Format("{0:D2}", e.nodi_in_rx);
                    label1 += " of ";
                    label1 += string.Format("{0:D2}", e.nodi_visibili);
                    label2 = "time remainig " + e.timeout_count.ToString();
                    connection_state_update("set panel ...", label1, label2);
                    break;

                case bg_conn_state.NORM_SEL_OK:
                    my_debug.message_tag(true, "(ST_NORM_SELECT_OK) selezione/indirizzamento ok", page_tag);

                    // The handler is removed before navigating, so later events from the loop can
                    // neither rewrite this page's labels nor push a second page.
                    App.app_bgloop.bg_discovery_event -= discovery_update;

                    go_to_device_selection_page();

                    break;
                case bg_conn_state.SELECT_ERROR:
                    my_debug.message_tag(true, "(ST_SELECT_ERR) errore indirizzamento", page_tag);
                    App.app_bgloop.bg_discovery_event -= discovery_update;
                    go_to_nodevice_page();
               
                    break;
                case bg_conn_state.OTA_SEL_OK:
                    my_debug.message_tag(true, "(ST_OTA_SELECT_OK) selezione OTA ok", page_tag);

                    App.app_bgloop.bg_discovery_event -= discovery_update;

                    go_to_ota_selection_page();

                    break;
                case bg_conn_state.FW_VERS_242:                    

                    my_debug.message_tag(true, "(ST_FW_VERS_242 ) trovato FW precedente alla 2.4.2", page_tag);

                    // This case unsubscribes like the others, but it shows an alert and a page
                    // change through hand_old_panel_detect instead of going straight to a
                    // selection page.
                    App.app_bgloop.bg_discovery_event -= discovery_update;        

                    hand_old_panel_detect();
                    
                    break;

                case bg_conn_state.NOT_FOUND:
                    my_debug.message_tag(true, "(ST_NOT_FOUND   ) nessun dispositivo trovato", page_tag);
                    App.app_bgloop.bg_discovery_event -= discovery_update;
                    go_to_nodevice_page();

                    break;
                case bg_conn_state.BLE_DISABLED:
                    my_debug.message_tag(true, "(ST_BLE_DISALED ) Bluetooth disabilitato", page_tag);
                    App.app_bgloop.bg_discovery_event -= discovery_update;
                    // Bluetooth being off and a Bluetooth error both end on the no-device page,
                    // but only after the user dismisses an alert.
                    hand_BLE_disabled();

                    break;
                case bg_conn_state.BLE_ERROR:
                    my_debug.message_tag(true, "(ST_BLE_DISALED ) Bluetooth connection errori", page_tag);
                    App.app_bgloop.bg_discovery_event -= discovery_update;
                    hand_BLE_error();

                    break;
            }

            my_debug.debug_ident_push();
        }




        /****************************************************************************
        *  Passaggio nelle altre pagine                                             *
        *        :                                                                  *
        *****************************************************************************/
        private void go_to_device_selection_page()
        {
            // The push is posted to the main thread, so it runs there whatever thread raised the
            // discovery event. PushAsync is not awaited, so the method returns before the
            // transition completes.
            Device.BeginInvokeOnMainThread(() => {

                my_debug.message_tag(true, "<passo in device_selection_page>", page_tag);
                my_debug.debug_CRLF();

                Navigation.PushAsync(new device_selection_page());
            });
        }
        /* -------------------------------------------------------------------------- */




        /****************************************************************************
        *  Passaggio nelle altre pagine                                             *
        *        :                                                                  *
        *****************************************************************************/
        private void go_to_ota_selection_page()
        {
            Device.BeginInvokeOnMainThread(() => {

                my_debug.message_tag(true, "<passo in OTA_selection_page>", page_tag);
                my_debug.debug_CRLF();

                Navigation.PushAsync(new OTA_selection_page());
            });
        }
        /* -------------------------------------------------------------------------- */










        /****************************************************************************
        *  Passaggio nelle altre pagine                                             *
        *        :                                                                  *
        *****************************************************************************/
        private void hand_old_panel_detect()
        {

            // The start and end trace tags are written at once. The alert and navigation run later
            // inside the posted lambda, so the end tag is logged before the user has answered.
            my_debug.metod_tag_start(true, msg_hand_old_panel_detect, page_tag);

            Device.BeginInvokeOnMainThread(async () => {

                await DisplayAlert("WARNING: old FW panel detected", "Please update", "OK");

                // After OK is pressed, the standard characteristic flag is cleared and the app is
                // switched to OTA operation before miscell_page is pushed, so that page starts in
                // OTA mode.
                global_data.get_standard_caract =  false;
                global_data.APP_mode = global_app_mode.OTA_OPERATION;
                // attiva modalita OTA
                Navigation.PushAsync(new miscell_page());
                my_debug.message_tag(true, "<dopo chiamata OTA_selection_page>", page_tag);
                
            });
            my_debug.metod_tag_end(true, msg_hand_old_panel_detect, page_tag);
        }





        /****************************************************************************
        *  Passaggio nelle altre pagine                                             *
        *        :                                                                  *
        *****************************************************************************/
        private void go_to_nodevice_page()
        {
            Device.BeginInvokeOnMainThread(() => {

                my_debug.message_tag(true, "<passo in nodevice_page>", page_tag);
                my_debug.debug_CRLF();

                Navigation.PushAsync(new nodevice_page());
            });
        }
        /* -------------------------------------------------------------------------- */




        /****************************************************************************
        *  Gestione anomalie / bluetooth disabilitato                               *
        *        :                                                                  *
        *****************************************************************************/
        private void hand_BLE_disabled()
        {


            // The no-device page is pushed once the user has closed the alert.
            Device.BeginInvokeOnMainThread(async () => {
                await DisplayAlert("Bluetooth disabled", "Exit , enable and retry", "OK");
                go_to_nodevice_page();
            });
        }
        /* -------------------------------------------------------------------------- */




        /****************************************************************************
        *  Gestione anomalie / errore connessione bluetooth                         *
        *        :                                                                  *
        *****************************************************************************/
        private void hand_BLE_error()
        {


            // The no-device page is pushed once the user has closed the alert.
            Device.BeginInvokeOnMainThread(async () => {
                await DisplayAlert("Bluetooth connction error", "retry operation", "OK");
                go_to_nodevice_page();
            });
        }
        /* -------------------------------------------------------------------------- */







        /****************************************************************************
        *  aggiornamento stato connessione                                          *
        *    - parametri                                                            *
        *       status    : nome stato da visualizzare                              *
        *       aux_info1 : informazione 1 aggiuntiva da visualizzare              *
        *       aux_info2 : informazione 2 aggiuntiva da visualizzare              *
        *****************************************************************************/
        private void connection_state_update(string status, string aux_info1, string aux_info2)
        {

            // All three labels are replaced together. Passing "" therefore clears a line left by
            // the previous state, as INIT does for both auxiliary lines.
            Device.BeginInvokeOnMainThread(() => {
                lbl_state.Text = "Status : " + status;
                lbl_aux1.Text = aux_info1;
                lbl_aux2.Text = aux_info2;
            });
        }
        /* -------------------------------------------------------------------------- */






        /****************************************************************************
        *  disegna interfaccia utente programmaticamente                            *
        *    - parametri (nessuno)                                                  *
        *****************************************************************************/
        private void draw_UI()
        {
            my_debug.metod_tag_start(true, msg_draw_page, page_tag);

            // ottieni l'altezza del device
            var displayInfo = DeviceDisplay.MainDisplayInfo;
            var width = displayInfo.Width / displayInfo.Density;
            var height = displayInfo.Height / displayInfo.Density;



            // crea oggetto label per la gestione dello stato della pagina
            lbl_state = new Label();

            // aggiorna parametri label
            set_label_parameter(ref lbl_state);

            // crea oggetto label per le informazioni aggiuntive
            lbl_aux1 = new Label();
            // aggiorna parametri label
            set_label_parameter(ref lbl_aux1);


            // updateUI runs only after all three labels exist, because it inserts lbl_state,
            // lbl_aux1 and lbl_aux2 into the layout as they are at that moment.
            lbl_aux2 = new Label();
            // aggiorna parametri label
            set_label_parameter(ref lbl_aux2);
            // ricalcola la composizione di UI
            updateUI();

            my_debug.metod_tag_end(true, msg_draw_page, page_tag);
        }



        /****************************************************************************
        *  disegna interfaccia utente programmaticamente                            *
        *    - parametri (nessuno)                                                  *
        *****************************************************************************/
        private void updateUI()
        {
            my_debug.metod_tag_start(true, msg_update_UI, page_tag);

            // Each call builds a new spinner and replaces the frame's whole content, so nothing
            // from an earlier layout survives.
            activityIndicator = new ActivityIndicator
            {
                IsRunning = true,
                Color = Color.White
            };
            // This requires the XAML to declare a Frame named "loaderContainer". FindByName
            // returns null otherwise, and setting Content on it would throw.
            var loader = this.FindByName<Frame>("loaderContainer");
            loader.Content = new AbsoluteLayout
            {
                Children =
                {
                    new Frame {
                        // The layout nests a borderless black frame, a black frame with 15 units
                        // of padding, and a centred vertical stack that shows the spinner above
                        // the three labels in a fixed order.
                        Padding = 0,
                        BackgroundColor = Color.Black,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Content = new Frame {
                            Padding = 15,
                            BackgroundColor = Color.Black,
                            Content = new StackLayout
                            {
                                BackgroundColor = Color.Transparent,
                                Orientation = StackOrientation.Vertical,
                                HorizontalOptions = LayoutOptions.Center,
                                VerticalOptions = LayoutOptions.Center,

                                Children = {
                                    activityIndicator,
                                    lbl_state,
                                    lbl_aux1,
                                    lbl_aux2,
                                },

                            }
                        },

                    }
                }
            };

            my_debug.metod_tag_end(true, msg_update_UI, page_tag);
        }



        /****************************************************************************
        *  aggiorna label stato pagina                                              *
        *    - parametri                                                            *
        *      lbl  : riferimento oggetto label                                     *
        *****************************************************************************/
        private void set_label_parameter(ref Label lbl)
        {
            // imposta margine lbl
            lbl.Margin = new Thickness(0, 6, 0, 0);
            // imposta font size 
            lbl.FontSize = 18;
            lbl.TextColor = Color.White;
            lbl.HorizontalTextAlignment = TextAlignment.Center;
            // A default-constructed FontAttributes is the enum's zero value, FontAttributes.None,
            // so the text renders with regular weight.
            lbl.FontAttributes = new FontAttributes();
        }
        /* -------------------------------------------------------------------------- */





        /****************************************************************************
        *  gestione bottone indietro                                                *
        *      : non si puo tornare indietro in questa pagina                       *
        *****************************************************************************/
        protected override bool OnBackButtonPressed()
        {
            my_debug.message_tag(true, "bottone indietro", page_tag);
            // Returning true marks the back press as handled, so the page is never popped this
            // way. The user leaves only through the navigation triggered by discovery_update.
            return true;
        }
    }
}
