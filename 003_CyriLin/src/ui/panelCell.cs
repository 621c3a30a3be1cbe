/*
 * Builds the row view for a list of nodes. panelcell lays out a black row holding a
 * slave-connection image, name and model labels and a light button, sized from the device's
 * display width. ItemCell is the row object whose properties the bindings read by name. Clicking
 * the button reads the bound ItemCell and calls its enlight_action with its ID, but only when
 * FW_major_24X is true. Debug calls bracket the constructor, the binding-context change and each
 * click.
 */
namespace CyriLin.ui {

    using System;
    using Xamarin.Forms.Xaml;
    using Xamarin.Forms;
    using Xamarin.Essentials;
    using CyriLin.common_code;
    using CyriLin.debug;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class panelcell : ViewCell {

        /// <summary>
        /// Read only by the button initializers; while it is false, both conditions pick the 0.8
        /// opacity and the light_on image.
        /// </summary>
        private bool isIdentifying;
        /// <summary>
        /// Static, so one counter is shared by every panelcell instance; it is incremented only
        /// inside the constructor's if (f) block.
        /// </summary>
        private static int call_number;
        private string msg_on_binding_context_changed = "OnBindingContextChanged";

        /// <summary>
        /// The framework calls this when a row object is assigned to the cell; the base call runs
        /// first so BindingContext and the bindings are updated before the data is read.
        /// </summary>
        protected override void OnBindingContextChanged() {
            bool f = false;

            my_debug.event_tag_start (f, msg_on_binding_context_changed, my_debug.page_tag.DEVICE_SEL);

            base.OnBindingContextChanged();

            if (BindingContext!=null) {
                // The cast throws InvalidCastException if the context is anything other than an
                // ItemCell.
                ItemCell data =  ((ItemCell)BindingContext);
                my_debug.message_tag(f,  "data.name : " + data.name, device_selection_page.page_tag);
                my_debug.message_tag(f, "data.id   : " + data.ID.ToString(), device_selection_page.page_tag);
                
            }

            my_debug.event_tag_end (f, msg_on_binding_context_changed, my_debug.page_tag.DEVICE_SEL);
        }
        private string msg_panel_cell = "panelcell";
        private bool new_mode = true;
        static private string chiamante = "";
     
        public panelcell(){

            bool f = false;
            my_debug.constructors_tag_start(f, msg_panel_cell, device_selection_page.page_tag);
            if(f) {
                call_number +=1;
                // D2 pads to at least two digits: a count of 7 gives "<panecell_costruct_call>
                // 07", while 123 stays "123"; the static chiamante text is appended after a space.
                string cstr = "<panecell_costruct_call> " + String.Format("{0:D2}", call_number);
                cstr = cstr + " " + chiamante;
                my_debug.message_tag(true, cstr, device_selection_page.page_tag);
            }

            //Gets the diplay width of the device  
            var width = DeviceDisplay.MainDisplayInfo;
            // Dividing pixels by density gives device-independent units: 1080 pixels at density 3
            // gives 360, so node_info requests 360 - 115 = 245.
            var cell_width = width.Width / width.Density;

            //Node description
            var name = new Label {
                TextColor = Color.White,
                StyleId = "name",
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
                MaxLines = 1
            };
            name.SetBinding(Label.TextProperty, new Binding("name"));

            //Node model definition
            var model = new Label {
                TranslationY = -6,
                TextColor = Color.White.MultiplyAlpha(0.5),
                StyleId = "model",
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                MaxLines = 1
            };
            model.SetBinding(Label.TextProperty, new Binding("model"));

            //Node enlightment button
            var enlight_button = new Button {
                BackgroundColor = Color.Transparent,
                TextColor = Color.White,
                Opacity = node_list.get_node_num() > 0 && isIdentifying ? 1 : 0.8,
                ImageSource = ImageSource.FromResource(node_list.get_node_num() > 0 && isIdentifying ? "CyriLin.images.light_off.png" : "CyriLin.images.light_on.png"),
                ContentLayout = new Button.ButtonContentLayout(Button.ButtonContentLayout.ImagePosition.Left, 0)
               
            };
            string msg_enlight_btn = "identify_btn";
            // The handler reads BindingContext at click time, not at construction, so it acts on
            // whichever row the cell shows when clicked.
            enlight_button.Clicked += (s, args) => {
                    my_debug.debug_CRLF();
                    my_debug.event_tag_start(true, msg_enlight_btn, device_selection_page.page_tag);
                    if (BindingContext!=null) {
                        ItemCell data =  ((ItemCell)BindingContext);
                        my_debug.message_tag(true, "name    : " +  data.name, device_selection_page.page_tag);
                        my_debug.message_tag(true, "address : " +  (String.Format("{0:D3}", data.address)), device_selection_page.page_tag);
                        // Rows without FW_major_24X only log a message; when the flag is set, a
                        // null enlight_action throws NullReferenceException.
                        if (data.FW_major_24X) {
                            data.enlight_action(data.ID);
                            // start_stop is read after the action runs, so the log shows any value
                            // the action just set.
                            my_debug.message_tag(true, "action  : " +  (data.start_stop ? "set" : "reset"), device_selection_page.page_tag);
                        } else {
                            my_debug.message_tag(true, 
                                device_selection_page.msg_firmware_old, 
                                device_selection_page.page_tag);
                        }
                    }
                    my_debug.event_tag_end(true, msg_enlight_btn, device_selection_page.page_tag);
                };
            // Once a context is set, the row's enlight_opacity replaces the opacity from the
            // initializer.
            enlight_button.SetBinding(Button.OpacityProperty, new Binding("enlight_opacity"));
            // The row's enlight_source replaces the image from the initializer in the same way.
            enlight_button.SetBinding(Button.ImageSourceProperty, new Binding("enlight_source"));

            //list id for debugging
            int list_id = -1;
            // When the constructor runs before any context is assigned, this branch is skipped and
            // list_id stays -1.
            if (BindingContext != null) {
                ItemCell data = ((ItemCell)BindingContext);
                list_id=data.ID;
            }else {
                my_debug.message_tag(f, "nullBinding", device_selection_page.page_tag);
            }
            my_debug.message_tag(f, "list id:" + list_id.ToString(), device_selection_page.page_tag);
            //Node slave connection
            var slave_button = new Frame() {
                MinimumWidthRequest = 45,
                Padding = new Thickness(21, 0, 0, 0),
                BackgroundColor = Color.Transparent,
                Content = new Image {
                    Source = ImageSource.FromResource("CyriLin.images.slave.png")
                }
            };
            // The bound command_mode image replaces slave.png once a context is set.
            slave_button.Content.SetBinding(Image.SourceProperty, new Binding("command_mode"));

            //Side column with descriptive information of the connected node
            var node_info = new StackLayout {
                WidthRequest = cell_width - (115),
                BackgroundColor = Color.Black,

                // trick to center
                Margin = new Thickness(15, 0, 15, 0),

                Orientation = StackOrientation.Vertical,
                Children =
                {
                    name,
                    model
                }
            };

            //Raw column of the light button
            var row_node = new StackLayout {
                Padding = new Thickness(3, 0),
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.Black,
                Children =
                {
                    slave_button,
                    node_info,
                    enlight_button
                }
            };

            //identifier frame of each node
            var item_grid = new Frame {
                Padding = 0,
                Content = row_node
            };


            //Rendering of the table entry
            var line = new Frame{
                HeightRequest = 2,
                Padding = 0,
                Margin = 0,
                BackgroundColor = Color.FromHex("#222222"),
            };
            // A 2-unit dark frame under each row frame acts as the separator between entries.
            var item_table = new StackLayout {
                Padding = 0,
                Margin = 0,
                BackgroundColor = Color.Black,
                Children =
                {
                    item_grid,
                    line
                }
            };
            
            var View_Aspect = new Frame {
                WidthRequest = cell_width,
                Padding = new Thickness(0),
                Margin = 0,
                BackgroundColor = Color.Black,
                Content = item_table
            };
            // Assigned after the whole tree is built, so the cell shows the finished layout.
            View = View_Aspect;
            my_debug.constructors_tag_end(f, msg_panel_cell, device_selection_page.page_tag);
        }
    }

