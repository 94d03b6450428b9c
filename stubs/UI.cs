// Stand-in for the game (RimWorld on Unity): a text stand-in of the game's drawing. Each line a
// settings page draws is written out in order; a caller stands in for the user by dragging a
// slider or clicking a button for the next frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }
}

namespace Verse
{
    public static class Widgets
    {
        /// <summary>The lines drawn since the last Listing_Standard.Begin.</summary>
        public static readonly List<string> Lines = new List<string>();
        /// <summary>The value the user drags a slider to, by the slider's place in the frame from 0.</summary>
        public static readonly Dictionary<int, float> sliderDrags = new Dictionary<int, float>();
        /// <summary>The label of the button the user clicks in the next frame.</summary>
        public static string buttonClick;

        public static void BeginScrollView(Rect outRect, ref Vector2 scrollPosition, Rect viewRect, bool showScrollbars = true) { }

        public static void EndScrollView() { }

        internal static void Draw(string line)
        {
            Lines.Add(line);
            Console.WriteLine(line);
        }
    }

    public class Listing_Standard
    {
        private int sliders;

        public void Begin(Rect rect)
        {
            Widgets.Lines.Clear();
            sliders = 0;
        }

        public void End() { }

        public void Label(string label) => Widgets.Draw(label);

        public void Gap(float gapHeight = 12f) => Widgets.Draw("");

        public void GapLine(float gapHeight = 12f) => Widgets.Draw("----------------------------------------");

        /// <summary>Returns val, or the value the user drags it to, kept within min and max.</summary>
        public float Slider(float val, float min, float max)
        {
            if (Widgets.sliderDrags.TryGetValue(sliders, out float dragged))
            {
                Widgets.sliderDrags.Remove(sliders);
                val = dragged;
            }
            sliders++;
            val = Math.Max(min, Math.Min(max, val));
            Widgets.Draw($"    [slider {min:0.##} .. {max:0.##}: {val:0.##}]");
            return val;
        }

        /// <summary>True in the frame the user clicks this label.</summary>
        public bool ButtonText(string label)
        {
            Widgets.Draw($"[ {label} ]");
            if (Widgets.buttonClick != label) return false;
            Widgets.buttonClick = null;
            return true;
        }
    }
}
