/*
 * Code-behind for a compiled XAML content page that only loads its layout and adds no logic.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


using Talralor.BleLibrary.Local;

using CyriLin.debug;
using CyriLin.my_code;
using CyriLin.ui;

namespace CyriLin
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class default_page : ContentPage
    {
      
        public default_page()
        {

            InitializeComponent();


        }
    }
       
}
