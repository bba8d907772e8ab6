// Stand-in for the AutoCAD .NET API (Autodesk.AutoCAD.Colors): index (ACI), RGB, ByLayer and
// ByBlock colours with value equality and an ordering.
using System;
using System.Globalization;

namespace Autodesk.AutoCAD.Colors
{
    public enum ColorMethod
    {
        ByLayer,
        ByBlock,
        ByColor,
        ByAci,
    }

    public sealed class Color : IComparable<Color>
    {
        private const short ByBlockIndex = 0;
        private const short ByLayerIndex = 256;

        private Color(ColorMethod method, short index, byte red, byte green, byte blue)
        {
            ColorMethod = method;
            ColorIndex = index;
            Red = red;
            Green = green;
            Blue = blue;
        }

        /// <summary>
        /// Index 0 gives ByBlock and 256 ByLayer, whatever the method asked for.
        /// </summary>
        public static Color FromColorIndex(ColorMethod colorMethod, short colorIndex)
        {
            if (colorMethod == ColorMethod.ByBlock || colorIndex == ByBlockIndex)
                return new Color(ColorMethod.ByBlock, ByBlockIndex, 255, 255, 255);
            if (colorMethod == ColorMethod.ByLayer || colorIndex == ByLayerIndex)
                return new Color(ColorMethod.ByLayer, ByLayerIndex, 255, 255, 255);
            if (colorIndex < 0 || colorIndex > ByLayerIndex)
                throw new ArgumentOutOfRangeException(nameof(colorIndex));
            var rgb = AciToRgb(colorIndex);
            return new Color(ColorMethod.ByAci, colorIndex, rgb[0], rgb[1], rgb[2]);
        }

        /// <summary>
        /// Its index is the nearest colour of the index palette.
        /// </summary>
        public static Color FromRgb(byte red, byte green, byte blue)
        {
            short nearest = 1;
            var best = int.MaxValue;
            for (short i = 1; i < 256; i++)
            {
                var c = AciToRgb(i);
                var d = Sq(c[0] - red) + Sq(c[1] - green) + Sq(c[2] - blue);
                if (d < best)
                {
                    best = d;
                    nearest = i;
                }
            }
            return new Color(ColorMethod.ByColor, nearest, red, green, blue);
        }

        private static int Sq(int v) => v * v;

        /// <summary>
        /// The index palette: 1-7 the basic colours, 8 and 9 greys, 10-249 24 hues in steps of 15
        /// degrees with five shades each at full and at half saturation, 250-255 greys.
        /// </summary>
        private static byte[] AciToRgb(int index)
        {
            switch (index)
            {
                case 1: return new byte[] { 255, 0, 0 };
                case 2: return new byte[] { 255, 255, 0 };
                case 3: return new byte[] { 0, 255, 0 };
                case 4: return new byte[] { 0, 255, 255 };
                case 5: return new byte[] { 0, 0, 255 };
                case 6: return new byte[] { 255, 0, 255 };
                case 7: return new byte[] { 255, 255, 255 };
                case 8: return new byte[] { 128, 128, 128 };
                case 9: return new byte[] { 192, 192, 192 };
            }
            if (index >= 250)
            {
                var grey = (byte)(51 + (index - 250) * 204 / 5);
                return new byte[] { grey, grey, grey };
            }
            var hue = (index / 10 - 1) * 15.0;
            var shade = index % 10;
            var value = new[] { 255, 255, 204, 204, 153, 153, 127, 127, 76, 76 }[shade];
            var saturation = shade % 2 == 0 ? 1.0 : 0.5;
            var result = new byte[3];
            for (var i = 0; i < 3; i++)
            {
                // HSV to RGB: channel offsets of 0, 240 and 120 degrees give red, green and blue.
                var k = (hue / 60 + new[] { 5, 3, 1 }[i]) % 6;
                var f = Math.Max(0, Math.Min(Math.Min(k, 4 - k), 1));
                result[i] = (byte)Math.Round(value * (1 - saturation * f));
            }
            return result;
        }

        public ColorMethod ColorMethod { get; }

        public short ColorIndex { get; }

        public byte Red { get; }

        public byte Green { get; }

        public byte Blue { get; }

        public bool IsByAci => ColorMethod == ColorMethod.ByAci;

        public bool IsByLayer => ColorMethod == ColorMethod.ByLayer;

        public bool IsByBlock => ColorMethod == ColorMethod.ByBlock;

        public System.Drawing.Color ColorValue => System.Drawing.Color.FromArgb(Red, Green, Blue);

        public int CompareTo(Color other)
        {
            if (other is null) return 1;
            var c = ColorMethod.CompareTo(other.ColorMethod);
            if (c == 0) c = ColorIndex.CompareTo(other.ColorIndex);
            if (c == 0) c = ((Red << 16) | (Green << 8) | Blue).CompareTo((other.Red << 16) | (other.Green << 8) | other.Blue);
            return c;
        }

        public override bool Equals(object obj) => obj is Color other && CompareTo(other) == 0;

        public override int GetHashCode() => ((int)ColorMethod << 24) ^ (ColorIndex << 16) ^ (Red << 8) ^ Green ^ (Blue << 4);

        public static bool operator ==(Color a, Color b) => a is null ? b is null : a.Equals(b);

        public static bool operator !=(Color a, Color b) => !(a == b);

        /// <summary>
        /// "ByLayer", "ByBlock", the index, or "red,green,blue".
        /// </summary>
        public override string ToString()
        {
            switch (ColorMethod)
            {
                case ColorMethod.ByLayer: return "ByLayer";
                case ColorMethod.ByBlock: return "ByBlock";
                case ColorMethod.ByAci: return ColorIndex.ToString(CultureInfo.InvariantCulture);
                default: return $"{Red},{Green},{Blue}";
            }
        }

        internal static Color Parse(string text)
        {
            if (string.Equals(text, "ByLayer", StringComparison.OrdinalIgnoreCase))
                return FromColorIndex(ColorMethod.ByLayer, ByLayerIndex);
            if (string.Equals(text, "ByBlock", StringComparison.OrdinalIgnoreCase))
                return FromColorIndex(ColorMethod.ByBlock, ByBlockIndex);
            var parts = text.Split(',');
            return parts.Length == 3
                ? FromRgb(byte.Parse(parts[0]), byte.Parse(parts[1]), byte.Parse(parts[2]))
                : FromColorIndex(ColorMethod.ByAci, short.Parse(text, CultureInfo.InvariantCulture));
        }
    }
}
