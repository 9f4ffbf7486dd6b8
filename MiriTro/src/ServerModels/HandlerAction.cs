/*
 * Data types for actions and for the responses to them. Each HandlerAction subclass gets its type
 * tag from the base constructor, which stores the runtime class name. Each HandlerActionResponse
 * subclass instead overrides a read-only property with a fixed string. Both families carry a Key
 * string, and HandlerActionCollection nests further actions, so one action object can carry many.
 */
using System.Collections.Generic;

namespace MiriTro.ServerModels
{
	public class HandlerAction
	{
		public string Key { get; set; }
		public string HandlerActionType { get; set; }

		public HandlerAction()
		{
			// GetType runs on the object being built, so a HandlerActionSave instance stores
			// "HandlerActionSave", not "HandlerAction"; renaming a subclass changes its tag.
			HandlerActionType = this.GetType().Name;
		}
	}

	public class HandlerActionCollection : HandlerAction
	{
		/// <summary>
		/// May hold any subclass, including further collections, so a whole tree of actions fits in
		/// one object.
		/// </summary>
		public HandlerAction[] Actions { get; set; }
	}

	public class HandlerActionError : HandlerAction
	{
		public string Title { get; set; }
		public string Message { get; set; }
	}

	public class HandlerActionInputBoxNumeric : HandlerAction
	{
		public string Caption { get; set; }
		public decimal Value { get; set; }
		/// <summary>
		/// Number of decimal places that goes with Value; no rounding or range check is applied
		/// here.
		/// </summary>
		public int DecimalPlaces { get; set; }
	}

	public class HandlerActionInputBoxText : HandlerAction
	{
		public string Caption { get; set; }
		public string Value { get; set; }
	}

	public class HandlerActionMessageBox : HandlerAction
	{
		public MessageBoxButtons Buttons { get; set; }
		public string Caption { get; set; }
		public MessageBoxIcon Icons { get; set; }
		public string Text { get; set; }
	}

	public class HandlerActionOpenItemDetailsForm : HandlerAction
	{
		public string FormName { get; set; }
		public Dictionary<string, string> InitVariables { get; set; }
		public string ItemID { get; set; }
	}

	public class HandlerActionPlaySound : HandlerAction
	{
		public string Sound { get; set; }
	}

	public class HandlerActionRaiseHandler : HandlerAction
	{
		public string Handler { get; set; }
		public string[] Parameters { get; set; }
	}

	public class HandlerActionRefreshAllPanels : HandlerAction { }

	public class HandlerActionReportProgress : HandlerAction
	{
		public int Value { get; set; }
	}

	public class HandlerActionResponse
	{
		public string Key { get; set; }
		/// <summary>
		/// Each subclass overrides this with its own class name written out; a new subclass that
		/// does not override it reports the base string "HandlerActionResponse".
		/// </summary>
		public virtual string HandlerActionResponseType { get { return "HandlerActionResponse"; } }
	}

	public class HandlerActionResponseInputBoxNumeric : HandlerActionResponse
	{
		/// <summary>
		/// The input box responses carry a plain bool here, while the message box response uses a
		/// DialogResult value.
		/// </summary>
		public bool DialogResult { get; set; }
		public decimal Value { get; set; }

		public override string HandlerActionResponseType { get { return "HandlerActionResponseInputBoxNumeric"; } }
	}

	public class HandlerActionResponseInputBoxText : HandlerActionResponse
	{
		public bool DialogResult { get; set; }
		public string Value { get; set; }

		public override string HandlerActionResponseType { get { return "HandlerActionResponseInputBoxText"; } }
	}


	public class HandlerActionResponseMessageBox : HandlerActionResponse
	{
		public DialogResult DialogResult { get; set; }

		public override string HandlerActionResponseType { get { return "HandlerActionResponseMessageBox"; } }
	}

	public class HandlerActionResponseOpenForm : HandlerActionResponse
	{
		public string ResultObject { get; set; }

		public override string HandlerActionResponseType { get { return "HandlerActionResponseOpenForm"; } }
	}

	public class HandlerActionResponseRaiseHandler : HandlerActionResponse
	{
		public string ResultObject { get; set; }

		public override string HandlerActionResponseType { get { return "HandlerActionResponseRaiseHandler"; } }
	}

	public class HandlerActionSave : HandlerAction { }

	public class HandlerActionSetComboBoxSelectedValue : HandlerAction
	{
		public string ObjectName { get; set; }
		/// <summary>
		/// Id and Text both describe the value to select; nothing here ties one to the other.
		/// </summary>
		public int Id { get; set; }
		public string Text { get; set; }
	}

	public class HandlerActionSetMobileObjectProperty : HandlerAction
	{
		public string ObjectName { get; set; }
		public string Property { get; set; }
		public string Value { get; set; }
	}

	public class HandlerActionSuccess : HandlerAction
	{
		public string ResultObject { get; set; }
		public string ResultType { get; set; }
	}

	public class HandlerActionToastNotification : HandlerAction
	{
		public string Text { get; set; }
		public int Timeout { get; set; }
	}

	/// <summary>
	/// Each button has its own Show flag and caption text, and the two are independent; nothing
	/// here checks that a shown button has text.
	/// </summary>
	public class HandlerActionLanveRixDialog : HandlerAction
	{
		public string AbortButtonText { get; set; }
		public string CancelButtonText { get; set; }
		public string Caption { get; set; }
		public MessageBoxIcon Icons { get; set; }
		public string NoButtonText { get; set; }
		public string OKButtonText { get; set; }
		public string RetryButtonText { get; set; }
		public bool ShowAbortButton { get; set; }
		public bool ShowCancelButton { get; set; }
		public bool ShowNoButton { get; set; }
		public bool ShowOKButton { get; set; }
		public bool ShowRetryButton { get; set; }
		public bool ShowYesButton { get; set; }
		public string Text { get; set; }
		public string YesButtonText { get; set; }
	}
}
