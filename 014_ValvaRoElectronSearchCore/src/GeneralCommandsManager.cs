/*
 * Serves general commands that do not depend on any result set, exchanged as JSON strings. Results
 * reports each command with its enabled flag, and Execute runs one command. Both build their flags
 * from the same GetCommandsState table, so a command listed there must have a state entry and a
 * case in the Execute switch. Help takes a topic name and opens the matching web feature or help
 * link.
 */
using System;
using System.Collections.Generic;
using ValvaRo.ElectronSearch.Core.Models;
using Newtonsoft.Json;
using Common.Menu;

namespace ValvaRo.ElectronSearch.Core
{
    /// <summary>
    /// Class that handles General Commands (commands not specific to any particular results e.g., help)
    /// </summary>
    internal class GeneralCommandsManager
    {
        public string Results(string requestString)
        {
            GeneralCommandsResultsRequest request = JsonConvert.DeserializeObject<GeneralCommandsResultsRequest>(requestString);

            var commands = GetGeneralCommands();
            return JsonConvert.SerializeObject(new GeneralCommandsResultsResponse(commands));
        }

        public string Execute(string requestString)
        {
            GeneralCommandsExecuteRequest request = JsonConvert.DeserializeObject<GeneralCommandsExecuteRequest>(requestString);
            Execute(request);
            return JsonConvert.SerializeObject(new GeneralCommandsExecuteResponse());
        }

        private List<GeneralCommandsQueryResponseCommand> GetGeneralCommands()
        {
            // Indexing the state table throws KeyNotFoundException for a code without an entry, so
            // each command added to this list needs one in GetCommandsState.
            var states = GetCommandsState();

            return new List<GeneralCommandsQueryResponseCommand>()
                       {
                           new GeneralCommandsQueryResponseCommand(GeneralCommandCode.Help, states[GeneralCommandCode.Help])
                       };
        }

        private Dictionary<GeneralCommandCode, bool> GetCommandsState()
        {
            return new Dictionary<GeneralCommandCode, bool>()
                       {
                           { GeneralCommandCode.Help, true }
                       };
        }

        private void Execute(GeneralCommandsExecuteRequest request)
        {
            var commandCode = request.Command.Code;
            var parameter = request.Command.Parameter;

            var states = GetCommandsState();
            // Only Help has an entry, so any other code throws KeyNotFoundException on this lookup
            // before the switch default is reached.
            if (!states[commandCode])
            {
                throw new InvalidOperationException("CanExecute is false.");
            }

            switch (commandCode)
            {
                case GeneralCommandCode.Help:
                    GeneralCommand_Help_Execute(parameter);
                    break;

                default:
                    throw new NotImplementedException();
            }
        }

        private void GeneralCommand_Help_Execute(string parameter)
        {
            // Convert to HelpTopic if valid and handle each case
            // NOTE: Do not break out of switch-case as this breaks out of the method
            object helpTopic = Enum.Parse(typeof(HelpTopic), parameter, true);
            // Enum.Parse ignores case, so "quickguide" selects QuickGuide. It throws for a name
            // that matches no HelpTopic, so only parsed values reach this check. A numeric string
            // such as "42" also parses, even if no member has that value.
            if (helpTopic is HelpTopic)
            {
                switch ((HelpTopic)helpTopic)
                {
                    case HelpTopic.QuickGuide:
                        Invoke.WebFeature("getting-started");
                        return;

                    case HelpTopic.OnlineTutorials:
                        Invoke.WebFeature("tutorials");
                        return;

                    case HelpTopic.Documentation:
                        Invoke.OpenHelpRootLink();
                        return;

                    case HelpTopic.SearchDocumentation:
                        Invoke.OpenHelpTopicLink("The New Search");
                        return;

                    case HelpTopic.HomePage:
                        Invoke.WebFeature("home");
                        return;

                    case HelpTopic.Contact:
                        Invoke.WebFeature("support");
                        return;

                    case HelpTopic.AdvancedSearching:
                        // Opens the same help topic as SearchDocumentation, with a fragment added
                        // to jump to the Advanced_Search anchor.
                        Invoke.OpenHelpTopicLink("The New Search.htm#Advanced_Search");
                        return;
                }
            }

            // Reached when the parsed value matches no case, for example a numeric string that
            // Enum.Parse accepted but that no case lists.
            throw new NotImplementedException();
        }
    }
}
