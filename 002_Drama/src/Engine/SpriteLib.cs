/*
 * Holds sprite sheets as bitmaps of equal-sized frames and blits single frames with magenta as the
 * transparent key colour. The same code also does pixel-by-pixel image effects and loads bitmaps
 * by name. Init must run before BlitFlip, because it builds the mirrored sheet that BlitFlip
 * reads. Most effects leave pure magenta untouched so keyed transparency survives. Loaded bitmaps
 * are cached by name in a static dictionary.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.ComponentModel.Design;
using System.IO;

namespace Engine {
    public class SpriteLib {
        public static Color KeyColor = Color.Magenta;
        public Bitmap bmp, bmpf;
        public int count, tx, ty;
        /// <summary>
        /// Creates a blank sheet of count frames laid out left to right, pre-filled with the key
        /// colour so unpainted areas blit as transparent.
        /// </summary>
        public SpriteLib(int tx, int ty, int count) {
            bmp = new Bitmap(tx * count, ty);
            this.tx = tx;
            this.ty = ty;
            this.count = count;
            using (Graphics g = Graphics.FromImage(bmp)) {
                g.Clear(SpriteLib.KeyColor);
            }
        }
        /// <summary>
        /// Mirroring the whole sheet horizontally also reverses the frame order, which BlitFlip
        /// corrects.
        /// </summary>
        public void Init() {
            bmpf = new Bitmap(bmp);
            bmpf.RotateFlip(RotateFlipType.RotateNoneFlipX);
        }
        /// <summary>
        /// Draws frame i at native size, then registers a hit rectangle for clk, inset by wd pixels
        /// on every side.
        /// </summary>
        public void Blit(Graphics g, int i, int x, int y, object clk, int wd = 0) {
            ImageAttributes attr = new ImageAttributes();
            attr.SetColorKey(SpriteLib.KeyColor, SpriteLib.KeyColor);
            Rectangle r = new Rectangle(x, y, tx, ty);
            g.DrawImage(bmp, r, tx * i, 0, tx, ty, GraphicsUnit.Pixel, attr);
            Core.Surface.AddRectangle(g, clk, x + wd, y + wd, tx - wd * 2, ty - wd * 2);
        }
        public void Blit(Graphics g, int i, int x, int y, Core.FClick clk, int wd = 0) {
            ImageAttributes attr = new ImageAttributes();
            attr.SetColorKey(SpriteLib.KeyColor, SpriteLib.KeyColor);
            Rectangle r = new Rectangle(x, y, tx, ty);
            g.DrawImage(bmp, r, tx * i, 0, tx, ty, GraphicsUnit.Pixel, attr);
            g.SurfaceRectangleFunc(clk, x + wd, y + wd, tx - wd * 2, ty - wd * 2);
        }
        /// <summary>
        /// i picks the column and i2 the row, so a loaded sheet can hold several rows of frames.
        /// </summary>
        public void Blit(Graphics g, int i, int x, int y, int i2 = 0) {
            ImageAttributes attr = new ImageAttributes();
            attr.SetColorKey(SpriteLib.KeyColor, SpriteLib.KeyColor);
            Rectangle r = new Rectangle(x, y, tx, ty);
            g.DrawImage(bmp, r, tx * i, ty * i2, tx, ty, GraphicsUnit.Pixel, attr);

        }
        /// <summary>
        /// In the mirrored sheet frame i sits at column count - 1 - i: with 4 frames, frame 1 is
        /// read from column 2.
        /// </summary>
        public void BlitFlip(Graphics g, int i, int x, int y, int i2 = 0) {
            i = count - 1 - i;
            ImageAttributes attr = new ImageAttributes();
            attr.SetColorKey(SpriteLib.KeyColor, SpriteLib.KeyColor);
            Rectangle r = new Rectangle(x, y, tx, ty);
            g.DrawImage(bmpf, r, tx * i, ty * i2, tx, ty, GraphicsUnit.Pixel, attr);

        }
        /// <summary>
        /// Same frame lookup, but stretched or shrunk to w by h pixels.
        /// </summary>
        public void Blit(Graphics g, int i, int x, int y, int w, int h, int i2 = 0) {
            ImageAttributes attr = new ImageAttributes();
            attr.SetColorKey(SpriteLib.KeyColor, SpriteLib.KeyColor);
            Rectangle r = new Rectangle(x, y, w, h);
            g.DrawImage(bmp, r, tx * i, ty * i2, tx, ty, GraphicsUnit.Pixel, attr);

        }
        /// <summary>
        /// Divides each colour channel by 2^sh, so sh = 1 turns 200 into 100. Alpha is kept and
        /// pure magenta is skipped.
        /// </summary>
        public static void ImageShift(Bitmap bitmapImage, int sh = 1) {
            for (int row = 0; row < bitmapImage.Height; row++) {
                for (int col = 0; col < bitmapImage.Width; col++) {
                    Color c = bitmapImage.GetPixel(col, row);
                    if (c.R != 255 || c.G != 0 || c.B != 255) {
                        int A = (int)c.A;
                        int R = (int)c.R >> sh;
                        int G = (int)c.G >> sh;
                        int B = (int)c.B >> sh;
                        bitmapImage.SetPixel(col, row, Color.FromArgb(A, R, G, B));
                    }
                }
            }
        }
        /// <summary>
        /// Each output pixel reads a source up to nx, ny pixels right of and below it, clamped to
        /// the image edge. Those pixels are not yet rewritten, so earlier writes never feed later
        /// ones. Its gray level is cut to 64-steps with a random extra step: an average of 150
        /// gives 2, then 3, so 192. The result is capped at 255.
        /// </summary>
        public static void ImageNoise(Bitmap bitmapImage, int nx = 2, int ny = 2) {
            for (int row = 0; row < bitmapImage.Height; row++) {
                for (int col = 0; col < bitmapImage.Width; col++) {
                    Color px = bitmapImage.GetPixel(Math.Min(bitmapImage.Width - 1, col + Rand.Rnd(0, nx)), Math.Min(bitmapImage.Height - 1, row + Rand.Rnd(0, ny)));
                    int A = (int)px.A;
                    int R = (int)px.R;
                    int G = (int)px.G;
                    int B = (int)px.B;
                    R += G + B;
                    R /= 3;
                    R >>= 6;
                    R += Rand.Rnd(0, 1);
                    R <<= 6;
                    R = Math.Min(255, R);
                    G = B = R;
                    bitmapImage.SetPixel(col, row, Color.FromArgb(A, R, G, B));
                }
            }
        }
        /// <summary>
        /// Rounds the average gray down to a multiple of 2^sh; with sh = 6 only 0, 64, 128 and 192
        /// remain, so 150 becomes 128. Magenta is not skipped.
        /// </summary>
        public static void ImageQuantize(Bitmap bitmapImage, int sh = 6) {
            for (int row = 0; row < bitmapImage.Height; row++) {
                for (int col = 0; col < bitmapImage.Width; col++) {
                    Color c = bitmapImage.GetPixel(col, row);
                    int A = (int)c.A;
                    int R = (int)c.R;
                    int G = (int)c.G;
                    int B = (int)c.B;
                    R += G + B;
                    R /= 3;
                    R >>= sh;
                    R <<= sh;
                    R = Math.Min(255, R);
                    G = B = R;
                    bitmapImage.SetPixel(col, row, Color.FromArgb(A, R, G, B));
                }
            }

        }
        /// <summary>
        /// Shifts the gray level right without shifting back, so sh = 6 leaves values 0 to 3,
        /// almost black. Magenta is skipped.
        /// </summary>
        public static void ImageDarken(Bitmap bitmapImage, int sh = 6) {
            for (int row = 0; row < bitmapImage.Height; row++) {
                for (int col = 0; col < bitmapImage.Width; col++) {
                    Color c = bitmapImage.GetPixel(col, row);
                    if (c.R != 255 || c.G != 0 || c.B != 255) {
                        int A = (int)c.A;
                        int R = (int)c.R + (int)c.G + (int)c.B;
                        R /= 3;
                        R >>= sh;
                        R = Math.Min(255, R);
                        int G = R, B = R;
                        bitmapImage.SetPixel(col, row, Color.FromArgb(A, R, G, B));
                    }
                }
            }

        }
        public static void ImageGrayscale(Bitmap bitmapImage) {
            for (int row = 0; row < bitmapImage.Height; row++) {
                for (int col = 0; col < bitmapImage.Width; col++) {
                    Color c = bitmapImage.GetPixel(col, row);
                    int A = (int)c.A;
                    int R = (int)c.R;
                    int G = (int)c.G;
                    int B = (int)c.B;
                    R += G + B;
                    R /= 3;
                    R = Math.Min(255, R);
                    G = B = R;
                    bitmapImage.SetPixel(col, row, Color.FromArgb(A, R, G, B));
                }
            }

        }
        /// <summary>
        /// Alpha becomes 255 minus the average, so white turns fully transparent and black stays
        /// opaque. Red takes the average, while green and blue keep their own values.
        /// </summary>
        public static void ImageTransparent(Bitmap bitmapImage) {
            for (int row = 0; row < bitmapImage.Height; row++) {
                for (int col = 0; col < bitmapImage.Width; col++) {
                    Color c = bitmapImage.GetPixel(col, row);
                    int R = (int)c.R;
                    int G = (int)c.G;
                    int B = (int)c.B;
                    R += G + B;
                    R /= 3;
                    int A = 255 - Math.Min(255, R);
                    bitmapImage.SetPixel(col, row, Color.FromArgb(A, R, G, B));
                }
            }

        }
        /// <summary>
        /// Adds random noise of up to 255 &gt;&gt; sh before quantising, so grays near a step
        /// boundary land on either side. With sh = 6, 190 gives 128 with noise 0 and 192 with noise
        /// 2 or 3.
        /// </summary>
        public static void ImageDither(Bitmap bitmapImage, int sh = 6) {
            for (int row = 0; row < bitmapImage.Height; row++) {
                for (int col = 0; col < bitmapImage.Width; col++) {
                    Color c = bitmapImage.GetPixel(col, row);
                    // Pure magenta is compared by RGB, as elsewhere, so the colour key survives.
                    if (c.R != 255 || c.G != 0 || c.B != 255) {
                        int A = (int)c.A;
                        int R = (int)c.R;
                        int G = (int)c.G;
                        int B = (int)c.B;
                        R += G + B;
                        R /= 3;
                        R += Rand.Rnd(0, 255 >> sh);
                        R >>= sh;
                        R <<= sh;
                        R = Math.Min(255, R);
                        G = B = R;
                        bitmapImage.SetPixel(col, row, Color.FromArgb(A, R, G, B));
                    }
                }
            }

        }
        /// <summary>
        /// Brightens cnt randomly chosen pixels by one random amount from 0 to fac on all channels,
        /// capped at 255. A pixel may be picked more than once, and magenta picks are left
        /// unchanged.
        /// </summary>
        public static void ImageNoise2(Bitmap bitmapImage, int cnt, int fac = 8) {
            for (int i = 0; i < cnt; ++i) {
                int px = Rand.Rnd(0, bitmapImage.Width - 1),
                    py = Rand.Rnd(0, bitmapImage.Height - 1);
                Color c = bitmapImage.GetPixel(px, py);
                if (c.R != 255 || c.G != 0 || c.B != 255) {
                    int A = (int)c.A;
                    int R = (int)c.R;
                    int G = (int)c.G;
                    int B = (int)c.B;
                    int rr = Rand.Rnd(0, fac);
                    R += rr;
                    G += rr;
                    B += rr;
                    R = Math.Min(255, R);
                    G = Math.Min(255, G);
                    B = Math.Min(255, B);
                    bitmapImage.SetPixel(px, py, Color.FromArgb(A, R, G, B));
                }
            }
        }
        /// <summary>
        /// Turns every non-magenta pixel opaque black, keeping only the shape.
        /// </summary>
        public static void ImageBlacken(Bitmap bitmapImage) {
            for (int row = 0; row < bitmapImage.Height; row++) {
                for (int col = 0; col < bitmapImage.Width; col++) {
                    Color c = bitmapImage.GetPixel(col, row);
                    if (c.R != 255 || c.G != 0 || c.B != 255)
                        bitmapImage.SetPixel(col, row, Color.Black);
                }
            }
        }
        public static string ExternalDirectory;
        /// <summary>
        /// A file in ExternalDirectory takes precedence, and any failure loading it falls back to
        /// the embedded resource. Returns null when neither exists.
        /// </summary>
        public static System.Drawing.Bitmap LoadResource(string png) {
            if (ExternalDirectory != null)
                try {
                    Bitmap b = (Bitmap)Image.FromFile(ExternalDirectory + "//" + png + ".png");
                    if (b != null) return b;
                } catch { }
            System.IO.Stream res = Assembly.GetEntryAssembly().GetManifestResourceStream("Game.Resources." + png + ".png");
            if (res == null) return null;
            Bitmap bmp = new System.Drawing.Bitmap(res);
            res.Close();
            return bmp;
        }
        static Dictionary<string, Bitmap> bitmaps = new Dictionary<string, Bitmap>();
        /// <summary>
        /// Reverse lookup by reference through the cache; null if the bitmap was not loaded through
        /// Bitmap.
        /// </summary>
        public static string BitmapName(Bitmap bmp) {
            foreach (KeyValuePair<string, Bitmap> n in bitmaps) if (n.Value == bmp) return n.Key;
            return null;
        }
        /// <summary>
        /// Caches by name, including null results, so each name is loaded at most once and every
        /// caller shares the same Bitmap instance.
        /// </summary>
        public static Bitmap Bitmap(string res) {
            if (bitmaps.ContainsKey(res)) return bitmaps[res];
            Bitmap b = LoadResource(res);
            bitmaps.Add(res, b);
            return b;
        }
    }
}
