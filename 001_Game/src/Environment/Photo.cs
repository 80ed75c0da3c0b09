/*
 * Builds and keeps one scored photo per subject, where enemies of the same gang share a subject.
 * NewPhoto picks the key, reuses the stored Photo or constructs one, then raises its quality to
 * the highest requested. The constructor scales the source image, sets a police or occult base
 * value, and registers itself with the episode.
 */
using System;
using System.Drawing;
using System.Collections.Generic;

using Adventure;
using Engine;

namespace Environment {
	public class Photo {
		public Node of;
		public string type;
		public int quality;
		public int val_police;
		public int val_occult;
		/// <summary>
		/// Grows with the square of quality, e.g. val_police 10 at quality 3 gives 90.
		/// </summary>
		public int police => val_police * quality * quality;
		public int occult => val_occult * quality * quality;
		public Pic photo = new Pic();

		public Photo () : base() {
		}

		public Photo (object n, string t, Bitmap src, int w = 36, int h = 32) {
			photo.bitmap = new Bitmap(w, h);
			of = n as Node;
			var challenger = n as Library.Enemy;

			using (var g = Graphics.FromImage(photo.bitmap))
				g.DrawImage(src, 0,0, w,h);

			if (of != null) {
				var a = of as Actor;
				// Power 2 gives a base value of (2+1)*5 = 15.
				var v = (a.power + 1) * 5;

				if (a.creature == null || a.creature.stype == "sorcerer")
					val_police = v;
				else
					val_occult = v;
			}
			else if (challenger != null) {
				var v = challenger.threat;

				if (challenger.Is("mortal"))
					val_police = v;
				else
					val_occult = v;
			}

			Game.Episode.Photos.Add(this);
		}

		public void Draw (Graphics g, int x, int y, int w, int h, int pas = 4) {
			g.FillRectangle(Drawing.SatBrush(Color.White), x, y, w, h);
			// The photo is inset by pas on every side, leaving a white border.
			g.DrawImage(photo.bitmap, x + pas, y + pas, w - (pas * 2), h - (pas * 2));
			g.DrawRectangle(Pens.Black, x, y, w, h);
			g.SurfaceRectangle(this, x, y, w, h);
		}

		public static Dictionary<object, Photo> Index = new Dictionary<object, Photo> {};

		static object index (object n)
			=> !(n is Library.Enemy) ? n : (n as Library.Enemy).challenge.gang;

		public static Photo Get (object n) {
			return Index.GetSafe(index(n));
		}
		public static Photo NewPhoto (object n, string t, Bitmap src, int q) {
			var key = index(n);

			if (key == null)
				return null;

			// A reused photo keeps its first image and values.
			var r = Index.Get(key) ?? Index.Set(key, new Photo(n, t, src)); // NEW

			r.quality = Math.Max(q, r.quality);
			return r;
		}

		public static Photo NewPhoto (Node n, string t, Bitmap src, int q) => NewPhoto(n as object, t, src, q);
		public static Photo NewPhoto (Library.Enemy n, string t, Bitmap src, int q) => NewPhoto(n as object, t, src, q);
	}
}
