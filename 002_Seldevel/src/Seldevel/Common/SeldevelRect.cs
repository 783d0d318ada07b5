using aka;
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Seldevel.Common
{
    [ObfuscationAttribute(ApplyToMembers = true)]
    public class SeldevelRect
    {
        private float x;

        private float y;

        private float width;

        private float height;

        /// <summary>
        /// Gets or sets the x.
        /// </summary>
        /// <value>The x.</value>
        public float X
        {
            get
            {
                return this.x;
            }
            set
            {
                this.x = value;
            }
        }

        /// <summary>
        /// Gets or sets the y.
        /// </summary>
        /// <value>The y.</value>
        public float Y
        {
            get
            {
                return this.y;
            }
            set
            {
                this.y = value;
            }
        }

        /// <summary>
        /// Gets or sets the width.
        /// </summary>
        /// <value>The width.</value>
        public float Width
        {
            get
            {
                return this.width;
            }
            set
            {
                this.width = value;
            }
        }

        /// <summary>
        /// Gets or sets the height.
        /// </summary>
        /// <value>The height.</value>
        public float Height
        {
            get
            {
                return this.height;
            }
            set
            {
                this.height = value;
            }
        }

        /// <summary>
        /// Xerek矩形クラス
        /// </summary>
        public SeldevelRect()
        {
        }

        /// <summary>
        /// Initializes a new instance of the rectangle class.
        /// </summary>
        /// <param name="x">The x coordinate.</param>
        /// <param name="y">The y coordinate.</param>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        public SeldevelRect(float x, float y, float width, float height)
        {
            // Values are stored unchanged; negative width or height is accepted.
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        /// <summary>
        /// 座標と大きさを区切り文字を挟んで文字列連結して出力する
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Invariant culture keeps the decimal point as '.' whatever the machine locale; the
            // separator comes from Messages2.i().
            return string.Join(Messages2.i(), new String[]{X.ToString(CultureInfo.InvariantCulture), Y.ToString(CultureInfo.InvariantCulture), Width.ToString(CultureInfo.InvariantCulture), Height.ToString(CultureInfo.InvariantCulture)});
        }

        /// <returns>The parse.</returns>
        /// <param name="str">String.</param>
        public SeldevelRect Parse(string str)
        {
            // Expects at least four comma-separated invariant-culture numbers in x, y, width,
            // height order. Fewer throw IndexOutOfRangeException, extras are ignored, and a bad
            // number throws FormatException. This instance is neither read nor changed.
            string[] values = str.Split(new Char[]{','});
            return new SeldevelRect()
            {
                X = float.Parse(values[0], CultureInfo.InvariantCulture),
                Y = float.Parse(values[1], CultureInfo.InvariantCulture),
                Width = float.Parse(values[2], CultureInfo.InvariantCulture),
                Height = float.Parse(values[3], CultureInfo.InvariantCulture)
            };
        }
    }
}
