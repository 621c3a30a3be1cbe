/*
 * Each test starts the app in a fresh process with simulated panels and acts as a user would on
 * the device list, the top menu and the light, device-settings and DMX pages. It then waits until
 * the simulated nodes show the effect. Most jobs start from Program.ThreePanels, whose nodes the
 * tests index as 0 Full colour, 1 Dual colour and 2 Mono colour; BluetoothPanels first puts every
 * node in command mode 3. The helpers find controls by visible caption or by name, so a change to
 * a label's text breaks the lookup. Last reads back 16-bit fields of a node's most recent light
 * value of a given type, or gives -1 when there is none.
 */
using System.Linq;
using CyriLin.common_code;
using CyriLin.Droid;
using CyriLin.ui;
using PhoneStandIn;
using Talralor.BleLibrary.Simulation;
using Xamarin.Forms;
using Xunit;

namespace CyriLin.Tests
{
    /// <summary>Controlling the panels from the device list: choose, identify, modes, name, light output, settings.</summary>
    public class PanelJobs
    {
        [Fact]
        public void Choosing_a_panel_or_all_opens_its_top_menu() => AppProcess.Run(ChooseOneOrAll);

        private static void ChooseOneOrAll()
        {
            var central = Program.ThreePanels();
            // Only the second node gets panel firmware 1.2.7, so its top menu must show
            // 001.002.00007 next to the radio version 002.005.00010.
            central.Nodes[1].PanelFw = (1, 2, 7);
            Panels.Start(central);
            OpenTopMenu("Dual colour");
            // A single panel's menu reads Single mode; after Select all devices the menu reads All
            // mode.
            User.WaitText("Single mode");
            foreach (string text in new[] { "Dual colour", "DAYLED_650_DUALCOLOR", "001.002.00007", "002.005.00010" })
                Assert.Contains(text, User.Texts);

            Phone.Back();
            User.WaitPage<device_selection_page>();
            User.WaitText("3 device found");
            User.Tap("Select all devices");
            User.WaitPage<top_menu_page>();
            User.WaitText("All mode");
            User.Tap("DMX");
            // Tapping DMX in the all-panels menu must set CmdMode 2 on every node, not only on
            // one.
            User.WaitFor(() => central.Nodes.All(n => n.CmdMode == 2), "all panels in DMX mode");
        }

        [Fact]
        public void Identify_bulb_turns_the_panel_identify_on_then_off() => AppProcess.Run(Identify);

        private static void Identify()
        {
            var central = Panels.Start();
            var mono = central.Nodes[2];
            User.WaitText("3 device found");
            User.Tap(Bulb("Mono colour"));
            User.WaitFor(() => mono.Identify, "identify on");
            // The bulb's opacity works as its state: 1 while identify is on and 0.6 once it is off
            // again.
            Assert.Equal(1, Bulb("Mono colour").Opacity);
            // The second command goes out once the panel's status register has shown the first one done.
            User.Tap(Bulb("Mono colour"));
            User.WaitFor(() => !mono.Identify, "identify off", 2);
            Assert.Equal(0.6, Bulb("Mono colour").Opacity);
            // The other two panels must never have turned identify on.
            Assert.False(central.Nodes[0].Identify || central.Nodes[1].Identify);

            // Three taps in a row: each command waits in the queue for the one before it.
            foreach (string panel in new[] { "Dual colour", "Mono colour", "Full colour" })
                User.Tap(Bulb(panel));
            // Every node must end with identify on, which shows that none of the three quick taps
            // was lost while the one before it was still pending.
            User.WaitFor(() => central.Nodes.All(n => n.Identify), "identify on every panel");
        }

        [Fact]
        public void DMX_and_Bluetooth_change_the_panel_command_mode() => AppProcess.Run(CommandMode);

        private static void CommandMode()
        {
            var central = Panels.Start();
            var dual = central.Nodes[1];
            OpenTopMenu("Dual colour");
            // In the starting mode the forward frame has no content. DMX gives it content at
            // opacity 0.5, and Bluetooth at opacity 1.
            Assert.Null(User.Named<Frame>("goForwardContainer").Content);
            User.Tap("DMX");
            User.WaitFor(() => dual.CmdMode == 2, "DMX mode on the panel");
            Assert.Equal(0.5, User.Named<Frame>("goForwardContainer").Content.Opacity);
            User.Tap("Bluetooth");
            User.WaitFor(() => dual.CmdMode == 3, "Bluetooth mode on the panel");
            Assert.Equal(1, User.Named<Frame>("goForwardContainer").Content.Opacity);
            // The other two panels stay in mode 1, so the command went only to the chosen panel.
            Assert.True(central.Nodes[0].CmdMode == 1 && central.Nodes[2].CmdMode == 1);
        }

