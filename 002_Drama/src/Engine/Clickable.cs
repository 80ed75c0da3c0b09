/*
 * Holds the data for one clickable element: a main object, an optional handle and container, a
 * movable flag, a clip rectangle, a drag callback and a filter flag.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Engine
{
	public class Clickable
	{
		/// <summary>
		/// Receives the element, two coordinates and a grab flag.
		/// </summary>
		public delegate void Drag(Clickable c, int x, int y, bool grab);

	    public Object main;
	    public Object handle;
	    public Object container;
			
	    public bool movable;
			
	    public Rectangle clip;
			
	    public Drag drag;
	
	    public bool filter;

	    /// <summary>
	    /// Given only m, handle and container stay null and movable stays false.
	    /// </summary>
	    public Clickable(Object m, Object mv = null, Object ls = null, bool mvb=false)
	    {
	        main = m;
	        handle = mv;
	        container = ls;
	        movable = mvb;
	    }
	
	    /// <summary>
	    /// Constructors that take a rectangle always set movable to true and fill clip.
	    /// </summary>
	    public Clickable(Object m, Object mv, Object ls, int x, int y, int w, int h)
	    {
	        main = m;
	        handle = mv;
	        container = ls;
	        movable = true;
	
	        clip.X = x;
	        clip.Y = y;
	        clip.Width = w;
	        clip.Height = h;
	    }
	
	    /// <summary>
	    /// Same as above, but container stays null.
	    /// </summary>
	    public Clickable(Object m, Object mv, int x, int y, int w, int h)
	    {
	        main = m;
	        handle = mv;
	        movable = true;
	
	        clip.X = x;
	        clip.Y = y;
	        clip.Width = w;
	        clip.Height = h;
	    }
	}
}
