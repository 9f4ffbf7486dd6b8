/*
 * Three read-only flags for tab count and for tab or list-header suffixes.
 */
namespace MiriTro.Interfaces
{
    public interface IAccessibilityAttributesService
    {
        bool IncludeTabCount { get; }
        bool IncludeTabSuffix { get; }
        bool IncludeListHeaderSuffix { get; }
    }
}