        [Fact]
        public void Edit_name_renames_the_panel_and_the_list_shows_it() => AppProcess.Run(Rename);

        private static void Rename()
        {
            var central = BluetoothPanels();
            var dual = central.Nodes[1];
            var list = User.WaitPage<device_selection_page>();
            OpenTopMenu("Dual colour");
            User.Tap("Edit name");
            var overlay = User.Named<Frame>("edit_name");
            Assert.True(overlay.IsVisible);
            // An empty name is refused: after a second the overlay is still open, and the panel
            // keeps its old name.
            User.Named<Entry>("nameField").Text = "";
            User.Tap("Confirm");
            User.Wait(1000);
            Assert.True(overlay.IsVisible);
            Assert.Equal("Dual colour", dual.UserName);

            // A name with a space and braces must reach the panel unchanged and replace the page's
            // name label.
            User.Named<Entry>("nameField").Text = "Key {light}";
            User.Tap("Confirm");
            User.WaitFor(() => dual.UserName == "Key {light}", "the new name on the panel");
            Assert.False(overlay.IsVisible);
            Assert.Equal("Key {light}", User.Named<Label>("lbl_panel_name").Text);
            // Reopening the editor shows the current name. After a Confirm with that name and the
            // close button, the list must be the same page instance as before, now showing the new
            // name.
            User.Tap("Edit name");
            Assert.Equal("Key {light}", User.Named<Entry>("nameField").Text);
            User.Tap("Confirm");
            User.Tap<Frame>("close_button");
            Assert.Same(list, User.WaitPage<device_selection_page>());
            User.WaitText("Key {light}");
        }

        [Fact]
        public void Light_output_modes_reach_the_panel_and_show_again() => AppProcess.Run(LightOutput);

        private static void LightOutput()
        {
            var central = BluetoothPanels();
            var full = central.Nodes[0];
            OpenTopMenu("Full colour");
            User.Tap("GO");
            User.WaitPage<pickers_page>();
            // A full-colour panel offers five modes, in this order; the mono panel at the end
            // offers only CCT.
            Assert.Equal(new[] { "CCT", "RGBW", "HSI", "Preset", "Effects" }, ModeButtons());

            Slide("Light Intensity", 60);
            Slide("Color Temperature", 20);
            // Track positions scale to the 16-bit range: 60 of 100 gives 0.6 × 65535 = 39321 in
            // field 0, and 20 gives 13107 in field 1. LedMode 1 is the CCT type.
            User.WaitFor(() => full.LedMode == 1 && Last(full, 1, 0) == 39321 && Last(full, 1, 1) == 13107, "CCT on the panel");
            User.Tap("HSI");
            Slide("Hue", 40);
            // Hue at 40 gives 0.4 × 65535 = 26214 in field 1 of type 2.
            User.WaitFor(() => full.LedMode == 2 && Last(full, 2, 1) == 26214, "HSI on the panel");
            User.Tap("RGBW");
            Slide("Red", 80);
            // Red at 80 gives 0.8 × 65535 = 52428 in field 1 of type 3.
            User.WaitFor(() => full.LedMode == 3 && Last(full, 3, 1) == 52428, "RGBW on the panel");
            User.Tap("Preset");
            var presets = User.Views().OfType<ListView>().Single();
            // Row 55 is tapped by index. The wait expects USER_PRESET_5 to arrive as type 5, with
            // field 1 at 65535.
            User.TapRow(presets, 55);
            User.WaitFor(() => full.LedMode == 5 && Last(full, 5, 1) == 65535, "USER_PRESET_5 on the panel");
            User.Tap("Effects");
            User.Tap("FIRE");
            Slide("Intensity", 40);
            // The effect arrives as its panel_effect value in field 1 of type 6, and the intensity
            // of 40 as 26214 in field 0.
            User.WaitFor(() => full.LedMode == 6 && Last(full, 6, 1) == (ushort)panel_effect.FIRE && Last(full, 6, 0) == 26214, "FIRE on the panel");

            // After the page is left and reopened, each mode must show what was last sent. Red at
            // 80 percent shows as 204 (0.8 × 255), and hue at 40 percent as 144 (0.4 × 360).
            User.Tap<Frame>("frm_back_page");
            User.WaitPage<top_menu_page>();
            User.Tap("GO");
            User.WaitPage<pickers_page>();
            Assert.True(Highlighted("FIRE"), "FIRE highlighted");
            User.Tap("Preset");
            Assert.True(Highlighted("USER_PRESET_5"), "USER_PRESET_5 highlighted");
            User.Tap("RGBW");
            Assert.Equal("204", SliderValue("Red"));
            User.Tap("HSI");
            Assert.Equal("144", SliderValue("Hue"));
            User.Tap("CCT");
            Assert.Equal("60", SliderValue("Light Intensity"));

            Phone.Back();
            User.WaitPage<top_menu_page>();
            Phone.Back();
            OpenTopMenu("Mono colour");
            User.Tap("GO");
            User.WaitPage<pickers_page>();
            // The mono panel's light page offers only CCT.
            Assert.Equal(new[] { "CCT" }, ModeButtons());
        }

