using Drama;
using Library;

using Engine;

namespace Library
{
  // like object_type elements, but with a flavor for roles - templates for the new, but persistent element type role... (preliminary name)
  public class TypeRole : TypeElement
  {
    #region constructs
    public TypeRole() { }
    public TypeRole(TypeElement kind) : base(kind) { }
    #endregion
    
    public string public_role
    {
      get { return Detail("public role"); }
      // Stored as a defining detail ('*').
      set { SetDetail("public role", value, flag: '*'); }
    }

    public TypeRole SetPublicRole(string pr)
    {
      public_role = pr;
      return this;
    }
    
    public override string ToString()
    {
      return base.ToString();
    }

    public override string ToString(string op, char mode = ' ')
    {
      // The "a" detail becomes a prefix, e.g. "an" and "omen" give "an omen". Without it the name
      // stands alone. All three name forms give the same text.
      string a = Detail("a");
      string pa = a == null ? "" : a + " ";
      switch (op)
      {
        case "short name": case "name": return pa + name;
        case "long name": return pa + name;
        default: return base.ToString(op, mode);
      }
    }
  }
}
