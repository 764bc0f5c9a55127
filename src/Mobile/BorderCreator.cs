/*
 * Builds UI sprites in code by filling a per-pixel byte or Color buffer, loading it into a new
 * Texture2D and wrapping that in a Sprite whose border vector allows 9-slicing. CreateBorders and
 * CreateMenu draw rounded rectangles at OVERSAMPLING times the requested size; the other methods
 * use the sizes they are given. Every sprite uses PPU as pixels per unit and a centered pivot.
 * Except in createInputFieldBackground, rows are generated with y counting from the top and stored
 * at row h - y - 1, because Unity texture data starts at the bottom row. Each call makes a new
 * texture, and nothing is cached here.
 */
using UnityEngine;

namespace Mobile
{
    public class BorderCreator
    {

        /// <summary>
        /// Passed to every Sprite.Create here; a 25 pixel button corner oversampled to 150 pixels
        /// spans 0.25 units.
        /// </summary>
        public static readonly float PPU = 600f;
        /// <summary>
        /// Scales each alpha byte in CreateBorders only; at 1 the bytes stay unchanged.
        /// </summary>
        public static readonly float MASTER_ALPHA = 1f;
        public static readonly float DARKEN_VALUE = 0.1f;
        /// <summary>
        /// CreateBorders and CreateMenu multiply every size argument by this, so a corner of 25
        /// becomes 150 texture pixels and the curve gets six times as many pixels as requested.
        /// </summary>
        public const int OVERSAMPLING = 6;

        /// <summary>
        /// Width in pixels of the fade band just outside a corner's radius in CreateBorders; larger
        /// values give softer edges.
        /// </summary>
        public static float antiAlias = 1f;


