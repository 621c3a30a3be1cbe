/*
 * Compiled-XAML view whose parameterless constructor builds the XAML elements first, so that icon
 * exists, then loads the embedded settings image.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyriLin.ui
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyButtonSettings : ContentView
    {
        public MyButtonSettings(string icon)
        {
        }
        public MyButtonSettings()
        {
            InitializeComponent();
            icon.Source = ImageSource.FromResource("CyriLin.images.settings-black.png");
        }
    }
}
