/*
 * Keeps the list of story nodes and finds them by unique name.
 */
using System.Collections.Generic;
using System.Linq;
using Environment;
using Drama;
using Engine;

using Adventure;
using Meta;

namespace Game
{
	class Roster : IRoster
	{
		List<INode>roster=new List<INode>();
		public IEnumerable<INode> Nodes { get { return roster; }}
		public IEnumerable<Actor> Actors { get { return roster.Where(n=>n is Actor).Cast<Actor>(); }}
		/// <summary>
		/// Reuses the node already tied to meta or creates one, then attaches meta when it is a
		/// Node.
		/// </summary>
		public INode AddNode(object meta)
		{ INode node=meta.AsNode()??meta.BeNode();roster.SetAdd(node);
			Node n=node as Node;if(n!=null) n.AddMeta(meta);
			return node;
		}
		public INode FindNode(string id)
		{ foreach(var a in roster) if(a.ToUniqueName()==id) return a;return null;
		}
		public Actor FindActor(string uname)
		{ return FindNode(uname) as Actor;
		}
	}
}
