// FontBuilder stands in for the XNA content pipeline's SpriteFont processor (DejaVu via StbTrueTypeSharp).
using System;
using System.IO;
using StbTrueTypeSharp;

namespace ContentBuilder
{
    /// <summary>
    /// Rasterises printable ASCII into a SpriteFont XNB in the layout MonoGame 3.8.3 reads.
    /// </summary>
    public static unsafe class FontBuilder
    {
        /// <summary>
        /// Fonts are read from these absolute paths. File.ReadAllBytes throws if a file is absent,
        /// and nothing here catches it, so BuildAll stops before writing the remaining fonts.
        /// </summary>
        const string DejaVuDir = "/usr/share/fonts/truetype/dejavu/";
        const string Sans = DejaVuDir + "DejaVuSans.ttf";
        const string Mono = DejaVuDir + "DejaVuSansMono.ttf";
        /// <summary>
        /// The range 32..126 is 95 characters. Glyph index i stands for character FirstChar + i
        /// everywhere in Build.
        /// </summary>
        const int FirstChar = 32;
        const int LastChar = 126;
        const char DefaultChar = '?';

        /// <summary>
        /// The XNB body names readers by 1-based position in this list, with 0 meaning null. So 1
        /// is SpriteFont (the primary object), 2 Texture2D, 3 List&lt;Rectangle&gt;, 5
        /// List&lt;char&gt; and 7 List&lt;Vector3&gt;. Reordering the list breaks those indexes.
        /// </summary>
        static readonly string[] Readers =
        {
            "Microsoft.Xna.Framework.Content.SpriteFontReader, Microsoft.Xna.Framework.Graphics, Version=4.0.0.0, Culture=neutral, PublicKeyToken=842cf8be1de50553",
            "Microsoft.Xna.Framework.Content.Texture2DReader, Microsoft.Xna.Framework.Graphics, Version=4.0.0.0, Culture=neutral, PublicKeyToken=842cf8be1de50553",
            "Microsoft.Xna.Framework.Content.ListReader`1[[Microsoft.Xna.Framework.Rectangle, Microsoft.Xna.Framework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=842cf8be1de50553]]",
            "Microsoft.Xna.Framework.Content.RectangleReader",
            "Microsoft.Xna.Framework.Content.ListReader`1[[System.Char, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]]",
            "Microsoft.Xna.Framework.Content.CharReader",
            "Microsoft.Xna.Framework.Content.ListReader`1[[Microsoft.Xna.Framework.Vector3, Microsoft.Xna.Framework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=842cf8be1de50553]]",
            "Microsoft.Xna.Framework.Content.Vector3Reader",
        };

        public static void BuildAll(string fontDir)
        {
            Build(Path.Combine(fontDir, "Arial.xnb"), Sans, 10);
            Build(Path.Combine(fontDir, "Arial8.xnb"), Sans, 8);
            Build(Path.Combine(fontDir, "Trebuchet12.xnb"), Sans, 12);
            Build(Path.Combine(fontDir, "Trebuchet14.xnb"), Sans, 14);
            Build(Path.Combine(fontDir, "Trebuchet24.xnb"), Sans, 24);
            Build(Path.Combine(fontDir, "homespun.xnb"), Sans, 28);
            Build(Path.Combine(fontDir, "crystalbig.xnb"), Mono, 72);
            Build(Path.Combine(fontDir, "crystalsmall.xnb"), Mono, 36);
        }

        /// <summary>
        /// X and Y are the atlas position that Pack writes. W and H are the bitmap box size, at
        /// least 1. X0 and Y0 offset the box from the pen origin, with Y0 negative above the
        /// baseline. Advance is in unrounded pixels.
        /// </summary>
        struct Glyph
        {
            public int X, Y, W, H, X0, Y0;
            public float Advance;
        }

