/*
 * Immutable color value that packs red, green and blue into the low 24 bits of an int and keeps
 * alpha in a separate byte. Factory methods build it from bytes, 0-1 floats, hex strings and HSV,
 * all ending in the constructor; accessors unpack channels by shifting and expose them as bytes or
 * 0-1 fractions. The preset methods parse fixed hex strings at full alpha.
 */
using aka;
using System;

namespace Caching
{
    public class Color2
    {
        /// <summary>
        /// RGBの情報を下位24ビットに格納したInt型の値
        /// アルファブレンドの情報はこの属性では処理しない
        /// </summary>
        private int rgb;
        
        /// <summary>
        /// アルファブレンドの情報が格納されている
        /// </summary>
        private byte alpha;
        public static Color2 PresetOne()
        {
            return Color2.FromHexString(Messages2.GK(), 1f);
        }
        public static Color2 PresetTwo()
        {
            return Color2.FromHexString(Messages2.Gk(), 1f);
        }
        public static Color2 PresetThree()
        {
            return Color2.FromHexString(Messages2.GL(), 1f);
        }
        public static Color2 PresetFour()
        {
            return Color2.FromHexString(Messages2.Gl(), 1f);
        }
        public static Color2 PresetFive()
        {
            return Color2.FromHexString(Messages2.GM(), 1f);
        }
        public static Color2 PresetSix()
        {
            return Color2.FromHexString(Messages2.Gm(), 1f);
        }
        public static Color2 PresetSeven()
        {
            return Color2.FromHexString(Messages2.GN(), 1f);
        }
        public byte Red()
        {
            // The byte cast keeps only the low 8 bits after shifting, so bits above 24 in rgb are
            // ignored; e.g. 0x123456 gives Red 0x12, Green 0x34, Blue 0x56.
            return (byte)(this.rgb >> 16);
        }
        public byte Green()
        {
            return (byte)(this.rgb >> 8);
        }
        public byte Blue()
        {
            return (byte)this.rgb;
        }
        public byte Alpha()
        {
            return this.alpha;
        }
        private void SetAlpha(byte value)
        {
            this.alpha = value;
        }
        public float RedFraction()
        {
            // Dividing by 255 maps a channel of 255 to 1.0 and 0 to 0.0.
            return (float)this.Red() / 255f;
        }
        public float GreenFraction()
        {
            return (float)this.Green() / 255f;
        }
        public float BlueFraction()
        {
            return (float)this.Blue() / 255f;
        }
        public float AlphaFraction()
        {
            return (float)this.Alpha() / 255f;
        }
        public string ToRgbString()
        {
            // Each channel is formatted with the same format string and the three results are
            // joined with no separator, in red, green, blue order.
            return this.Red().ToString(Messages2.Gn()) + this.Green().ToString(Messages2.Gn()) + this.Blue().ToString(Messages2.Gn());
        }
        /// <summary>
        /// 32bit符号付整数の下位24ビットにRGBの情報を格納してint型の値で初期化する
        /// </summary>
        /// <param name="rgb">下位24ビットにRGBを格納した値</param>
        /// <param name="alpha">アルファ値</param>
        public Color2(int rgb, byte alpha = 255)
        {
            // rgb is stored unmasked; only the channel accessors strip the upper bits.
            this.rgb = rgb;
            this.SetAlpha(alpha);
        }

        /// <summary>
        /// red,green,blueの3値を
        /// RED,GREEN,BLUEの順に線形に上位からビットを羅列して
        /// int型の変数に格納したrgbの情報を出力する
        /// 具体的にはこんな感じになる
        /// 0x00[red色][green色][blue色]
        /// </summary>
        /// <param name="r">Red.</param>
        /// <param name="g">Green.</param>
        /// <param name="b">Blue.</param>
        /// <param name="a">Alpha.</param>
        public static Color2 FromRgba(byte r, byte g, byte b, byte a = 255)
        {
            return new Color2((int)r << 16 | (int)g << 8 | (int)b, a);
        }
        public static Color2 FromFloatRgba(float r, float g, float b, float a = 1f)
        {
            // The casts truncate rather than round, so 0.5 becomes 127 (127.5 cut down), unlike
            // FromHsva, which adds 0.5 first.
            return Color2.FromRgba((byte)(r * 255f), (byte)(g * 255f), (byte)(b * 255f), (byte)(a * 255f));
        }
        public static Color2 FromHexString(string hex, float alpha = 1f)
        {
            // Parses the string as plain hexadecimal digits with no prefix allowed; alpha is
            // scaled from 0-1 to a byte, truncating.
            return new Color2(Int32.Parse(hex, System.Globalization.NumberStyles.HexNumber), (byte)(alpha * 255f));
        }
        /// <summary>
        /// HSV(0-1.0)からRBGに変換するメソッド
        /// </summary>
        /// <param name="h">色相</param>
        /// <param name="s">彩度</param>
        /// <param name="v">明度</param>
        /// <param name="a">Alpha.</param>
        public static Color2 FromHsva(float h, float s, float v, float a = 1f)
        {
            int red = 0;
            int green = 0;
            int blue = 0;
            // With zero saturation the hue plays no part and all three channels take the rounded
            // brightness, giving a gray.
            if (s == 0f)
            {
                int value = (int)(v * 255f + 0.5f);
                blue = value;
                green = value;
                red = value;
            }
            else
            {
                // Keeps only the fractional part of h, so h=1.25 and h=-0.75 both act as 0.25,
                // then scales it to a sector in [0, 6).
                float sector = (h - (float)Math.Floor((double)h)) * 6f;
                // p is the lowest channel level, while q falls from v and t rises toward v as
                // fraction goes from 0 to 1 across the sector.
                float fraction = sector - (float)Math.Floor((double)sector);
                float p = v * (1f - s);
                float q = v * (1f - s * fraction);
                float t = v * (1f - s * (1f - fraction));
                // Worked case: h=0.25, s=1, v=1 gives sector 1.5 and fraction 0.5, so p=0, q=0.5,
                // t=0.5, and case 1 yields red 128, green 255, blue 0.
                switch ((int)sector)
                {
                    case 0:
                        red = (int)(v * 255f + 0.5f);
                        green = (int)(t * 255f + 0.5f);
                        blue = (int)(p * 255f + 0.5f);
                        break;
                    case 1:
                        red = (int)(q * 255f + 0.5f);
                        green = (int)(v * 255f + 0.5f);
                        blue = (int)(p * 255f + 0.5f);
                        break;
                    case 2:
                        red = (int)(p * 255f + 0.5f);
                        green = (int)(v * 255f + 0.5f);
                        blue = (int)(t * 255f + 0.5f);
                        break;
                    case 3:
                        red = (int)(p * 255f + 0.5f);
                        green = (int)(q * 255f + 0.5f);
                        blue = (int)(v * 255f + 0.5f);
                        break;
                    case 4:
                        red = (int)(t * 255f + 0.5f);
                        green = (int)(p * 255f + 0.5f);
                        blue = (int)(v * 255f + 0.5f);
                        break;
                    case 5:
                        red = (int)(v * 255f + 0.5f);
                        green = (int)(p * 255f + 0.5f);
                        blue = (int)(q * 255f + 0.5f);
                        break;
                }
            }
            // Convert.ToByte throws OverflowException when a channel falls outside 0-255, as with
            // v above 1, whereas alpha is cast directly.
            return Color2.FromRgba(Convert.ToByte(red), Convert.ToByte(green), Convert.ToByte(blue), (byte)(a * 255f));
        }
    }
}
