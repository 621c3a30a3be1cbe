/*
 * Builds a horizontal slider control whose track is a colour gradient sized to the screen width
 * and whose round cursor shows the colour at the current position. The constructor builds the
 * cursor, sizes the gradient and the platform slider, and fills the labels. It then places the
 * cursor from an initial 16-bit value. Each slider move goes through OnSliderValueChanged, which
 * calls updateValue to move and recolour the cursor and refresh the value label, then reports a
 * 0..1 fraction to the caller's action together with the mode.
 */
using System;
using System.Collections.Generic;
using CyriLin.debug;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static CyriLin.my_code.global_data;


namespace CyriLin.ui
{
    public partial class Slider : ContentView
    {
        double offsetX;
        double offsetY;
        double lastOffsetX;
        double lastOffsetY;
        double sliderX;
        double lastSliderX;
        double maxSize;
        long last_event_ms;


        private debug.my_debug.page_tag page_tag = debug.my_debug.page_tag.UI_LOW_LEV;
        /// <summary>
        /// Default palette, replaced by the constructor's gradientColors before any use in
        /// updateValue.
        /// </summary>
        private List<Color> _colors = new List<Color>{Color.Red, Color.Blue, Color.Green, Color.Gray, Color.Transparent, Color.Transparent, Color.Transparent};
        public List<Color> colors => _colors;

         Frame cursorColorFrame;
        Action<double, Modes_param> updateSlider;
        Modes_param type;

        Label value_label;

        int minVal;
        int maxVal;
        bool isDouble;
        bool reversed;
        bool ena_debug = false;
        string msg_slider = "Slider";
        string msg_on_slider_value_changed="on_slider_value_changed";
        public int _colorsCount;

        public int colorsCount
        {
            get { return _colorsCount; }
        }

        public Slider(
            List<Color> gradientColors,
            string label,
            Modes_param type,
            Action<double, Modes_param> action,
            int minVal= 0,
            int maxVal= 100,
            bool isDouble = false,
            int value = 0,
            bool reversed = false)
        {
            ena_debug = false;
            debug.my_debug.constructors_tag_start(ena_debug,msg_slider, page_tag);
            string msg= "Label : " + label;
            debug.my_debug.message_tag(ena_debug, msg, page_tag);
            msg= "Value : " + value.ToString();
            debug.my_debug.message_tag(ena_debug, msg, page_tag);
            msg= "Min   : " + minVal.ToString();
            debug.my_debug.message_tag(ena_debug, msg, page_tag);
            msg= "Max   : " + maxVal.ToString();
            debug.my_debug.message_tag(ena_debug, msg, page_tag);
            InitializeComponent();
            this.minVal = minVal;
            this.maxVal = maxVal;
            this.isDouble = isDouble;
            this.reversed = reversed;

            updateSlider = action;
            this.type = type;

            // Inner coloured disc of the cursor; updateValue recolours it on every change.
            cursorColorFrame = new Frame
            {
                CornerRadius = 14f,
                HasShadow = false,
                BackgroundColor = type == Modes_param.rgbMono? Color.Black : gradientColors[1]
            };

            var absoluteLayout = new AbsoluteLayout
            {
                Children =
                {
                    new Frame
                    {
                        WidthRequest = 28,
                        HeightRequest = 28,
                        CornerRadius = 26,
                        Padding = 12,
                        BackgroundColor = Color.White,
                        Content = cursorColorFrame,
                        HasShadow = false,
                    }
                },
            };

            // Screen width in device-independent units, e.g. 1080 px at density 2.75 gives about
            // 392.7, so maxSize is about 332.7.
            var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
            var width = mainDisplayInfo.Width / mainDisplayInfo.Density;
            maxSize = width - 60;

            var g1 = this.FindByName<MagicGradients.GradientView>("g1");
            var s = this.FindByName<Xamarin.Forms.Slider>("realSlider");
            g1.WidthRequest = maxSize;

            // On iOS the slider is made 24 narrower and given 12 margin on each side, so the outer
            // width still equals the gradient's.
            if (Device.RuntimePlatform == Device.iOS)
            {
                s.WidthRequest = maxSize-24;
                s.Margin = new Thickness(12,0,12,0);
            }
            else
            {
                s.WidthRequest = maxSize;
            }


            g1.HeightRequest = 53;

            var linearGradient = this.FindByName<MagicGradients.LinearGradient>("linearGradient");
            var count = 0;
            _colors = gradientColors;
            // The gradient stops are rebuilt only for two or fewer colours, giving offsets 0 and
            // 1; with more colours the stops already on the gradient stay as they are.
            if (gradientColors.Count <= 2)
            {
                linearGradient.Stops.Clear();
                foreach (var gradientColor in gradientColors)
                {
                    linearGradient.Stops.Add(new MagicGradients.GradientStop()
                    {
                        Color = gradientColor,
                        Offset = new MagicGradients.Offset
                        {
                            Value = (gradientColors.Count<=2)? count:count*(1/gradientColors.Count)
                        }
                    });
                    count++;
                }
            }

            var sliderContainer = this.FindByName<StackLayout>("slider");
            sliderContainer.Children.Add(absoluteLayout);

            var labelContainer = this.FindByName<Frame>("label_container");
            // With an empty label neither label frame gets content, though value_label is still
            // created and updated.
            if (label != "")
                labelContainer.Content = new Label()
                {
                    Text = label,
                    TextColor = Color.White,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 18,
                };

            var valueLabelContainer = this.FindByName<Frame>("label_value");
            value_label = new Label
            {
                Text = minVal.ToString(),
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                FontSize = 18
            };
            if (label != "")
                valueLabelContainer.Content = value_label;

            // The incoming value is read on a 0..65535 scale and turned into a fraction, e.g.
            // 32768 gives about 0.5 and a slider value of about 50; the slider itself works on a
            // 0..100 scale.
            double newValue = value / 65535.0;
            s.Value = newValue*100;
            updateValue(newValue);
            debug.my_debug.constructors_tag_end(ena_debug, msg_slider, page_tag);
        }

