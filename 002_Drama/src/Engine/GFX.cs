/*
 * Provides GDI+ drawing helpers and an embedded-font registry. GraphicsExtensions draws text with
 * fixed rendering hints (FancyText.FormatC when no format is given), rounded-corner rectangles and
 * colour-keyed images, and crops bitmaps so they fill a target rectangle; some of its methods also
 * register click rectangles with Core.Surface. Fonts loads TTF resources into one shared
 * PrivateFontCollection through AddFont, keyed by the name passed in, and Font looks families up
 * by that key. AddFont must therefore run for a name before Font is asked for it, unless
 * DisableFonts is set, in which case names go straight to installed fonts.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Reflection;

namespace Engine {
	public static class GraphicsExtensions {
		//Display text in a context
		public static void DrawText( this Graphics g, Font font, int x, int y, string txt, Color col, StringFormat fmt = null ) {
			fmt = fmt ?? FancyText.FormatC;
			// The hint is set on the caller's Graphics and stays in effect after return;
			// SingleBitPerPixelGridFit gives aliased, pixel-snapped glyphs.
			g.TextRenderingHint = TextRenderingHint.SingleBitPerPixelGridFit;
			g.DrawString( txt, font, new SolidBrush( col ), x, y, fmt );
		}
		//Display text in a context
		public static void DrawTextHQ( this Graphics g, Font font, int x, int y, string txt, Color col, StringFormat fmt = null ) {
			fmt = fmt ?? FancyText.FormatC;
			g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
			g.DrawString( txt, font, new SolidBrush( col ), x, y, fmt );
		}
		public static void DrawTextL( this Graphics g, Font font, int x, int y, string txt, Color col ) {
			g.TextRenderingHint = TextRenderingHint.SingleBitPerPixelGridFit;
			g.DrawString( txt, font, new SolidBrush( col ), x, y, FancyText.FormatL );
		}
		public static void DrawTextR( this Graphics g, Font font, int x, int y, string txt, Color col ) {
			g.TextRenderingHint = TextRenderingHint.SingleBitPerPixelGridFit;
			g.DrawString( txt, font, new SolidBrush( col ), x, y, FancyText.FormatR );
		}

		//Text with a background
		public static void DrawNeonText( this Graphics g, Font font, int x, int y, string txt, Color col, StringFormat fmt = null ) {
			fmt = fmt ?? FancyText.FormatC;
			// Adding 128 can go past 255, and Color.FromArgb throws for that, so each channel is
			// capped at 255.
			var bg = Color.FromArgb( Math.Min( 255, col.A + 128 ), Math.Min( 255, col.R + 128 ), Math.Min( 255, col.G + 128 ), Math.Min( 255, col.B + 128 ) );
			// The brightness offset is drawn again on every call, so the same text can come out
			// slightly different from frame to frame.
			int yps = Rand.Rnd( 0, 25 );
			col = Color.FromArgb( Math.Min( 255, col.A + yps ), Math.Min( 255, col.R + yps ), Math.Min( 255, col.G + yps ), Math.Min( 255, col.B + yps ) );
			g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
			// The lighter copy is drawn first and lies underneath; the four copies shifted two
			// pixels diagonally are drawn over it.
			g.DrawString( txt, font, new SolidBrush( bg ), x, y, fmt );
			g.DrawString( txt, font, new SolidBrush( col ), x - 2, y - 2, fmt );
			g.DrawString( txt, font, new SolidBrush( col ), x + 2, y - 2, fmt );
			g.DrawString( txt, font, new SolidBrush( col ), x - 2, y + 2, fmt );
			g.DrawString( txt, font, new SolidBrush( col ), x + 2, y + 2, fmt );
		}
		//Text with an outline
		public static void DrawOutlineText( this Graphics g, Font font, int x, int y, string txt, Color col, Color ins, StringFormat fmt = null ) {
			fmt = fmt ?? FancyText.FormatC;
			g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
			// Four copies in col, each shifted one pixel, form the outline, and the ins copy drawn
			// last covers their middle.
			g.DrawString( txt, font, new SolidBrush( col ), x - 1, y, fmt );
			g.DrawString( txt, font, new SolidBrush( col ), x + 1, y, fmt );
			g.DrawString( txt, font, new SolidBrush( col ), x, y + 1, fmt );
			g.DrawString( txt, font, new SolidBrush( col ), x, y - 1, fmt );
			g.DrawString( txt, font, new SolidBrush( ins ), x, y, fmt );
		}

		public static void DrawRRectFill( this Graphics g, Pen p, int x, int y, int w, int h, Brush b ) {
			// The fill is inset one pixel on each side so that the border drawn afterwards owns
			// the edge pixels.
			g.FillRectangle( b, x + 1, y + 1, w - 2, h - 2 );
			g.DrawRRect( p, x, y, w, h );
		}
		public static void DrawRRect( this Graphics g, Pen p, int x, int y, int w, int h ) {
			// Each edge stops one pixel short of the corners. The four short lines below add one
			// pixel just inside each corner, which gives the rounded look. For w=10, h=6 at 0,0,
			// the top edge runs x=1..8 on y=0.
			g.DrawLine( p, x, y + 1, x, y + h - 2 );
			g.DrawLine( p, x + 1, y, x + w - 2, y );
			g.DrawLine( p, x + w - 1, y + 1, x + w - 1, y + h - 2 );
			g.DrawLine( p, x + 1, y + h - 1, x + w - 2, y + h - 1 );
			g.DrawLine( p, x, y + 1, x + 1, y + 1 );
			g.DrawLine( p, x, y + h - 2, x + 1, y + h - 2 );
			g.DrawLine( p, x + w - 2, y + 1, x + w - 1, y + 1 );
			g.DrawLine( p, x + w - 2, y + h - 2, x + w - 1, y + h - 2 );
		}

		//Draw an image masked
		public static void DrawImageMask( this Graphics g, Image bmpf, int x, int y, Color keycolor, object clk ) {
			DrawImageMask( g, bmpf,  x,  y, keycolor  );
			// The click area matches the image's natural size, not any scaled size.
			Core.Surface.AddRectangle( g, clk, x, y, bmpf.Width, bmpf.Height );
		}
		public static void DrawImageMask( this Graphics g, Image bmpf, int x, int y, Color keycolor ) {
			var imageAttributes = new ImageAttributes();
			// Equal low and high keys make only that exact colour transparent.
			imageAttributes.SetColorKey( keycolor, keycolor );
			int w = bmpf.Width, h = bmpf.Height;
			var ps = new Rectangle( x, y, w, h );
			g.DrawImage( bmpf, ps, 0, 0, w, h, GraphicsUnit.Pixel, imageAttributes );
		}
		public static void DrawImageMask( this Graphics g, Image bmpf, int x, int y, int xs, int ys, Color keycolor ) {
			var imageAttributes = new ImageAttributes();
			imageAttributes.SetColorKey( keycolor, keycolor );
			int w = bmpf.Width, h = bmpf.Height;
			// The whole source image is stretched into xs by ys.
			var ps = new Rectangle( x, y, xs, ys );
			g.DrawImage( bmpf, ps, 0, 0, w, h, GraphicsUnit.Pixel, imageAttributes );
		}

		public static void RotateAround( this Graphics g, int x, int y, float deg ) {
			// Translate, rotate, then translate back, so the rotation pivots on (x,y); the
			// transform stays on g for later draws.
			g.TranslateTransform( x, y );
			g.RotateTransform( deg );
			g.TranslateTransform( -x, -y );
		}

		//Add a click rectangle
		public static void SurfaceRectangle( this Graphics g, object o, int x, int y, int w, int h )
		{ Core.Surface.AddRectangle( g, o, x, y, w, h ); }
		public static void SurfaceRectangleFunc( this Graphics g, Core.FClick f, int x, int y, int w, int h )
		{ Core.Surface.AddRectangle( g, Core.NewClickAction( (a) => f( 0 ) ), x, y, w, h ); }

		public static void DrawImageFit( this Graphics g, Bitmap bmp, int x, int y, int w, int h ) {
			g.DrawImage( bmp, new Rectangle( x, y, w, h ), bmp.FitToRectangle( w, h ), GraphicsUnit.Pixel );
		}

		public static Rectangle FitToRectangle( this Bitmap bmp, int w, int h, int align = 0 ) {
			int xw = bmp.FitHeightToWidth( w );
			int yh = bmp.FitWidthToHeight( h );
			// xw is the image height scaled to width w and yh the width scaled to height h; the
			// axis that overflows more is cropped. For a 200x100 bitmap into 100x100, xw=50 and
			// yh=200, so 100 > -50 and the width is cropped: z=200*100/200=100, giving
			// Rectangle(50,0,100,100) when centred. An align of -1 keeps the left or top, and any
			// value other than 0 or -1 keeps the right or bottom.
			if( yh - w > xw - h ) {
				int z = bmp.Width * w / yh;
				return align == 0 ? new Rectangle( (bmp.Width - z) / 2, 0, z, bmp.Height ) :
								 align == -1 ? new Rectangle( 0, 0, z, bmp.Height ) :
											 new Rectangle( bmp.Width - z, 0, z, bmp.Height );
			} else {
				int z = bmp.Height * h / xw;
				return align == 0 ? new Rectangle( 0, (bmp.Height - z) / 2, bmp.Width, z ) :
								 align == -1 ? new Rectangle( 0, 0, bmp.Width, z ) :
											 new Rectangle( 0, bmp.Height - z, bmp.Width, z );
			}
		}

		public static int FitWidthToHeight( this Bitmap bmp, int height ) {
			int h = height;
			// Multiplying before dividing keeps integer precision; the result is truncated.
			return bmp.Width * h / bmp.Height;
		}
		public static int FitHeightToWidth( this Bitmap bmp, int width ) {
			int w = width;
			return bmp.Height * w / bmp.Width;
		}
	}

	public static class Fonts {
		/// <summary>
		/// When set, AddFont loads nothing and Font builds fonts from installed family names.
		/// </summary>
		public static bool DisableFonts;

		static PrivateFontCollection fonts = new PrivateFontCollection();
		/// <summary>
		/// Holds the unmanaged buffers passed to AddMemoryFont; they are never freed here.
		/// </summary>
		static System.Collections.Generic.List<IntPtr> fontMemory = new System.Collections.Generic.List<IntPtr>();
		/// <summary>
		/// Maps the name given to AddFont to the family it produced.
		/// </summary>
		static System.Collections.Generic.Dictionary<string, FontFamily> names = new System.Collections.Generic.Dictionary<string, FontFamily>();
		public static Font Font( string nam, float size ) {
			if( DisableFonts )
				return new Font( nam, size );
			// A family without a regular style makes the constructor throw, so bold and then
			// italic are tried. A name never added fails all three times, and the last exception
			// escapes.
			try {
				return new Font( names[nam], size );
			} catch( Exception ) {
				try {
					return new Font( names[nam], size, FontStyle.Bold );
				} catch( Exception ) {
					return new Font( names[nam], size, FontStyle.Italic );
				}
			}
		}
		public static Font Font( string nam, float size, FontStyle fs ) {
			if( DisableFonts )
				return new Font( nam, size, fs );
			return new Font( names[nam], size, fs );
		}

		public static void AddFont( string fname ) {
			if( DisableFonts )
				return;
			// The resource is looked up in the entry assembly, not in this library's assembly.
			var s = Assembly.GetEntryAssembly().GetManifestResourceStream( "Game.Resources." + fname + ".ttf" );
			// AddMemoryFont needs unmanaged memory, so the resource bytes are copied into a
			// CoTaskMem block, which is kept for as long as the collection uses it.
			IntPtr data = System.Runtime.InteropServices.Marshal.AllocCoTaskMem( (int)s.Length );
			byte[] fontdata = new byte[s.Length];
			s.Read( fontdata, 0, (int)s.Length );
			System.Runtime.InteropServices.Marshal.Copy( fontdata, 0, data, (int)s.Length );
			// Family names are recorded before the add, so that the new family can be picked out
			// afterwards.
			var known = new System.Collections.Generic.HashSet<string>();
			foreach( var f in fonts.Families )
				known.Add( f.Name );
			fonts.AddMemoryFont( data, (int)s.Length );
			s.Close();
			fontMemory.Add( data );
			// The family that was not in the collection before this call is the one just added.
			// Adding the same name twice throws.
			FontFamily fam = fonts.Families[0];
			foreach( var f in fonts.Families )
				if( !known.Contains( f.Name ) )
					fam = f;
			names.Add( fname, fam );
		}
	}
}
