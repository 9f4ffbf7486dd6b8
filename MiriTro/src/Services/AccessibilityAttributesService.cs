/*
 * Resolves one platform implementation lazily through Xamarin.Forms DependencyService and caches
 * it. The base class defaults all three flags to true for subclasses to override.
 */
using MiriTro.Interfaces;
using Xamarin.Forms;

namespace MiriTro.Services
{
	public abstract class AccessibilityAttributesService : IAccessibilityAttributesService
	{
		static IAccessibilityAttributesService _instance;
		public static IAccessibilityAttributesService Instance
		{
			get
			{
				// A null lookup result is not kept, so the next access asks DependencyService
				// again.
				if (_instance == null)
					_instance = DependencyService.Get<IAccessibilityAttributesService>();

				return _instance;
			}
		}
		public virtual bool IncludeTabCount { get { return true; } }
		public virtual bool IncludeTabSuffix { get { return true; } }
		public virtual bool IncludeListHeaderSuffix { get { return true; } }
	}
}
