using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

using CyriLin.ui;
using CyriLin.debug;
using CyriLin.my_code;
using CyriLin.Properties;
using CyriLin.common_code;

namespace CyriLin.special_func
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class main_test_page : ContentPage
	{
		// static message for metod
		private static string msg_test_page = "special_func";
		// static page label for debag trace
		private static my_debug.page_tag loc_page_tag;

		/// <summary>
		/// The constructor always overwrites the static page tag, so every trace written from this
		/// page uses TEST_MAIN.
		/// </summary>
		public main_test_page ()
		{
			loc_page_tag = my_debug.page_tag.TEST_MAIN;
			my_debug.constructors_tag_start(true, msg_test_page, loc_page_tag);

			// InitializeComponent must run first, because set_title_bar and set_page_body use the
			// named layouts it creates and those are null until then.
			InitializeComponent();
			set_title_bar();
			set_page_body();

			my_debug.constructors_tag_end (true, msg_test_page, loc_page_tag);
		}

		//================================================
		// metodi ereditati da ContentPage
		//   Override per intercettare eventi.
		//      OnAppearing()       entrata in pagina
		//      OnDisappearing()    uscita dalla pagina
		//      OnBackButtonPressed  pressione tasto indietro del dispositivo
		//================================================
		protected override void OnAppearing()
		{
			my_debug.debug_CRLF ();
			// This resets the trace indentation to level 1, so the page banner below starts at the
			// left margin however deep the previous page's traces were nested.
			my_debug.ident_set_level(1);
			my_debug.message_tag (true, "*-----------------------------*",loc_page_tag);
			my_debug.message_tag (true, "* Entrato in \"test_main\" page *",loc_page_tag);
			my_debug.message_tag (true, "*-----------------------------*",loc_page_tag);
			my_debug.event_tag_start (true, my_debug.msg_OnAppearing, loc_page_tag);
			// imposto la pagina display corrente nel oggetto globale
			global_data.update_page(page_select.TEST_MAIN);
			base.OnAppearing ();
			my_debug.event_tag_end (true, my_debug.msg_OnAppearing, loc_page_tag);
		}
		protected override void OnDisappearing()
		{
			my_debug.event_tag_start (true, my_debug.msg_OnDisappearing, loc_page_tag);
			base.OnDisappearing();
			my_debug.event_tag_end (true, my_debug.msg_OnDisappearing, loc_page_tag);
		}
		protected override bool OnBackButtonPressed()
		{
			my_debug.event_tag_start (true, my_debug.msg_OnBackButtonPressed, loc_page_tag);
			base.OnBackButtonPressed();
			my_debug.event_tag_end (true, my_debug.msg_OnBackButtonPressed, loc_page_tag);
			// Returning true consumes the hardware back press, so the device back key never leaves
			// this page. The close button is the only way out.
			return true;
		}

		//================================================
		// gestori degli eventi della pagina
		//================================================
		//---- pulsante test identify
		public void hand_bottone_Identify()
		{
			string msg_event = "bottone_test_Identify";
			my_debug.event_tag_start (true, msg_event, loc_page_tag);
			// Each button pushes a new exec_test_page and only passes it the test mode. The page
			// runs no test itself.
			this.Navigation.PushAsync (new exec_test_page (application_bgloop.test_mode.IDENTIFY));
			my_debug.event_tag_end (true, msg_event, loc_page_tag);
		}

		//---- pulsante test CCT mono
		public void hand_bottone_CCT_mono()
		{
			string msg_event = "bottone_test_CCT_mono";
			my_debug.event_tag_start (true, msg_event, loc_page_tag);
			this.Navigation.PushAsync (new exec_test_page (application_bgloop.test_mode.CCT_MONO));
			my_debug.event_tag_end (true, msg_event, loc_page_tag);
		}

		//---- pulsante test CCT dual
		public void hand_bottone_CCT_dual()
		{
			string msg_event = "bottone_test_CCT_dual";
			my_debug.event_tag_start (true, msg_event, loc_page_tag);
			this.Navigation.PushAsync (new exec_test_page (application_bgloop.test_mode.CCT_DUAL));
			my_debug.event_tag_end (true, msg_event, loc_page_tag);
		}
		//---- pulsante test RGBW
		public void hand_bottone_RGBW()
		{
			string msg_event = "bottone test RGBW";
			my_debug.event_tag_start (true, msg_event, loc_page_tag);
			this.Navigation.PushAsync (new exec_test_page (application_bgloop.test_mode.RGBW));
			my_debug.event_tag_end (true, msg_event, loc_page_tag);
		}

		//---- pulsante indietro
		public void hand_bottone_indietro()
		{
			string msg_event = "bottone_indietro";
			my_debug.event_tag_start (true, msg_event, loc_page_tag);
			// The close button pops back to the miscell_page that opened this page.
			this.Navigation.PopAsync ();
			my_debug.event_tag_end (true, msg_event, loc_page_tag);
		}


		//=================================================
		// costruisco le barra del titolo e le comande visibili
		//=================================================
		private void set_title_bar()
		{
			// -- spazio barra del titolo
			title_flex_layout.Padding = 0;
			title_flex_layout.VerticalOptions = LayoutOptions.Start;

			// With JustifyContent End, the title bar children are packed toward the end of the
			// row.
			title_flex_layout.JustifyContent = FlexJustify.End;

			// -- pulsante di chiusura
			Frame close_frame = new Frame ();
			ui_utility.set_close_button (ref close_frame, hand_bottone_indietro);

			// -- titolo della pagina : frame
			Frame title_frame = new Frame ();
			ui_utility.set_page_title (ref title_frame, "Special test page");

			//----- visualizzo gli oggetti nello spazio assegnato alla barra del titolo
			title_flex_layout.Children.Add(close_frame);
			// The close frame is added before the title frame, so it comes first in the row.
			title_flex_layout.Children.Add(title_frame);
		}


		//=================================================
		// costruisco le comande della pagina principale
		//=================================================
		private void set_page_body()
		{
			//------- spazi per la pagina principale
			// spazi per la lista bottoni in verticale
			body_scroll_view.Orientation = ScrollOrientation.Vertical;
			body_scroll_view.Padding = 0;
			// The fixed height of 500 keeps the button list inside the scroll view. Buttons beyond
			// that height scroll.
			body_scroll_view.HeightRequest = 500;

			//-------- bottoni della pagina principale secondo il layout
			// pulsante test Identify
			Frame b_test_Identify = new Frame ();
			ui_utility.set_menu_button (ref b_test_Identify, "Identify test", hand_bottone_Identify);
			// The Identify button is disabled as soon as it is built, and the lamp mode switch
			// below never re-enables it.
			ui_utility.disable_menu_button (ref b_test_Identify);

			// pulsante test CCT mono
			Frame b_test_CCT_mono = new Frame ();
			ui_utility.set_menu_button (ref b_test_CCT_mono, "CCT test mono", hand_bottone_CCT_mono);

			// pulsante test CCT dual
			Frame b_test_CCT_dual = new Frame ();
			ui_utility.set_menu_button (ref b_test_CCT_dual, "CCT test dual", hand_bottone_CCT_dual);

			// pulsante test RGBW
			Frame b_test_RGBW = new Frame ();
			ui_utility.set_menu_button (ref b_test_RGBW, "RGBW test", hand_bottone_RGBW);

			//------- in base allo stato corrente attivo il bottona lampada
			switch (application_bgloop.get_test_minimal_mode())
			{
			case application_bgloop.test_mode.CCT_MONO :
				ui_utility.disable_menu_button (ref b_test_CCT_dual);
				ui_utility.disable_menu_button (ref b_test_RGBW);
				break;
			case application_bgloop.test_mode.CCT_DUAL :
				ui_utility.disable_menu_button (ref b_test_RGBW);
				break;
			case application_bgloop.test_mode.RGBW :
				break;
			default :
				ui_utility.disable_menu_button (ref b_test_CCT_mono);
				ui_utility.disable_menu_button (ref b_test_CCT_dual);
				ui_utility.disable_menu_button (ref b_test_RGBW);
				break;
			}

			//------- imposto il layout del flex piazzamento e coppia verso down
			body_flex_layout.VerticalOptions = LayoutOptions.Start;
			body_flex_layout.JustifyContent = FlexJustify.End;
			body_flex_layout.AlignContent = FlexAlignContent.Start;
			// ColumnReverse stacks the children bottom-up, so the first one added (Identify) is
			// drawn lowest and RGBW is drawn on top.
			body_flex_layout.Direction = FlexDirection.ColumnReverse;

			//----- visualizzo gli oggetti nello spazio assegnato
			body_flex_layout.Children.Add(b_test_Identify);
			body_flex_layout.Children.Add(b_test_CCT_mono);
			body_flex_layout.Children.Add(b_test_CCT_dual);
			body_flex_layout.Children.Add(b_test_RGBW);
		}
	}
}
