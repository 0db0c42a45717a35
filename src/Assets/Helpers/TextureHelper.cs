/*
 * Builds and edits RGBA32 textures on the CPU side. CreateTexture gives a fully transparent
 * canvas, Draw copies a pixel block into another texture, and Fill and FillRect paint a solid
 * colour or a tinted, tiled brush. FlipTextureLeft transposes a texture, and FillRect uses it to
 * prepare its brush. GlueTextures combines CreateTexture and two Draw calls, then uploads once
 * with Apply. Draw and FillRect change pixels without calling Apply, so the caller must call Apply
 * before the changes show.
 */
using System;
using UnityEngine;

namespace Assets.Helpers
{
    public static class TextureHelper
    {
        /// <summary>
        /// Stacks texture2 above texture with a transparent yOffset gap. Example: heights 40 and 30
        /// with yOffset 10 give a 70 pixel tall result as wide as the wider input, texture2 counting
        /// the 2 pixels it is drawn to the right.
        /// </summary>
        public static Texture2D GlueTextures(int yOffset, Texture2D texture, Texture2D texture2)
        {
            var w = Math.Max(texture.width, texture2.width + 2);
            var h = texture.height + yOffset + texture2.height;

            // The canvas starts transparent, so the gap and any width the narrower input leaves
            // uncovered stay see-through.
            var result = CreateTexture(w, h);

            Draw(result, texture, new Rect(0, 0, texture.width, texture.height), null, 0, 0);
            // Drawn 2 pixels right; the result's width leaves room for that.
            Draw(result, texture2, new Rect(0, 0, texture2.width, texture2.height), null, 2, texture.height + yOffset);

            // This is the single upload after both draws; Draw itself never calls Apply.
            result.Apply();

            return result;
        }

        public static Texture2D CreateTexture(int width, int height)
        {
            var result = new Texture2D(width, height, TextureFormat.RGBA32, false);

            // A new Color array is all (0,0,0,0), so every pixel starts transparent black; no
            // Apply is done here.
            var colors = new Color[result.width * result.height];
            result.SetPixels(colors);

            return result;
        }

        public static void Draw(Texture2D destination, Texture2D drawTexture, Rect drawRect, Color? lerpColor, int x, int y)
        {
            // The block is read from drawRect and written back at (x, y) with the same size, so it
            // must fit inside destination at that spot.
            var pixels = drawTexture.GetPixels((int)drawRect.x, (int)drawRect.y, (int)drawRect.width,
                (int)drawRect.height);

            if (lerpColor != null)
            {
                for (var i = 0; i < pixels.Length; i++)
                {
                    var pixel = pixels[i];
                    // Each pixel blends toward lerpColor by its own alpha, and the alpha blends
                    // too: opaque pixels take lerpColor fully and clear ones stay. Example:
                    // (1,1,1,0.5) toward opaque red gives (1,0.5,0.5,0.75).
                    pixels[i] = Color.Lerp(pixel, lerpColor.Value, pixel.a);
                }
            }

            destination.SetPixels(x, y, (int)drawRect.width, (int)drawRect.height, pixels);
        }

        public static void Fill(Texture2D texture, Color color)
        {
            var pixels = new Color[texture.width * texture.height];

            for (var i = 0; i < pixels.Length; i++)
            {
                pixels[i] = color;
            }

            texture.SetPixels(pixels);
            // Unlike Draw and FillRect, Fill uploads at once.
            texture.Apply();
        }

        public static void FillRect(Texture2D brushTexture, Texture2D destinationTexture, Rect fillRectangle, Color fillColor)
        {
            // A rectangle that starts left of or below the origin draws nothing at all; it is not
            // clipped.
            if (fillRectangle.x < 0 || fillRectangle.y < 0)
            {
                return;
            }

            var brush = FlipTextureLeft(brushTexture);
            var brushColors = brush.GetPixels();

            // The block is clipped to the destination's right edge. Example: destination width
            // 100, x 90 and width 20 give w 10.
            var w = fillRectangle.x + fillRectangle.width;
            if (w > destinationTexture.width)
            {
                w = destinationTexture.width - fillRectangle.x;
            }
            else
            {
                w = fillRectangle.width;
            }

            // The same clipping is applied to the height against the top edge.
            var h = fillRectangle.y + fillRectangle.height;
            if (h > destinationTexture.height)
            {
                h = destinationTexture.height - fillRectangle.y;
            }
            else
            {
                h = fillRectangle.height;
            }

            var pixels = destinationTexture.GetPixels((int)fillRectangle.x, (int)fillRectangle.y, (int)w, (int)h);

            // The tint removes the colour's grey part by subtracting the lowest channel from all
            // three. Example: (0.9,0.5,0.1) gives c 0.1 and tint (0.8,0.4,0). When the lowest
            // channel exceeds the fixed threshold, only the excess is removed, so that channel
            // ends at the threshold instead of zero.
            var c = Math.Min(fillColor.r, Math.Min(fillColor.g, fillColor.b));
            if (c > 0.17647058823529411764705882352941f)
            {
                c -= 0.17647058823529411764705882352941f;
            }

            var tint = new Color(fillColor.r - c, fillColor.g - c, fillColor.b - c, fillColor.a);

            for (var i = 0; i < pixels.Length; i++)
            {
                // Row and column in the clipped block, wrapped to the transposed brush.
                var x = (int)(i / w) % brush.width;
                var y = (int)(i % w) % brush.height;
                var color = brushColors[x + (brush.width * y)];

                // Each brush pixel leans toward the tint by its alpha, then is laid over the
                // existing pixel by the same alpha, so clear brush areas leave the destination
                // untouched.
                color = Color.Lerp(color, tint, color.a);
                pixels[i] = Color.Lerp(pixels[i], color, color.a);
            }

            destinationTexture.SetPixels((int)fillRectangle.x, (int)fillRectangle.y, (int)w, (int)h, pixels);
            // FlipTextureLeft made a new texture on this call, so it is destroyed here; the
            // destination still needs Apply from the caller.
            UnityEngine.Object.Destroy(brush);
        }

        public static Texture2D FlipTextureLeft(Texture2D tex)
        {
            Color[] pixels = tex.GetPixels();
            Color[] flipPixels = new Color[pixels.Length];

            // The texture is transposed: source pixel (x, y) lands at (y, x) in a texture that is
            // height wide and width tall. Example: in a 4×2 source, pixel (3,1) at index 7 goes to
            // index 3*2+1 = 7, which is (1,3) in the 2×4 result.
            for (int y = 0; y < tex.height; y++)
            {
                for (int x = 0; x < tex.width; x++)
                {
                    flipPixels[(x * tex.height) + y] = pixels[(y * tex.width) + x];
                }
            }

            Texture2D flipTexture = new Texture2D(tex.height, tex.width, TextureFormat.RGBA32, false);
            flipTexture.SetPixels(flipPixels);

            return flipTexture;
        }
    }

}
