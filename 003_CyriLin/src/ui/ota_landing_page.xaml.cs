/*
 * Builds a Xamarin.Forms page entirely in code: a header, a ListView of device rows (name, model,
 * BLE address, firmware version) bound to an ObservableCollection, and two buttons. The
 * constructor sets page_tag before anything logs, hides the navigation bar, fills the list with
 * three entries, wires the buttons and starts getList without awaiting it. The first button writes
 * a text file, reads it back to the console along a path that depends on the platform, and then
 * appends a row. getList fetches a JSON firmware list over HTTP and deserializes it into FwHttp;
 * every failure is caught and logged through the debug helper with page_tag. OnAppearing and
 * OnDisappearing wrap their base calls in start/end debug messages.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Talralor.BleLibrary;
using Talralor.BleLibrary.Extension;
using System.Threading.Tasks;
using Talralor.DotNETLibrary;
using System.Net.Http;
using Newtonsoft.Json;

namespace CyriLin.ui {
    public partial class ota_landing_page : ContentPage {
        //devo indicare il TAG che mi indica quale pagina sto visualizzando
        private debug.my_debug.page_tag page_tag;

        //**************************************************************************************
        //
        //
        // definizioni items in list view
        //
        //
        //**************************************************************************************

        class OtaItemList {
            //*****************
            // costruttore
            //*****************

            public OtaItemList ( string name, string model, string bleaddr, string fwv ) {
                // Stores the four strings as given, with no null or format checks; each one is
                // shown by one Label in the row template.
                Name = name;
                Model = model;
                BleAddress = bleaddr;
                FirmwareVersion = fwv;
            }


            //*****************
            // proprietà
            //*****************

            public string Name { get; private set; }
            /// <summary>
            /// The setters are private and the class raises no change notifications, so a displayed
            /// row only changes if its item in the collection is replaced.
            /// </summary>
            public string Model { get; private set; }
            public string BleAddress { get; private set; }
            public string FirmwareVersion { get; private set; }

        }

        //**************************************************************************************
        //
        //
        // definizioni item response
        //
        //
        //**************************************************************************************
        public class FwHttp {
            /// <summary>
            /// Newtonsoft fills this field from the JSON key "firmware", matching
            /// case-insensitively by default; if the key is absent the field stays null.
            /// </summary>
            public string[] firmware;
        }

        Collection<string> itemListString;

        /// <summary>
        /// Text passed to the constructor's start and end debug calls, so both log lines carry the
        /// same label.
        /// </summary>
        private string msg_ota_landing_page;

        //**************************************************************************************
        //**************************************************************************************
        /// <summary>
        /// Qualche metodo inutile per provare cose
        /// </summary>
        public async void getList() {
            // A failed request or a reply without firmware entries is only logged.
            try {
                using HttpClient myHttpClient = new HttpClient ();  // Solo per test.
                using HttpResponseMessage response = await myHttpClient.GetAsync ("https://ota-server.example/firmware-list");
                // Prints the response's ToString, which includes the status code and headers, not
                // the body.
                Console.WriteLine(response);
                // The body is read whatever the status code. A non-JSON body throws inside
                // JsonConvert, and a body of "null" yields a null result; both end in the catch
                // below.
                FwHttp result = JsonConvert.DeserializeObject<FwHttp> (await response.Content.ReadAsStringAsync ());
                // If firmware is null this throws NullReferenceException, and an empty array such
                // as {"firmware":[]} throws IndexOutOfRangeException; both are caught and logged.
                String FirmwareAvailable = result.firmware[0];
            } catch (Exception exc) {
                // The method is async void, so callers cannot await it or see its exceptions; this
                // catch is the only place errors are handled.
                debug.my_debug.message_tag ( true, "<getList exception> " + exc.Message, page_tag );
            }
        }


        // costruttore
        public ota_landing_page () {

            //**********************************************************************************
            //**********************************************************************************
            //
            // imposto messaggio della pagina, per tutti i debug in questa pagina
            //
            //**********************************************************************************

            msg_ota_landing_page = "costruttore autoconnection_page";


            //**********************************************************************************
            //**********************************************************************************
            //
            // determino il TAG che mi indica quale pagina sto visualizzando
            //
            //**********************************************************************************

            //TAG che mi indica quale pagina sto visualizzando
            page_tag = debug.my_debug.page_tag.LOG_UPLOAD;

            //DEBUG -----------------------------------------------------------------------------
            //TAG che mi indica quale pagina sto visualizzando
            debug.my_debug.metod_tag_start ( debug.my_debug.enable_debug, msg_ota_landing_page, page_tag );

            //**********************************************************************************
            //**********************************************************************************
            //
            // provenendo da pagine nascondo a priori la navigation bar
            //
            //**********************************************************************************

            NavigationPage.SetHasNavigationBar ( this, false );

            //**********************************************************************************
            //**********************************************************************************
            //
            // instanzio elementi grafici
            //
            //**********************************************************************************


            ObservableCollection<OtaItemList> listaOtaItem = new ObservableCollection<OtaItemList> {
                new OtaItemList("Nome 1", "Modello 1", "BLE ADD 1","FW VER 1"),
                new OtaItemList("Nome 2", "Modello 2", "BLE ADD 2","FW VER 2"),
                new OtaItemList("Nome 3", "Modello 3", "BLE ADD 3","FW VER 3"),
            };

            // Header text at the top of the page; CenterAndExpand lets it take spare vertical
            // space in the parent StackLayout.
            Label label = new Label {
                Text = "Select device to update",
                FontSize = Device.GetNamedSize ( NamedSize.Large, typeof ( Label ) ),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.White
            };

            Button button = new Button {
                Text = "Add Elemento to List",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Margin = 20,
            };
            // The handler is an async lambda because both branches await or chain file I/O; an
            // exception thrown inside it is not caught anywhere in this page.
            button.Clicked += async (sender, args) =>
            {
                Console.WriteLine ( Device.RuntimePlatform );
                // Device.RuntimePlatform is compared as a string, so every platform other than
                // "Android" takes the first branch.
                if (Device.RuntimePlatform != "Android")
                {
                    string docsFolder = System.Environment.GetFolderPath( System.Environment.SpecialFolder.MyDocuments );
                    // Builds the path Documents/OTA/Write.txt in two Combine steps.
                    string wpath = System.IO.Path.Combine(System.IO.Path.Combine(docsFolder, "OTA"), "Write.txt");
                    // The folder must exist before WriteAllText, which throws
                    // DirectoryNotFoundException otherwise; CreateDirectory does nothing if the
                    // folder is already there.
                    Directory.CreateDirectory(System.IO.Path.Combine(docsFolder, "OTA"));
                    // WriteAllText replaces any earlier contents, so repeated clicks leave the
                    // same single line.
                    System.IO.File.WriteAllText(wpath, "Write this text into a file");
                    // Lists only the direct subfolders of the documents folder, which includes the
                    // OTA folder created above.
                    foreach(string subdir in Directory.EnumerateDirectories(docsFolder)) {
                        Console.WriteLine(subdir);
                    }
                    Console.WriteLine(File.ReadAllText(wpath));
                } else {
                    string str = "Stringa da scrivere su file.";
                    // On Android the file sits directly in the documents folder, not in an OTA
                    // subfolder.
                    string backingFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "count.txt");
                    // File.CreateText truncates an existing file; disposing the writer at the end
                    // of the using block flushes and closes it before ReadTextAsync opens the same
                    // file.
                    using (StreamWriter writer = File.CreateText(backingFile))
                    {
                        await writer.WriteLineAsync(str);
                    }
                    // The returned text is discarded; the call matters only for its console
                    // output.
                    await ReadTextAsync();

                    // A local function may be declared after its call; it captures backingFile
                    // from the enclosing branch.
                    async Task<string> ReadTextAsync()
                    {
                        // Returns a message string instead of throwing when the file is missing.
                        if (backingFile == null || !File.Exists(backingFile))
                        {
                            return "File non esistente!";
                        }
                        string fileContent = "";
                        // The true argument makes the reader detect the encoding from a byte order
                        // mark if one is present.
                        using (StreamReader reader = new StreamReader(backingFile, true))
                        {
                            string line;
                            // Each pass overwrites fileContent, so only the last line survives: a
                            // file holding "a" and "b" gives "b". Here a single line was written,
                            // so the result is str.
                            while ((line = await reader.ReadLineAsync()) != null)
                            {
                                fileContent = line;
                            }
                        }

                        Console.WriteLine("Percorso file");
                        Console.WriteLine(backingFile);
                        Console.WriteLine("Contenuto file");
                        Console.WriteLine(fileContent);

                        return fileContent;
                    }
                }

                // Runs only after the file work finishes without throwing; ObservableCollection
                // raises CollectionChanged, so the ListView shows the new row at once.
                listaOtaItem.Add( new OtaItemList("Nome n", "Modello n", "BLE ADD n", "FW VER n") );
            };

            Button buttonGetList = new Button {
                Text = "GL",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Margin = 20,
            };
            // getList is not awaited, so the handler returns at the request's first await.
            buttonGetList.Clicked += (sender, args) => {
                getList();
            };


            ListView listView = new ListView ();
            // Binding to the ObservableCollection lets additions to listaOtaItem show up without
            // resetting ItemsSource.
            listView.ItemsSource = listaOtaItem;
            // The factory runs once per cell; each binding path is resolved by property name
            // against the OtaItemList set as the cell's BindingContext.
            listView.ItemTemplate = new DataTemplate(() =>
            {
                Label name = new Label();
                name.SetBinding(Label.TextProperty, "Name");

                Label model = new Label();
                model.SetBinding(Label.TextProperty, "Model");

                Label bleaddress = new Label();
                bleaddress.SetBinding(Label.TextProperty, "BleAddress");

                Label firmwareVersion = new Label();
                firmwareVersion.SetBinding(Label.TextProperty, "FirmwareVersion");

                return new ViewCell
                {
                    View = new StackLayout
                    {
                        Padding = new Thickness(0, 5),
                        Orientation = StackOrientation.Horizontal,
                        Children =
                     {
                        new StackLayout
                        {
                            // Lays the four labels out side by side in one row.
                            Orientation = StackOrientation.Horizontal,
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalOptions = LayoutOptions.Center,
                            Children =
                            {
                                name,
                                model,
                                bleaddress,
                                firmwareVersion
                            }
                        }

                     }
                    }
                };
            });

            // The order of Children is the on-screen order from top to bottom: header, list, then
            // the two buttons.
            StackLayout stackLayoutS0 = new StackLayout {
                BackgroundColor = Color.Black,

                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness ( 20, 20, 20, 20 ),
                //aggiungo elementi al layout
                Children = {
                    label,
                    listView,
                    button,
                    buttonGetList
                }
            };

            //imposto layout della pagina
            Content = stackLayoutS0;

            // page_tag is already set above, so an exception log from this request carries the
            // right tag; the request completes after the constructor has returned.
            getList();

            //**********************************************************************************
            //**********************************************************************************
            //
            // fine costruttore pagina
            //
            //**********************************************************************************


            //DEBUG -----------------------------------------------------------------------------
            //TAG che mi indica quale pagina sto visualizzando
            debug.my_debug.metod_tag_end ( debug.my_debug.enable_debug, msg_ota_landing_page, page_tag );

        }


        //******************************************************************************************
        //******************************************************************************************
        //******************************************************************************************
        //******************************************************************************************
        //
        //
        //
        //
        /// <summary>
        /// Evento che avviene quando la pagina viene visualizzata
        /// </summary>
        protected override void OnAppearing () {

            //DEBUG -----------------------------------------------------------------------------
            debug.my_debug.debug_CRLF ();
            // The debug_CRLF call just above adds a line break in the log before each appearance.
            debug.my_debug.event_tag_start ( debug.my_debug.enable_debug, debug.my_debug.msg_OnAppearing, page_tag );

            base.OnAppearing ();



            //DEBUG -----------------------------------------------------------------------------
            debug.my_debug.event_tag_end ( debug.my_debug.enable_debug, debug.my_debug.msg_OnAppearing, page_tag );

        }//protected override void OnAppearing ()

        //******************************************************************************************
        //******************************************************************************************
        //
        //
        //
        //
        /// <summary>
        /// qui si verifica quando la pagina scompare
        /// </summary>
        protected override void OnDisappearing () {

            //DEBUG -----------------------------------------------------------------------------
            debug.my_debug.event_tag_start ( debug.my_debug.enable_debug, debug.my_debug.msg_OnDisappearing, page_tag );

            // The base call sits between the start and end messages so the log brackets the
            // framework's own handling.
            base.OnDisappearing ();

            //DEBUG -----------------------------------------------------------------------------
            debug.my_debug.event_tag_end ( debug.my_debug.enable_debug, debug.my_debug.msg_OnDisappearing, page_tag );

        }//protected override void OnDisappearing ()

        /// <summary>
        /// The signature matches EventHandler, so this method can be attached to a button's Clicked
        /// event; it starts getList without awaiting it.
        /// </summary>
        void gr(object sender, System.EventArgs args) {
            getList();
        }
    }
}