        [Fact]
        public void All_panels_open_the_light_page_on_its_sliders_and_reach_every_panel() => AppProcess.Run(AllPanelsLight);

        private static void AllPanelsLight()
        {
            var central = BluetoothPanels();
            User.WaitPage<device_selection_page>();
            User.WaitText("3 device found");
            User.Tap("Select all devices");
            User.WaitPage<top_menu_page>();
            User.Tap("GO");
            User.WaitPage<pickers_page>();
            Slide("Light Intensity", 60);
            // One slide on the all-panels light page must give every node the same 39321 in field
            // 0 of type 1.
            User.WaitFor(() => central.Nodes.All(n => Last(n, 1, 0) == 39321), "the intensity on every panel");
        }

        [Fact]
        public void Device_settings_reach_the_panel() => AppProcess.Run(DeviceSettings);

        private static void DeviceSettings()
        {
            var central = BluetoothPanels();
            var full = central.Nodes[0];
            OpenTopMenu("Full colour");
            User.Tap("Device setting");
            User.WaitPage<device_settings>();
            // Each entry names a picker, the index to choose and the DevSett byte that must then
            // hold that index on the panel.
            var settings = new (string Picker, int Index, int Byte)[] { ("display", 2, 1), ("menuview", 2, 2), ("filter", 3, 3), ("linearization", 1, 4), ("cct_limit", 1, 5) };
            foreach (var s in settings)
            {
                User.Named<Picker>(s.Picker).SelectedIndex = s.Index;
                User.WaitFor(() => full.DevSett[s.Byte] == s.Index, s.Picker + " on the panel");
            }
            User.Tap<Frame>("close_button");
            User.WaitPage<top_menu_page>();
            User.Tap("Device setting");
            User.WaitPage<device_settings>();
            // After the page is closed and reopened, each picker must show the index the panel
            // holds.
            foreach (var s in settings)
                Assert.Equal(s.Index, User.Named<Picker>(s.Picker).SelectedIndex);
        }

        [Fact]
        public void DMX_settings_reach_the_panel_and_a_bad_address_keeps_the_old() => AppProcess.Run(DmxSettings);

        private static void DmxSettings()
        {
            var central = BluetoothPanels();
            var full = central.Nodes[0];
            // The panel starts with PAPARAZZI in byte 2, so the page must be reading the effect
            // from the panel when it opens.
            full.DmxSett = new byte[] { 1, 1, (byte)panel_effect.PAPARAZZI, 0, 0, 0, 1, 0 };
            OpenTopMenu("Full colour");
            User.Tap("DMX opzion");
            User.WaitPage<dmx_options_page>();
            Assert.Equal("PAPARAZZI", Chosen("Effects"));

            // Each choice maps a caption to the item to pick, the DmxSett byte it must set and the
            // value expected there. The address lives in byte 6.
            var choices = new (string Label, string Item, int Byte, int Value)[]
            {
                ("Select color mode", "RGBW mode", 0, (int)LED_mode.RGBW),
                ("Presets", "USER_PRESET_5", 1, (int)preset_color.USER_PRESET_5),
                ("Effects", "PARTY", 2, (int)panel_effect.PARTY),
                ("Bit", "16 BIT", 3, 1),
                ("DMX Signal loss", "SET 1 MIN", 4, 2),
                ("Enable RDM", "RDM enabled", 5, 1),
            };
            foreach (var c in choices)
            {
                var picker = Under<Picker>(c.Label);
                // Items are looked up by their text, so an item that is not found gives index -1.
                picker.SelectedIndex = picker.Items.IndexOf(c.Item);
                User.WaitFor(() => full.DmxSett[c.Byte] == c.Value, c.Label + " on the panel");
            }
            User.Type(Under<Entry>("DMX address"), "42");
            User.WaitFor(() => full.DmxSett[6] == 42, "DMX address on the panel");
            // A non-numeric address is refused: a second later byte 6 still holds 42.
            User.Type(Under<Entry>("DMX address"), "abc");
            User.Wait(1000);
            Assert.Equal(42, full.DmxSett[6]);

            User.Tap<Frame>("close_button");
            User.WaitPage<top_menu_page>();
            User.Tap("DMX opzion");
            User.WaitPage<dmx_options_page>();
            foreach (var c in choices)
                Assert.Equal(c.Item, Chosen(c.Label));
            Assert.Equal("42", Under<Entry>("DMX address").Text);
        }

