/*
 * Shows the configuration menu for one panel node, or for all nodes at once when the address is
 * 255, and lets the user switch the panel between DMX and Bluetooth command mode. The constructor
 * reads the node's record from node_list, picks the panel model and its func_map, then draws the
 * page, the mode frames and the labels, in that order. A mode tap writes the new mode to the page
 * fields, to node_data and to node_list. It then rebuilds the frames and sends the mode to the
 * module through user_interface_API. The menu frames push the device settings, DMX options or
 * pickers page, or open the name overlay, whose confirm handler stores the new name and sends it
 * to the module.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CyriLin.my_code;
using Xamarin.Essentials;
using Newtonsoft.Json;
using Talralor.BleLibrary;
using Talralor.BleLibrary.Extension;
using CyriLin.common_code;
using CyriLin.debug;


namespace CyriLin.ui
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class top_menu_page : ContentPage
	{
		/// <summary>
		/// These strings are only labels passed to my_debug start, end and message calls, so each
		/// method or event can be found in the log.
		/// </summary>
		private static string msg_top_menu_page					= "top_menu_page";
		private static string msg_redraw_message				= "redraw_message";
		private static string msg_drawUI						= "drawUI";
		private static string msg_setModeTapGesture				= "set_mode_tap_gesture";
		private static string msg_mode_change_event				= "command_mode_change";
		private static string msg_BLE_DMX_change				= "mode_BLE_DMX_chanded";
		private static string msg_on_device_setting_tapped		= "on_device_setting_tapped";
		private static string msg_on_DMX_options_tapped			= "on_DMX_options_tapped";
		private static string msg_on_edit_name_tapped			= "on_edit_name_tapped";
		private string msg_icona_indietro						= "bottone indietro";
		private string msg_updateUI								= "update_mode_frame";
		private string msg_on_close_edit_name_tapped			= "on_close_edit_name_tapped";
		private string msg_on_settings_tapped					= "on_settings_tapped";

		//---------------------------
		//			Variabili
		//---------------------------
		CyriLin.debug.my_debug.page_tag page_tag;

		// Indirizzo del pannello da configurare
		private int node_address;

		// modalità del comando
		CyriLin.common_code.cmd_mode panel_command_mode;

		// modello del pannello che deve essere configurato
		CyriLin.common_code.panel_model panel_model;

		// mappa che indica quali opzioni sono abilitate per questo modello di pannello
		CyriLin.common_code.func_enable_map func_map = new CyriLin.common_code.func_enable_map();

		// nome del pannello che deve essere configurato
		string panel_name;

		// se è vero si trata di un broadcast
		bool broad_mode;
		
		// abilitazione dei riquadroti (statici)
		bool ena_dev_setting;
		/// <summary>
		/// Written, together with ena_dev_setting, by crea_menu_common_code each time the menu is
		/// built, and read by the tap handlers. A tap therefore opens nothing while the menus were
		/// last drawn disabled, as in DMX mode.
		/// </summary>
		bool ena_dmx_opzion;
		bool ena_edit_name;

		// dati BLE restituiti dal modulo
		CyriLin.common_code.node_list.node_item node_data;

		// variabili per evitare chiamate multiple ad alcune funzionalità
		bool device_setting_tap_installed;
		/// <summary>
		/// Set once the matching tap handler is attached. update_command_mode_frame reruns the menu
		/// builders after every mode change, and these flags keep each handler from being attached
		/// more than once over the page's life.
		/// </summary>
		bool DMX_opzion_tap_installed;
		bool edit_name_tap_installed;

		// identificativi dei riquadri del menu
		private enum menu_id : int
		{
			/// <summary>
			/// crea_menu_common_code switches on these values to choose which enable flag and which
			/// tap handler a frame gets.
			/// </summary>
			DEV_SETT = 1,
			DMX_OPZION = 2,
			EDIT_NAME = 3,
		}

		//---------------------------
		//			Metodi
		//---------------------------

		public top_menu_page(int address)
		{
			// Set first, since every debug call in the constructor passes page_tag.
			page_tag = CyriLin.debug.my_debug.page_tag.TOP_MENU;
            CyriLin.debug.my_debug.constructors_tag_start(true, msg_top_menu_page, page_tag);

            // Must run before drawUI and the other setup calls below, which all touch elements
            // named in the XAML.
            InitializeComponent();

			// indirizzo del nodo
			node_address = address;
			// Address 255 selects broadcast mode: the page shows "All mode" and hides the name,
			// the model and the edit-name frame.
			broad_mode = ((node_address == 255) ? true : false);

            // reperimento dati dalla lista BLE
            //--------------------------------------
            string stm;
            // On success node_data is filled through ref. On failure set_default_data fills it, so
            // the later reads of user_name, firmware versions and command mode still have values.
            // With address 7 the log reads "007", since D3 pads to three digits.
            if (CyriLin.common_code.node_list.get_node_data_addr(node_address, ref node_data))
			{
				stm = "dati nodo BLE OK addr=";
				stm = stm + string.Format("{0:D3}  ", node_address);
				stm = stm + "modello:" + node_data.model.ToString();
				my_debug.message_tag(true, stm, page_tag);
			}
            else
            {
				my_debug.message_tag(true, "dati nodo BLE failure ...", page_tag);
				CyriLin.common_code.node_list.set_default_data(ref node_data);
            }

			// reperimento modello del pannello
			panel_model = CyriLin.common_code.panel_model.INVALID;
			// In broadcast mode the model is the list's minimum model rather than one node's
			// model, and func_map is then looked up for that model.
			if (broad_mode)
			{
				panel_model = CyriLin.common_code.node_list.get_list_minimum_model();
			}
			else
			{
				CyriLin.common_code.node_list.get_node_model(node_address, ref panel_model);
			}

			// reperimento func_map
			func_map = CyriLin.common_code.panel_utility.get_func_map(panel_model);

			// reperimento nome del pannello
			panel_name = node_data.user_name;

			// recupero command_mode
			panel_command_mode = (CyriLin.common_code.cmd_mode)(((ushort)node_data.command_mode) & 0x7F);

            // The command mode above keeps only the low seven bits of the stored value, so a
            // stored 0x81 reads as 0x01. With ena_prt false, the three setup calls below skip
            // their start and end tags. They must run after panel_model, node_data and
            // panel_command_mode are set, because they read them.
            bool ena_prt = false;

			// Dimensionamneto interfaccia utente
			//--------------------------------------
			drawUI(ena_prt);

			// disegna i mode frames
			update_command_mode_frame(ena_prt);

			// scrive nel messaggistico
			redraw_message(ena_prt);

            CyriLin.debug.my_debug.constructors_tag_end(true, msg_top_menu_page, page_tag);
		}

		//---------------------------------------------
		//					redraw_message
		//---------------------------------------------
		private void redraw_message(bool ena_dbg)
        {
			my_debug.metod_tag_start(ena_dbg, msg_redraw_message, page_tag);

			// scrittura del modo di funzionamento
			page_title.Text = ((broad_mode) ? "All mode" : "Single mode");

			// aggiusta il titolo in base al dispositivo
			title_container.Padding = new Thickness(0, ((Device.RuntimePlatform == Device.iOS) ? 15 : 9), 0, 0);

			// scrittura della ragione sociale, del modello e del nome del pannello
			lbl_panel_name.Text = ((broad_mode) ? "" : panel_name);
			// In broadcast mode the name and model labels are emptied and hidden, since no single
			// panel is selected. The firmware labels are still filled from node_data, whatever
			// get_node_data_addr or set_default_data left there for address 255.
			lbl_panel_name.IsVisible = !broad_mode;

			// scrittura versioni firmware
			firmware_version_label.Text = CyriLin.common_code.node_list.FW_vers_to_str(node_data.FW_panel);
			radio_version_label.Text = CyriLin.common_code.node_list.FW_vers_to_str(node_data.FW_radio);

			lbl_model.Text = ((broad_mode) ? "" : panel_model.ToString());
			lbl_model.IsVisible = !broad_mode;

			edit_name_container.IsVisible = !broad_mode;

			my_debug.metod_tag_end(ena_dbg, msg_redraw_message, page_tag);
		}

		//---------------------------------------------
		//					OnAppearing
		//---------------------------------------------
		protected override void OnAppearing()
        {
			// Records this page as the current one in global_data before anything else runs for
			// the event.
			global_data.update_page(CyriLin.common_code.page_select.TOPMENU);

			my_debug.debug_CRLF();
			my_debug.ident_set_level(1);
			my_debug.message_tag(true, "*----------------------------*", page_tag);
			my_debug.message_tag(true, "* Entrato in \"Top Menu\" page *", page_tag);
			my_debug.message_tag(true, "*----------------------------*", page_tag);

			my_debug.event_tag_start(true, my_debug.msg_OnAppearing, page_tag);
			// The outer container is set back to full opacity each time the page appears.
			outer_container.Opacity = 1;
            base.OnAppearing();
			my_debug.event_tag_end(true, my_debug.msg_OnAppearing, page_tag);
		}

		//---------------------------------------------
		//					OnDisappearing
		//---------------------------------------------
		protected override void OnDisappearing()
		{
			my_debug.event_tag_start(true, my_debug.msg_OnDisappearing, page_tag);
			base.OnDisappearing();
			my_debug.event_tag_end(true, my_debug.msg_OnDisappearing, page_tag);
		}

		/// <summary>
		/// Returning true consumes the hardware back press, so only popPage runs. This is the same
		/// path as the on-screen back arrow.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
			my_debug.event_tag_start(true, msg_icona_indietro, page_tag);
			popPage();
			my_debug.event_tag_end(true, msg_icona_indietro, page_tag);
			return true;
		}

		private void popPage()
		{
			// PopAsync is not awaited, so popPage returns before the pop finishes.
			Navigation.PopAsync();
		}

		//---------------------------------------------
		//					setup delle pagine
		//---------------------------------------------
		private void drawUI(bool ena_print)
        {
			my_debug.metod_tag_start(ena_print, msg_drawUI, page_tag);

			DisplayInfo displayInfo = DeviceDisplay.MainDisplayInfo;
			// Widths are in device-independent units, found by dividing pixels by density and then
			// subtracting 150. For example, 1080 px at density 2.75 gives about 392.7, so the name
			// field is about 242.7 wide.
			double width = (displayInfo.Width / displayInfo.Density) - 150;
			double height = (displayInfo.Height / displayInfo.Density) / 2;

			FlexLayout editNameFlex = this.FindByName<FlexLayout>("editNameFlex");
			Label editNameLabel = this.FindByName<Label>("editNameLabel");

			nameFieldContainer.WidthRequest = width;
			nameField.WidthRequest = width;

			// The outer stack is made as tall as the whole screen, in the same units as above.
			outer_stack.HeightRequest = displayInfo.Height / displayInfo.Density;

			Image close_img = new Image();
			close_img.Source = ImageSource.FromResource("CyriLin.images.close.png");

			// The round close button for the name overlay is built in code. On iOS it is shifted
			// down 12 units.
			Frame close_bg = new Frame()
			{
				WidthRequest = 22,
				HeightRequest = 22,
				Padding = new Thickness(20),
				CornerRadius = 31,
				BackgroundColor = Color.FromHex("#333333"),
				BorderColor = Color.FromHex("#666666"),
				Content = close_img,
				Scale = .88,
				TranslationY = ((Device.RuntimePlatform == Device.iOS) ? 12 : 0),
			};

			// The round button in the edit-name header hides the overlay and ends name entry; the
			// name is kept only when Confirm is pressed.
			TapGestureRecognizer onCloseEditName = new TapGestureRecognizer();
			onCloseEditName.Tapped += (s, e) =>
			{
				Frame edit_name_frame = this.FindByName<Frame>("edit_name");
				nameField.Unfocus();
                edit_name_frame.IsVisible = false;
				// name entry ends here too, as on Confirm
				CyriLin.common_code.user_interface_API.on_page_exit();
            };

			close_bg.GestureRecognizers.Add(onCloseEditName);

			FlexLayout close_button_flex = new FlexLayout()
			{
				Padding = 0,
				VerticalOptions = LayoutOptions.End,
				JustifyContent = FlexJustify.End,
				AlignItems = FlexAlignItems.Start,
				Margin = new Thickness(0, 0, 0, 12),
				Children = {
					close_bg
				}
			};

			// The header's content is replaced by the close button each time drawUI runs; the
			// constructor calls drawUI once.
			edit_name_header.Content = close_button_flex;

			close_icon.Source = ImageSource.FromResource("CyriLin.images.arrow-back.png");

			// icona indietro
			TapGestureRecognizer on_close_top_menu = new TapGestureRecognizer();
			string send_msg_icon_back = "icona indietro";
			on_close_top_menu.Tapped += (s, e) =>
			{
				my_debug.event_tag_start(true, send_msg_icon_back, page_tag);
				// The back arrow pops this page, back to the device selection page, as the
				// hardware back button does.
				popPage();
				my_debug.event_tag_end(true, send_msg_icon_back, page_tag);
			};

			// The back arrow is the XAML close_button; its image is set above from the arrow-back
			// resource.
			close_button.GestureRecognizers.Add(on_close_top_menu);

			my_debug.metod_tag_end(ena_print, msg_drawUI, page_tag);
		}

		//---------------------------------------------
		//			Bottoni variavili a seconda dello stato e del modello
		//---------------------------------------------
		private void crea_bottone_GO(bool enabled)
		{
			// A disabled GO button is drawn at half opacity and gets no Clicked handler, so in DMX
			// mode tapping it does nothing.
			Button go_button = new Button()
			{
				BackgroundColor = Color.White,
				Opacity = ((enabled) ? 1 : .5),
				TextColor = Color.Black,
				Text = "GO",
				CornerRadius = 23,
				Padding = new Thickness(12, 0, 12, 0),
				ImageSource = ImageSource.FromResource("CyriLin.images.forward_black.png"),
				ContentLayout = new Button.ButtonContentLayout(Button.ButtonContentLayout.ImagePosition.Left, 12),
			};

			if (enabled)
			{
				string send_msg_bottone_go = "bottone GO";
				go_button.Clicked += (s, args) =>
				{
					my_debug.event_tag_start(true, send_msg_bottone_go, page_tag);
					// The pickers page gets the same address and func_map as this page, so in
					// broadcast mode it receives 255 and the minimum model's options.
					Navigation.PushAsync(new pickers_page(node_address, func_map));
					my_debug.event_tag_end(true, send_msg_bottone_go, page_tag);
				};
			}

			// Each call replaces the container's content, so the previous button and its handler
			// are dropped.
			goForwardContainer.Content = go_button;
		}

		private void crea_device_setting(bool enabled)
		{
			// crea il frame container
			crea_menu_common_code(ref dev_setting_container, "Device setting", menu_id.DEV_SETT, enabled);
		}

		private void crea_DMX_opzion(bool enabled)
		{
			// crea il frame container
			crea_menu_common_code(ref dmx_options_container, "DMX opzion", menu_id.DMX_OPZION, enabled);
		}

		private void crea_edit_name(bool enabled)
		{
			// crea il frame container
			crea_menu_common_code(ref edit_name_container, "Edit name", menu_id.EDIT_NAME, enabled);
		}

		/// <summary>
		/// Fills top_frame with a label and an arrow, which is the back-arrow image turned 180
		/// degrees to point right. Both are at half opacity when disabled. The enabled value is
		/// saved in the matching ena_ flag for the tap handler. The frame is passed by ref, but
		/// only its properties and content change.
		/// </summary>
		private void crea_menu_common_code(ref Frame top_frame, string menu_text, menu_id select, bool enabled)
		{
			// crea gli oggetti
			Label dev_setting = new Label();
			dev_setting.Text = menu_text;
			dev_setting.TextColor = Color.White;
			dev_setting.FontSize = 17;
			dev_setting.Opacity = ((enabled) ? 1 : .5);

			Image dev_setting_img = new Image();
			dev_setting_img.Source = ImageSource.FromResource("CyriLin.images.arrow-back.png");
			dev_setting_img.Rotation = 180;
			dev_setting_img.WidthRequest = 15;
			dev_setting_img.Opacity = ((enabled) ? 1 : .5);

			// front ends dei frame dei quadri
			FlexLayout device_setting_flex = new FlexLayout()
			{
				JustifyContent = FlexJustify.SpaceBetween,
				AlignItems = FlexAlignItems.Center,
				Children = {
						dev_setting,
						dev_setting_img,
					}
			};

			// frame tap
			TapGestureRecognizer frame_tap = new TapGestureRecognizer();

			// installa la gesture sul click del frame
			switch (select)
			{
				case menu_id.DEV_SETT:
					ena_dev_setting = enabled;
					// Every call adds a fresh TapGestureRecognizer to the frame, but only the
					// first call for each menu attaches a handler to it.
					if (!device_setting_tap_installed)
					{
						device_setting_tap_installed = true;
						frame_tap.Tapped += (s, e) =>
						{
							OnDeviceSettingsTapped(s, e);
						};
					}
					break;

				case menu_id.DMX_OPZION:
					ena_dmx_opzion = enabled;
					if (!DMX_opzion_tap_installed)
					{
						DMX_opzion_tap_installed = true;
						frame_tap.Tapped += (s, e) =>
						{
							OnDmxOptionsTapped(s, e);
						};
					}
					break;

				case menu_id.EDIT_NAME:
					ena_edit_name = enabled;
					if (!edit_name_tap_installed)
					{
						edit_name_tap_installed = true;
						frame_tap.Tapped += (s, e) =>
						{
							OnEditNameTapped(s, e);
						};
					}
					break;
			}

			top_frame.GestureRecognizers.Add(frame_tap);

			// content
			top_frame.Content = device_setting_flex;
		}

		//---------------------------------------------
		//			Update UI
		//---------------------------------------------

		private void update_command_mode_frame(bool ena_print)
        {
			my_debug.metod_tag_start(ena_print, msg_updateUI, page_tag);

			// pulisce il model_stack
			modes_stack.Children.Clear();

			string stm = "command_mode = " + panel_command_mode.ToString();
			my_debug.message_tag(true, stm, page_tag);

			bool dmx_green; 
			bool bt_green;

			// BLE enables GO and all three menus, and DMX draws them disabled. Any other mode
			// leaves GO and the menu containers as they were and highlights neither mode item.
			switch (panel_command_mode)
			{
				case CyriLin.common_code.cmd_mode.BLE:
					dmx_green = false;
					bt_green = true;
					crea_bottone_GO(true);
					crea_device_setting(true);
					crea_DMX_opzion(true);
					crea_edit_name(true);
					break;

				case CyriLin.common_code.cmd_mode.DMX:
					dmx_green = true;
					bt_green = false;
					crea_bottone_GO(false);
					crea_device_setting(false);
					crea_DMX_opzion(false);
					crea_edit_name(false);
					break;

				default:
					dmx_green = false;
					bt_green = false;
					break;
			}

			// Both mode items are rebuilt on every call after modes_stack is cleared, so only the
			// current pair is on screen with its tap handlers.
			Frame dmx_btMode = buildModeItem("DMX", dmx_green);
			Frame bt_btMode = buildModeItem("Bluetooth", bt_green);

			setModeTapGesture(dmx_btMode, CyriLin.common_code.cmd_mode.DMX);
			setModeTapGesture(bt_btMode, CyriLin.common_code.cmd_mode.BLE);

			modes_stack.Children.Add(dmx_btMode);
			modes_stack.Children.Add(bt_btMode);

			my_debug.metod_tag_end(ena_print, msg_updateUI, page_tag);
		}

		private Frame buildModeItem(string name, bool focused)
		{
			DisplayInfo displayInfo = DeviceDisplay.MainDisplayInfo;
			// Each item is half of the screen width less 31 units, so two fit side by side. At
			// 392.7 units wide, each is about 180.8.
			double width = ((displayInfo.Width / displayInfo.Density) - 31) / 2;

			return new Frame()
			{
				Opacity = focused && !isKickass() ? 1 : .55,
				Padding = new Thickness(0, 15),
				Margin = new Thickness(0, 6, 0, 0),
				WidthRequest = width,
				BackgroundColor = Color.FromHex("#333333"),
				BorderColor = Color.FromHex("#666666"),
				HorizontalOptions = LayoutOptions.Center,
				CornerRadius = 24,
				Content = new Label
				{
					Text = name,
					FontAttributes = FontAttributes.Bold,
					HorizontalTextAlignment = TextAlignment.Center,
					TextColor = Color.White
				}
			};
		}

		/// <summary>
		/// For Kickass models no recognizer is added, so their mode cannot be changed from this
		/// page.
		/// </summary>
		private void setModeTapGesture(Frame button, CyriLin.common_code.cmd_mode new_mode)
		{
			my_debug.metod_tag_start(false, msg_setModeTapGesture, page_tag);

			bool ena_prt = false;

			// deve provvedere a cambiare il modello
			// di funzionamento verso il pannello
			if (!isKickass())
			{
				TapGestureRecognizer mode_tap_gesture = new TapGestureRecognizer();
				System.Console.WriteLine("setModeTapGesture !isKickass");
				mode_tap_gesture.Tapped += (sender, e) =>
				{
					my_debug.event_tag_start(true, msg_mode_change_event, page_tag);

					// salva lo stato del modo di funzionamento
					panel_command_mode = new_mode;
					// The new mode is stored in the field, in node_data and in node_list before
					// hand_BLE_DMX_change, which reads panel_command_mode both to redraw and to
					// choose what to send. Tapping the mode already selected sends it again.
					node_data.command_mode = panel_command_mode;
					CyriLin.common_code.node_list.set_command_mode(node_address, panel_command_mode);
				   
					// segnala al modulo BLE/DMX il nuovo stato
					hand_BLE_DMX_change();

					my_debug.event_tag_end(true, msg_mode_change_event, page_tag);
				};

				button.GestureRecognizers.Add(mode_tap_gesture);
			}

			my_debug.metod_tag_end(ena_prt, msg_setModeTapGesture, page_tag);
		}

		//---------------------------------------------
		//			GESTIONE CAMBIO MODO BLE/DMX
		//---------------------------------------------

		private void hand_BLE_DMX_change()
        {
			my_debug.metod_tag_start(true, msg_BLE_DMX_change, page_tag);

			string stm = "selezionato modo " + string.Format("{0:D2}", (ushort)panel_command_mode);
			my_debug.message_tag(true, stm, page_tag);

			// The frames are redrawn first, so the page shows the new mode before
			// user_interface_API sends it to the module.
			update_command_mode_frame(false);

			if (!isKickass())
			{
				switch (panel_command_mode)
				{
					case CyriLin.common_code.cmd_mode.DMX:
						CyriLin.common_code.user_interface_API.select_mode_DMX();
						break;
					case CyriLin.common_code.cmd_mode.BLE:
						CyriLin.common_code.user_interface_API.select_mode_Bluetooth();
						break;
					case CyriLin.common_code.cmd_mode.MANUAL:
						CyriLin.common_code.user_interface_API.select_mode_manual();
						break;
					default:
						break;
				}
			}

			my_debug.metod_tag_end(true, msg_BLE_DMX_change, page_tag);
		}

		//---------------------------------------------
		//			Eventi
		//---------------------------------------------
		private async void OnDeviceSettingsTapped(object sender, EventArgs args)
		{
			my_debug.event_tag_start(true, msg_on_device_setting_tapped, page_tag);

			// ena_dev_setting is false when the menus were drawn disabled, so the tap is logged
			// but no page opens.
			if (ena_dev_setting)
			{
				((Frame)sender).IsEnabled = false;

				Frame _frame = sender as Frame;
				// The frame is enabled again only once the page is pushed.
				await Navigation.PushAsync(new device_settings(node_address));

				_frame.IsEnabled = true;
			}

			my_debug.event_tag_end(true, msg_on_device_setting_tapped, page_tag);
		}

		private async void OnDmxOptionsTapped(object sender, EventArgs args)
		{
			my_debug.event_tag_start(true, msg_on_DMX_options_tapped, page_tag);

			// Kickass models never open DMX options, even in BLE mode. The frame is disabled while
			// PushAsync is awaited, so a second tap cannot push a second page in the meantime.
			if (ena_dmx_opzion && !isKickass())
			{
				((Frame)sender).IsEnabled = false;

				Frame _frame = sender as Frame;
				await Navigation.PushAsync(new dmx_options_page(node_address));

				_frame.IsEnabled = true;
			}

			my_debug.event_tag_end(true, msg_on_DMX_options_tapped, page_tag);
		}

		private void OnEditNameTapped(object sender, EventArgs args)
		{
			my_debug.event_tag_start(true, msg_on_edit_name_tapped, page_tag);

			if (ena_edit_name)
			{
				Frame edit_name_frame = this.FindByName<Frame>("edit_name");

                // The BLE module is told that name entry has begun; on_page_exit is sent when
                // Confirm or the round close button is pressed, even if the name is empty.
                CyriLin.common_code.user_interface_API.on_page_panelname_entry(true);

                // The stored name is edited as it is, braces included.
                string temp_name = panel_name;
				// Trailing spaces are trimmed before the name is shown, and the field then accepts
				// at most 16 characters.
				nameField.Text = temp_name.TrimEnd();
				nameField.MaxLength = 16;
				edit_name_frame.IsVisible = true;
				nameField.Focus();
			}

			my_debug.event_tag_end(true, msg_on_edit_name_tapped, page_tag);
		}

		private void OnCloseEditNameTapped(object sender, EventArgs args)
		{
			my_debug.event_tag_start(true, msg_on_close_edit_name_tapped, page_tag);

			Frame edit_name_frame = this.FindByName<Frame>( "edit_name" );

			// A null or empty name is ignored: the overlay stays open and nothing is stored or
			// sent to the module.
			if ((nameField.Text != null) && (nameField.Text != ""))
			{
				nameField.Unfocus();
				edit_name_frame.IsVisible = false;
				// The name goes to the field, the label, node_data and node_list. The device
				// selection page is told next, and only after that is the name sent to the BLE
				// module.
				panel_name = nameField.Text;
				lbl_panel_name.Text = panel_name;
				node_data.user_name = panel_name;

				CyriLin.common_code.node_list.set_node_name(node_address, panel_name);
				device_selection_page.on_name_changed(panel_name, node_address);

				my_debug.message_tag(true, "<invio nome del pannello al modulo BLE>", page_tag);

				CyriLin.common_code.user_interface_API.set_device_name(panel_name);
			}

			CyriLin.common_code.user_interface_API.on_page_exit();

            my_debug.event_tag_end(true, msg_on_close_edit_name_tapped, page_tag);
        }

		private async void OnSettingsTapped(object sender, EventArgs e)
		{
			my_debug.event_tag_start(true, msg_on_settings_tapped, page_tag);

			// Pushes terms_page and waits for the push to finish before the end tag is logged.
			await Navigation.PushAsync(new terms_page());

			my_debug.event_tag_end(true, msg_on_settings_tapped, page_tag);
		}

		//---------------------------------------------
		//			Utility methods
		//---------------------------------------------
		private bool isKickass()
		{
			// Matches the lowercased enum name, so any model whose name contains "kickass" in any
			// case counts, and INVALID does not.
			return (panel_model.ToString().ToLower().Contains("kickass") == true);
        }
    }
}
