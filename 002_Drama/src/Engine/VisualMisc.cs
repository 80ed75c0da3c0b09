/*
 * Supports drawing of visuals. Layout holds placed visuals as handles and paints them in list
 * order, so later handles cover earlier ones, and Sort reorders them by z. Each handle draws
 * through the Draw extension, which runs the visual's own Draw inside a saved graphics state with
 * a translation and scale. Visual is a base class with a hide flag and a click script, plus static
 * helpers for angles, polylines and point lists, including offsetting a closed polygon along its
 * vertex normals.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using Math = System.Math;

namespace Engine
{
	public class Layout : Visual
	{
		/// <summary>
		/// Places one visual in a layout with its own offset, scale, z order and hide flag.
		/// </summary>
		public class Handle
		{
			public IVisual visual;
			public float scale = 1f;
			public int x, y;
			public int z;	// priority for this handle (highest drawn on top)
			public bool hide;
			/// <summary>
			/// True scales before translating, so the offset is scaled as well.
			/// </summary>
			public bool prescale;

			public void Draw (Graphics g)
			{
				// Skipped when either the handle or its visual is hidden.
				if (hide || visual.hide) return;
				visual.Draw(g,x,y,scale,prescale);
			}
			// Sort z *increasing*
			public void SortIn (List<Handle> dst)
			{
				for (int i = 0; i < dst.Count; i++) {
					if (dst[i].z > z) {
						dst.Insert(i,this);
						return;
					}
				}
				dst.Add(this);
			}
		}
		public List<Handle> visuals = new List<Handle>();
		/// <summary>
		/// Insertion sort into a new list. Add appends without sorting, so call this after adding
		/// handles or changing z.
		/// </summary>
		public void Sort () {
			var d = new List<Handle>();
			for (int i = 0; i < visuals.Count; i++) {
				visuals[i].SortIn(d);
			}
			visuals = d;
		}
		public void DrawLayout (Graphics g)
		{
			for (int i = 0; i < visuals.Count; i++) {
				visuals[i].Draw(g);
			}
		}
		public override void Draw(Graphics g)
		{
			DrawLayout(g);
		}
		/// <summary>
		/// Appends the handle at the end of the list and returns it, so the caller can adjust z or
		/// hide later.
		/// </summary>
		public Handle Add (Visual v, int x = 0, int y = 0, float sc = 1f, bool prescale = true)
		{
			var h = new Handle();
			visuals.Add(h);
			h.visual = v;
			h.x = x;
			h.y = y;
			h.scale = sc;
			h.prescale = prescale;
			return h;
		}
	}
	public static class VisualExtensions
	{
		/// <summary>
		/// Saves and restores the graphics state, so the transform does not leak to later drawing.
		/// Example: scale 2 and x 10 put the origin at 20 when pre is true, and at 10 when pre is
		/// false.
		/// </summary>
		public static void Draw (this IVisual self, Graphics g, int x, int y, float scale = 1f, bool pre = true)
		{
			var save = g.Save();
			if (pre) g.ScaleTransform(scale,scale);
			g.TranslateTransform(x,y);
			if (!pre) g.ScaleTransform(scale,scale);
			self.Draw(g);
			g.Restore(save);
		}
		/// <summary>
		/// Rotates by rot around x, y first, then applies the same scale and translation as Draw.
		/// </summary>
		public static void DrawRotate (this IVisual self, Graphics g, int x, int y, float rot, float scale = 1f, bool pre = true)
		{
			var save = g.Save();

			g.RotateAround(x,y,rot);
			if (pre) g.ScaleTransform(scale,scale);
			g.TranslateTransform(x,y);
			if (!pre) g.ScaleTransform(scale,scale);
			self.Draw(g);
			g.Restore(save);
		}
	}

	// Just a visual has the same interface as IInteractable
	public class Visual : IInteractable, IVisual
	{
		public delegate bool ClickScript (IInteractable on, int btn);
		public ClickScript click;

		bool _hide;
		public bool hide
		{
			get { return _hide; }
			set { _hide = value; }
		}
		public virtual void Interactions (Dictionary<string,IClickHandler> options) {}
		/// <summary>
		/// Returns false when no click script is set.
		/// </summary>
		public virtual bool Click (int btn) { return click != null && click(this,btn); }
		public virtual void Draw (Graphics g) {}

		/// <summary>
		/// Sine of an angle in degrees, as the x part of a direction where 0° points up and 90°
		/// points right.
		/// </summary>
		public static float deg_x (float deg)
		{
			deg *= (float)Math.PI;
			deg /= 180f;
			return (float)Math.Sin(deg);
		}
		/// <summary>
		/// Negated cosine, so 0° gives -1, which is up when screen y grows downward.
		/// </summary>
		public static float deg_y (float deg)
		{
			deg *= (float)Math.PI;
			deg /= 180f;
			return -(float)Math.Cos(deg);
		}
		/// <summary>
		/// Scales by r and truncates toward zero. Example: 45° with r 10 gives 7.
		/// </summary>
		public static int deg_x (float deg, int r)
		{
			return (int)(deg_x(deg)*r);
		}
		public static int deg_y (float deg, int r)
		{
			return (int)(deg_y(deg)*r);
		}

		/// <summary>
		/// Joins consecutive points without closing the shape; fewer than two points draw nothing.
		/// </summary>
		public static void DrawPolyline (Graphics g, Pen p, Point[] pts)
		{
			for (int i = 1; i < pts.Length; i++) {
				g.DrawLine(p,pts[i-1],pts[i]);
			}
		}
		public static void DrawPolyline (Graphics g, Pen p, PointF[] pts)
		{
			for (int i = 1; i < pts.Length; i++) {
				g.DrawLine(p,pts[i-1],pts[i]);
			}
		}

		public static Point Sub (Point a, Point b)
		{
			return new Point(a.X-b.X,a.Y-b.Y);
		}
		public static Point Add (Point a, Point b)
		{
			return new Point(a.X+b.X,a.Y+b.Y);
		}
		/// <summary>
		/// Integer division, truncating toward zero.
		/// </summary>
		public static Point Div (Point a, int i)
		{
			return new Point(a.X/i,a.Y/i);
		}
		public static List<Point> Subdivide (List<Point> pts)
		{
			return pts;
		}
		/// <summary>
		/// Sums the incoming and outgoing edges, which equals nex minus pre, and normalizes the sum
		/// to (dx, dy). It moves cur by (by*dy, -by*dx). Example: pre (0,0), cur (10,0), nex
		/// (20,0), by 5 give (10,-5).
		/// </summary>
		public static Point Normal (Point pre, Point cur, Point nex, float by)
		{
			var r = cur;
			nex = Sub(nex,cur);
			cur = Sub(cur,pre);
			nex = Add(nex,cur);
			var l = Math.Sqrt((nex.X*nex.X)+(nex.Y*nex.Y));
			double x = nex.X, y = nex.Y;
			x /= l;
			y /= l;
			x *= -by;
			y *= by;
			// From here the local x holds the Y offset and y holds the X offset.
			y += r.X;
			x += r.Y;
			r.X = (int)y;
			r.Y = (int)x;
			return r;
		}
		/// <summary>
		/// Treats poly as closed, wrapping the neighbors of the first and last points. It needs at
		/// least two points and returns one point per input point.
		/// </summary>
		public static List<Point> Extrude (float by, List<Point> poly)
		{
			var results = new List<Point>();
			results.Add(Normal(poly[poly.Count-1],poly[0],poly[1],by));
			for (int i = 1; i < poly.Count-1; i++) {
				var pre = poly[i-1];
				var nex = poly[i+1];
				var cur = poly[i];
				results.Add(Normal(pre,cur,nex,by));
			}
			results.Add(Normal(poly[poly.Count-2],poly[poly.Count-1],poly[0],by));
			return results;
		}
		/// <summary>
		/// Results are truncated toward zero.
		/// </summary>
		public static List<Point> Scale (List<Point> a, float sx, float sy)
		{
			var results = new List<Point>();
			foreach (var pt in a) {
				results.Add(new Point((int)(sx*pt.X),(int)(sy*pt.Y)));
			}
			return results;
		}
		/// <summary>
		/// Shifts all points up so the lowest one (largest Y) sits at y 0, leaving every Y at 0 or
		/// below.
		/// </summary>
		public static List<Point> Bottom (List<Point> a)
		{
			var results = new List<Point>();
			var maxy = -10000000;
			foreach (var pt in a) {
				if (pt.Y > maxy) maxy = pt.Y;
			}
			foreach (var pt in a) {
				results.Add(new Point(pt.X,pt.Y-maxy));
			}
			return results;
		}
	}
}
