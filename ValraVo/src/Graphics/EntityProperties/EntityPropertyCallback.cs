/*
 * Callback that receives object data by reference, so it may replace the caller's value.
 */
namespace ValraVo.Graphics.EntityProperties
{
	public delegate void EntityPropertyCallback(ref object callbackData);
}
