/*
 * Compiled-XAML view whose parameterless constructor builds the XAML elements, then loads the
 * embedded settings image into the icon.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyriLin.ui
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyButtonBack : ContentView
    {
        public MyButtonBack(string icon)
        {
        }
        public MyButtonBack()
        {
            InitializeComponent();
            icon.Source = ImageSource.FromResource("CyriLin.images.settings-black.png");
        }
    }
}
