/*
 * Wraps a Role as a graph node with a display name, a root id and an icon, and collects the
 * element types it is given. Init takes these from the Role passed to the constructor. AddMeta
 * runs Init the first time it sees a Role, then records that Role's element type and merges its
 * kinds into the node.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Collections.Generic;
using Engine;
using Adventure;
using Drama;
using static Environment.Storyteller;
using Game;

namespace Environment
{
	public class RoleNode : Node
	{
		public string desc { get; set; }
		
		public string rootid;
		public List<string> public_role = new List<string>();
		public List<TypeElement> roles = new List<TypeElement>();
		
		public TypeElement role;
		
		
		
		/* derived */
		
		public string prefix;
		
		public Role meta;
		
		public bool location { get {return meta.kinds.Contains("location");} }
		
		public override IMeta root { get { return meta; } }
		
		
		// if e is a person, its casting
		
		public Storyteller.Actor prototype;
		
		
		public Casting casting;
		
		
		public List<Theatre> OpenCases ( ) {
			return null;
		}

		
		public RoleNode ( ) { }
		
		public RoleNode ( Role e ) {
			meta = e;
		}
		
		/// <summary>
		/// Keeps any name already set; which icon branch runs depends on what kind of role meta is.
		/// </summary>
		public virtual void Init ( ) {
			var role1 = meta;
			name = name ?? role1.ToString( "long name" );
			rootid = role1.root_id;
			
			if ( role1 is Person ) {
				Library.Creature creature = (this as Actor).creature;
				if ( creature!=null ) {
					// Vermin and inhuman creatures use their own image and skip the composite
					// portrait.
					if ( creature.stype=="vermin" || creature.stype=="inhuman" ) {
						icon.bitmap = creature.image;
						return;
					}
				}
				// composite icons
				Bitmap sprite = new Bitmap(128,155);
				using ( Graphics gfx = Graphics.FromImage(sprite) ) {
					new IdentiKit { fem=role1.female }.Draw( gfx );
				}
				
				icon = new Pic( 96, 114 );
				using ( Graphics gfx = Graphics.FromImage(icon.bitmap) ) {
					gfx.DrawImage( sprite, new Rectangle(0,0,96,114) );
				}
				
				SpriteLib.ImageQuantize( icon.bitmap, 7 );
			} else if ( role1.IsType("location") ) {
				icon.bitmap = Sprites.Error;
			} else if ( icon.bitmap==null ) {
				string iconfile = role1.PastDetail("icon");
				if ( string.IsNullOrEmpty(iconfile) ) iconfile = role1.element_type.Detail("icon");
				if ( role1 is Plot && string.IsNullOrEmpty(iconfile) ) { // set icon from onstage actors
					foreach ( Role r in (role1 as Plot).onstage ) {
						iconfile = r.PastDetail("icon");
						if ( !string.IsNullOrEmpty(iconfile) ) break;
					}
				}
				if ( iconfile!=null ) {
					icon.bitmap = SpriteLib.Bitmap(iconfile);
				}
			}
		}
		
		public override string Title ( bool shrt ) {
			// The short form joins the first character of the default string with the surname, so
			// "Ann" with surname "Lee" gives "A.Lee".
			if ( meta is Person )
				return shrt ? meta.ToString()[0]+"."+meta.ToString("surname") : meta.ToString("long name");
			
			return name ?? meta.name ?? meta.type;
		}
		
		public override string ToString ( ) {
			return name ?? meta.name ?? meta.type;
		}
		
		public override void AddMeta ( object o ) {
			var role1 = o as Role;
			if ( role1==null ) return;
			// Init sets rootid, so while rootid stays null every added Role triggers it again.
			if ( rootid==null ) Init();
			
			role = role1.element_type;
			this.UnionDetail( "kinds", role.Detail("kinds") );
			if ( card!=null ) card.Print();
			
			roles.SetAdd( role );
		}
	}
}
