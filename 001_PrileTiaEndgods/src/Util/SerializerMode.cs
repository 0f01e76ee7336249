/*
 * Direction of a serialization pass; an unset value means Read (0).
 */
namespace PrileTia.Endgods.Util
{
	public enum SerializerMode
	{
		Read,
		Write
	}
}