        // TOP LEFT, TOP RIGHT, BOTTOM LEFT, BOTTOM RIGHT.
        public static Sprite CreateBorders(int cornerSize, bool topLeft = true, bool topRight = true, bool bottomLeft = true, bool bottomRight = true, bool invert = false)
        {
            // The short overload makes the texture three corners wide and high, so a corner of 25
            // gives 75 × 75 before oversampling, with a center slice one corner wide.
            return CreateBorders(cornerSize, cornerSize * 3, cornerSize * 3, topLeft, topRight, bottomLeft, bottomRight, invert);
        }
        /// <summary>
        /// Produces an Alpha8 mask that is 255 inside the rounded rectangle and fades to 0 outside
        /// each enabled corner's arc. A disabled corner stays square and opaque, and invert swaps
        /// inside and outside.
        /// </summary>
        public static Sprite CreateBorders(int cornerSize, int w, int h, bool topLeft = true, bool topRight = true, bool bottomLeft = true, bool bottomRight = true, bool invert = false)
        {
            // Sizes are scaled before anything else, so the border vector, rect and corner centers
            // are all in oversampled pixels.
            cornerSize *= OVERSAMPLING;
            w *= OVERSAMPLING;
            h *= OVERSAMPLING;

            // Left, bottom, right and top borders all equal the corner size, so slicing keeps the
            // corners unstretched.
            Vector4 borders = new Vector4(cornerSize, cornerSize, cornerSize, cornerSize);
            Rect rect = new Rect(0f, 0f, w, h);

            Texture2D tex = new Texture2D(w, h, TextureFormat.Alpha8, false, true);
            tex.filterMode = FilterMode.Bilinear;
            byte[] bytes = new byte[w * h];

            // Each corner center sits cornerSize in from both edges, with y counted from the top.
            // For w = h = 450 and corner 150, the top-right center is (449 - 150, 150) = (299,
            // 150).
            Vector2 topLeftV = new Vector2(cornerSize, cornerSize);
            Vector2 topRightV = new Vector2(w - 1 - cornerSize, cornerSize);
            Vector2 bottomLeftV = new Vector2(cornerSize, h - 1 - cornerSize);
            Vector2 bottomRightV = new Vector2(w - 1 - cornerSize, h - 1 - cornerSize);

            for (int x = 0; x < w; x++)
            {
                for (int y = 0; y < h; y++)
                {
                    // Starts opaque; only pixels inside an enabled corner square are changed
                    // below.
                    float col = 255f;
                    if (x < cornerSize)
                    {
                        // Left 
                        if (y < cornerSize && topLeft)
                        {

                            // TopLeft.

                            float dist = Vector2.Distance(new Vector2(x, y), topLeftV);
                            // The rounded distance decides membership. At corner 150, a pixel at
                            // distance 150.4 rounds to 150 and stays 255. One at 150.6 rounds to
                            // 151, gets 0, and the fade line then gives (1 - 0.6 / 1) × 255 = 102.
                            col = Mathf.RoundToInt(dist) <= cornerSize ? 255 : 0;
                            if (col == 0f)
                            {
                                col = (1f - Mathf.Clamp01((dist - cornerSize) / antiAlias)) * 255f;
                            }
                        }
                        // This is a separate if, so when the height is under two corner sizes and
                        // the top and bottom ranges overlap, the bottom corner's value wins.
                        if (y > h - 1 - cornerSize && bottomLeft)
                        {
                            // Bottom Left.
                            float dist = Vector2.Distance(new Vector2(x, y), bottomLeftV);
                            col = Mathf.RoundToInt(dist) <= cornerSize ? 255 : 0;
                            if (col == 0f)
                            {
                                col = (1f - Mathf.Clamp01((dist - cornerSize) / antiAlias)) * 255f;
                            }
                        }
                    }
                    // Likewise independent of the left branch: where the left and right ranges
                    // overlap in a narrow texture, the right corners are computed last and win.
                    if (x > w - 1 - cornerSize)
                    {
                        // Right
                        if (y < cornerSize && topRight)
                        {
                            // TopRight
                            float dist = Vector2.Distance(new Vector2(x, y), topRightV);
                            col = Mathf.RoundToInt(dist) <= cornerSize ? 255 : 0;
                            if (col == 0f)
                            {
                                col = (1f - Mathf.Clamp01((dist - cornerSize) / antiAlias)) * 255f;
                            }
                        }
                        if (y > h - 1 - cornerSize && bottomRight)
                        {

                            // Bottom Right.
                            float dist = Vector2.Distance(new Vector2(x, y), bottomRightV);
                            col = Mathf.RoundToInt(dist) <= cornerSize ? 255 : 0;
                            if (col == 0f)
                            {
                                col = (1f - Mathf.Clamp01((dist - cornerSize) / antiAlias)) * 255f;
                            }
                        }
                    }
                    // Inverting gives a mask that is opaque only outside the arcs, for example to
                    // cover the corners of something beneath.
                    if (invert)
                    {
                        col = 255f - col;
                    }
                    // y = 0, the top row, goes to buffer row h - 1, which Unity places at the top
                    // of the texture.
                    bytes[(h - y - 1) * w + x] = (byte)(col * MASTER_ALPHA);
                }
            }

            // Alpha8 takes one byte per pixel, so the buffer is exactly w × h; Apply uploads it to
            // the GPU.
            tex.LoadRawTextureData(bytes);
            tex.Apply();
            tex.wrapMode = TextureWrapMode.Clamp;
            // The FullRect mesh plus the border vector let an Image draw this as a sliced sprite
            // at any size.
            return Sprite.Create(tex, rect, new Vector2(0.5f, 0.5f), PPU, 0, SpriteMeshType.FullRect, borders);
        }

