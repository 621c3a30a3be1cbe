// Stand-in for MagicGradients: only what Slider.xaml and ColorPicker.xaml use. The views hold the
// gradient description; nothing draws it (no renderer is rebuilt here).
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;

namespace MagicGradients
{
    public class GradientView : View
    {
        public LinearGradient GradientSource { get; set; }
    }

    [ContentProperty(nameof(Stops))]
    public class LinearGradient : BindableObject
    {
        public double Angle { get; set; }

        public IList<GradientStop> Stops { get; } = new List<GradientStop>();
    }

    public class GradientStop : BindableObject
    {
        public Color Color { get; set; }

        public Offset Offset { get; set; }
    }

    [TypeConverter(typeof(OffsetTypeConverter))]
    public struct Offset
    {
        public double Value { get; set; }
    }

    public class OffsetTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            return new Offset { Value = double.Parse(value, CultureInfo.InvariantCulture) };
        }
    }
}
