/*
 * Holds a colour as a whole-degree hue plus saturation, lightness and alpha, and converts from and
 * to Unity's RGB Color with the standard HSL formulas. The property setters clamp their values,
 * but the constructors store their arguments as given.
 */
using System;
using UnityEngine;

public class ColorHsl
{
    /// <summary>
    /// Hue is in degrees; s, l and a are fractions in 0..1 when set through the properties.
    /// </summary>
    private int _h;
    private float _s;
    private float _l;
    private float _a;

    public ColorHsl()
    {
        _h = 0;
        _s = _l = 0;
        _a = 1;
    }

    public ColorHsl(int _h, float _s, float _l)
    {
        this._h = _h;
        this._s = _s;
        this._l = _l;
        _a = 1;
    }

    public ColorHsl(int _h, float _s, float _l, float _a)
        : this(_h, _s, _l)
    {
        this._a = _a;
    }

    public ColorHsl(ColorHsl c)
    {
        _h = c._h;
        _s = c._s;
        _l = c._l;
        _a = c._a;
    }

    public ColorHsl(Color c)
    {
        _a = c.a;
        // The channel order does not matter here, because the array only feeds Max and Min.
        float[] ColorRGB = new float[] { c.r, c.b, c.g };
        float max_rgb = Mathf.Max(ColorRGB);
        float min_rgb = Mathf.Min(ColorRGB);
        float c_rgb = max_rgb - min_rgb;

        // Trace for pure green (0, 1, 0): max is 1, min 0 and chroma 1, so l is 0.5. The g branch
        // gives hh 2 and h 120, and s = 1 / (1 - 0) = 1.
        _l = (max_rgb + min_rgb) / 2;

        float _hh = 0;
        if (max_rgb == c.r)
            _hh = (((c.g - c.b) / c_rgb) + 6) % 6;
        else if (max_rgb == c.g)
            _hh = ((c.b - c.r) / c_rgb) + 2;
        else if (max_rgb == c.b)
            _hh = ((c.r - c.g) / c_rgb) + 4;

        // The hue is truncated to whole degrees; a red-max colour with b above g wraps to 300 to 360.
        _h = (int) (60 * _hh);

        if (c_rgb == 0)
        {
            _s = 0;
        }
        else
        {
            // The divisor 1 - |2l - 1| is zero only when l is 0 or 1, and then max and min are
            // equal, so this branch is never reached.
            _s = c_rgb / (1 - Mathf.Abs(2 * _l - 1));
        }
    }

    public int h
    {
        get
        {
            return _h;
        }
        set
        {
            // Hue is clamped to 0..360 rather than wrapped, so 370 becomes 360, not 10.
            if (value > 360)
                value = 360;
            if (value < 0)
                value = 0;
            _h = value;
        }
    }

    public float s
    {
        get
        {
            return _s;
        }
        set
        {
            if (value > 1)
                value = 1;
            if (value < 0)
                value = 0;
            _s = value;
        }
    }

    public float l
    {
        get
        {
            return _l;
        }
        set
        {
            if (value > 1)
                value = 1;
            if (value < 0)
                value = 0;
            _l = value;
        }
    }

    public float a
    {
        get
        {
            return _a;
        }
        set
        {
            if (value > 1)
                value = 1;
            if (value < 0)
                value = 0;
            _a = value;
        }
    }

    public Color getRGBColor()
    {
        // c is the chroma, x the second-largest RGB component, and m the amount added to all three
        // channels so the lightness comes out right.
        float c = _s * (1 - Mathf.Abs(2 * _l - 1));
        // With h = 360, hh equals 6 and takes the last branch, the same red as h = 0.
        float hh = _h / 60.0F;
        // Trace for h 120, s 1, l 0.5: c is 1 and hh 2, x = 1 * (1 - |0 - 1|) = 0, the hh < 3
        // branch sets g to 1, and m is 0, giving (0, 1, 0).
        float x = c * (1 - Mathf.Abs(hh % 2 - 1));
        float r = 0;
        float g = 0;
        float b = 0;
        if (hh < 1)
        {
            r = c;
            g = x;
        }
        else if (hh < 2)
        {
            g = c;
            r = x;
        }
        else if (hh < 3)
        {
            g = c;
            b = x;
        }
        else if (hh < 4)
        {
            g = x;
            b = c;
        }
        else if (hh < 5)
        {
            r = x;
            b = c;
        }
        else
        {
            r = c;
            b = x;
        }


        float m = _l - 0.5F * c;
        float R = r + m;
        float G = g + m;
        float B = b + m;
        return new Color(R, G, B, _a);
    }

    public override string ToString()
    {
        // h is an int, so F3 prints it with three zero decimals, as 120.000.
        return String.Format("HSL({0:F3}, {1:F3}, {2:F3}, {3:F3})", _h, _s, _l, _a);
    }

}
