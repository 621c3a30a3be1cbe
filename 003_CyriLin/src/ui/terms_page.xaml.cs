/*
 * Builds an info page that applies a platform-specific padding, loads the embedded logo and
 * back-arrow images, turns taps on the close frame into a navigation pop, pushes the header below
 * the top safe-area inset and shows the app version. The constructor and each lifecycle override
 * are wrapped in paired debug start/end calls that carry this page's tag. A flag keeps repeated
 * back taps from starting more than one pop at a time.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyriLin.ui
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class terms_page : ContentPage
    {
        private debug.my_debug.page_tag page_tag;
        private string msg_terms = "costruttore terms_page";
        private bool backEnabled = true;

        public terms_page()
        {

            // The tag is assigned first because every debug start/end call below passes it.
            page_tag = debug.my_debug.page_tag.TERMS;
            debug.my_debug.metod_tag_start(true, msg_terms, page_tag);


            // Must run before the named XAML elements such as settings_container, logo and
            // close_icon are touched.
            InitializeComponent();

            _ = this.FindByName<Frame>("terms");
            _ = this.FindByName<Frame>("privacy");
            _ = this.FindByName<Frame>("license");



            settings_container.Padding = Device.RuntimePlatform == Device.iOS ? new Thickness(0, 3, 0, 0) : new Thickness(0);

            logo.Source = ImageSource.FromResource("CyriLin.images.logo.png");
            close_icon.Source = ImageSource.FromResource("CyriLin.images.arrow-back.png");

            Frame button = this.FindByName<Frame>("close_button");
            TapGestureRecognizer CloseTap = new TapGestureRecognizer();

            string msg_back_button = "icona indietro";
            CloseTap.Tapped += (s, e) => {
                debug.my_debug.event_tag_start(true, msg_back_button, page_tag);
                // The flag is cleared before PopAsync and set again only in the continuation once
                // the pop task finishes, so taps that arrive during the transition are ignored.
                if (backEnabled)
                {
                    backEnabled = false;
                    Navigation.PopAsync().ContinueWith((a) => { backEnabled = true; });
                }

                debug.my_debug.event_tag_end(true, msg_back_button, page_tag);
            };

            button.GestureRecognizers.Add(CloseTap);



            // The header's top margin is the safe-area top inset plus 12; for example, an inset of
            // 44 gives a margin of 56.
            Thickness safe_insets = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(On<Xamarin.Forms.PlatformConfiguration.iOS>());

            this.FindByName<StackLayout>("header").Margin = new Thickness(0, safe_insets.Top + 12, 0.0, 0.0);

            this.FindByName<Label>("version").Text = "App version: " + my_code.global_data.APP_version_number.ToString();

            debug.my_debug.metod_tag_end(true, msg_terms, page_tag);
        }

        protected override void OnAppearing()
        {

            debug.my_debug.debug_CRLF();
            debug.my_debug.event_tag_start(true, debug.my_debug.msg_OnAppearing, page_tag);

            base.OnAppearing();

            debug.my_debug.event_tag_end(true, debug.my_debug.msg_OnAppearing, page_tag);
        }

        protected override void OnDisappearing()
        {
            debug.my_debug.event_tag_start(true, debug.my_debug.msg_OnDisappearing, page_tag);


            base.OnDisappearing();


            debug.my_debug.event_tag_end(true, debug.my_debug.msg_OnDisappearing, page_tag);
        }


        protected override bool OnBackButtonPressed()
        {
            debug.my_debug.event_tag_start(true, debug.my_debug.msg_OnBackButtonPressed, page_tag);

            // The base result is returned unchanged, so the default back behaviour stays in place
            // and only logging is added around it.
            bool ret = base.OnBackButtonPressed();

            debug.my_debug.event_tag_end(true, debug.my_debug.msg_OnBackButtonPressed, page_tag);
            return ret;
        }
    }
}
