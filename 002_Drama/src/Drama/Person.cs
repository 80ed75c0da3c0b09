/*
 * Extends Role with a person's first name, surname and spouse, all kept as details, and renders
 * those names in the forms that text generation asks for. The gender-only constructor and
 * ResetGender draw a random first name from the pool for that gender, plus a random surname. Marry
 * links two people both ways and gives them one surname.
 */
using Engine;

namespace Drama
{ public class Person:Role
{	new public Person	past { get {return base.past as Person;} }
	new public Person 	root { get{return base.root as Person;} }
	public override string		the { get {return "";}}
	public override string		unique_name { get {return name + " " + surname;} }
	public string surname { get {return Detail("surname"); } 
							set { SetDetail("surname", value); }}
	public Person married { get {return this.DetailAs<Person>("married"); } 
							set {this.SetDetailObj("married", value); }}
	
	public override string RoleString (string op, char mode = Nom)
	{ if (surname == null)
		  return "the "+name;
	  switch(op)
		{case "first name": return name + (mode==Gen?"'s":"");
		 // Dots are added to the name so that a random-length prefix can be cut even from a very
		 // short name, and the result always ends in "...".
		 case "obscured": {var n = (name + "....").Substring(0, Engine.Rand.Rnd(1,3)) + "...";
						   return n;}
		 case "a name": 
		 case "last name": 
		 case "surname": return surname + (mode==Gen?"'s":"");
		 case "name": 
		 case "long name": return name + " " + surname + (mode==Gen?"'s":"");
		 case "short name":	return (male ? "Mr " : "Mrs ") + surname + (mode==Gen?"'s":"");
		 case "initials": return "" + name[0] + surname[0] + (mode==Gen?"'s":"");
		 case "initial": return "" + surname[0] + (mode==Gen?"'s":"");
		default: return base.RoleString(op, mode); }}

	public override string ToString ()
		{ return name + " " + surname + ", " + PublicRole + (public_role != role ? " (" + role + ")" : ""); }

	public override string ToShortString ()
		{ return (gender == 'm' ? "Mr " : married==null ? "Miss " : "Mrs ") + surname; }

	new public static Person PersonFromId(string id)
		{ PermanentElement el = ElementFromId(id);
			return el==null || !(el is Person)? null : el as Person; }

	public Person():base()
		{ }

	public Person(Person pst, bool det = true):base(pst, det)
		{ }
		
	public Person(char gen):base(gen)
		{	if (gender == 'm')
				name = Names.Male.Get().Capitalize();
			else
				name = Names.Female.Get().Capitalize();
			surname = Names.Surname.Get().Capitalize();}
			
	public override Role ResetGender(char gen)
		{	base.ResetGender(gen);
			// base.ResetGender stores the new gender first, so the name pools below follow the new
			// gender, not the old one.
			if (gender == 'm')
				name = Names.Male.Get().Capitalize();
			else
				name = Names.Female.Get().Capitalize();
			surname = Names.Surname.Get().Capitalize();
			return this;}
			
	/// <summary>
	/// Unlike the one-argument form, this one does not call the base and stores the given names
	/// exactly as passed.
	/// </summary>
	public Person ResetGender(char gen, string f, string s)
		{	name = f;
			surname = s;
			gender = gen;
			return this;}
			
	public Person(char gen, string n, string sn):base(gen, n, null)
		{ surname = sn; }
		
	public void Marry(Person oth)
		{ married = oth;
			oth.married = this;
			if (oth.gender == 'f')
				oth.surname = this.surname;
			else surname = oth.surname; }
			
	public void Obtain (string identification)
		{ this.SetDetailBool(identification, true); }
	}
}
