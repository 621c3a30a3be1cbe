/*
 * Static helpers that style existing Xamarin.Forms frames and labels in place: a black title bar,
 * a round back tap target, menu buttons and plain labels. Each helper takes a Frame or Label by
 * ref and overwrites its properties. The button helpers also attach a TapGestureRecognizer that
 * calls the supplied Action. set_menu_button creates a new Label and passes it to
 * set_menu_button_label, which fills in default colors for any color parameter left at
 * default(Color). menu_color holds four colors: get_menu_color copies them from a frame and label,
 * and set_menu_color writes them back.
 */
using System;
using Xamarin.Forms;

namespace CyriLin.ui
{
    public static class ui_utility
    {
        public static void set_page_title(ref Frame top_frame, string message)
        {
            top_frame.Background      = Color.Black;
            top_frame.Padding         = 0;
            // This overrides the padding set on the previous line: on iOS the title gets 3 units
            // of top padding, and on other platforms none.
            top_frame.Padding         = Device.RuntimePlatform == Device.iOS ? new Thickness(0, 3, 0, 0) : 0;
            top_frame.Margin          = new Thickness(12, 15, 0, 0);

            Label lbl_title       = new Label();
            lbl_title.Text        = message;
            lbl_title.FontSize    = 26;
            lbl_title.TextColor   = Color.White;
            lbl_title.FontAttributes = FontAttributes.Bold;

            top_frame.Content         = lbl_title;
        }

        public static void set_close_button(ref Frame top_frame, System.Action button_handler)
        {
            top_frame.BackgroundColor = Color.Black;
            top_frame.Padding         = 0;
            top_frame.Margin          = new Thickness(0, 12, 0, 15);
            // Scale and TranslationY change only how the frame is drawn, shrinking it to 90% and
            // moving it down 2 units. Layout still reserves the unscaled space.
            top_frame.Scale           = 0.9;
            top_frame.TranslationY    = 2;

            Image lbl_back        = new Image();
            lbl_back.Source       = ImageSource.FromResource("CyriLin.images.arrow-back.png");

            Frame frame           = new Frame();
            frame.WidthRequest    = 20;
            frame.HeightRequest   = 20;
            frame.CornerRadius    = 29;
            frame.BorderColor     = Color.FromHex("#666");
            frame.BackgroundColor = Color.FromHex("#333");
            frame.Content         = lbl_back;

            TapGestureRecognizer tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) =>
            {
                button_handler();
            };
            frame.GestureRecognizers.Add(tap);

            top_frame.Content         = frame;
        }

        public static void set_menu_button(ref Frame btn_frame, string message, System.Action button_handler, Color back_color = default, Color bord_color = default, Color text_color = default, int font_size = 16, FontAttributes font_attrib = FontAttributes.None)
        {
            Label lbl_label = new Label();
            // The Label is local to this overload, so the caller keeps no reference to it. To
            // restyle the text later, call set_menu_button_label directly.
            set_menu_button_label(ref btn_frame, ref lbl_label, message, button_handler, back_color, bord_color, text_color, font_size, font_attrib);
        }

        public static void set_menu_button_label(ref Frame btn_frame, ref Label label, string message, System.Action button_handler, Color back_color = default, Color bord_color = default, Color text_color = default, int font_size = 16, FontAttributes font_attrib = FontAttributes.None)
        {
            label.Text                = message;
            // default(Color) means "not supplied" here, so a caller cannot ask for that exact
            // value. It is always replaced by white, #333 or #666.
            if (text_color.Equals(default(Color)))
            {
                text_color = Color.White;
            }
            label.TextColor           = text_color;
            label.FontSize            = font_size;
            label.FontAttributes      = font_attrib;

            if (back_color.Equals(default(Color)))
            {
                back_color = Color.FromHex("#333");
            }
            btn_frame.BackgroundColor = back_color;
            if (bord_color.Equals(default(Color)))
            {
                bord_color = Color.FromHex("#666");
            }
            btn_frame.BorderColor     = bord_color;
            btn_frame.Margin          = new Thickness(10, 5, 10, 5);
            btn_frame.HorizontalOptions = LayoutOptions.Center;
            btn_frame.CornerRadius    = 30;
            btn_frame.HasShadow = true;
            btn_frame.Content         = label;

            // Each call adds another recognizer to the same frame. Styling one frame twice makes a
            // single tap run both handlers.
            TapGestureRecognizer tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) =>
            {
                button_handler();
            };
            btn_frame.GestureRecognizers.Add(tap);
        }

        public static void disable_menu_button(ref Frame btn_frame)
        {
            // This removes every gesture recognizer on the frame, including ones added elsewhere.
            // To make the button tappable again, call set_menu_button or set_menu_button_label
            // again.
            btn_frame.GestureRecognizers.Clear();
            btn_frame.Opacity = 0.7;
        }

        public class menu_color
        {
            public Color frame_background;
            public Color frame_border;
            public Color label_background;
            public Color label_text;

            /// <summary>
            /// Every field starts with the same color. get_menu_color can then overwrite all four
            /// with a button's current colors.
            /// </summary>
            public menu_color(Color def_color)
            {
                frame_background = def_color;
                frame_border     = def_color;
                label_background = def_color;
                label_text       = def_color;
            }
        }

        public static void set_menu_color(ref Frame btn_frame, ref Label lbl_frame, menu_color color)
        {
            btn_frame.BackgroundColor = color.frame_background;
            btn_frame.BorderColor     = color.frame_border;
            lbl_frame.BackgroundColor = color.label_background;
            lbl_frame.TextColor       = color.label_text;
        }

        /// <summary>
        /// The fields are assigned on the instance that is passed in, so color must already exist
        /// and must not be null.
        /// </summary>
        public static void get_menu_color(ref Frame btn_frame, ref Label lbl_frame, ref menu_color color)
        {
            color.frame_background    = btn_frame.BackgroundColor;
            color.frame_border        = btn_frame.BorderColor;
            color.label_background    = lbl_frame.BackgroundColor;
            color.label_text          = lbl_frame.TextColor;
        }

        public static void set_label_title(ref Label lbl, string message, int size)
        {
            // The text is always white on #333 at size 18. The size argument sets the label's
            // width request, not its font size.
            set_label(ref lbl, message, Color.White, Color.FromHex("#333"), 18);
            lbl.WidthRequest        = size;
        }

        public static void set_label_data(ref Label lbl, string message)
        {
            set_label(ref lbl, message, Color.White, Color.FromHex("#333"), 18);
        }

        public static void set_menu_frame(ref Frame frm, int corner_radius)
        {
            // The same offset is used for the left and right margins, so the frame is inset 15
            // units on each side.
            int offset                = 15;
            frm.BackgroundColor       = Color.FromHex("#333");
            frm.BorderColor           = Color.FromHex("#666");
            frm.Margin                = new Thickness(offset, 5, offset, 5);
            frm.CornerRadius          = corner_radius;
        }

        public static void set_label(ref Label lbl, string message, Color text_color, Color back_color, int font_size)
        {
            lbl.Text                  = message;
            lbl.TextColor             = text_color;
            lbl.BackgroundColor       = back_color;
            lbl.FontSize              = font_size;
        }
    }
}
