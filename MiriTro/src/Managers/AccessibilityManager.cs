/*
 * Attaches one accessibility controller to each Xamarin.Forms VisualElement through a read-only
 * bindable property, so repeated calls to the Accessibility extension on the same element return
 * the same controller. The controller lazily creates a Properties object, seeded from the
 * element's current automation and semantic values, and a PropertySetter that forwards fluent
 * calls to it. Each property change is written through to AutomationProperties or SemanticEffect
 * on the element, and once the element is included a SemanticEffectRouter effect is added. Remove
 * disposes the setter and the properties, which clears those values, and then detaches the
 * controller from the element.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using MiriTro.XCT;
using MiriTro.XCT.Effects;
using MiriTro.Services;

namespace MiriTro.Managers
{
	/// <summary>
	/// Manager for setting accessibility properties in a consistent way.  The manager provides a ControlType
	/// property that defines the intent of the control, and handles mapping that to
	/// the appropriate Name, semantic control type, etc.
	/// </summary>
	public static class AccessibilityManager
	{
		#region Private Fields

		/// <summary>
		/// A read-only key means only this class can store a controller on an element; other code
		/// can read the value through the property but cannot replace it.
		/// </summary>
		private static readonly BindablePropertyKey _accessibilityControllerPropertyKey = BindableProperty.CreateReadOnly("AccessibilityController", typeof(Controller), typeof(AccessibilityManager), null, BindingMode.OneTime);
		private static readonly BindableProperty _accessibilityControllerProperty = _accessibilityControllerPropertyKey.BindableProperty;

		#endregion

		#region Public Members

		/// <summary>
		/// Gets the value associated with a Accessibility binding that is not a bound property.
		/// </summary>
		/// <param name="visualElement">Visual element.</param>
		/// <returns>Accessibility controller for the specified visual element.</returns>
		public static IAccessibilityController Accessibility(this VisualElement visualElement)
		{
			// If we are provided a null object, then stop here
			if (visualElement == null)
				return null;

			// Attempt to retrieve an existing controller
			if (!(visualElement.GetValue(_accessibilityControllerProperty) is IAccessibilityController accessibilityController))
			{
				// First call for this element: the new controller is stored on the element, so
				// later calls find it through GetValue instead of creating another.
				accessibilityController = new Controller(visualElement);
				visualElement.SetValue(_accessibilityControllerPropertyKey, accessibilityController);
			}

			// Return the visual element controller
			return accessibilityController;
		}

		#endregion

		#region Accessibility Controller

		/// <summary>
		/// Holds the element only through a weak reference, so the controller stored on the element
		/// does not itself keep the element alive.
		/// </summary>
		private class Controller : IAccessibilityController
		{
			#region Private Fields

			private WeakReference<VisualElement> _visualElement;
			private Properties _properties;
			private PropertySetter _propertySetter;

			#endregion

			#region Properties

			private VisualElement VisualElement
			{
				// Returns null once the element has been collected or after Remove has released
				// the reference.
				get => _visualElement?.TryGetTarget(out VisualElement visualElement) ?? false ? visualElement : null;
			}

			#endregion

			#region Constructors

			public Controller(VisualElement visualElement)
			{
				_visualElement = new WeakReference<VisualElement>(visualElement);
			}

			#endregion

			#region IAccessibilityController Members

			public IAccessibilityProperties Properties
			{
				get
				{
					// Properties is built on first use and then reused, so its seeded values come
					// from the element as it was at that moment.
					if (_properties == null)
					{
						var visualElement = VisualElement;
						_properties = new Properties(visualElement);
					}
					return _properties;
				}
			}

			/// <summary>
			/// The setter keeps only a weak reference to the Properties, so the _properties field
			/// here is what keeps that object alive between fluent calls.
			/// </summary>
			public IAccessibilityPropertySetter Set()
			{
				if (_propertySetter == null)
				{
					var properties = Properties;
					_propertySetter = new PropertySetter(properties);
				}
				return _propertySetter;
			}

			public IAccessibilityController Include()
			{
				var properties = Properties;
				// Setting IsIncluded writes IsInAccessibleTree to the element and, when the value
				// is true, adds the semantic effect router.
				properties.IsIncluded = true;
				return this;
			}

			public IAccessibilityController Exclude()
			{
				var visualElement = VisualElement;
				var properties = Properties;
				// Marks the element as not in the accessible tree. The router is added only when
				// IsIncluded is true, so this never adds it, but a router that is already attached
				// is left in place.
				properties.IsIncluded = false;
				return this;
			}

			public IAccessibilityController Focus()
			{
				var visualElement = VisualElement;
				// The element is resolved from the weak reference, so null is passed to the
				// platform focus service if the element has already been collected.
				DependencyService.Get<IAccessibilityServices>().Focus(visualElement);
				return this;
			}

			public void Remove()
			{
				// Order matters: the setter is dropped first, then Properties.Dispose clears the
				// automation and semantic values and removes the router, and finally the
				// controller key is cleared so the next Accessibility call builds a fresh
				// controller.
				_propertySetter?.Dispose();
				_propertySetter = null;

				_properties?.Dispose();
				_properties = null;

				if (_visualElement != null)
				{
					if (_visualElement.TryGetTarget(out VisualElement visualElement))
						visualElement.ClearValue(_accessibilityControllerPropertyKey);

					_visualElement.SetTarget(null);
					_visualElement = null;
				}
			}

			#endregion
		}

		#endregion

		#region Accessibility Properties

		/// <summary>
		/// Holds the accessibility intent for one element. Assigning ControlType, a non-blank Name,
		/// Value or Hint, or selecting the element can switch IsIncluded on as a side effect.
		/// </summary>
		private class Properties : ObservableObject, IAccessibilityProperties, IDisposable
		{
			#region Private Fields

			private WeakReference<VisualElement> _visualElement;
			private AccessibleControlTypes _controlType;
			private string _name;
			private string _value;
			private string _hint;
			/// <summary>
			/// Nullable to match IsInAccessibleTreeProperty; null means inclusion has not been
			/// decided, which SetIsIncluded(string) treats differently from false.
			/// </summary>
			private bool? _isIncluded;
			private bool _isSelected;

			#endregion

			#region Public Properties

			public AccessibleControlTypes ControlType
			{
				get => _controlType;
				set
				{
					SetProperty(ref _controlType, value);
					// Every ControlType assignment includes the element, even if it had been
					// excluded before.
					IsIncluded = true;
				}
			}

			public string Name
			{
				get => _name;
				set
				{
					SetProperty(ref _name, value);
					// Uses the string overload of SetIsIncluded, which may switch IsIncluded on
					// depending on its current state and this value.
					SetIsIncluded(value);
				}
			}

			public string Value
			{
				get => _value;
				set
				{
					SetProperty(ref _value, value);
					SetIsIncluded(value);
				}
			}

			public string Hint
			{
				get => _hint;
				set
				{
					SetProperty(ref _hint, value);
					SetIsIncluded(value);
				}
			}

			public bool? IsIncluded
			{
				get => _isIncluded;
				set => SetProperty(ref _isIncluded, value);
			}

			public bool IsSelected
			{
				get => _isSelected;
				set
				{
					SetProperty(ref _isSelected, value);
					// Selecting includes the element; deselecting leaves inclusion unchanged.
					if (_isSelected)
						IsIncluded = true;
				}
			}

			#endregion

			#region Properties

			private VisualElement VisualElement
			{
				get => _visualElement?.TryGetTarget(out VisualElement visualElement) ?? false ? visualElement : null;
			}

			#endregion

			#region Constructors

			public Properties(VisualElement visualElement)
			{
				_visualElement = new WeakReference<VisualElement>(visualElement);

				// Seeds the backing fields directly instead of going through the setters, so
				// construction raises no change notifications and writes nothing back to the
				// element.
				_name = visualElement.GetValue(AutomationProperties.NameProperty) as string;
				_value = visualElement.GetValue(XCT.Effects.SemanticEffect.ValueProperty) as string;
				_hint = visualElement.GetValue(AutomationProperties.HelpTextProperty) as string;
				_isIncluded = (bool?)visualElement.GetValue(AutomationProperties.IsInAccessibleTreeProperty);
			}

			#endregion

			#region ObservableObject Overrides

			/// <summary>
			/// After the base notification, the changed property is pushed to the element; nothing
			/// is written once the element has been collected or released by Dispose.
			/// </summary>
			protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
			{
				base.OnPropertyChanged(propertyName);

				if (VisualElement == null)
					return;

				switch (propertyName)
				{
					case nameof(Name):
						UpdateAutomationName();
						break;
					case nameof(Hint):
						UpdateAutomationHelpText();
						break;
					case nameof(Value):
						UpdateSemanticValue();
						break;
					// IsSelected and ControlType both feed the semantic control-type flags, and
					// ControlType also picks the name suffix or fallback, so both the control type
					// and the name are refreshed.
					case nameof(IsSelected):
					case nameof(ControlType):
						UpdateSemanticControlType();
						UpdateAutomationName();
						break;
					case nameof(IsIncluded):
						UpdateAutomationIsInAccessibleTree();
						break;
				}
			}

			#endregion

			#region Private Methods

			private void UpdateAutomationName()
			{
				// A blank Name falls back to the type's default label; for example, a CheckBox
				// with no Name is announced as the localized "Check Box", and a type with no
				// fallback gets null. Otherwise the Name and the type's suffix are passed to the
				// helper with ", " as the separator.
				var name = string.IsNullOrWhiteSpace(Name) ? GetAccessibleNameFallback(ControlType) : Utilities.Helpers.ConcatNonWhiteSpaceStrings(", ", Name, GetAccessibleNameSuffix(ControlType));
				AutomationProperties.SetName(VisualElement, name);
			}

			private void UpdateAutomationHelpText()
			{
				AutomationProperties.SetHelpText(VisualElement, Hint);
			}

			private void UpdateSemanticValue()
			{
				XCT.Effects.SemanticEffect.SetValue(VisualElement, Value);
			}

			private void UpdateSemanticControlType()
			{
				var semanticEffectControlType = ResolveSemanticEffectControlType(ControlType, IsSelected);
				XCT.Effects.SemanticEffect.SetControlType(VisualElement, semanticEffectControlType);
			}

			/// <summary>
			/// Public static overload taking the element; the private instance
			/// SetIsIncluded(string) below is a separate overload with different rules.
			/// </summary>
			public static void SetIsIncluded(VisualElement visualElement, bool? isIncluded)
			{
				AutomationProperties.SetIsInAccessibleTree(visualElement, isIncluded);
			}

			/// <summary>
			/// Tab and CollectionHeader suffixes depend on flags in AccessibilityAttributesService
			/// and become an empty string when those flags are off; types not listed here give
			/// null.
			/// </summary>
			public static string GetAccessibleNameSuffix(AccessibleControlTypes? controlType)
			{
				return controlType switch
				{
					AccessibleControlTypes.Form => LocalizationManager.t("Form"),
					AccessibleControlTypes.Tab => AccessibilityAttributesService.Instance.IncludeTabSuffix ? LocalizationManager.t("Tab") : string.Empty,
					AccessibleControlTypes.MenuGroup => LocalizationManager.t("Menu Group"),
					AccessibleControlTypes.MenuItem => LocalizationManager.t("Menu Item"),
					AccessibleControlTypes.CollectionHeader => AccessibilityAttributesService.Instance.IncludeListHeaderSuffix ? LocalizationManager.t("List Header") : string.Empty,
					_ => null
				};
			}

			private static string GetAccessibleNameFallback(AccessibleControlTypes? controlType)
			{
				return controlType switch
				{
					AccessibleControlTypes.CheckBox => LocalizationManager.t("Check Box"),
					AccessibleControlTypes.Picker => LocalizationManager.t("Picker"),
					AccessibleControlTypes.DatePicker => LocalizationManager.t("Date Picker"),
					AccessibleControlTypes.TimePicker => LocalizationManager.t("Time Picker"),
					AccessibleControlTypes.CollectionItem or AccessibleControlTypes.CollectionItemButton => LocalizationManager.t("Item"),
					_ => null
				};
			}

			/// <summary>
			/// Example: a selected Tab resolves to Button | Tab | Selected, and an unselected
			/// Button resolves to Button | Default. Types not listed here map to Default.
			/// </summary>
			private static XCT.Effects.ControlType ResolveSemanticEffectControlType(AccessibleControlTypes controlType, bool selected)
			{
				XCT.Effects.ControlType semanticEffectControlType = controlType switch
				{
					AccessibleControlTypes.CollectionHeader => XCT.Effects.ControlType.ListHeader,
					AccessibleControlTypes.Tab => XCT.Effects.ControlType.Button | XCT.Effects.ControlType.Tab,
					AccessibleControlTypes.TabBar => XCT.Effects.ControlType.TabBar,
					AccessibleControlTypes.Button or
					AccessibleControlTypes.CheckBox or
					AccessibleControlTypes.Picker or
					AccessibleControlTypes.DatePicker or
					AccessibleControlTypes.TimePicker or
					AccessibleControlTypes.ContextStripButton or
					AccessibleControlTypes.CollectionItemButton or
					AccessibleControlTypes.MenuItem => XCT.Effects.ControlType.Button,
					_ => XCT.Effects.ControlType.Default,
				};
				return semanticEffectControlType | (selected ? XCT.Effects.ControlType.Selected : XCT.Effects.ControlType.Default);
			}

			private void UpdateAutomationIsInAccessibleTree()
			{
				var visualElement = VisualElement;
				// Writes the inclusion flag first, so that InitSemanticEffectRouter sees the
				// current IsIncluded when it decides whether to add the router.
				SetIsIncluded(visualElement, IsIncluded);

				// Ensure the Semantic Effect router is installed
				InitSemanticEffectRouter();
			}

			#endregion

			#region IDisposable Members

			private readonly Utilities.Disposer _disposer = new();

			public void Dispose()
			{
				// Cleanup runs only when _disposer.Dispose(this) returns true.
				if (!_disposer.Dispose(this))
					return;

				if (_visualElement != null)
				{
					if (_visualElement.TryGetTarget(out VisualElement visualElement))
					{
						// Clears every element value that the Update methods may have set, then
						// removes the router effect, so the element falls back to its unset
						// values.
						visualElement.ClearValue(SemanticEffect.ValueProperty);
						visualElement.ClearValue(SemanticEffect.ControlTypeProperty);

						visualElement.ClearValue(AutomationProperties.NameProperty);
						visualElement.ClearValue(AutomationProperties.HelpTextProperty);
						visualElement.ClearValue(AutomationProperties.IsInAccessibleTreeProperty);

						var semanticEffectRouter = GetSemanticEffectRouter();
						visualElement.Effects.Remove(semanticEffectRouter);
					}
					_visualElement.SetTarget(null);
					Utilities.Helpers.Release(ref _visualElement);
				}
			}

			#endregion

			#region Private Methods

			/// <summary>
			/// Adds at most one router, and only while IsIncluded is true. It is called only when
			/// inclusion changes.
			/// </summary>
			private void InitSemanticEffectRouter()
			{
				// Ensure a routing behavior is installed
				var semanticEffectRouter = GetSemanticEffectRouter();
				if (semanticEffectRouter != null)
					return;

				// No point installing an effect if we don't do anything to the element
				if (IsIncluded != true)
					return;

				// Install a Semantic Effect Router
				semanticEffectRouter = new SemanticEffectRouter();
				VisualElement.Effects.Add(semanticEffectRouter);
			}

			private SemanticEffectRouter GetSemanticEffectRouter()
			{
				var effects = VisualElement.Effects.OfType<SemanticEffectRouter>();
				if (effects is null) return null;
				return effects.FirstOrDefault();
			}

			/// <summary>
			/// Rules: an element that is already included is left alone; an excluded (false)
			/// element is re-included by any Name, Value or Hint assignment, even a blank one; an
			/// undecided (null) element is included only when the new value is not blank or
			/// whitespace.
			/// </summary>
			private void SetIsIncluded(string propertyValue)
			{
				// Automatically Set IsIncluded=true when updating the name, value, or label
				if (IsIncluded == true)
					return;

				if (IsIncluded == false || !string.IsNullOrWhiteSpace(propertyValue))
					IsIncluded = true;
			}

			#endregion
		}

		#endregion

		#region Accessibility Property Setter

		/// <summary>
		/// A fluent wrapper over Properties. It must not be used after Remove, because the weak
		/// reference is then released and Properties returns null.
		/// </summary>
		private class PropertySetter : IAccessibilityPropertySetter, IDisposable
		{
			#region Private Fields

			private WeakReference<IAccessibilityProperties> _properties;

			#endregion

			#region Private Properties

			private IAccessibilityProperties Properties
			{
				get => _properties?.TryGetTarget(out IAccessibilityProperties accessibilityProperties) ?? false ? accessibilityProperties : null;
			}

			#endregion

			#region Constructors

			public PropertySetter(IAccessibilityProperties properties)
			{
				_properties = new WeakReference<IAccessibilityProperties>(properties);
			}

			#endregion

			#region IAccessibilityPropertySetter Members

			public IAccessibilityPropertySetter ControlType(AccessibleControlTypes controlType)
			{
				var properties = Properties;
				properties.ControlType = controlType;
				return this;
			}

			public IAccessibilityPropertySetter Name(string name)
			{
				var properties = Properties;
				properties.Name = name;
				return this;
			}

			public IAccessibilityPropertySetter Value(string value)
			{
				var properties = Properties;
				properties.Value = value;
				return this;
			}

			public IAccessibilityPropertySetter Hint(string hint)
			{
				var properties = Properties;
				properties.Hint = hint;
				return this;
			}

			public IAccessibilityPropertySetter IsSelected(bool isSelected)
			{
				var properties = Properties;
				properties.IsSelected = isSelected;
				return this;
			}

			#endregion

			#region IDisposable Support

			/// <summary>
			/// Releases the weak reference so that later fluent calls no longer reach the
			/// Properties.
			/// </summary>
			public void Dispose()
			{
				// Release managed objects
				if (_properties != null)
				{
					_properties.SetTarget(null);
					_properties = null;
				}

				// Tell the garbage collector disposal is done
				GC.SuppressFinalize(this);
			}

			#endregion
		}

		#endregion
	}

	#region Accessibility Controller (Interface)

	/// <summary>
	/// Public surface returned by the Accessibility extension. Most methods return the controller
	/// so that calls can be chained.
	/// </summary>
	public interface IAccessibilityController
	{
		IAccessibilityProperties Properties { get; }

		IAccessibilityController Include();
		IAccessibilityController Exclude();

		IAccessibilityController Focus();  // Sets focus to the control

		IAccessibilityPropertySetter Set();		// Overwrite multiple properties at once

		void Remove();	// Removes the properties controllers, restoring the control back to the initial state

		IAccessibilityController Announce(string text) // Announces text via the accessibility API
		{
            // Null or empty text is skipped without calling the platform service; the controller
            // is returned either way.
            if (!string.IsNullOrEmpty(text))
            {
                var accessibilityService = DependencyService.Get<IAccessibilityServices>();
                accessibilityService.Announce(text);
            }
            return this;
		}
    }

	#endregion
}