        /// <summary>
        /// Draws an RGBA rounded rectangle filled with fillColor, outlined borderThickness wide in
        /// borderColor, and clear beyond each corner's arc. Unlike CreateBorders, all four corners
        /// are always rounded and there is no anti-alias band.
        /// </summary>
        public static Sprite CreateMenu(int w, int h, int cornerSize, int borderThickness, Color32 borderColor, Color32 fillColor)
        {

            cornerSize *= OVERSAMPLING;
            w *= OVERSAMPLING;
            h *= OVERSAMPLING;
            // Thickness is oversampled too, so a thickness of 2 becomes 12 pixels.
            borderThickness *= OVERSAMPLING;

            Vector4 borders = new Vector4(cornerSize, cornerSize, cornerSize, cornerSize);
            Rect rect = new Rect(0f, 0f, w, h);

            Texture2D tex = new Texture2D(w, h, TextureFormat.RGBA32, false, true);
            tex.filterMode = FilterMode.Bilinear;
            byte[] bytes = new byte[w * h * 4]; // RGBA.

            Vector2 topLeftV = new Vector2(cornerSize, cornerSize);
            Vector2 topRightV = new Vector2(w - 1 - cornerSize, cornerSize);
            Vector2 bottomLeftV = new Vector2(cornerSize, h - 1 - cornerSize);
            Vector2 bottomRightV = new Vector2(w - 1 - cornerSize, h - 1 - cornerSize);

            // Reset to fillColor for every pixel, so no color carries over from the previous
            // pixel.
            Color32 col = Color.clear;
            for (int x = 0; x < w; x++)
            {
                for (int y = 0; y < h; y++)
                {

                    // center it!
                    col = fillColor;

                    // Small border around the rect.
                    if (x < borderThickness || x > w - 1 - borderThickness)
                    {
                        col = borderColor;
                    }
                    if (y < borderThickness || y > h - 1 - borderThickness)
                    {
                        col = borderColor;
                    }

                    if (x < cornerSize)
                    {
                        // Left 
                        if (y < cornerSize)
                        {
                            // TopLeft.
                            int dist = Mathf.RoundToInt(Vector2.Distance(new Vector2(x, y), topLeftV));
                            // With corner 150 and thickness 12, rounded distances up to 138 are
                            // fill, 139 to 150 are border, and anything beyond is clear.
                            if (dist + borderThickness <= cornerSize)
                            {
                                col = fillColor;
                            }
                            else if (dist <= cornerSize)
                            {
                                col = borderColor;
                            }
                            else
                            {
                                // Clear pixels outside the arc let whatever is behind show through
                                // the rounded corner.
                                col = Color.clear;
                            }
                        }
                        if (y > h - 1 - cornerSize)
                        {
                            // Bottom Left.
                            int dist = Mathf.RoundToInt(Vector2.Distance(new Vector2(x, y), bottomLeftV));
                            if (dist + borderThickness <= cornerSize)
                            {
                                col = fillColor;
                            }
                            else if (dist <= cornerSize)
                            {
                                col = borderColor;
                            }
                            else
                            {
                                col = Color.clear;
                            }
                        }
                    }
                    if (x > w - 1 - cornerSize)
                    {
                        // Right
                        if (y < cornerSize)
                        {
                            // TopRight
                            int dist = Mathf.RoundToInt(Vector2.Distance(new Vector2(x, y), topRightV));
                            if (dist + borderThickness <= cornerSize)
                            {
                                col = fillColor;
                            }
                            else if (dist <= cornerSize)
                            {
                                col = borderColor;
                            }
                            else
                            {
                                col = Color.clear;
                            }
                        }
                        if (y > h - 1 - cornerSize)
                        {

                            // Bottom Right.
                            int dist = Mathf.RoundToInt(Vector2.Distance(new Vector2(x, y), bottomRightV));
                            if (dist + borderThickness <= cornerSize)
                            {
                                col = fillColor;
                            }
                            else if (dist <= cornerSize)
                            {
                                col = borderColor;
                            }
                            else
                            {
                                col = Color.clear;
                            }
                        }
                    }
                    // Four bytes are written per pixel in RGBA32's order: red, green, blue, alpha.
                    bytes[(h - y - 1) * w * 4 + x * 4] = col.r;
                    bytes[(h - y - 1) * w * 4 + x * 4 + 1] = col.g;
                    bytes[(h - y - 1) * w * 4 + x * 4 + 2] = col.b;
                    bytes[(h - y - 1) * w * 4 + x * 4 + 3] = col.a;
                }
            }

            tex.LoadRawTextureData(bytes);
            tex.Apply();
            tex.wrapMode = TextureWrapMode.Clamp;
            return Sprite.Create(tex, rect, new Vector2(0.5f, 0.5f), PPU, 0, SpriteMeshType.FullRect, borders);
        }

