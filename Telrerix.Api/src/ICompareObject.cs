/*
 * Contract for objects that expose a read-only string tag.
 */
namespace Telrerix.Api
{
    public interface ICompareObject
    {
        string Tag { get; }
    }
}
