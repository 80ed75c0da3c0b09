/*
 * Serializes an object graph through reflection. Classes, value types and static fields are
 * registered first. Save starts from the root objects in index and collects every reachable object
 * into a context index. It then writes type names, one type position per object, the statics and
 * the field values, in that order. Object references are written as positions in that index, with
 * -1 for null. Load reads the same layout: the first slots come from the persistor's own roots,
 * the rest are created by type name, and fields are filled last. Storage backends put the
 * primitive values into a binary stream or a text string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Drawing;
namespace Engine
{
	public class Persistor
	{
		/// <summary>
		/// Callback for one class; it receives the operation and the instance and returns the
		/// instance. On Create, obj is null and the returned value becomes the new object.
		/// </summary>
		public delegate object Persist(Context ctx,PersistOp op,object obj);
		/// <summary>
		/// Static fields to persist, as a type mapped to a comma-separated list of field names.
		/// </summary>
		private Dictionary<Type,string> statics = new Dictionary<Type,string>();
		/// <summary>
		/// Value types are written inline through Context's Save and Load overloads rather than as
		/// index positions.
		/// </summary>
		private Dictionary<Type,typehandler> types = new Dictionary<Type,typehandler>();
		/// <summary>
		/// Registered classes keyed by exact runtime type; an object whose type is missing here is
		/// never walked or written field by field.
		/// </summary>
		private Dictionary<Type,classhandler> classes = new Dictionary<Type,classhandler>();
		/// <summary>
		/// The same handlers keyed by Type.ToString(), which is the name written into the stream
		/// and used on load to recreate objects.
		/// </summary>
		private Dictionary<string,classhandler> sclasses = new Dictionary<string,classhandler>();
		/// <summary>
		/// Collects problems as text: missing fields as "Type:field", plus type names with a prefix
		/// from Save and Load.
		/// </summary>
		public List<string> error = new List<string>();
		/// <summary>
		/// Root objects in Lock order. On load they fill the first index slots instead of being
		/// created, so both sides must lock the same objects in the same order.
		/// </summary>
		public List<object> index = new List<object>();
		/// <summary>
		/// State for one save or load pass: the object index that references point into, and the
		/// storage that values go to or come from.
		/// </summary>
		public class Context
		{
			public Persistor persistor;
			public List<object> index = new List<object>();
			public IStorage storage = new StringStorage();
			public IEnumerable<typ> Index<typ>()
				where typ:class
			{
				return (from i in index
									 select i as typ).NotNull();
			}
			public bool IsClass(Type typ) {
				return persistor.classes.ContainsKey(typ);
			}
			public bool IsType(Type typ) {
				return persistor.types.ContainsKey(typ);
			}
			/// <summary>
			/// A registered class is a link when it was added without an op; an unregistered type
			/// counts as a link unless it is a registered value type.
			/// </summary>
			public bool IsLink(Type typ) {
				if (IsClass(typ)) { return persistor.classes[typ].link; }
				return !IsType(typ);
			}
			/// <summary>
			/// Here only the persistor's roots count as links.
			/// </summary>
			public bool IsLink(object obj) {
				return persistor.index.Contains(obj);
			}
			public void LockRun<enu>(IEnumerable<enu> arr) {
				arr.Run((v) => { Lock(v); });
			}
			/// <summary>
			/// The object is added to the index before its fields are walked, so cycles end: a
			/// second visit finds it already present.
			/// </summary>
			public void Lock(object obj) {
				if (obj != null) {
					if (!index.Contains(obj)) {
						index.Add(obj);
						LockObject(obj);
					}
				}
			}
			public void Save(int val) { storage.Save(val); }
			public void Save(long val) { storage.Save(val); }
			public void Save(float val) { storage.Save(val); }
			public void Save(double val) { storage.Save(val); }
			public void Save(char val) { storage.Save(val); }
			public void Save(bool val) { storage.Save(val); }
			public void Save(DateTime val) { storage.Save(val); }
			/// <summary>
			/// Writes two ints, X then Y, matching Load(out Point).
			/// </summary>
			public void Save(Point pt)  { Save(pt.X); Save(pt.Y); }
			/// <summary>
			/// A string is written as its length and then the text, with -1 as the length for null,
			/// so Load can detect null before reading any text.
			/// </summary>
			public void Save(string val) {
				if (val == null) { Save(-1); return; }
				Save(val.Length);
				storage.Save(val);
			}
			/// <summary>
			/// Stored as its 32-bit ARGB value.
			/// </summary>
			public void Save(Color col) { storage.Save(col.ToArgb()); }
			/// <summary>
			/// Dispatches on the runtime type: registered value types go to their own overload, and
			/// other objects are written as index positions.
			/// </summary>
			public void Save(object val) {
				if (val == null) { Save(-1); return; }
				SaveType(val.GetType(),val);
			}
			/// <summary>
			/// Reads a reference and casts it with as, so an object of another type yields null.
			/// </summary>
			public typ Load<typ>() where typ:class { object val; Load(out val); return val as typ; }
			public typ LoadType<typ>() { return (typ)LoadType(typeof(typ)); }
			public void Load(out int val) { storage.Load(out val); }
			public void Load(out long val) { storage.Load(out val); }
			public void Load(out float val) { storage.Load(out val); }
			public void Load(out double val) { storage.Load(out val); }
			public void Load(out char val) { storage.Load(out val); }
			public void Load(out bool val) { storage.Load(out val); }
			public void Load(out DateTime val) { storage.Load(out val); }
			public void Load(out Point val) { int x=0,y=0; storage.Load(out x); storage.Load(out y); val = new Point(x,y); }
			public void Load(out string val) {
				int l = -1;
				storage.Load(out l);
				if (l == -1) { val = null; return; }
				storage.Load(out val);
			}
			public void Load(out Color col) { int v = 0; storage.Load(out v); col = Color.FromArgb(v); }
			/// <summary>
			/// Reads a position written by SaveType and returns the object already in that slot.
			/// This is why every object is created before any fields load.
			/// </summary>
			public void Load(out object val) {
				int typ = -1;
				storage.Load(out typ);
				if (typ == -1) { val = null; return; }
				val = index[typ];
			}
			// static
			internal void LockStatic(Type obj, string fields) {
				// Only non-value fields that hold a value are locked; value-type statics are
				// written inline and need no slot.
				foreach (var fi in fields.MakeFlags(',')) {
					var f = obj.GetField(fi,BindingFlags.Static|BindingFlags.Public|BindingFlags.NonPublic);
					if ((f != null)&&(!IsType(f.FieldType))) {
						var v = f.GetValue(null);
						if (v != null) {
							Lock(v);
						}
					}
				}
			}
			internal void SaveStatic(Type obj, string fields) {
				// Writes each named field that exists, value types inline and objects by position.
				// Names with no matching field are skipped here and in LoadStatic alike, so the
				// layout stays aligned.
				foreach (var fi in fields.MakeFlags(',')) {
					var f = obj.GetField(fi,BindingFlags.Static|BindingFlags.Public|BindingFlags.NonPublic);
					if (f != null) {
						Save(f.GetValue(null));
					}
				}
			}
			internal void LoadStatic(Type obj, string fields) {
				foreach (var fi in fields.MakeFlags(',')) {
					var f = obj.GetField(fi,BindingFlags.Static|BindingFlags.Public|BindingFlags.NonPublic);
					if (f != null) {
						// The field's declared type chooses the read: a value overload or an index
						// reference.
						f.SetValue(null,LoadType(f.FieldType));
					}
				}
			}
			// dynamic
			internal void LockObject(object obj) {
				// The lookup uses the exact runtime type, so an unregistered subclass is indexed
				// but its fields are not followed.
				var tl = obj.GetType();
				if (IsClass(tl)) {
					var cl = persistor.classes[tl];
					// The op, with base ops first, locks contents such as list elements. After
					// that, the fields of this class and of each base class are locked in turn.
					cl.Op(this,PersistOp.Lock,obj);
					while (cl != null) {
						foreach (var f in cl.fields.Values.Where((f)=>{ return !IsType(f.FieldType); })) {
							var v = f.GetValue(obj);
							Lock(v);
						}
						cl = cl.bse;
					}
				}
			}
			internal void SaveObject(object val) {
				// Writes this class's fields, then each base's fields, and then runs the ops from
				// base to derived. LoadObject reads in the same order, so the two must change
				// together.
				var hnd = persistor.classes[val.GetType()];
				var hit = hnd;
				while (hit != null) {
					foreach (var f in hit.fields) {
						Save(f.Value.GetValue(val));
					}
					hit = hit.bse;
				}
				hnd.Op(this,PersistOp.Save,val);
			}
			internal void LoadObject(object val) {
				var hnd = persistor.classes[val.GetType()];
				var hit = hnd;
				while (hit != null) {
					foreach (var f in hit.fields.Values) {
						f.SetValue(val,LoadType(f.FieldType));
					}
					hit = hit.bse;
				}
				hnd.Op(this,PersistOp.Load,val);
			}
			/// <summary>
			/// Creates an object from the name stored in the stream. Unknown names and link classes
			/// give null, and Create is not passed on to base handlers.
			/// </summary>
			internal object CreateObject(string type) {
				if (persistor.sclasses.ContainsKey(type)) {
					var hnd = persistor.sclasses[type];
					if (hnd.link) { return null; }
					return hnd.Op(this,PersistOp.Create,null);
				}
				else { return null; }
			}
			internal void SaveType(Type typ, object val) {
				if (IsType(typ)) {
					// GetMethod with the exact type picks, for example, Save(int) for an int;
					// Save(object) does not match because the parameter types must be equal.
					var mth = typeof(Context).GetMethod("Save",new[] { typ });
					mth.Invoke(this,new[] { val });
				}
				else {
					if (val == null) { Save(-1); return; }
					Save(index.IndexOf(val));
				}
			}
			internal object LoadType(Type typ) {
				// Picks Load(out T) for value types and Load(out object) for everything else;
				// Invoke writes the out value back into par[0].
				var mth = typeof(Context).GetMethod("Load",new[] { IsType(typ) ? typ.MakeByRefType() : typeof(object).MakeByRefType() });
				var par = new object[1];
				mth.Invoke(this,par);
				return par[0];
			}
		}
		/// <summary>
		/// Marks a value type; only its presence in types is checked, and AddType never sets op.
		/// </summary>
		private class typehandler {
			public Type typ;
			public Persist op;
		}
		private class classhandler {
			public classhandler bse;
			public Type typ;
			public Persist op;
			/// <summary>
			/// True when the class was registered without an op; Load cannot construct it, so it
			/// must come from the roots.
			/// </summary>
			public bool link;
			public Dictionary<string,FieldInfo> fields = new Dictionary<string,FieldInfo>();
			/// <summary>
			/// For every op except Create, the base chain runs first, with the top base outermost.
			/// With no own op, the object is returned unchanged.
			/// </summary>
			public object Op(Context ctx, PersistOp o, object obj) {
				if ((bse != null)&&(o != PersistOp.Create)) { bse.Op(ctx,o,obj); }
				if (op == null) { return obj; }
				return op(ctx,o,obj);
			}
		}
		public IEnumerable<typ> Index<typ>()
			where typ:class
		{
			return (from i in index
							 select i as typ).NotNull();
		}
		public Persistor AddStatic(Type obj, string fields) {
			statics.Add(obj,fields);
			return this;
		}
		/// <summary>
		/// Registers the value type once, together with a List of it handled by the given op, so
		/// such lists can be saved as objects.
		/// </summary>
		public Persistor AddType<typ>(Persist op = null) {
			if (!types.ContainsKey(typeof(typ))) {
				types.Add(typeof(typ),new typehandler { typ = typeof(typ) });
				AddClass(typeof(List<typ>),op);
			}
			return this;
		}
		public Persistor AddClass(Type typ, string vars = null) {
			return AddClass(typ,null,vars);
		}
		public Persistor AddClass(Type typ, Persist op, string vars = null) {
			return AddClass(typ,null,op,vars);
		}
		/// <summary>
		/// bas must already be registered, because classes[bas] throws otherwise. A repeated
		/// registration of the same type is ignored and the first handler stays.
		/// </summary>
		public Persistor AddClass(Type typ, Type bas, Persist op, string vars = null) {
			if (!classes.ContainsKey(typ)) {
				var cbs = bas == null ? null : classes[bas];
				var hnd = new classhandler { typ = typ, op = op, bse = cbs, link = op == null };
				vars.MakeFlags(',').Run((f)=>{
				// Public instance fields are tried before non-public ones.
				var fld = typ.GetField(f,BindingFlags.Instance|BindingFlags.Public)
					?? typ.GetField(f,BindingFlags.Instance|BindingFlags.NonPublic);
					if (fld == null) {
						error.Add(typ+":"+f);
					}
				else { hnd.fields.Add(f,fld); }
				});
				classes.Add(typ,hnd);
				sclasses.Add(typ.ToString(),hnd);
			}
			return this;
		}
		/// <summary>
		/// Registers a class built with new(), derived from bas, plus a List of it; CreateOp lets
		/// Load construct instances.
		/// </summary>
		public Persistor AddNew<obj,bas>(string vars = null) where obj:new() {
			AddList<obj>();
			return AddClass(typeof(obj),typeof(bas),PersistorLib.CreateOp<obj>,vars);
		}
		public Persistor AddNew<obj>(string vars = null) where obj:new() {
			AddList<obj>();
			return AddClass(typeof(obj),PersistorLib.CreateOp<obj>,vars);
		}
		/// <summary>
		/// Registers the class without an op, which makes it a link: its instances are not created
		/// on load and must be roots.
		/// </summary>
		public Persistor AddLink<obj>(string vars = null) {
			AddList<obj>();
			return AddClass(typeof(obj),null,vars);
		}
		public Persistor AddList<val>() {
			return AddClass(typeof(List<val>),PersistorLib.ListOp<val>);
		}
		public Persistor AddDictionary<key,val>() {
			return AddClass(typeof(Dictionary<key,val>),PersistorLib.DictionaryOp<key,val>);
		}
		public Persistor() {
			PersistorLib.InitPersistor(this);
		}
		public Context Begin(BinaryWriter w) {
			return Begin(new BinaryStorage { strout = w });
		}
		public Context Begin(BinaryReader r) {
			return Begin(new BinaryStorage { strin = r });
		}
		/// <summary>
		/// Without a storage, a StringStorage is used; it records text on Save and returns defaults
		/// on Load.
		/// </summary>
		public Context Begin(IStorage s = null) {
			return new Context {
				persistor = this,
				storage = s ?? new StringStorage(),
			};
		}
		public Context Save(Context ctx) {
			ctx.index.AddRange(index);
			// Roots are already in the context index, so Lock would skip them; LockObject is
			// called on them directly.
			foreach (var v in index) { ctx.LockObject(v); }
			foreach (var s in statics) { ctx.LockStatic(s.Key,s.Value); }
			// compile class list
			var taillist = ctx.index.Select((v)=>{return v.GetType().ToString();}).Distinct().ToList();
			// Written as a count followed by length-prefixed strings, the same layout TypeOp reads
			// back for a List of string in Load.
			ctx.Save(taillist.Count);
			foreach (var tak in taillist) { ctx.Save(tak); }
			ctx.Save(ctx.index.Count);
			foreach (var tai in ctx.index) { ctx.Save(taillist.IndexOf(tai.GetType().ToString())); }
			foreach (var fi in statics) { ctx.SaveStatic(fi.Key,fi.Value); }// static
			// Objects of unregistered classes keep their slot, so positions stay aligned, but
			// nothing is written for them.
			foreach (var val in ctx.index) {
				if (ctx.IsClass(val.GetType())) { ctx.SaveObject(val); }
				else { error.SetAdd("?"+val.GetType()); }
			}
			return ctx;
		}
		public Context Load(Context ctx) {
			var taillist = new List<string>();
			var tailindex = new List<int>();
			// Reads back the name list and the per-object positions that Save wrote.
			ctx.LoadObject(taillist);
			ctx.LoadObject(tailindex);
			ctx.index.AddRange(index);
			// Example: positions [0,1,0] and names ["A","B"] give ["A","B","A"]. With one root,
			// the first entry is dropped, and a B and an A are created for slots 1 and 2.
			var toadd = tailindex.Select((i)=>{return taillist[i];}).ToList().Clone();
			toadd.RemoveRange(0,index.Count);
			foreach (var ta in toadd) {
				var obj = ctx.CreateObject(ta);
				// A type that cannot be created is logged with a '*' prefix and gets a null slot, so
				// later references by position stay aligned.
				ctx.index.Add(obj);
				if (obj == null) { error.SetAdd("*"+ta); }
			}
			// Statics are read after every slot exists, so their references resolve.
			foreach (var fi in statics) { ctx.LoadStatic(fi.Key,fi.Value); }// static
			int wh = 0;
			// Fields are filled only once all objects exist; null slots are skipped.
			foreach (var val in ctx.index) {
				if (val == null) { wh++; continue; }
				if (ctx.IsClass(val.GetType())) { ctx.LoadObject(val); }
				else { error.SetAdd("+"+val.GetType()); }
				wh++;
			}
			return ctx;
		}
		public void LockRun<enu>(IEnumerable<enu> arr) {
			arr.Run((v) => { Lock(v); });
		}
		public void Lock(object obj) {
			// Adds a root only once; root positions follow the order of calls.
			if (obj != null) { if (index.IndexOf(obj) < 0) { index.Add(obj); } }
		}
	}
	public static class PersistorLib
	{
		public static object CreateOp<elm>(Persistor.Context ctx,PersistOp op,object obj) where elm:new() {
			if (op == PersistOp.Create) { return new elm(); }
			else { return obj; }
		}
		/// <summary>
		/// Lists of reference elements are stored as a count followed by one entry per element.
		/// </summary>
		public static object ListOp<elm>(Persistor.Context ctx,PersistOp op,object obj) {
			switch (op) {
				case PersistOp.Create: {
						return new List<elm>();
					}
				case PersistOp.Load: {
						var lst = obj as List<elm>;
						int c = 0;
						ctx.Load(out c);
						// Each element is read as an index reference and cast to elm.
						while (c > 0) { c--; lst.Add((elm)ctx.Load<object>()); }
						break;
					}
				case PersistOp.Save: {
						var lst = obj as List<elm>;
						ctx.Save(lst.Count);
						// Elements go through Save(object), so null becomes -1 and an object
						// becomes its index position.
						foreach (var i in lst) { ctx.Save(i); }
						break;
					}
				case PersistOp.Lock: {
						(obj as List<elm>).Run((v)=>{ ctx.Lock(v); });
						break;
					}
			}
			return obj;
		}
		/// <summary>
		/// A dictionary is stored as a list of keys followed by a list of values. Both list types
		/// must be registered classes, because SaveObject looks them up.
		/// </summary>
		public static object DictionaryOp<key,val>(Persistor.Context ctx,PersistOp op,object obj) {
			switch (op) {
				case PersistOp.Create: {
						return new Dictionary<key,val>();
					}
				case PersistOp.Load: {
						var dic = obj as Dictionary<key,val>;
						var tk = new List<key>();
						var tv = new List<val>();
						ctx.LoadObject(tk);
						ctx.LoadObject(tv);
						// Pairs are rebuilt by position, since Keys and Values of one dictionary
						// enumerate in matching order.
						for (int w = 0; w < tk.Count; w++) { dic.Add(tk[w],tv[w]); }
						break;
					}
				case PersistOp.Save: {
						var dic = obj as Dictionary<key,val>;
						ctx.SaveObject(dic.Keys.ToList());
						ctx.SaveObject(dic.Values.ToList());
						break;
					}
				case PersistOp.Lock: {
						var dic = obj as Dictionary<key,val>;
						// Value-type keys and values need no slot.
						if (!ctx.IsType(typeof(key))) { dic.Keys.Run((v)=>{ctx.Lock(v);}); }
						if (!ctx.IsType(typeof(val))) { dic.Values.Run((v)=>{ctx.Lock(v);}); }
						break;
					}
			}
			return obj;
		}
		/// <summary>
		/// Lists of registered value types: a count, then each element inline through its own
		/// overload. There is no Lock case because nothing is referenced.
		/// </summary>
		public static object TypeOp<typ>(Persistor.Context ctx, PersistOp op, object obj) {
            switch (op) {
				case PersistOp.Create: {
						return new List<typ>();
					}
				case PersistOp.Load: {
						var lst = obj as List<typ>;
						int c = 0;
						ctx.Load(out c);
						while (c > 0) { c--; lst.Add(ctx.LoadType<typ>()); }
						break;
					}
				case PersistOp.Save: {
						var lst = obj as List<typ>;
						ctx.Save(lst.Count);
						foreach (var i in lst) { ctx.SaveType(typeof(typ),i); }
						break;
					}
			}
			return obj;
		}
		/// <summary>
		/// Registers ten built-in value types, each with a List handled by TypeOp.
		/// </summary>
		public static void InitPersistor(Persistor gate) {
			gate.AddType<string>(PersistorLib.TypeOp<string>);
			gate.AddType<int>(PersistorLib.TypeOp<int>);
			gate.AddType<bool>(PersistorLib.TypeOp<bool>);
			gate.AddType<long>(PersistorLib.TypeOp<long>);
			gate.AddType<float>(PersistorLib.TypeOp<float>);
			gate.AddType<double>(PersistorLib.TypeOp<double>);
			gate.AddType<char>(PersistorLib.TypeOp<char>);
			gate.AddType<Color>(PersistorLib.TypeOp<Color>);
			gate.AddType<DateTime>(PersistorLib.TypeOp<DateTime>);
			gate.AddType<Point>(PersistorLib.TypeOp<Point>);
		}
	}
	public class BinaryStorage :IStorage
	{
		public BinaryReader strin;
		public BinaryWriter strout;
		public void Save(int val) { strout.Write(val); }
		public void Save(long val) { strout.Write(val); }
		public void Save(char val) { strout.Write(val); }
		/// <summary>
		/// Stored as its tick count and rebuilt from it.
		/// </summary>
		public void Save(DateTime val) { strout.Write(val.Ticks); }
		public void Save(bool val) { strout.Write(val); }
		public void Save(float val) { strout.Write(val); }
		public void Save(double val) { strout.Write(val); }
		/// <summary>
		/// BinaryWriter adds its own length prefix after the one that Context.Save(string) writes.
		/// </summary>
		public void Save(string val) { strout.Write(val); }
		public void Load(out int val) { val = strin.ReadInt32(); }
		public void Load(out char val) { val = strin.ReadChar(); }
		public void Load(out long val) { val = strin.ReadInt64(); }
		public void Load(out bool val) { val = strin.ReadBoolean(); }
		public void Load(out float val) { val = strin.ReadSingle(); }
		public void Load(out double val) { val = strin.ReadDouble(); }
		public void Load(out string val) { val = strin.ReadString(); }
		public void Load(out DateTime val) { val = new DateTime(strin.ReadInt64()); }
	}
	/// <summary>
	/// Appends each value as bracketed text; its Load methods return defaults without reading any
	/// data.
	/// </summary>
	public class StringStorage :IStorage
	{
		public string data;
		public void Save(int val) { data += "[" + val + "]"; }
		public void Save(char val) { data += "[" + val + "]"; }
		public void Save(bool val) { data += "[" + val + "]"; }
		public void Save(float val) { data += "[" + val + "]"; }
		public void Save(double val) { data += "[" + val + "]"; }
		public void Save(string val) { data += "[" + val + "]"; }
		public void Save(long val) { data += "[" + val + "]"; }
		public void Save(DateTime val) { data += "[" + val + "]"; }
		public void Load(out int val) { val = 0; }
		public void Load(out char val) { val = '\0'; }
		public void Load(out long val) { val = 0; }
		public void Load(out bool val) { val = false; }
		public void Load(out float val) { val = 0; }
		public void Load(out double val) { val = 0; }
		public void Load(out string val) { val = null; }
		public void Load(out DateTime val) { val = new DateTime(); }
	}
}
