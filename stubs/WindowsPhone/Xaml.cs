// Stands in for the Windows Phone platform: the System.Windows elements, text blocks and brushes
// that the barcode caption uses. Text layout is not rebuilt: a text block measures each
// character as a fixed share of its font size.
using System.Windows.Media;

namespace System.Windows
{
    public enum TextAlignment
    {
        Center,
        Left,
        Right,
        Justify
    }

    public enum HorizontalAlignment
    {
        Left,
        Center,
        Right,
        Stretch
    }

    public enum VerticalAlignment
    {
        Top,
        Center,
        Bottom,
        Stretch
    }

    public struct FontWeight
    {
        internal int Weight;
    }

    public static class FontWeights
    {
        public static FontWeight Normal => new FontWeight { Weight = 400 };

        public static FontWeight Bold => new FontWeight { Weight = 700 };
    }

    public class UIElement
    {
        /// <summary>
        /// This does nothing here, because ActualWidth and ActualHeight are worked out on every
        /// read. On the platform they only change in a layout pass such as this one.
        /// </summary>
        public void UpdateLayout()
        {
        }
    }

    public class FrameworkElement : UIElement
    {
        public double Width { get; set; } = double.NaN;

        public double Height { get; set; } = double.NaN;

        public virtual double ActualWidth => double.IsNaN(this.Width) ? 0 : this.Width;

        public virtual double ActualHeight => double.IsNaN(this.Height) ? 0 : this.Height;

        public HorizontalAlignment HorizontalAlignment { get; set; }

        public VerticalAlignment VerticalAlignment { get; set; }
    }
}

namespace System.Windows.Controls
{
    public class Canvas : FrameworkElement
    {
        public Brush Background { get; set; }
    }

    public class TextBlock : FrameworkElement
    {
        /// <summary>Width of one character as a share of the font size.</summary>
        internal const double CharacterShare = 0.6;

        /// <summary>Height of one line as a share of the font size.</summary>
        internal const double LineShare = 4.0 / 3.0;

        public string Text { get; set; } = string.Empty;

        public double FontSize { get; set; } = 20;

        public FontWeight FontWeight { get; set; } = FontWeights.Normal;

        public Brush Foreground { get; set; } = new SolidColorBrush(Colors.Black);

        public TextAlignment TextAlignment { get; set; } = TextAlignment.Left;

        public override double ActualWidth
        {
            get
            {
                int longest = 0;
                foreach (string line in this.Lines())
                {
                    longest = Math.Max(longest, line.Length);
                }
                // FontWeight is not read, so bold text measures the same as normal text. For
                // example, "590123" at size 20 gives 6 × 20 × 0.6 = 72.
                return double.IsNaN(this.Width) ? longest * this.FontSize * CharacterShare : this.Width;
            }
        }

        public override double ActualHeight => double.IsNaN(this.Height) ? this.Lines().Length * this.FontSize * LineShare : this.Height;

        internal string[] Lines() => (this.Text ?? string.Empty).Split('\n');
    }
}

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }

        public byte R { get; set; }

        public byte G { get; set; }

        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b) => new Color { A = a, R = r, G = g, B = b };

        internal int ToArgb() => (this.A << 24) | (this.R << 16) | (this.G << 8) | this.B;
    }

    public static class Colors
    {
        public static Color Black => Color.FromArgb(255, 0, 0, 0);

        public static Color White => Color.FromArgb(255, 255, 255, 255);
    }

    public class Brush
    {
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color)
        {
            this.Color = color;
        }

        public Color Color { get; set; }
    }

    public class Transform
    {
    }
}