        static void Build(string path, string ttfPath, float points)
        {
            byte[] ttf = File.ReadAllBytes(ttfPath);
            StbTrueType.stbtt_fontinfo font = StbTrueType.CreateFont(ttf, 0);
            // Points become pixels at 96 DPI, so 12 pt maps to a 16 px em.
            float scale = StbTrueType.stbtt_ScaleForMappingEmToPixels(font, points * 96f / 72f);
            int ascent, descent, lineGap;
            StbTrueType.stbtt_GetFontVMetrics(font, &ascent, &descent, &lineGap);
            // stb reports descent as negative, so ascent - descent + lineGap is the full line
            // height in font units, scaled and rounded up.
            int lineSpacing = (int)Math.Ceiling((ascent - descent + lineGap) * scale);
            int baseline = (int)Math.Ceiling(ascent * scale);

            int count = LastChar - FirstChar + 1;
            Glyph[] glyphs = new Glyph[count];
            for (int i = 0; i < count; i++)
            {
                int x0, y0, x1, y1, advance, lsb;
                StbTrueType.stbtt_GetCodepointBitmapBox(font, FirstChar + i, scale, scale, &x0, &y0, &x1, &y1);
                StbTrueType.stbtt_GetCodepointHMetrics(font, FirstChar + i, &advance, &lsb);
                // Clamping to 1 gives empty boxes such as the space a 1x1 cell, so packing and the
                // cropping data always have a size.
                glyphs[i] = new Glyph { W = Math.Max(1, x1 - x0), H = Math.Max(1, y1 - y0), X0 = x0, Y0 = y0, Advance = advance * scale };
            }

            // Shelf-pack with 1 px padding; widen the texture until it is no taller than wide.
            int width = 256;
            // Pack overwrites every glyph's X and Y on each call, so the positions kept are the
            // ones for the final width. Doubling stops once the atlas is no taller than wide, or
            // at width 2048, where height may still exceed width.
            int height = Pack(glyphs, width);
            while (height > width && width < 2048)
            {
                width *= 2;
                height = Pack(glyphs, width);
            }

            byte[] alpha = new byte[width * height];
            fixed (byte* p = alpha)
            {
                for (int i = 0; i < count; i++)
                {
                    Glyph g = glyphs[i];
                    // The destination pointer is the glyph's top-left in the atlas, with row
                    // stride width. W and H come from the same bitmap box, so each glyph fills
                    // only its own packed cell.
                    StbTrueType.stbtt_MakeCodepointBitmap(font, p + g.Y * width + g.X, g.W, g.H, width, scale, scale, FirstChar + i);
                }
            }
            byte[] rgba = new byte[alpha.Length * 4];
            for (int i = 0; i < alpha.Length; i++)
            {
                // Coverage is copied into all four channels, which gives premultiplied white text.
                rgba[i * 4] = rgba[i * 4 + 1] = rgba[i * 4 + 2] = rgba[i * 4 + 3] = alpha[i];
            }

            // The body follows SpriteFont order: texture, glyph bounds, cropping, characters, line
            // spacing, spacing, kerning, then the default character.
            Program.WriteXnb(path, Readers, w =>
            {
                w.Write7BitEncodedInt(2);
                Program.WriteTextureBody(w, width, height, rgba);
                w.Write7BitEncodedInt(3);
                w.Write(count);
                foreach (Glyph g in glyphs)
                {
                    w.Write(g.X); w.Write(g.Y); w.Write(g.W); w.Write(g.H);
                }
                w.Write7BitEncodedInt(3);
                w.Write(count);
                foreach (Glyph g in glyphs)
                {
                    // In the cropping rectangle, Y is the drop from the line top to the glyph top:
                    // with baseline 12 and Y0 -9, the glyph starts 3 px down. Width is the rounded
                    // advance and height is lineSpacing.
                    w.Write(0); w.Write(baseline + g.Y0); w.Write((int)Math.Round(g.Advance)); w.Write(lineSpacing);
                }
                w.Write7BitEncodedInt(5);
                w.Write(count);
                for (int i = 0; i < count; i++)
                {
                    w.Write((char)(FirstChar + i));
                }
                w.Write(lineSpacing);
                // This is the extra horizontal spacing between characters, set to none.
                w.Write(0f);
                w.Write7BitEncodedInt(7);
                w.Write(count);
                foreach (Glyph g in glyphs)
                {
                    // Left bearing, width and right bearing always sum to Advance. For example, X0
                    // 1, W 6 and Advance 7.5 give a right bearing of 0.5.
                    w.Write((float)g.X0); w.Write((float)g.W); w.Write(g.Advance - g.X0 - g.W);
                }
                // The flag says a default character follows.
                w.Write(true);
                w.Write(DefaultChar);
            });
        }

        /// <summary>
        /// Places glyphs left to right in rows and returns the power-of-two texture height needed.
        /// </summary>
        static int Pack(Glyph[] glyphs, int width)
        {
            // Starting at 1 leaves a padding pixel along the left and top edges.
            int x = 1, y = 1, rowHeight = 0;
            for (int i = 0; i < glyphs.Length; i++)
            {
                // A glyph that would not fit with its trailing padding pixel starts a new row.
                if (x + glyphs[i].W + 1 > width)
                {
                    x = 1;
                    // The next row begins below the tallest glyph so far plus a one-pixel gap.
                    y += rowHeight + 1;
                    rowHeight = 0;
                }
                glyphs[i].X = x;
                glyphs[i].Y = y;
                x += glyphs[i].W + 1;
                rowHeight = Math.Max(rowHeight, glyphs[i].H);
            }
            // The height is the smallest power of two that holds the last row plus bottom padding.
            // For example, y 40 and rowHeight 14 need 55, which gives 64.
            int height = 1;
            while (height < y + rowHeight + 1)
            {
                height *= 2;
            }
            return height;
        }
    }
}
