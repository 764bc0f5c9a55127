/*
 * Holds one button border sprite built lazily: the first read creates it with a corner of 25, and
 * later reads return that same sprite.
 */
using UnityEngine;

namespace Mobile
{
    public class BorderSprites
    {
        public const int ButtonCornerSize = 25;


        static Sprite _buttonBorderSprite;
        public static Sprite ButtonBorderSprite
        {
            get
            {
                // Unity's equality check also counts a destroyed sprite as null, so the sprite is
                // rebuilt if it was destroyed.
                if (_buttonBorderSprite == null)
                {
                    _buttonBorderSprite = BorderCreator.CreateBorders(ButtonCornerSize, true, true, true, true, false);
                }

                return _buttonBorderSprite;
            }
        }


    }
}
