/*
 * Response returning a Token string, which is not marked required.
 */
namespace ValvaRo.ElectronSearch.Core.Models
{
  class TokenResponse : Response
  {
    public string Token { get; set; }

    public TokenResponse(string token) : base(1, "TokenResponse")
    {
      Token = token;
    }
  }
}