        /// <summary>
        /// Returns an 8 × 255 Alpha8 gradient. With topTransparent, alpha equals the row index from
        /// the top, 0 at the top and 254 at the bottom; otherwise it runs from 255 at the top down
        /// to 1 at the bottom.
        /// </summary>
        public static Sprite CreateVerticalAlphaMask(bool topTransparent)
        {
            int w = 8;
            int h = 255;
            Rect rect = new Rect(0f, 0f, w, h);
            Vector4 borders = new Vector4(0f, h, 0f, h);

            Texture2D tex = new Texture2D(w, h, TextureFormat.Alpha8, false);
            byte[] bytes = new byte[w * h];

            for (int x = 0; x < w; x++)
            {
                for (int y = 0; y < h; y++)
                {
                    byte col;
                    if (topTransparent)
                    {
                        // y never exceeds 254 here, so the byte cast does not wrap.
                        col = (byte)y;
                    }
                    else
                    {
                        col = (byte)(255 - y);
                    }
                    bytes[(h - y - 1) * w + x] = col;
                }
            }
            tex.LoadRawTextureData(bytes);
            tex.Apply();
            tex.wrapMode = TextureWrapMode.Clamp;
            return Sprite.Create(tex, rect, new Vector2(0.5f, 0.5f), PPU, 0, SpriteMeshType.FullRect, borders);
        }


        /// <summary>
        /// Makes an 8-pixel-wide mask with one opaque horizontal line. For lineWidth 2 and
        /// bottomSpacing 4, each slice is 7 rows, h is 21, and rows 4 and 5 counted from the bottom
        /// are opaque. Rows are written unflipped, so y counts from the bottom here. The top and
        /// bottom borders equal one slice, so the line keeps its thickness when the sprite is
        /// stretched.
        /// </summary>
        public static Sprite createInputFieldBackground(int lineWidth, int bottomSpacing)
        {
            int w = 8;
            int h = (lineWidth + bottomSpacing + 1) * 3;
            Rect rect = new Rect(0f, 0f, w, h);
            Vector4 borders = new Vector4(2, lineWidth + bottomSpacing + 1, 2, lineWidth + bottomSpacing + 1);

            Texture2D tex = new Texture2D(w, h, TextureFormat.Alpha8, false);
            // Point filtering keeps the line's edges hard instead of blending them into the gap.
            tex.filterMode = FilterMode.Point;
            byte[] bytes = new byte[w * h];

            for (int x = 0; x < w; x++)
            {
                for (int y = 0; y < h; y++)
                {
                    if (y >= bottomSpacing && y < bottomSpacing + lineWidth)
                    {
                        bytes[y * w + x] = 255;
                    }
                    else
                    {
                        bytes[y * w + x] = 0x0;
                    }
                }
            }
            tex.LoadRawTextureData(bytes);
            tex.Apply();
            tex.wrapMode = TextureWrapMode.Clamp;
            return Sprite.Create(tex, rect, new Vector2(0.5f, 0.5f), PPU, 0, SpriteMeshType.FullRect, borders);
        }

        /// <summary>
        /// Draws a flat frame three border sizes square: an outer ring borderSize wide in
        /// borderColor around a centerColor middle, with no rounding or oversampling. It fills a
        /// Color array and uses SetPixels instead of raw bytes.
        /// </summary>
        public static Sprite createRectBorder(int borderSize, Color borderColor, Color centerColor)
        {
            int w = borderSize * 3;
            int h = borderSize * 3;
            Rect rect = new Rect(0f, 0f, w, h);
            Vector4 borders = new Vector4(borderSize, borderSize, borderSize, borderSize);

            Texture2D tex = new Texture2D(w, h, TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Point;
            Color[] cols = new Color[w * h];

            for (int x = 0; x < w; x++)
            {
                for (int y = 0; y < h; y++)
                {
                    Color col = centerColor;
                    // The four tests are independent, so the corner pixels match two of them and
                    // still end up borderColor.
                    if (x < borderSize)
                    {
                        col = borderColor;
                    }
                    if (y < borderSize)
                    {
                        col = borderColor;
                    }
                    if (x >= w - borderSize)
                    {
                        col = borderColor;
                    }
                    if (y >= h - borderSize)
                    {
                        col = borderColor;
                    }
                    // The frame is symmetric top to bottom, so the flipped row index gives the
                    // same picture either way.
                    cols[(h - y - 1) * w + x] = col;
                }
            }
            tex.SetPixels(cols);
            tex.Apply();
            tex.wrapMode = TextureWrapMode.Clamp;
            return Sprite.Create(tex, rect, new Vector2(0.5f, 0.5f), PPU, 0, SpriteMeshType.FullRect, borders);
        }


    }
}
