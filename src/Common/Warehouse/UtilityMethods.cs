/*
 * Returns the complementary colour by shifting the hue halfway round the HSV wheel while keeping
 * saturation and value, so pure red (hue 0) maps to cyan (hue 0.5).
 */
using UnityEngine;

namespace Common.Warehouse
{
    public static class UtilityMethods
    {
        public static Color GetNegativeColor(Color color)
        {
            // compute "negative" color for color 
            // taken from https://stackoverflow.com/questions/1144496/how-to-calculate-the-opposite-color-to-a-given-color
            Color.RGBToHSV(color, out var H, out var S, out var V);
            return Color.HSVToRGB((H + .5f) % 1f, S, V);
        }
    }

}