        // ---- the user's view of these pages --------------------------------------------------

        /// <summary>The head's three panels, all under Bluetooth control.</summary>
        private static Central BluetoothPanels()
        {
            var central = Program.ThreePanels();
            foreach (var node in central.Nodes)
                node.CmdMode = 3;
            return Panels.Start(central);
        }

        /// <summary>Waits for the device list and taps the panel's row.</summary>
        private static void OpenTopMenu(string panel)
        {
            User.WaitPage<device_selection_page>();
            User.WaitText(panel);
            var list = User.Views().OfType<ListView>().Single();
            // The rows are searched for the one whose label carries the panel's name, because rows
            // can only be tapped by index.
            var rows = list.TemplatedItems.ToList();
            User.TapRow(list, rows.FindIndex(row => User.Views(row).OfType<Label>().Any(l => l.Text == panel)));
            User.WaitPage<top_menu_page>();
        }

        /// <summary>The identify bulb in the panel's row.</summary>
        private static Button Bulb(string panel) => User.Views().OfType<ListView>().Single().TemplatedItems
            .Select(row => User.Views(row).ToArray()).Single(v => v.OfType<Label>().Any(l => l.Text == panel)).OfType<Button>().Single();

        /// <summary>
        /// The mode captions are the labels inside modes_stack, in the order they appear.
        /// </summary>
        private static string[] ModeButtons() => User.Views(User.Named<StackLayout>("modes_stack")).OfType<Label>().Select(l => l.Text).ToArray();

        /// <summary>
        /// A slider is the custom ui.Slider whose inner label carries the caption. Single throws if
        /// no slider matches, or if several do.
        /// </summary>
        private static ui.Slider SliderOf(string caption) => User.Views().OfType<ui.Slider>().Single(s => User.Views(s).OfType<Label>().Any(l => l.Text == caption));

        /// <summary>Moves the slider with that caption to a position of its track (0..100).</summary>
        private static void Slide(string caption, double position) => User.Views(SliderOf(caption)).OfType<Xamarin.Forms.Slider>().Single().Value = position;

        /// <summary>The value the slider with that caption shows.</summary>
        private static string SliderValue(string caption) => User.Views(SliderOf(caption)).OfType<Label>().Select(l => l.Text).Last();

        /// <summary>True when the item with that text is drawn highlighted (its box not black).</summary>
        private static bool Highlighted(string text)
        {
            // Climbs the parents from the label up to the first Frame, whose background is the one
            // checked.
            Element e = User.Views().OfType<Label>().Single(l => l.Text == text);
            while (!(e is Frame))
                e = e.Parent;
            // "#000" is opaque black; any other background counts as highlighted.
            return ((Frame)e).BackgroundColor != Color.FromHex("#000");
        }

        /// <summary>The control under a caption of the DMX settings page.</summary>
        private static T Under<T>(string caption) where T : Element =>
            User.Views(User.Views().OfType<Label>().Single(l => l.Text == caption).Parent).OfType<T>().Single();

        /// <summary>
        /// The as-cast gives null when no item is selected.
        /// </summary>
        private static string Chosen(string caption) => Under<Picker>(caption).SelectedItem as string;

        /// <summary>16-bit field i of the last light value of that type the panel applied.</summary>
        private static int Last(PanelNode node, byte type, int field) => node.Output.LastOrDefault(o => o.Type == type)?.Field(field) ?? -1;
    }
}
