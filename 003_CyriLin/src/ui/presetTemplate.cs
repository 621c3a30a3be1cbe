/*
 * Builds the Xamarin.Forms pieces for a preset list: a holder for two named parameters with
 * ranges, a template selector that gives every item the same template, and a list cell that draws
 * a rounded, bordered label. The cell binds Name, backgroundColor and borderColor from a
 * preset_cell_model. It also copies that model's isSelected into a private field whenever the
 * binding context changes. Any non-null context that is not a preset_cell_model makes the casts
 * throw.
 */
using System;
using Xamarin.Forms;

namespace CyriLin.ui
{
    public class effect_ui
    {
        public string param1, param2;

        public int lowerBound1, upperBound1, lowerBound2, upperBound2;

        /// <summary>
        /// Every argument is optional, so an omitted parameter keeps an empty name and a 0 to 0
        /// range.
        /// </summary>
        public effect_ui(string param1 = "", int lowerBound1 = 0, int upperBound1 = 0, string param2 = "", int lowerBound2 = 0, int upperBound2 = 0)
        {
            this.param1 = param1;
            this.param2 = param2;
            this.upperBound1 = upperBound1;
            this.upperBound2 = upperBound2;
            this.lowerBound1 = lowerBound1;
            this.lowerBound2 = lowerBound2;

        }
    }
    

    public class PresetItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DefaultTemplate { get; set; }

        /// <summary>
        /// The item and container are ignored, so every row gets DefaultTemplate, or null if it was
        /// never set.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            return DefaultTemplate;
        }
    }

    public class PresetCell : ViewCell
    {
        public PresetCell()
        {
            // A newly constructed cell usually has no binding context yet, so the selection is
            // read again in OnBindingContextChanged.
            if (this.BindingContext != null)
            {
                PresetCell.preset_cell_model d = (PresetCell.preset_cell_model)this.BindingContext;
                if (d != null)
                {
                    Console.WriteLine("PresetCell BindingContext");
                    isSelected = d.isSelected;
                }
            }

            Label name = new Label { FontSize = 18, TextColor = Color.White };
            name.SetBinding(Label.TextProperty, new Binding("Name"));

           

            var box = new Frame
            {
                CornerRadius = 24,
                Padding = new Thickness(15, 12, 15, 12),
                BackgroundColor = Color.FromHex("#000"),
                BorderColor = Color.FromHex("#333"),
               
                Margin = new Thickness(15, 0, 15, 0),
               
                Content = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Center,
                    Children = {
                            name
                        },
                    Orientation = StackOrientation.Horizontal
                },


            };

            box.WidthRequest = 32;
            box.MinimumWidthRequest = 32;
            box.HeightRequest = 45;

            // Once a context is bound, these bindings replace the constant colours set in the
            // initializer; the model's Color values are used directly, with no converter.
            box.SetBinding(Frame.BackgroundColorProperty, new Binding("backgroundColor"));
            box.SetBinding(Frame.BorderColorProperty, new Binding("borderColor"));

            // The transparent, unpadded outer frame only adds 6 units above and below the box,
            // spacing neighbouring rows apart.
            Frame marginFraame = new Frame
            {

                Margin = new Thickness(0,6),
                Padding = 0,
                
                BackgroundColor = Color.Transparent,
                Content = box
            };


            this.View = marginFraame;


        }

        /// <summary>
        /// Property names here are the binding paths used by the cell, so renaming one means
        /// changing the matching Binding string.
        /// </summary>
        public class preset_cell_model
        {
         
            public string Name { get; set; }

            public bool isSelected { get; set; }
            public bool isVisible { get; set; }
            public Color backgroundColor { get; set; }
            public Color borderColor { get; set; }


        }


        bool isSelected = false;
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            Console.WriteLine("OnBindingContextChanged");
            if (this.BindingContext != null)
            {
                PresetCell.preset_cell_model data = (PresetCell.preset_cell_model)this.BindingContext;
                Console.WriteLine("data.isSelected" + data.isSelected);
                // The field is overwritten only when the new model reports a different selection
                // than the one last stored.
                if(data.isSelected != isSelected)
                {
                    isSelected = data.isSelected;
                }
            }
        }

    }
}
