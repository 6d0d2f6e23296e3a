/// <summary>
/// Holds login type, two credential strings and user ID, stored as JSON by UserManager.
/// LoginTypeStr maps Facebook to "fb", Guest to "guest", and NotLoggedIn or any other value to
/// "undefined".
/// </summary>
public class Credentials
{
  #region Properties 

  public SPConstants.LoginType LoginType { get; set;}
  public string Credential1 { get; set;}
  public string Credential2 { get; set;}
  public string UserId {get;set;}

  public string LoginTypeStr
  {
    get
    {
      switch (LoginType)
      {
        case SPConstants.LoginType.NotLoggedIn:
          return "undefined";

        case SPConstants.LoginType.Facebook:
          return "fb";

        case SPConstants.LoginType.Guest:
          return "guest";

        default:
          return "undefined";
      }
    }
  }
  #endregion
}
