/*
 * Declares an internal class that has no members.
 */
namespace Dorririo.VelreNor.FrameWork
{
    class clsObjectExtensions
    {
    }
}
