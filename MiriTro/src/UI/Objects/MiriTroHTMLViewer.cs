/*
 * Shows server-supplied HTML in a WebView that fills a Grid, as a view object inside a panel. The
 * constructor and ConsumeData both send their text through SetHtml, which wraps it in a fixed page
 * shell and places it on one reused HtmlWebViewSource. The viewer sends nothing back:
 * GeneratePayloadData returns null and property setters are ignored.
 */
using Newtonsoft.Json.Linq;
using MiriTro.Enumerations;
using MiriTro.Interfaces;
using MiriTro.Managers;
using MiriTro.Utilities;
using Xamarin.Forms;

namespace MiriTro.UI.Objects
{
	public class MiriTroHTMLViewer : Grid, IMiriTroViewObject, IMiriTroScrollableView
	{
		public IMiriTroForm MiriTroForm => MiriTroPanel?.MiriTroForm;

		public IMiriTroPanel MiriTroPanel => _miriTroPanel;
		public IMiriTroObject MiriTroObject => this;
		public IMiriTroObjectSaveStatus SaveStatus => null;
		public MiriTroObjectMembers MiriTroObjectMembers { get => _miriTroObjectMembers; set => Init(value); }
		bool IMiriTroObject.IsEnabled => base.IsEnabled;

		private MiriTroObjectMembers _miriTroObjectMembers;
		private readonly Disposer _disposer = new Disposer();
		private IMiriTroPanel _miriTroPanel;

		private WebView _webView;
		private HtmlWebViewSource _htmlWebViewSource;

		public MiriTroHTMLViewer(IMiriTroPanel miriTroPanel)
		{
			_miriTroPanel = miriTroPanel;

			_htmlWebViewSource = new HtmlWebViewSource();

			_webView = new WebView()
			{
				Source = _htmlWebViewSource
			};

			Children.Add(_webView);

			// Loading an empty body right away gives the view the themed background before any
			// data arrives.
			SetHtml("");
		}

		public void SetUIProperty(ObjectPropertyTypes objectPropertyType, object value)
		{
		}

		public void ConsumeData(ConsumeDataContext context, JToken payloadData)
		{
			// The payload token is read as a string, and that text is placed in the body as markup
			// without escaping.
			var payloadText = payloadData.Value<string>();

			SetHtml(payloadText);
		}

		private void SetHtml(string html)
		{
			// The theme colour is read on each call, so a theme change only shows after the next
			// SetHtml. The doubled braces escape the CSS block inside the interpolated string.
			_htmlWebViewSource.Html = $"<meta name='viewport' content='width=device-width,initial-scale=1,maximum-scale=1'/><style>html *{{font-family:Verdana;}}</style><body style=\"background-color:{ThemeManager.Current.PanelBackgroundColor.ToHTMLRgb()}\">{html}</body>";
		}

		public JObject GeneratePayloadData()
		{
			return null;
		}

		public void AddChildObject(IMiriTroObject childObject)
		{
		}

		public int? CalcDefaultHeight()
		{
			return null;
		}
		public void SetFocus()
		{
		}

		public void OnPanelCreationFinished()
		{
		}

		string IMiriTroObject.PreProcessPropertyValue(ObjectPropertyTypes objectPropertyType, string value)
		{
			return value;
		}

		void IMiriTroObject.OnPropertyChanged(ObjectPropertyTypes objectPropertyType)
		{
		}

		private void Init(MiriTroObjectMembers value)
		{
			_miriTroObjectMembers = value;
			// Assigning members through the property also makes the viewer visible.
			IsVisible = true;
		}

		public void Dispose()
		{
			// The release steps below run only when the Disposer's check returns true.
			if (!_disposer.Dispose(this))
			{
				return;
			}

			_miriTroPanel = null;

			Helpers.Release(ref _miriTroObjectMembers);
			Helpers.Release(ref _miriTroPanel);

			Helpers.Release(ref _webView);
			Helpers.Release(ref _htmlWebViewSource);
		}
	}
}
