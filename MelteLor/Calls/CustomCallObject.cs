/*
 * Sends whatever dataBuffer already holds, unchanged; this class does not fill it.
 */
namespace MelteLor.Calls
{
	public class CustomCallObject : CallObject
	{
		public override byte[] GetNextDataBlock()
		{
			return this.dataBuffer;
		}
	}
}
