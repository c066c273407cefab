/*
 * Holds an empty manager class with only a constructor.
 */
namespace Waste
{
	public class HTTPWrapMgr
	{
		public HTTPWrapMgr()
		{
		}
	}
}
