/*
 * Shows a chosen web page inside the app: the constructor maps the WEBPAGES value to an address
 * and puts a WebView for it into the browserContainer frame, and each appearance wires
 * close_button to pop this page.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyriLin.ui
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class browser_page_ale : ContentPage
	{
		public browser_page_ale (WEBPAGES page)
		{
			InitializeComponent ();

            // InitializeComponent must run first, since it builds the XAML elements that
            // FindByName searches.
            Frame browserContainer = this.FindByName<Frame>("browserContainer");
            
            string url = "";

            // Any WEBPAGES value without a case here keeps the initial url.
            switch(page)
            {
                case WEBPAGES.PRIVACY:
                    url = "";
                break;

                case WEBPAGES.TERMS:
                    url = "";
                break;

                case WEBPAGES.LICENSES:
                    url = "";
                break;
            }

            // The string converts implicitly to a WebViewSource for that address.
            browserContainer.Content = new WebView()
            {
                Source = url
            };
        }

        protected override void OnAppearing ()
        {
            // The icon comes from an embedded resource, named by assembly and folder path.
            this.FindByName<Image>("close_icon").Source = ImageSource.FromResource(
                                              "CyriLin.images.arrow-back.png");

            var close_button = this.FindByName<Frame>("close_button");

            // Add gesture
            var tapGestureRecognizer = new TapGestureRecognizer();

            tapGestureRecognizer.Tapped += (s, e) =>
            {
                // PopAsync is not awaited, so the handler returns before the pop finishes.
                Navigation.PopAsync();
            };

            // The recognizer of an earlier appearance is replaced, so one tap pops one page.
            close_button.GestureRecognizers.Clear();
            close_button.GestureRecognizers.Add(tapGestureRecognizer);

            base.OnAppearing();
        }
	}
}
