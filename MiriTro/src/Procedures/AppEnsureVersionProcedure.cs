/*
 * Checks the running app version and the session's web service version against required versions
 * given as parameters. It can show one alert that lists each mismatch, and it stores the combined
 * outcome as the event result. The app version comes from the platform's version service and the
 * web service version from the current login session, so a login session must exist before this
 * runs. The procedure itself always reports success, and callers read the result to learn whether
 * the versions passed.
 */
using MiriTro.Attributes;
using MiriTro.Interfaces;
using MiriTro.Managers;
using MiriTro.ServerModels;
using MiriTro.Utilities;
using Xamarin.Forms;
using System.Threading;
using System.Threading.Tasks;

namespace MiriTro.Procedures
{
  [Procedure("AppEnsureVersion")]
  public class AppEnsureVersionProcedure : AsyncProcedure
  {
    public async override ValueTask<bool> ExecuteAsync(
      Interfaces.IMiriTroEntity sender,
      EventContext context,
      Object_Event_Procedures objectProcedure,
      ProcedureParameters parameters,
      CancellationToken cancellationToken = default)
    {
      // Get the parameters
      string requiredAppVersion = parameters.GetParamWithDefault<string>(0, null, true);
      string requiredWebServiceVersion = parameters.GetParamWithDefault<string>(1, null, true);
      // Alerting defaults to on, and both required versions default to null.
      bool showAlert = parameters.GetParamWithDefault<bool>(2, true, true);

      var vi = DependencyService.Get<IVersionInfoService>();
      string appVersion = vi.Version;
      string webServiceVersion = SessionManager.Instance.LoginSession.Version;

      // Flags
      bool validAppVersion = true;
      bool validWebServiceVersion = true;

      // Check Version
      if (!VersionManager.IsEmptyVersion(appVersion))
      {
        // An empty current version skips the check and leaves its flag valid. Otherwise a positive
        // comparison result marks that version invalid.
        if (VersionManager.CompareVersion(appVersion, requiredAppVersion) > 0)
          validAppVersion = false;
      }

      if (!VersionManager.IsEmptyVersion(webServiceVersion))
      {
        if (VersionManager.CompareVersion(webServiceVersion, requiredWebServiceVersion) > 0)
          validWebServiceVersion = false;
      }

      // Show Alert
      if (showAlert)
      {
        if (!validAppVersion || !validWebServiceVersion)
        {
          string message = "";
          if (!validAppVersion)
            message = string.Format("Invalid App Version\r\n  Required:{0}\r\n  Current: {1}", requiredAppVersion, appVersion);

          if (!validWebServiceVersion)
          {
            // The two messages are separated by a blank line only when the app message was already
            // written.
            if (message.Length > 0)
              message += "\r\n\r\n";
            message += string.Format("Invalid Web Service Version\r\n  Required:{0}\r\n  Current: {1}", requiredWebServiceVersion, webServiceVersion);
          }

          // Display alert
          await AlertManager.DisplayAlert(
              title: LocalizationManager.t("Invalid Versions"),
              message: message,
              cancel: LocalizationManager.t("OK"));
        }
      }

      // Return Result
      context.Result.Set($"{validAppVersion && validWebServiceVersion}");

      // Return
      return true;
    }
  }
}
