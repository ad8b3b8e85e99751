/*
 * Configures the Graph-based credential base for the Teams protocol with fixed scopes and title.
 * It takes its client id from UserSettings, or uses a built-in id when that setting is blank or
 * whitespace.
 */
using Common.Registry;

namespace ValvaRo.Authentication.Credential
{
	public class TeamsCredentialManager : GraphCredentialManagerBase
	{
		private static readonly string protocol = "Teams";

		public TeamsCredentialManager() : base(protocol)
		{
			var remoteClientId = UserSettings.TeamsCredentialManagerClientId;
			if (string.IsNullOrWhiteSpace(remoteClientId))
			{
				remoteClientId = "YOUR_TEAMS_CLIENT_ID";
			}
			clientId = remoteClientId;
			scopes = new string[] { "User.Read.All", "Group.Read.All", "Files.ReadWrite.All" };
			title = "Teams Authentication";
		}
	}
}
