/*
 * Declares a Connector whose two type arguments are both object.
 */
namespace Drama
{
	public class OConnector : Connector<object,object>
	{
		public OConnector(Exits e = null) :base(e){}
	}
}
