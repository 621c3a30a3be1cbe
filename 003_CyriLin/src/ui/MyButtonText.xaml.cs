/*
 * A round text button that sizes itself from the screen width and shows either a selected look
 * (black fill, white text, full size) or an unselected one (grey text, shrunk to 80%).
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyriLin.ui
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyButtonText : ContentView
    {
        public void set_selected()
        {
            container.BackgroundColor = Color.FromHex("#000");
            lbl.TextColor = Color.White;
            // Scale 1 undoes the 0.8 shrink applied while unselected.
            container.Scale = 1;
        }
        public void set_unsselected()
        {
            // the label's unselected colour, as in the XAML
            lbl.TextColor = Color.FromHex("#DDD");
            container.Scale = 0.8;
        }

        public MyButtonText(String text,bool selected)
        {
            InitializeComponent();
            var lbl = this.FindByName<Label>("lbl");
            lbl.Text = text;

            var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
            // Pixel width divided by density gives device-independent units; 1080 px at density 3
            // gives 360.
            double width = mainDisplayInfo.Width / mainDisplayInfo.Density;

            // The radius is half the 0.24 side, so the tile draws as a circle: 360 gives an 86.4
            // side and a 43.2 radius.
            container.CornerRadius = (float)(width * 0.12);
            container.HeightRequest = width * 0.24;
            container.WidthRequest = width * 0.24;

            if (selected)
            {
                container.BackgroundColor = Color.FromHex("#000");
                lbl.TextColor = Color.White;
            }
            else
            {
                // The shrink uses Scale, not the size requests, so the tile still takes the same
                // layout space.
                container.Scale = 0.8;
            }
        }
    }
}
