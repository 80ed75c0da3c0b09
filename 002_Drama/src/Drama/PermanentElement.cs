/*
 * Keeps elements in chains of versions. A prime element registers itself and is its own root. Each
 * derived element takes a fresh id but shares its predecessor's root id and root, and raises the
 * predecessor's locked count. Same compares root ids, and Disconnect releases that lock.
 */
using System.Collections.Generic;

using Engine;

namespace Drama
{
public class PermanentElement : Element, IPermanent
{
/// <summary>
/// Counts elements built with this one as their past, minus Disconnect calls made on them.
/// </summary>
public int locked;
public IPermanent past { get { return past_element; } }
public IPermanent root { get { return root_element; } }
private string elem_id;
private string elem_root_id;
private PermanentElement past_element;
private PermanentElement root_element;

public IMeta metaroot { get { return root; } }

public override string id { get { return elem_id; } }
public string root_id { get { return elem_root_id; } }

public PermanentElement()				// create a new prime element
	{
	elem_id = elem_root_id = Element.register_id(this);
	root_element = this;
	}

public PermanentElement(PermanentElement pst, bool det = true)		// create an element with a past definition
	{
	elem_root_id = pst.elem_root_id;
	elem_id = Element.register_id(this);
	past_element = pst;
	root_element = pst.root_element;
	pst.locked++;
	// With det, details whose value starts with '*' stay with the past element and the rest are
	// copied.
	if (det)
		{
		if (details == null) details = new Dictionary<string,string>();
		if (pst.details != null)
			foreach (var kv in pst.details)
				if (kv.Value[0] != '*')
					details.Add(kv.Key,kv.Value);
		}
	}

public void InheritDetails(PermanentElement pst)			// force inherit of details
	{
	if (pst.details != null)
		foreach (var kv in pst.details)
			if (kv.Value[0] == '+')
				this.AddDetail(kv.Key,kv.Value.Substring(1));
			else
			if (kv.Value[0] != '*')
				this.UnionDetail(kv.Key,kv.Value.Substring(1));
	}

public bool Same(IPermanent oth)	{ return root_id == oth.root_id; }

public virtual PermanentElement Disconnect(bool reroot = false)
	{
	if (past != null)
		{
		past_element.locked--;
		// Rerooting changes only root_element and leaves root_id as it was, so Same still matches
		// the former chain.
		if (reroot) { past_element = null; root_element = this; }
		}
	return this;
	}

public string DetailCollectKind(string flt)
	{
	string dc0 = null;
	// Recursing first puts the oldest ancestor's list first, comma-joined; the result is null if
	// no element in the chain yields one.
	if (past != null) dc0 = past.DetailCollectKind(flt);

	var dc1 = TypeDetailCollect(flt);
	if (dc1 != null)
		if (dc0 == null) dc0 = dc1;
		else dc0 = dc0 + ',' + dc1;

	return dc0;
	}
}
}
