/*
 * Delegate that returns a requested property value as an object.
 */
namespace ValraVo.Graphics.EntityProperties
{
	public delegate object EntityPropertyRequest();
}
