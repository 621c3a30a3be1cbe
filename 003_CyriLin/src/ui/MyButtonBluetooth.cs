/*
 * Compiled-XAML view showing a Bluetooth icon; the bool constructor builds the elements, sets the
 * image, and can highlight the button.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyriLin.ui
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyButtonBluetooth : ContentView
    {
        public MyButtonBluetooth(string icon)
        {
        }
        public MyButtonBluetooth(bool isActive)
        {
            InitializeComponent();
            icon.Source = ImageSource.FromResource("CyriLin.images.bluetooth-black.png");
            // Only true sets a white background; false keeps the color from the XAML.
            if (isActive)
            {
                button.BackgroundColor = Color.White;
            }
        }
    }
}
