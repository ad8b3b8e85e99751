// 4Projects session operations: the profile of the user the token belongs to.
using FourProjectsAPI.DocumentService;

namespace FourProjectsAPI
{
    public static class SdkAuthentication
    {
        public static UserItem RetrieveLoggedInProfileInformation(string token)
        {
            return ServiceClient.Call<UserItem>("STS/Profile", new { }, token);
        }
    }
}
