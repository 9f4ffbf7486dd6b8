/*
 * Describes the languages the app knows, by name and code. A language received from the server
 * looks up its code from its name in the fixed Languages table when no code was set.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MiriTro.ServerModels
{
  public class LanguageInfo
  {
    public string Name { get; private set; }
    public string Code { get; private set; }

    public LanguageInfo(string name, string code)
    {
      Name = name;
      Code = code;
    }
  }

  public class Language
  {
    private string _code;

    /// <summary>
    /// Lookups match on Name without regard to case. Each entry pairs a display name with a
    /// two-letter code.
    /// </summary>
    public static readonly LanguageInfo[] Languages = new LanguageInfo[]
    {
      new LanguageInfo("English", "en"),
      new LanguageInfo("French", "fr"),
      new LanguageInfo("Spanish", "es"),
      new LanguageInfo("Swedish", "sv"),
      new LanguageInfo("Danish", "da"),
      new LanguageInfo("German", "de"),
      new LanguageInfo("Italian", "it"),
      new LanguageInfo("Portuguese", "pt"),
      new LanguageInfo("Norwegian", "nb")
    };

    public string Name { get; set; }

    [Obsolete("We should probably evaluate this in the web service instead, so that when we add new languages, we don't need to publish a new app to the stores")]
    public string Code
    {
      get
      {
        // A found code is cached in _code. When the name matches no entry the result is null, so
        // the lookup runs again on every read. For example, Name "french" yields "fr".
        if (string.IsNullOrWhiteSpace(_code))
        {
          _code = ParseCodeFromName(Name);
        }
        return _code;
      }

      set
      {
        _code = value;
      }
    }

    [Obsolete("We should probably evaluate this in the web service instead, so that when we add new languages, we don't need to publish a new app to the stores")]
    private string ParseCodeFromName(string name)
    {
      return Languages.Where(l => (name?.ToLower() ?? "") == l.Name.ToLower()).Select(l => l.Code)?.FirstOrDefault();
    }

    public Dictionary<string, string> Strings { get; set; }
  }
}
