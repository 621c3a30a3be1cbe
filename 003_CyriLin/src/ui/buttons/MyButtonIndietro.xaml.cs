/*
 * Loads its XAML layout, then points the element named icon at an embedded image resource.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyriLin.ui.buttons
{
    public partial class MyButtonIndietro : ContentView
    {
        public MyButtonIndietro()
        {
            InitializeComponent();
            this.FindByName<Image>("icon").Source = ImageSource.FromResource("CyriLin.images.back.png");
        }
    }
}
