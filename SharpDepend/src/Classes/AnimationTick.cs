/*
 * Callback that receives an animation value, whether the animation has finished, and caller data
 * of type T.
 */
namespace SharpDepend.Classes
{
    public delegate void AnimationTick<T>(double value, bool finish, T data);
}
