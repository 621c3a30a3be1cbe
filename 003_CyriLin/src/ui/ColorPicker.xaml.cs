/*
 * Implements a square saturation/value picker with a draggable round cursor and a horizontal
 * slider handle, built in code on top of the XAML-declared layouts. The constructor sizes the
 * square from the screen width and paints it from the starting hue, saturation and value. Pan
 * events move the cursor by translation and add each gesture's running totals to a committed
 * offset. The cursor's position becomes a color that goes to the caller's callback and also fills
 * the cursor. Scrolling in the host is switched off while a drag moves and back on when the
 * gesture completes.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyriLin.ui
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ColorPicker : ContentView
    {
        /// <summary>
        /// Committed cursor position in device-independent units, changed only when a pan
        /// completes.
        /// </summary>
        private double offsetX = 0;
        private double offsetY = 0;
        /// <summary>
        /// Running TotalX/TotalY of the gesture in progress, folded into offsetX/offsetY on
        /// completion and then reset to 0.
        /// </summary>
        private double lastOffsetX = 0;
        private double lastOffsetY = 0;

        /// <summary>
        /// Same scheme as the cursor offsets, for the slider handle along X only.
        /// </summary>
        private double sliderX = 0;
        private double lastSliderX = 0;

        /// <summary>
        /// Side length of the square picker: screen width in device-independent units minus 32.
        /// </summary>
        private double maxSize;

        /// <summary>
        /// HSV components scaled to 0..1; hue feeds every color the cursor picks in OnPanUpdated.
        /// </summary>
        private double hue;
        private double intensity;
        private double saturation;

        private bool isMoving = false;

        /// <summary>
        /// Time the color callback was last posted to the main thread.
        /// </summary>
        private DateTime lastDateTime;

        /// <summary>
        /// Inner frame whose background shows the picked color; setColor replaces it, so later pan
        /// events color the new frame.
        /// </summary>
        private Frame cursorColorFrame;

        private Action<Color> updateMethod;
        private Action<bool> setScrollviewEnabled;

        public ColorPicker(Action<Color> updateMethod, Action<bool> setScrollViewEnabled, int saturation = 0x0, int intensity = 0x0, int hue = 0x0)
        {
            InitializeComponent();

            // Arguments run 0..65535, so 65535 maps to 1.0 and 32768 to about 0.5.
            this.hue = hue / 65535.0;
            this.intensity = intensity / 65535.0;
            this.saturation = saturation / 65535.0;

            this.updateMethod = updateMethod;
            this.setScrollviewEnabled = setScrollViewEnabled;

            cursorColorFrame = new Frame
            {
                CornerRadius = 15,
                BackgroundColor = Color.Black,
                HasShadow = false
            };

            pickerCursor.Children.Add(new AbsoluteLayout
            {
                Children =
                {
                    new Frame
                    {
                        WidthRequest = 30,
                        HeightRequest = 30,
                        CornerRadius = 28,
                        Padding = 12,
                        BackgroundColor = Color.White,
                        Content = cursorColorFrame
                    }
                }
            });

            // Pixel width divided by density gives device-independent units, e.g. 1080 / 2.625 =
            // about 411, so maxSize is about 379.
            DisplayInfo displayInfo = DeviceDisplay.MainDisplayInfo;
            double width = displayInfo.Width / displayInfo.Density;

            maxSize = (width - 32);
            g1.WidthRequest = maxSize;
            g2.WidthRequest = maxSize;
            g1.HeightRequest = maxSize;
            g2.HeightRequest = maxSize;
            pickerContainer.HeightRequest = maxSize;
            picker.HeightRequest = maxSize;

            picker.WidthRequest = maxSize;
            picker.CornerRadius = 24;
            picker.BackgroundColor = Xamarin.Forms.Color.FromHsv(this.hue, this.saturation, this.intensity);
            // mainColor gets the hue at full saturation and value, regardless of the starting
            // saturation and intensity.
            mainColor.Color = Color.FromHsva(this.hue, 1, 1, 1);

            Console.WriteLine("mainColor Hue: " + this.hue.ToString());
            Console.WriteLine("color Hue: " + hue.ToString());
            Console.WriteLine("testColor hue:" + Xamarin.Forms.Color.White.Hue.ToString());

        }

        /// <summary>
        /// Swaps the cursor for a new ring holding a fresh inner frame of the given color;
        /// RemoveAt(0) needs the child added by the constructor or an earlier call to be present.
        /// </summary>
        private void setColor(Color color)
        {
            cursorColorFrame = new Frame
            {
                WidthRequest = 6,
                HeightRequest = 6,
                CornerRadius = 18,
                BackgroundColor = color,
            };

            AbsoluteLayout cursorLayout = new AbsoluteLayout
            {
                Children =
                {
                    new Frame
                    {
                        WidthRequest = 30,
                        HeightRequest = 30,
                        CornerRadius = 30,
                        Padding = 3,
                        Content = cursorColorFrame
                    }
                }
            };

            new AbsoluteLayout
            {
                Children =
                {
                    new Frame
                    {
                        WidthRequest = 24,
                        HeightRequest = 24,
                        CornerRadius = 24,
                        Content = cursorColorFrame
                    }
                }
            };

            pickerCursor.Children.RemoveAt(0);

            pickerCursor.Children.Add(cursorLayout);
        }

        private double getMaxSize()
        {
            return maxSize;
        }

        /// <summary>
        /// Keeps the cursor within 0..maxX and 0..maxY, both the screen width minus 108, and
        /// derives a color from where it sits.
        /// </summary>
        private void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            DisplayInfo displayInfo = DeviceDisplay.MainDisplayInfo;
            double width = displayInfo.Width / displayInfo.Density;
            double maxX = width - 108;
            double maxY = width - 108;

            Console.WriteLine("maxX:" + maxX.ToString() + "maxY" + maxY.ToString());

            // Position is the committed offset plus this gesture's total, floored at 0; each
            // branch then applies the upper clamp itself.
            double currentX = (offsetX + e.TotalX) > 0 ? (offsetX + e.TotalX) : 0;
            double currentY = (offsetY + e.TotalY) > 0 ? (offsetY + e.TotalY) : 0;

            if (e.StatusType != GestureStatus.Completed)
            {
                Console.WriteLine("e.totalX:" + e.TotalX.ToString());

                StackLayout newPicker = pickerCursor;

                currentX = currentX < maxX ? currentX : maxX;
                currentY = currentY < maxY ? currentY : maxY;

                newPicker.TranslationX = currentX;
                newPicker.TranslationY = currentY;

                // These totals are kept because the completion branch rebuilds the position from
                // them, not from the completing event.
                lastOffsetX = e.TotalX;
                lastOffsetY = e.TotalY;

                setScrollviewEnabled.Invoke(false);
            }
            else
            {
                // Rebuilds the position from the stored totals, clamped at 0 and at maxX/maxY as
                // while moving.
                currentX = (offsetX + lastOffsetX) > 0 ? Math.Min(offsetX + lastOffsetX, maxX) : 0;
                currentY = (offsetY + lastOffsetY) > 0 ? Math.Min(offsetY + lastOffsetY, maxY) : 0;

                offsetX = currentX;
                offsetY = currentY;

                lastOffsetX = 0;
                lastOffsetY = 0;

                Console.WriteLine("OffsetX:" + offsetX.ToString() + "OffsetY:" + offsetY.ToString());

                // the drag is over: the page scrolls again
                setScrollviewEnabled.Invoke(true);
            }

            // X sets saturation and Y sets value, inverted so the top is brightest: with maxX =
            // maxY = 300, a cursor at (150, 75) gives saturation 0.5 and value 0.75.
            double tmpXPosition = currentX / maxX;
            double tmpYPosition = currentY / maxY;

            Color color = Color.FromHsv(hue, tmpXPosition, 1 - tmpYPosition);

            Console.WriteLine("Width:" + width.ToString() + "LastOffsetX:" + offsetX.ToString() + "lastOffsetY:" + offsetY.ToString());

            if ((lastDateTime - DateTime.Now).Milliseconds < 45)
            {
                lastDateTime = DateTime.Now;

                // The callback is posted to run on the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    updateMethod(color);
                });
            }

            Console.WriteLine();

            // The cursor fill changes on every pan event, completion included.
            Device.BeginInvokeOnMainThread(() =>
            {
                cursorColorFrame.BackgroundColor = color;
            });
        }

        /// <summary>
        /// Moves the slider handle along X between 0 and the screen width minus 174, using the same
        /// committed-offset plus running-total scheme as the picker.
        /// </summary>
        private void OnSliderUpdated(object sender, PanUpdatedEventArgs e)
        {
            if (e.StatusType != GestureStatus.Completed)
            {
                Console.WriteLine("e.totalX:" + e.TotalX.ToString());

                StackLayout newPicker = this.FindByName<StackLayout>("slider");
                DisplayInfo displayInfo = DeviceDisplay.MainDisplayInfo;

                // Width in device-independent units, as for the picker.
                double maxX = displayInfo.Width / displayInfo.Density - 174;

                double currentX = (sliderX + e.TotalX) > 0 ? (sliderX + e.TotalX) : 0;
                currentX = currentX < maxX ? currentX : maxX;

                newPicker.TranslationX = currentX;

                lastSliderX = e.TotalX;
            }
            else
            {
                // Commits the handle position by adding the last running total, then clears it for
                // the next gesture.
                sliderX += lastSliderX;
                lastSliderX = 0;

                Console.WriteLine("OffsetX:" + offsetX.ToString() + "OffsetY:" + offsetY.ToString());
            }
        }
    }
}
