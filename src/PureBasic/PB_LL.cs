/*
 * A plain holder of a list, an int and a type object, with no behavior.
 */
namespace PureBasic
{
	public sealed class PB_LL
	{
		public System.Collections.ArrayList list;
		public int ce;
		public object ll_type;
	}
}
