using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

using CyriLin.debug; //per usare "my_debug"
using CyriLin.my_code;
using CyriLin.common_code;
using CyriLin.BLE_device;


namespace CyriLin.ui
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class nodevice_page : ContentPage
    {
        /// <summary>
        /// Static, so it is shared by every instance; each constructor sets it again to the same
        /// value before logging.
        /// </summary>
        private static my_debug.page_tag loc_page_tag;
        string msg_terms_page = "nodevice_page";

        public nodevice_page()
        {
            loc_page_tag = my_debug.page_tag.MISCELL;

            my_debug.constructors_tag_start (true, msg_terms_page, loc_page_tag);

            //InitializeComponent() DEVE ESSERE CHIAMATA PER PRIMA perchè serve a costruire la pagina
            InitializeComponent ();

            //Rilevo la dimensione dello status bar per allargare il back del titolo
            miscell_container.Padding = Device.RuntimePlatform == Device.iOS
                ? new Thickness(0, 3, 0, 0)
                : new Thickness(0);


            //Apro i gesture recognizer..
            var tapGestureRecognizer_seconda_lettura = new TapGestureRecognizer();
            string msg_retry_scan_tapped = "retry_scan_tapped";
            // Tapping Retry scan does the same thing as the close arrow. The handler is wrapped in
            // start and end log tags using this page's tag.
            tapGestureRecognizer_seconda_lettura.Tapped +=  async (s, e) => {
                my_debug.event_tag_start(true, msg_retry_scan_tapped, loc_page_tag);
                go_to_autoconnection_page();
                my_debug.event_tag_end (true, msg_retry_scan_tapped, loc_page_tag);
            };
            frm_Retry_scan.GestureRecognizers.Add(tapGestureRecognizer_seconda_lettura);


            
            var tapGestureRecognizer_manual = new TapGestureRecognizer();
            // Opens the logging setup page on top of this one, leaving this page and the app mode
            // unchanged.
            tapGestureRecognizer_manual.Tapped += (s, e) => {
                Navigation.PushAsync(new log_setup_page());
            };
            frm_log_on_file.GestureRecognizers.Add(tapGestureRecognizer_manual);


            var tapGestureRecognizer_terms = new TapGestureRecognizer();
            tapGestureRecognizer_terms.Tapped += (s, e) => {
                Navigation.PushAsync(new terms_page());
            };
            frm_info.GestureRecognizers.Add(tapGestureRecognizer_terms);



            //setto i pulsanti di chiusura
            set_close_button();

            //riconfiguro lo stackLayout del titolo in modo da adeguarlo agli iPhoneX..
            Thickness thickness = On<iOS>().SafeAreaInsets();
            // Pushes the header below the iOS safe area plus 12 units of spacing. For example, a
            // top inset of 44 gives a top margin of 56.
            this.FindByName<StackLayout>("header").Margin = new Thickness(0, thickness.Top + 12, 0, 0);
            
            my_debug.constructors_tag_end (true, msg_terms_page, loc_page_tag);
        }

        /// <summary>
        /// Must run after InitializeComponent, because it looks up the named XAML elements
        /// close_icon and close_button.
        /// </summary>
        private void set_close_button()
        {
            Image close_icon = this.FindByName<Image>("close_icon");
            // The image is loaded as an embedded resource, so this name has to match the
            // assembly's resource path exactly.
            close_icon.Source = ImageSource.FromResource("CyriLin.images.arrow-back.png");

            Frame close_frame = this.FindByName<Frame>("close_button");
            var tapGestureRecognizer = new TapGestureRecognizer();
            string msg_back_button = "bottone_indietro";
            tapGestureRecognizer.Tapped +=  (s, e) => {
                my_debug.event_tag_start(true, msg_back_button, loc_page_tag);
                go_to_autoconnection_page();
                my_debug.event_tag_end (true, msg_back_button, loc_page_tag);
            };
            close_frame.GestureRecognizers.Add(tapGestureRecognizer);
        }

        /// <summary>
        /// Shared by the retry and close buttons. The global flags are reset before pushing, so the
        /// autoconnection page starts in normal operating mode and without the standard
        /// characteristic read.
        /// </summary>
        private void go_to_autoconnection_page()
        {
            my_code.global_data.get_standard_caract = false;
            my_code.global_data.APP_mode = global_app_mode.NORMAL_OPERATION;
            // A new autoconnection page is pushed on top rather than popping back to an earlier
            // one, so each retry adds one more page to the navigation stack.
            Navigation.PushAsync(new autoconnection_page());
        }
        
        //----------------------------------------------------------------------------
        //--- Override dei cicli di vita delle "pagine" di visualizzazione dei dati --
        //----------------------------------------------------------------------------

        //Override dell'evento "OnAppearing" del ciclo di vita della pagina
        protected override void OnAppearing()
        {
            //Aggiorno i dati se stiamo cambiando pagina
            my_code.global_data.update_page (page_select.NO_DEVICE);

            // Prints a banner at indent level 1 so that entering this page stands out in the debug
            // log.
            my_debug.debug_CRLF();
            my_debug.ident_set_level(1);
            my_debug.message_tag(true, "*-----------------------------*", loc_page_tag);
            my_debug.message_tag(true, "* Entrato in \"No device\" page *", loc_page_tag);
            my_debug.message_tag(true, "*-----------------------------*", loc_page_tag);
            
            my_debug.event_tag_start (true, my_debug.msg_OnAppearing, loc_page_tag);
            base.OnAppearing();
            my_debug.event_tag_end (true, my_debug.msg_OnAppearing, loc_page_tag);
        }

        //Override dell'evento "OnDisappear" del ciclo di vita della pagina
        protected override void OnDisappearing()
        {
            my_debug.event_tag_start (true, my_debug.msg_OnDisappearing, loc_page_tag);
            base.OnDisappearing();
            my_debug.event_tag_end (true, my_debug.msg_OnDisappearing, loc_page_tag);
        }

        //Override dell'evento premuto tasto BACK
        protected override bool OnBackButtonPressed()
        {
            //Stampo il messaggio..
            my_debug.event_tag_start (true, my_debug.msg_OnBackButtonPressed, loc_page_tag);
            // The base result is discarded and true is always returned, so the hardware back key
            // never pops this page; leaving it goes only through the on-screen buttons.
            base.OnBackButtonPressed();
            my_debug.event_tag_end (true, my_debug.msg_OnBackButtonPressed, loc_page_tag);
            
            //Attenzione! True è se voglio intercettare e fare stare ferma la pagina
            return true;
        }
        

    }
}
