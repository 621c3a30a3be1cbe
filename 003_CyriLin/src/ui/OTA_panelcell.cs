/*
 * Builds one row of a list for choosing an item: a master or slave icon, a name and version label
 * pair, and a light button. The constructor builds the view tree once and binds the labels and the
 * button to properties of an OTA_ItemCell. OnBindingContextChanged then sets the icon from the
 * bound item's ID, since no item is bound while the constructor runs. Tapping the button hands the
 * item's ID to the item's own enlight delegate, so the row itself keeps no identify state beyond
 * its logging.
 */
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyriLin.ui
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public class OTA_panelcell : ViewCell
	{
		/// <summary>
		/// Row data bound to the cell: Name and Version fill the labels, EnlightOpacity and
		/// EnlightSource drive the button, and ID 0 selects the master icon.
		/// </summary>
		public class OTA_ItemCell
		{

			public int ID { get; set; }

			public string Name { get; set; }

			public string Version { get; set; }

			public bool Identify { get; set; }
			public double EnlightOpacity { get; set; }
			public ImageSource EnlightSource { get; set; }
			/// <summary>
			/// Set by the list's owner and called with ID on each tap; the click handler calls it
			/// without a null check, so it must be assigned before the button can be tapped.
			/// </summary>
			public System.Action<int> enlight;
		}


		private bool isIdentifying = false;
		// master or slave icon, chosen when the item is bound
		private Xamarin.Forms.Image role_image;

		/// <summary>
		/// Runs each time an item is bound or unbound; role_image is already built by the
		/// constructor, so only its Source changes here.
		/// </summary>
		protected override void OnBindingContextChanged()
		{
			bool is_log = false;

		

			debug.my_debug.event_tag_start(is_log, msg_on_binding_context_changed, loc_page_tag);

			base.OnBindingContextChanged();

			if (BindingContext != null)
			{
				// A binding context that is not an OTA_ItemCell throws InvalidCastException here.
				OTA_ItemCell data = (OTA_ItemCell)BindingContext;
				debug.my_debug.message_tag(is_log, "data.name : " + data.Name, loc_page_tag);
				debug.my_debug.message_tag(is_log, "data.id   : " + data.ID.ToString(), loc_page_tag);
				// Only an ID of 0 shows the master icon; every other ID shows the slave icon.
				role_image.Source = ImageSource.FromResource(data.ID == 0 ? "CyriLin.images.master.png" : "CyriLin.images.slave.png");
			}


			debug.my_debug.event_tag_end(is_log, msg_on_binding_context_changed, loc_page_tag);
		}

		string msg_on_binding_context_changed = "OnBindingContextChanged";


		#region tag

		string msg_OTA_panelcell = "OTA_panelcell";
		/// <summary>
		/// Static, so every cell shares one tag; each constructor call sets it to OTA_SELECTION
		/// again.
		/// </summary>
		static debug.my_debug.page_tag loc_page_tag;

		#endregion
		public OTA_panelcell()
		{
			bool is_log = false;
			loc_page_tag = CyriLin.debug.my_debug.page_tag.OTA_SELECTION;

			debug.my_debug.constructors_tag_start(is_log, msg_OTA_panelcell, loc_page_tag);



			Color seperator_color = Color.FromHex("#222222");

			var mainDisplayInfo = Xamarin.Essentials.DeviceDisplay.MainDisplayInfo;
			// Converts pixels to device-independent units, e.g. 1080 px at density 3 gives 360.
			var screenWidth = mainDisplayInfo.Width / mainDisplayInfo.Density;

			var nameLabel = new Label
			{
				TextColor = Color.White,

				StyleId = "Name",
				FontSize = 18,
				FontAttributes = FontAttributes.Bold,
				MaxLines = 1,

			};

			nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));

			var verisionLabel = new Label
			{
				TranslationY = -6,
				TextColor = Color.White.MultiplyAlpha(.5d),
				StyleId = "Version",
				FontSize = 14,
				FontAttributes = FontAttributes.Bold,
				MaxLines = 1,

			};

			verisionLabel.SetBinding(Label.TextProperty, new Binding("Version"));

			var enlightButton = new Button
			{
				BackgroundColor = Color.Transparent,
				TextColor = Color.White,
				Opacity = (CyriLin.common_code.node_list.get_node_num()  > 0 &&　isIdentifying) ? 1 : 0.8 ,
				ImageSource = ImageSource.FromResource(CyriLin.common_code.node_list.get_node_num() > 0 && isIdentifying ? "CyriLin.images.light_off.png" : "CyriLin.images.light_on.png"),
				ContentLayout = new Button.ButtonContentLayout(Button.ButtonContentLayout.ImagePosition.Left, 0),


			};

			string msg_enligth_btn = "enligth_btn";
			// This handler logs with a hard-coded true, so its messages appear whatever is_log is.
			enlightButton.Clicked += ( s, args) 
				                                =>        
				                                {
														debug.my_debug.debug_CRLF();
														debug.my_debug.event_tag_start(true,msg_enligth_btn, loc_page_tag);

														debug.my_debug.message_tag(true, "identify", loc_page_tag);

					                                       if (BindingContext != null)	
						                                       {
						                                           OTA_ItemCell data = (OTA_ItemCell)BindingContext;
                                                                   debug.my_debug.message_tag(true, "data.name     : " + data.Name, loc_page_tag);
																   debug.my_debug.message_tag(true, "isIdentifying : " + isIdentifying.ToString() +　" " + data.ID.ToString(), loc_page_tag);
						                                           // The cell only forwards the tap; what identifying
						                                           // does is left to the delegate.
						                                           data.enlight(data.ID);
						                                          }
														debug.my_debug.event_tag_end(true, msg_enligth_btn, loc_page_tag);								
															
								                                };

			// Binding here means the item's EnlightOpacity and EnlightSource, not isIdentifying,
			// decide the button's look after binding.
			enlightButton.SetBinding(VisualElement.OpacityProperty, new Binding("EnlightOpacity"));	
			enlightButton.SetBinding(Button.ImageSourceProperty, new Binding("EnlightSource"));
								

				// The cell is built before any BindingContext is assigned, so id stays -1 here and
				// the icon below is only the default; OnBindingContextChanged picks master or slave.
				int id = -1;
				if (BindingContext != null)	
				{                                 
					id = ((OTA_ItemCell)BindingContext).ID;
				}	
		                                       
			var imageFrame = new Frame
			{
				Padding = 0,
				Content = new StackLayout
				{
					Padding = new Thickness(3,0),
					Orientation = StackOrientation.Horizontal,
					BackgroundColor = Color.Black,
					Children =
					{
						new Frame
						{
							// Holds the role icon at a minimum of 45 units with a 21-unit left
							// inset.
							MinimumWidthRequest = 45,
							
							Padding = new Thickness(21,0,0,0),
							BackgroundColor = Color.Transparent,
							Content = role_image = new global::Xamarin.Forms.Image
							{
								
								Source = ImageSource.FromResource(id == 0 ? "CyriLin.images.master.png" : "CyriLin.images.slave.png"),
							},
						},
						new StackLayout
						{
							WidthRequest = screenWidth - 115,
							BackgroundColor = Color.Black,
							Margin=new Thickness(15,0,15,0),
							Orientation = StackOrientation.Vertical,
							Children = { nameLabel,verisionLabel }
						},
						enlightButton,
					}
				}
			};

			// Stacks the content row above a 1-unit high frame in the separator colour, which
			// draws the line between rows.
			var mainFrame = new Frame
			{

				WidthRequest = screenWidth,
				Padding = 0,
				Margin = 0,
				BackgroundColor = Color.Black,
				Content =
					new StackLayout
					{
						Padding = 0,
						Margin = 0,
						BackgroundColor = Color.Black,
						Children =
						{
							imageFrame,
							new Frame
							{
								HeightRequest=1,
								Padding=0,
								Margin=0,
								BackgroundColor=seperator_color,
							}

						},

					},
			};








			// Setting View makes mainFrame the content the list shows for this cell.
			View = mainFrame;
			debug.my_debug.constructors_tag_end(is_log,msg_OTA_panelcell, loc_page_tag);





		}
	}
}
