/*
 * Compiled-XAML view that shows one icon, loaded from an embedded resource once
 * InitializeComponent has created the icon element.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyriLin.ui
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyButton : ContentView
    {
        public MyButton()
        {
            InitializeComponent();
            icon.Source = ImageSource.FromResource("CyriLin.images.like.png");
        }
    }
}