    ///---------------------------------.
    ///     Node representation class    |
    ///---------------------------------'--------------------------------------
    public class ItemCell{

        /// <summary>
        /// This value is passed to enlight_action and written to the debug log.
        /// </summary>
        public int ID { get; set; } // ID della scheda nella lista dei nodi
        public string name { get; set; }
        public Color item_color { get; set; }
        public bool start_stop { get; set; }
        public panel_model model { get; set; }
        /// <summary>
        /// Logged with D3 padding, so an address of 5 shows as "005".
        /// </summary>
        public byte address { get; set; }
        public bool FW_major_24X { get; set; }
        /// <summary>
        /// ItemCell has plain auto-properties and does not implement INotifyPropertyChanged, so
        /// bound views read these values when the context is set; later changes are not pushed to
        /// the cell.
        /// </summary>
        public double enlight_opacity { get; set; }
        public ImageSource enlight_source { get; set; }
        /// <summary>
        /// Receives the row's ID when the light button is clicked.
        /// </summary>
        public Action<int> enlight_action { get; set; }
        public ImageSource command_mode { get; set; }
        
         /// <summary>
         /// Every new row object writes a debug message.
         /// </summary>
         public ItemCell() {
            my_debug.message_tag(true , "ItemCell costructor ...", device_selection_page.page_tag);
         }

    }
}
