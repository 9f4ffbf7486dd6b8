/*
 * Holds the server's description of the current login, including the Version that AppEnsureVersion
 * checks, and answers whether the server lists a named feature.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MiriTro.ServerModels
{
  public class LoginSession
  {
    public double DBVersion { get; set; }
    public int EmployeeID { get; set; }
    public int LanguageID { get; set; }
    public string LanguageName { get; set; }
    public int LogLevel { get; set; }
    public string LoginUserName { get; set; }
    public int RentalServiceCenterID { get; set; }
    public string SUSER_SNAME { get; set; }
    public int SchedulingServiceCenterID { get; set; }
    public string ServerID { get; set; }
    public TimeSpan ServerTimeOffset { get; set; }
    public int ServiceShopID { get; set; }
    public string SessionID { get; set; }
    public string[] SupportedFeatures { get; set; }
    public int UserSessionID { get; set; }
    public string Version { get; set; }
    public bool ClearCache { get; set; }
    public int TimezoneID { get; set; }
    public string ServerDescription { get; set; }
    public string DatabaseName { get; set; }
    public int? UserID { get; set; }

    private bool _initSupportedFeatures = false;
    private HashSet<string> _supportedFeatures;

    /// <summary>
    /// The first call copies SupportedFeatures into a case-sensitive hash set while holding a lock
    /// on this instance. Later calls reuse that set, so changes to SupportedFeatures after the
    /// first call are not seen. A null list makes every query return false.
    /// </summary>
    public bool DoesServerSupportFeature(string featureName)
    {
      lock (this)
      {
        if (!_initSupportedFeatures)
        {
          _initSupportedFeatures = true;
          _supportedFeatures = SupportedFeatures != null ? new HashSet<string>(SupportedFeatures) : null;
        }

        return _supportedFeatures?.Contains(featureName) ?? false;
      }
    }
  }
}
