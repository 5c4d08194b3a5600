using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace JalbeVio
{
    /// <summary>
    /// Immediate-mode debug GUI laid out on a grid over the screen. SetItemCount chooses the grid (columns
    /// x rows, e.g. W06_H15) until RevertItemCount goes back to the previous one; each control takes the
    /// cell (x, y), x counted from the left and y from the top.
    /// </summary>
    public static class GUIHelper
    {
        public enum EItemCount
        {
            W03_H05,
            W06_H15,
            W15_H12,
        }

        private static readonly Stack<EItemCount> s_ItemCounts = new Stack<EItemCount>();
        private static EItemCount s_ItemCount = EItemCount.W06_H15;

        public static void SetItemCount(EItemCount itemCount)
        {
            s_ItemCounts.Push(s_ItemCount);
            s_ItemCount = itemCount;
        }

        public static void RevertItemCount()
        {
            if (s_ItemCounts.Count > 0)
            {
                s_ItemCount = s_ItemCounts.Pop();
            }
        }

        public static void Box(int x, int y, string text)
        {
            GUILayout.BeginArea(GetRect(x, y));
            GUILayout.Box(text);
            GUILayout.EndArea();
        }

        public static void Box(int x, int y, string text, Color color)
        {
            Color previous = GUI.contentColor;
            GUI.contentColor = color;
            Box(x, y, text);
            GUI.contentColor = previous;
        }

        public static bool Button(int x, int y, string text)
        {
            GUILayout.BeginArea(GetRect(x, y));
            bool pressed = GUILayout.Button(text);
            GUILayout.EndArea();
            return pressed;
        }

        /// <summary>
        /// A text field holding value; returns the integer typed in, or value while the text is not one.
        /// </summary>
        public static int IntField(int x, int y, int value)
        {
            GUILayout.BeginArea(GetRect(x, y));
            string text = GUILayout.TextField(value.ToString(CultureInfo.InvariantCulture));
            GUILayout.EndArea();
            int result;
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : value;
        }

        private static Rect GetRect(int x, int y)
        {
            int columns, rows;
            switch (s_ItemCount)
            {
                case EItemCount.W03_H05: columns = 3; rows = 5; break;
                case EItemCount.W15_H12: columns = 15; rows = 12; break;
                default: columns = 6; rows = 15; break;
            }
            float width = (float)Screen.width / columns;
            float height = (float)Screen.height / rows;
            return new Rect(x * width, y * height, width, height);
        }
    }
}
