/*
 * Compiled-XAML view whose parameterless constructor builds the XAML elements and then loads the
 * embedded Bluetooth image into the icon.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyriLin.ui
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyButtonOTA : ContentView
    {
        public MyButtonOTA(string icon)
        {
        }
        public MyButtonOTA()
        {
            InitializeComponent();
            icon.Source = ImageSource.FromResource("CyriLin.images.bluetooth-black.png");
        }
    }
}
