/*
 * Holds OAuth settings from the server. IsValid requires Authority, ClientID, RedirectURI and
 * ResourceURI to be non-blank, while LogLevel is optional and unchecked.
 */
namespace MiriTro.ServerModels
{
  public class OAuthInfo
  {
    public string Authority { get; set; }
    public string ClientID { get; set; }
    public string RedirectURI { get; set; }
    public string ResourceURI { get; set; }
    public int? LogLevel { get; set; }

    public bool IsValid()
    {
      return
        !string.IsNullOrWhiteSpace(Authority) &&
        !string.IsNullOrWhiteSpace(ClientID) &&
        !string.IsNullOrWhiteSpace(RedirectURI) &&
        !string.IsNullOrWhiteSpace(ResourceURI);
    }
  }
}
