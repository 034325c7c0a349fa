/*
 * Converts hue, saturation and value to a Unity Color. The public integer overload wraps hue into
 * 0 to 359 and clamps s and v to 0 to 255. It then scales s and v to 0..1 and calls the private
 * float overload, which checks the ranges and applies the six-sector HSV formula.
 */
using System;
using UnityEngine;

namespace UnityEngine
{
    /// <summary>
    /// HSVでの色調整を行うためのカラーユーティリティクラスです。
    /// </summary>
    public static class ColorHSV
    {
        /// <summary>
        /// 引数で指定されたＨＳＶ値からColorクラスを取得するメソッド
        /// </summary>
        /// <param name="h">色相 (0～360で指定)</param>
        /// <param name="s">彩度 (0～255で指定)</param>
        /// <param name="v">輝度 (0～255で指定)</param>
        /// <returns>指定したＨＳＶ形式の値を持つColor</returns>
        public static Color FromHsv(Int32 h, Int32 s, Int32 v)
        {
            // Example: h -30 becomes 330 and h 725 becomes 5; each loop runs once per 360 out of
            // range.
            while (h >= 360)
                h -= 360;

            while (h < 0)
                h += 360;

            if (s > 255)
                s = 255;

            if (s < 0)
                s = 0;

            if (v > 255)
                v = 255;

            if (v < 0)
                v = 0;

            return FromHsv(h, s / 255f, v / 255f);
        }

        /// <summary>
        /// 引数で指定されたＨＳＶ値からColorクラスを取得するメソッド
        /// </summary>
        /// <param name="h">色相 (0～360で指定)</param>
        /// <param name="s">彩度 (0.0～1.0で指定)</param>
        /// <param name="v">輝度 (0.0～1.0で指定)</param>
        /// <returns>指定したＨＳＶ形式の値を持つColor</returns>
        private static Color FromHsv(float h, float s, float v)
        {
            // The integer overload is the only caller and already keeps h below 360 and s and v
            // within 0 to 1, so these checks never fire through it.
            if (h > 360)
                throw new ArgumentOutOfRangeException("h", h, "0～360で指定してください。");

            if (h < 0)
                throw new ArgumentOutOfRangeException("h", h, "0～360で指定してください。");

            if (s > 1)
                throw new ArgumentOutOfRangeException("s", s, "0.0～1.0で指定してください。");

            if (s < 0)
                throw new ArgumentOutOfRangeException("s", s, "0.0～1.0で指定してください。");

            if (v > 1)
                throw new ArgumentOutOfRangeException("v", v, "0.0～1.0で指定してください。");

            if (v < 0)
                throw new ArgumentOutOfRangeException("v", v, "0.0～1.0で指定してください。");

            Color color = Color.clear;

            // 彩度が0の場合はグレースケール
            if (s == 0)
            {
                // Rounding to a whole 0 to 255 step puts the gray on an 8-bit level; for example,
                // v 0.5 gives 128/255.
                var val = Convert.ToInt16(v * 255f);
                color = new Color(val / 255f, val / 255f, val / 255f);
            }
            else
            {
                // hi is the 60-degree sector and f the position inside it; for example, h 330
                // gives hi 5 and f 0.5. The % 6 maps h 360 back to sector 0.
                var hi = (Int32)(Mathf.Floor(h / 60) % 6f);
                var f = h / 60 - hi;
                var p = v * (1 - s);
                var q = v * (1 - f * s);
                var t = v * (1 - (1 - f) * s);

                float r = 0;
                float g = 0;
                float b = 0;
                // Example: with hi 5, f 0.5, s 1 and v 1, p is 0 and q is 0.5, so the color is (1,
                // 0, 0.5).
                switch (hi)
                {
                    case 0:
                        r = v;
                        g = t;
                        b = p;
                        break;
                    case 1:
                        r = q;
                        g = v;
                        b = p;
                        break;
                    case 2:
                        r = p;
                        g = v;
                        b = t;
                        break;
                    case 3:
                        r = p;
                        g = q;
                        b = v;
                        break;
                    case 4:
                        r = t;
                        g = p;
                        b = v;
                        break;
                    case 5:
                        r = v;
                        g = p;
                        b = q;
                        break;
                }
                color = new Color(r, g, b);
            }

            return color;
        }
    }
}
