// Stand-in for the engine's UI package (UnityEngine.UI) and TextMesh Pro (TMPro): plain components
// that keep what the scripts set on them.
using System;
using UnityEngine;

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Color color;
    }

    public class Button : Behaviour
    {
    }

    public class Slider : Behaviour
    {
        private float current;
        public float minValue, maxValue = 1;

        /// <summary>Kept within minValue..maxValue.</summary>
        public float value { get { return current; } set { current = Math.Min(maxValue, Math.Max(minValue, value)); } }
        public float normalizedValue => maxValue == minValue ? 0 : (current - minValue) / (maxValue - minValue);
    }
}

namespace TMPro
{
    public class TMP_Text : Behaviour
    {
        public string text = "";
    }
}