        double getMaxSize()
        {
            return maxSize;
        }

        public void OnSliderValueChanged(object sender, ValueChangedEventArgs e)
        {
            debug.my_debug.metod_tag_start(ena_debug, msg_on_slider_value_changed, page_tag);
            // Converts the 0..100 slider value back to the 0..1 fraction used everywhere else.
            double newValue = e.NewValue / 100;
            if (type == Modes_param.rgbGreenMagenta || type == Modes_param.greenMagenta)
            {
                // For the green-magenta modes, any position between 0.45 and 0.55 snaps to exactly
                // 0.5, giving a neutral centre stop.
                if (newValue > 0.45 && newValue < 0.55)
                    newValue = 0.5;
            }

            // The cursor and label use the unreversed fraction so they follow the thumb; only the
            // value handed to the action is flipped when reversed.
            updateValue(newValue);
            // Stores the time of this change on the shared timebase.
            last_event_ms = my_code.global_data.timebase_ms.ElapsedMilliseconds;
            if(reversed)
                newValue = 1.0 - newValue;
            updateSlider(newValue, type);
            debug.my_debug.metod_tag_end(ena_debug, msg_on_slider_value_changed, page_tag);
        }

        public void updateValue(double val)

        {
            var displayInfo = DeviceDisplay.MainDisplayInfo;
            // The cursor travels over the screen width minus 120, e.g. width 400 gives 280, so val
            // 0.5 moves it 140 to the right.
            var width = displayInfo.Width / displayInfo.Density - 120;

            var posX = val * width;

            slider.TranslationX = posX;

            if (type == Modes_param.rgbMono)
            {
                cursorColorFrame.BackgroundColor = Color.FromHsv(val * 360, 0, 0);
            }
            else
            {
                // Blends linearly from _colors[1] at val 0 to _colors[0] at val 1, e.g. val 0.25
                // is 75% of the second colour plus 25% of the first. The list needs at least two
                // entries.
                cursorColorFrame.BackgroundColor = Color.FromRgb(
                    (1 - val) * _colors[1].R + val * _colors[0].R,
                    (1 - val) * _colors[1].G + val * _colors[0].G,
                    (1 - val) * _colors[1].B + val * _colors[0].B);

            }

            // Maps the fraction onto minVal..maxVal, e.g. min 0, max 100, val 0.456 gives 45.6.
            // That shows as 45.6 when isDouble is set and as 45 otherwise, because the int cast
            // truncates.
            double newVal = (1-val) * minVal + val * maxVal;
            if (isDouble)
                value_label.Text = Math.Round(newVal, 2).ToString();
            else
                value_label.Text = ((int) newVal).ToString();
        }

    }
}
