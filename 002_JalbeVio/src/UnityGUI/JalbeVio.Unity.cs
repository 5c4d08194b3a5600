/*
 * Builds pixel rectangles from screen fractions, including one cell of a grid of evenly spaced
 * buttons inside a screen-fraction area.
 */
using JalbeVio;
using UnityEngine;

namespace JalbeVio.UnityGUI
{
    public static class ScreenDevice
    {
        /// <summary>
        /// Each argument is a fraction of the screen, scaled by Screen.width or Screen.height.
        /// </summary>
        public static Rect CreateRect(float left, float top, float width, float height)
        {
            return new Rect(
                left * Screen.width,
                top * Screen.height,
                width * Screen.width,
                height * Screen.height
            );
        }

        public static Rect CreateRect(Vector2 btnIdx, Vector2 btnCount, Vector2 areaOffset, Vector2 areaSize, Vector2 spaceBetweenButtons)
        {
            return CreateRect(btnIdx, btnCount, areaOffset, areaSize, spaceBetweenButtons, Vector2.one);
        }

        /// <summary>
        /// The grid has btnCount + 1 gaps per axis. For 3 columns, spacing 0.02 and width 0.5, the
        /// gaps use 0.08, each cell is 0.14 wide, and index 1 starts at 2 * 0.02 + 0.14 = 0.18
        /// before areaOffset is added. Invalid counts, indices, or gaps that fill the area raise an
        /// assertion and return an empty Rect.
        /// </summary>
        public static Rect CreateRect(Vector2 btnIdx, Vector2 btnCount, Vector2 areaOffset, Vector2 areaSize, Vector2 spaceBetweenButtons, Vector2 btnScale)
        {
            Vector2 pos = Vector2.zero;
            Vector2 size = spaceBetweenButtons;
            Vector2 spaceCount = btnCount + new Vector2(1, 1);
            Vector2 spaceLost = Vector2.zero;

            if (btnCount.x < 1 || btnCount.y < 1)
            {
                XKScene.CheckAssertion(false, "btnCount.x < 1.0f || btnCount.y < 1.0f - " + btnIdx + " / " + btnCount);
                return new Rect();
            }
            if (btnIdx.x >= btnCount.x || btnIdx.y >= btnCount.y)
            {
                XKScene.CheckAssertion(false, "btnIdx.x >= btnCount.x || btnIdx.y >= btnCount.y - " + btnIdx + " / " + btnCount);
                return new Rect();
            }

            spaceLost.x = spaceCount.x * spaceBetweenButtons.x;
            spaceLost.y = spaceCount.y * spaceBetweenButtons.y;
            if (spaceLost.x >= areaSize.x || spaceLost.y >= areaSize.y)
            {
                XKScene.CheckAssertion(false, "areaSpaceLost.x >= areaSize.x || areaSpaceLost.y >= areaSize.y - " + spaceLost + " / " + areaSize);
                return new Rect();
            }

            size = areaSize - spaceLost;
            size.x /= btnCount.x;
            size.y /= btnCount.y;

            pos.x = (btnIdx.x + 1) * spaceBetweenButtons.x + btnIdx.x * size.x;
            pos.y = (btnIdx.y + 1) * spaceBetweenButtons.y + btnIdx.y * size.y;
            pos += areaOffset;

            // btnScale shrinks or grows the cell from its top-left corner without moving it.
            return CreateRect(pos.x, pos.y, size.x * btnScale.x, size.y * btnScale.y);
        }
    }
}
