/*
 * Inclusion modes, from Default at zero to ExcludeWithChildren at three.
 */
namespace MiriTro.XCT.Effects
{
    public enum SemanticInclusion
    {
        Default = 0,
        Include = 1,
        Exclude = 2,
        ExcludeWithChildren = 3
    }
}
