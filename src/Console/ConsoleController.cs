/*
 * Runs a text command console: typed lines are echoed into a bounded scrollback, split into a
 * lowercase command name plus arguments, and dispatched through a name-to-handler table filled by
 * the constructor and, when dev tools are on, by RegisterCheats. Every appended line rebuilds the
 * log snapshot and raises logChanged so a view can redraw. runCommandString ignores input unless
 * amVisible is true, and records each handled line in commandHistory, which repeatCommand replays.
 * Most cheat handlers first check the SupervisorService game mode or validate a faction id before
 * changing match state, and report failures as colored console lines instead of throwing.
 */
using JALNERO.Core;
using JALNERO.Core.Common;
using JALNERO.Core.Data;
using JALNERO.Core.Supervisor;
using JALNERO.Core.Tactical;
using JALNERO.Core.Tactical.Ship;
using JALNERO.Sys;
using System;
using System.Collections.Generic;// Queue
using System.Linq;               // ToArray
using System.Text;
using UnityEngine;

namespace JALNERO.Console
{
	/// <summary>
	/// A single console instance obtained through the Service base; handlers are private methods
	/// that take the already-split argument array.
	/// </summary>
	public class ConsoleController : Service<ConsoleController>
	{
		public delegate void VisibilityChangedHandler(bool visible);
		public delegate void LogChangedHandler(string[] log);
		
        /// <summary>
        /// Subscribers get the whole scrollback snapshot each time, not just the new line.
        /// </summary>
        public event LogChangedHandler logChanged;
		public event VisibilityChangedHandler visibilityChanged;
		
		/// <summary>
		/// Besides being reported to listeners, this flag gates input: runCommandString drops every
		/// command while it is false.
		/// </summary>
		public bool amVisible = false;
        /// <summary>
        /// Snapshot array of the scrollback, rebuilt by appendLogLine on every line so readers
        /// never see the queue itself.
        /// </summary>
        public string[] log { get; private set; }

        /// <summary>
        /// Cap on scrollback lines; once reached, each new line pushes out the oldest one.
        /// </summary>
        const int scrollbackSize = 2000;
        // A basic buffer of console lines.
        Queue<string> scrollback = new Queue<string>(scrollbackSize); // modify via appendLogLine
        /// <summary>
        /// Raw command lines in entry order, including unknown commands and ones whose handler
        /// threw; repeatCommand searches it from the end.
        /// </summary>
        List<string> commandHistory = new List<string>();

        // A index of commands that can be executed.
        Dictionary<string, CommandRegistration> commands = new Dictionary<string, CommandRegistration>();
        /// <summary>
        /// repeatCommand compares the command name of history entries against this string so that it never
        /// re-runs itself.
        /// </summary>
        const string repeatCmdName = "!!";

        /// <summary>
        /// Registers the always-available commands; names must be lowercase because
        /// runCommandString lowercases the typed name before lookup.
        /// </summary>
        public ConsoleController()
        {
            registerCommand("help", help, "Print this help.");
            registerCommand("hide", hide, "Hide the console.");
            registerCommand(repeatCmdName, repeatCommand, "Repeat last command.");
            registerCommand("spaceload", spaceload, "Loads a space environment.");
            registerCommand("spacelist", spacelist, "Lists all available space environment names.");
            registerCommand("spacelights", spacelights, "Display light data for current space environment.");

            // The trailing true marks these as hidden, so help does not list them though they
            // still run when typed.
            registerCommand("devtools", devTools, "Enable dev tools.",true);
            registerCommand("ailog", aiLog, "Enable starmap AI log.",true);

            // Cheats are registered up front only when dev tools are already enabled and the game
            // is not running as a demo; otherwise the devtools command can add them later.
            if (DevTools.cheatsEnable && !Service<SystemService>.GetInstance().runAsDemo())
            {
                RegisterCheats();
            }
        }

        /// <summary>
        /// Uses Dictionary.Add through registerCommand, which throws on a name already present, so
        /// this must run at most once per instance; devTools relies on the cheatsEnable flag for
        /// that.
        /// </summary>
        public void RegisterCheats()
        {
            registerCommand("win", win, "Instantly win the current battle.");
            registerCommand("lose", lose, "Instantly lose the current battle.");
            registerCommand("unlockall", unlockall, "Unlock all tech." );
            registerCommand("sethull", sethull, "Set the hull percentage of selected ships.");
            registerCommand("klf", killLeadFighter, "Kill lead fighter in the selected squadrons.");
            registerCommand("revealmap", revealmap, "Specify 'on' or 'off' to uncover the whole starmap.");
            registerCommand("setfaction", setfaction, "Set the selected ships' faction to the specified faction id (player id is 0).");
            registerCommand("capture", capture, "Capture the selected ships' to the specified faction id (player id is 0).");
            registerCommand("setfunds", setfunds, "Set the funds of the specified faction id (player id is 0).");
            registerCommand("setprotomatter", setprotomatter, "Set the protomatter amount of the specified faction id (player id is 0).");
            registerCommand("setresearch", setresearch, "Set the research amount of the specified faction id (player id is 0).");
            registerCommand("cheat", cheat, "Unlocks all tech and gives the player 500000 resources, research and protomatter.");
        }

		/// <summary>
		/// Flips visibility and notifies listeners; hide and setVisible are the other ways the flag
		/// changes.
		/// </summary>
		public void toggleVisibility()
		{
			amVisible = !amVisible;
			visibilityChanged(amVisible);
		}
		public void setVisible(bool vis)
		{
			amVisible = vis;
			visibilityChanged(amVisible);
		}

        /// <summary>
        /// Stores the registration under its exact name; a duplicate name throws ArgumentException
        /// from Dictionary.Add.
        /// </summary>
        void registerCommand(string command, CommandHandler handler, String help, bool hide = false)
		{
            commands.Add(command, new CommandRegistration(command, handler, help, hide));
        }

        /// <summary>
        /// Only the short message goes to the console buffer, with Unity echo turned off, while the
        /// full exception is sent to the Unity log separately.
        /// </summary>
        public void logException(string message, Exception e)
		{
			appendLogLine("<color=red>Exception:</color> " + message, false);
			Debug.LogException(e);
        }
		public void logError(string message)
		{
			appendLogLine("<color=yellow>ERROR: " + message + "</color>");
        }
		public void logWarning(string message)
		{
			appendLogLine("<color=yellow>WARNING: " + message + "</color>");
        }

        // Write a line to the console buffer.
        public void appendLogLine(string line, bool echoToLog=true)
        {
            // Mirrors the line into the Unity log unless the caller opts out, as logException does
            // to avoid logging twice.
            if (echoToLog)
                Debug.Log(line);
            // Keeps the queue at scrollbackSize lines: with 2000 lines stored, the 2001st line
            // first removes the oldest.
            if (scrollback.Count >= scrollbackSize)
            {
                scrollback.Dequeue();
            }
            scrollback.Enqueue(line);
            // A fresh array is built on every append so the array handed to listeners is a stable
            // copy of the queue at that moment.
            log = scrollback.ToArray();
            if (logChanged != null) {
                logChanged(log);
            }
        }

        // Run a raw string like "dosomething foo 1 2 3".
        public void runCommandString(string commandString)
        {
            // Blank input and input arriving while the console is hidden are dropped without being
            // echoed or recorded in history.
            if (commandString.Trim() == "" || !amVisible)
                return;
			appendLogLine("<color=#666666ff>></color> <color=yellow>" + commandString + "</color>");
            // Example: `spaceload "Deep Nebula"` yields ["spaceload", "Deep Nebula"], so the name
            // is parts[0] and the rest become the handler arguments.
            var parts = parseArguments(commandString);
            string[] @params = { };

            // Only reachable when the line has non-blank text yet parses to nothing, such as a
            // line made only of quote characters.
            if (parts.Length < 1)
            {
				appendLogLine(String.Format("Unable to process command '{0}'", commandString));
				return;
            }

            if (parts.Length >= 2)
            {
                int paramCount = parts.Length - 1;
                @params = new string[paramCount];
                Array.Copy(parts, 1, @params, 0, paramCount);
            }

			// Handler exceptions are caught here and written to the console, so a failing command
			// still reaches the history line below.
			try
			{
				runCommand(parts[0].ToLower(), @params);
			}
			catch (Exception e)
			{
				appendLogLine("<color=red>Exception: " + e + "</color>");
			}

            commandHistory.Add(commandString);
        }

        // Run a specific command.
        public void runCommand(string command, string[] args)
        {
            // Lookup is case-sensitive; callers other than runCommandString must pass the
            // lowercase name themselves.
            CommandRegistration reg = null;

            if (!commands.TryGetValue(command, out reg))
			{
				appendLogLine(String.Format("Unknown command '{0}', type 'help' for list.", command));
				return;
			}

            if (reg.handler == null)
            {
				appendLogLine(String.Format("Unable to process command '{0}', handler was null.", command));
				return;
            }

			reg.handler(args);
        }

        // Turns `"this" is "a" test` into:
        //     ["this", "is", "a", "test"]
        static string[] parseArguments(string commandString)
        {
            // A linked list allows quote characters to be removed in place while walking the
            // characters.
            LinkedList<char> parmChars = new LinkedList<char>(commandString.ToCharArray());
            bool inQuote = false;

			// Spaces outside quotes become newline separators and quotes are dropped; spaces
			// inside quotes stay, so `say "a b" c` becomes "say\na b\nc" and splits into ["say",
			// "a b", "c"].
			for (var node=parmChars.First; node != null; ) {
				// The next node is taken before any removal, so the walk continues after the
				// current node is unlinked.
				var next = node.Next;
				if (node.Value == '"') {
                	inQuote = !inQuote;
	                parmChars.Remove(node);
    	        }
				// A removed node still holds the quote character, so this test never matches it.
				if (!inQuote && node.Value == ' ') {
	               	node.Value = '\n';
    	        }
				node = next;
            }

            char[] parmCharsArr = new char[parmChars.Count];
            parmChars.CopyTo(parmCharsArr, 0);
            // RemoveEmptyEntries collapses repeated spaces, so "a   b" gives two arguments rather
            // than empty ones between them.
            return (new string(parmCharsArr)).Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
		}

		/// <summary>
		/// Registers the cheat commands once and sets the global flag, which also prevents a second
		/// registration from throwing on duplicate names.
		/// </summary>
		public void devTools(string[] args)
        {
            if (!DevTools.cheatsEnable)
            {
                RegisterCheats();

                DevTools.cheatsEnable = true;

                appendLogLine("Dev tools enabled. Type 'help' to see the command list.");
            }
            else
            {
                appendLogLine("Dev tools already enabled. Type 'help' to see the command list.");
            }
        }

        /// <summary>
        /// Toggles the global starmap AI log flag with an on or off argument and reports when it
        /// was already in that state.
        /// </summary>
        public void aiLog(string[] args)
        {
            // When there is no argument at all, the early return below is what keeps args[0] from
            // being read.
            if (args.Length != 1 || (args[0].ToLower() != "on" && args[0].ToLower() != "off"))
            {
                appendLogLine("<color=red>FAIL: Expected one argument: on|off.</color>");
                if (args.Length == 0)
                    return;
            }

            if (args[0].ToLower() == "on")
            {
                if (!DevTools.aiLog)
                {
                    DevTools.aiLog = true;

                    appendLogLine("Starmap AI log enabled.");
                }
                else
                {
                    appendLogLine("Starmap AI log already enabled.");
                }
            }
            else if (args[0].ToLower() == "off")
            {
                if (DevTools.aiLog)
                {
                    DevTools.aiLog = false;

                    appendLogLine("Starmap AI log disabled.");
                }
                else
                {
                    appendLogLine("Starmap AI log already disabled.");
                }
            }
        }

        void babble(string[] args)
        {
            if (args.Length < 2)
            {
				appendLogLine("Expected 2 arguments.");
                return;
            }
            var phrase = args[0];
            if (string.IsNullOrEmpty(phrase))
            {
				appendLogLine("Expected arg1 to be text.");
                return;
            }
            var repeat = 0;
            if (!int.TryParse(args[1], out repeat))
            {
				appendLogLine("Expected an integer for arg2.");
                return;
            }
            for (var i = 0; i < repeat; i++)
                appendLogLine(String.Format("{0} {1}", phrase, i));
        }

        void echo(string[] args)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var arg in args)
            {
                sb.AppendFormat("{0},", arg);
            }
            if (sb.Length > 0)
                sb.Remove(sb.Length - 1, 1);
			appendLogLine(sb.ToString());            
        }

        /// <summary>
        /// Lists every registered command not flagged hidden, in the dictionary's enumeration
        /// order.
        /// </summary>
        void help(string[] args)
        {
            foreach (var reg in commands.Values)
            {
                if(!reg.hide)
                    appendLogLine(String.Format("{0}: <color=#999999ff>{1}</color>", reg.command, reg.help));
            }
        }

		/// <summary>
		/// Unlike toggleVisibility and setVisible, checks for subscribers before raising the event.
		/// </summary>
		void hide(string[] args)
        {
            amVisible = false;
            if (visibilityChanged != null)
                visibilityChanged(false);
        }

        /// <summary>
        /// Re-runs the most recent history entry whose command name is not "!!", so typing "!!"
        /// twice in a row repeats the same real command.
        /// </summary>
        void repeatCommand(string[] args)
        {
            // Start at the end and walk backwards to find the previous non-"!!" command.
            for(var i = commandHistory.Count - 1; i >= 0; i--)
            {
                var command = commandHistory[i];
                // The entry is re-parsed because history stores raw lines, not command names.
                var parts = parseArguments(command);
                if(parts.Length < 1 || !String.Equals(repeatCmdName, parts[0].ToLower()))
                {
                    // Running through runCommandString appends the repeated line to history again,
                    // and the "!!" line itself is added once this handler returns.
                    runCommandString(command);
                    return;
                }
            }            
        }

        /// <summary>
        /// Only works in tactical mode, where it marks the playable mission as complete.
        /// </summary>
        void win(string[] args)
        {
            if (Service<SupervisorService>.GetInstance().getGameMode() == SupervisorService.GameMode.Tactical)
            {
                Service<SupervisorService>.GetInstance().match.state.getTacticalSystem().GetPlayableMission().setMissionState(JALNERO.Core.DFScript.ConditionCompletionState.Complete);
                return;
            }
			appendLogLine("<color=red>FAIL: This command can only be used during a battle.</color>");
        }

        /// <summary>
        /// Same as win but sets the mission state to Failed.
        /// </summary>
        void lose(string[] args)
        {
            if (Service<SupervisorService>.GetInstance().getGameMode() == SupervisorService.GameMode.Tactical)
            {
                Service<SupervisorService>.GetInstance().match.state.getTacticalSystem().GetPlayableMission().setMissionState(JALNERO.Core.DFScript.ConditionCompletionState.Failed);

                return;
            }
			appendLogLine("<color=red>FAIL: This command can only be used during a battle.</color>");
        }

        /// <summary>
        /// Reuses the individual handlers with faction id 0 and 500000 for each resource, so each
        /// one validates its input and prints its own result line.
        /// </summary>
        void cheat(string[] args)
        {
            unlockall(new string[0]);
            setfunds(new string[] { "0",  "500000" });
            setresearch(new string[] { "0", "500000" });
            setprotomatter(new string[] { "0", "500000" });
        }

        /// <summary>
        /// No game-mode check; it reads the tech state of the current match directly.
        /// </summary>
        void unlockall(string[] args)
        {
            Service<SupervisorService>.GetInstance().match.state.tech.unlockall();
            appendLogLine("All technology unlocked");                
        }

        /// <summary>
        /// Requires tactical mode and one integer argument, which is passed on to
        /// ShipSelection.setHull for the selected ships.
        /// </summary>
        void sethull(string[] args)
        {
            if (Service<SupervisorService>.GetInstance().getGameMode() == SupervisorService.GameMode.Tactical)
            {
                int hullPercent = 0;

                // The failure message appears when the argument is missing or not an integer.
                if (args.Length != 0 && int.TryParse(args[0], out hullPercent))
                {
                    ShipSelection.setHull(hullPercent, true);
                    appendLogLine("Setting selected ships hulls to " + hullPercent.ToString() + "%");
                }
                else
                {
					appendLogLine("<color=red>FAIL: Please use a value in the range 0-100</color>");
				}

                return;
            }
			appendLogLine("<color=red>FAIL: This command can only be used during a battle.</color>");
        }

        /// <summary>
        /// No game-mode check; it works on whatever ship operations are currently selected.
        /// </summary>
        void killLeadFighter(string[] args)
        {
            // Keeps only selected ships that lead a squadron with more than one member, so a lone
            // fighter is not affected; each match then has its hull set to 0.
            List<OperationsControl> shipOps = ShipSelection.selectedShipOps.Where(x => x.databaseShip.shipStock.squadron != null && x.databaseShip.shipStock.squadron.leader == x.databaseShip.shipStock && x.databaseShip.shipStock.squadron.members.Count > 1).ToList();

            for (int i = 0; i < shipOps.Count; i++)
            {
                shipOps[i].databaseShip.shipStock.setHull(0);
            }
        }

        /// <summary>
        /// Requires tactical mode and an existing faction id, then reassigns the selected ships
        /// with setFaction's second argument false.
        /// </summary>
        void setfaction(string[] args)
        {
            if (Service<SupervisorService>.GetInstance().getGameMode() == SupervisorService.GameMode.Tactical)
            {
                int factionId = 0;

                if (args.Length != 0 && int.TryParse(args[0], out factionId))
                {
                    if (Service<SupervisorService>.GetInstance().match.state.factionStates.factionDataCollection.getById(factionId) == null)
                    {
                        appendLogLine("<color=red>FAIL: Not a valid faction id</color>");
                        return;
                    }
                    // The only difference from capture is this false second argument.
                    ShipSelection.setFaction(factionId, false);
                    appendLogLine("Setting selected ships factions to " + factionId.ToString());
                }
                else
                {
                    appendLogLine("<color=red>FAIL: Invalid syntax. Use '</color>setfaction [factionId]<color=red>'</color>");
                }

                return;
            }
            appendLogLine("<color=red>FAIL: This command can only be used during a battle.</color>");
        }

        /// <summary>
        /// Same checks as setfaction, but calls setFaction with true for the selected ships.
        /// </summary>
        void capture(string[] args)
        {
            if (Service<SupervisorService>.GetInstance().getGameMode() == SupervisorService.GameMode.Tactical)
            {
                int factionId = 0;

                if (args.Length != 0 && int.TryParse(args[0], out factionId))
                {
                    if (Service<SupervisorService>.GetInstance().match.state.factionStates.factionDataCollection.getById(factionId) == null)
                    {
                        appendLogLine("<color=red>FAIL: Not a valid faction id</color>");
                        return;
                    }
                    ShipSelection.setFaction(factionId, true);
                    appendLogLine("Capturing selected ships to " + factionId.ToString());
                }
                else
                {
                    appendLogLine("<color=red>FAIL: Invalid syntax. Use '</color>capture [factionId]<color=red>'</color>");
                }

                return;
            }
            appendLogLine("<color=red>FAIL: This command can only be used during a battle.</color>");
        }

        /// <summary>
        /// Expects exactly two integers, faction id then amount, e.g. "setfunds 0 1000"; a negative
        /// amount or an unknown faction id is refused before anything changes.
        /// </summary>
        void setfunds(string[] args)
        {
            int factionId = 0, amount = 0;


            // Short-circuit order matters: the count check runs first, so args[0] and args[1] are
            // only read when both exist.
            if (args.Length == 2 && int.TryParse(args[0], out factionId) && int.TryParse(args[1], out amount))
            {
                if(amount < 0)
                {
                    appendLogLine("<color=red>FAIL: Amount must be 0 or greater</color>");
                    return;
                }

                // The faction is looked up again below for its display name, which is only safe
                // because this check has already passed.
                if (Service<SupervisorService>.GetInstance().match.state.factionStates.factionDataCollection.getById(factionId) == null)
                {
                    appendLogLine("<color=red>FAIL: Not a valid faction id</color>");
                    return;
                }
                Service<SupervisorService>.GetInstance().match.state.factionStates.setFunds(factionId, amount, false);
                appendLogLine("Setting " + Service<SupervisorService>.GetInstance().match.state.factionStates.factionDataCollection.getById(factionId).name + " resources to " + amount.ToString());
            }
            else
            {
                appendLogLine("<color=red>FAIL: Invalid syntax. Use '</color>setfunds [factionId] [amount]<color=red>'</color>");
            }

            return;
        }

        /// <summary>
        /// Same validation flow as setfunds, applied to protomatter through setProtomatter.
        /// </summary>
        void setprotomatter(string[] args)
        {
            int factionId = 0, amount = 0;


            if (args.Length == 2 && int.TryParse(args[0], out factionId) && int.TryParse(args[1], out amount))
            {
                if (amount < 0)
                {
                    appendLogLine("<color=red>FAIL: Amount must be 0 or greater</color>");
                    return;
                }
                if (Service<SupervisorService>.GetInstance().match.state.factionStates.factionDataCollection.getById(factionId) == null)
                {
                    appendLogLine("<color=red>FAIL: Not a valid faction id</color>");
                    return;
                }
                Service<SupervisorService>.GetInstance().match.state.factionStates.setProtomatter(factionId, amount, false);
                appendLogLine("Setting " + Service<SupervisorService>.GetInstance().match.state.factionStates.factionDataCollection.getById(factionId).name + " protomatter to " + amount.ToString());
            }
            else
            {
                appendLogLine("<color=red>FAIL: Invalid syntax. Use '</color>setprotomatter [factionId] [amount]<color=red>'</color>");
            }

            return;
        }

        /// <summary>
        /// Same validation flow as setfunds, applied to research through setResearch.
        /// </summary>
        void setresearch(string[] args)
        {
            int factionId = 0, amount = 0;


            if (args.Length == 2 && int.TryParse(args[0], out factionId) && int.TryParse(args[1], out amount))
            {
                if (amount < 0)
                {
                    appendLogLine("<color=red>FAIL: Amount must be 0 or greater</color>");
                    return;
                }
                if (Service<SupervisorService>.GetInstance().match.state.factionStates.factionDataCollection.getById(factionId) == null)
                {
                    appendLogLine("<color=red>FAIL: Not a valid faction id</color>");
                    return;
                }
                Service<SupervisorService>.GetInstance().match.state.factionStates.setResearch(factionId, amount, false);
                appendLogLine("Setting " + Service<SupervisorService>.GetInstance().match.state.factionStates.factionDataCollection.getById(factionId).name + " research to " + amount.ToString());
            }
            else
            {
                appendLogLine("<color=red>FAIL: Invalid syntax. Use '</color>setresearch [factionId] [amount]<color=red>'</color>");
            }

            return;
        }

        /// <summary>
        /// Requires tactical mode and a name; quote a name that contains spaces so the parser keeps
        /// it as one argument.
        /// </summary>
        void spaceload(string[] args)
        {
            if (Service<SupervisorService>.GetInstance().getGameMode() == SupervisorService.GameMode.Tactical)
            {
                bool found = false;

                if (args.Length != 0)
                {
                    List<SpaceData> spaceEnvs = SpaceData.list.Values.ToList();
                    for (int i = 0; i < spaceEnvs.Count; i++)
                    {
                        // Exact, case-sensitive match on the display name; the loop does not stop
                        // at the first hit, so every environment with that name is loaded in turn.
                        if (spaceEnvs[i].displayName == args[0])
                        {                            
                            appendLogLine("Loading space environment: " + spaceEnvs[i].displayName);
                            Service<TacticalSceneService>.GetInstance().createSpace(spaceEnvs[i]);
                            found = true;
                            appendLogLine("Finished loading: " + spaceEnvs[i].displayName);
                        }
                    }

                    if (!found)
                    {
                        appendLogLine("No space environment named '" + args[0] + "'");
                        return;
                    }
                }
                else
                {
                    appendLogLine("Please specify a space environment name");
                    return;
                }

                return;
            }
            else
                appendLogLine("<color=red>FAIL: This command can only be used during a battle.</color>");
        }

        /// <summary>
        /// Prints each display name, which is the form spaceload expects.
        /// </summary>
        void spacelist(string[] args)
        {
            List<SpaceData> spaceEnvs = SpaceData.list.Values.ToList();

            for (int i = 0; i < spaceEnvs.Count; i++)
            {
                appendLogLine(spaceEnvs[i].displayName);
            }
        }

        /// <summary>
        /// Dumps every scene light whose object name starts with the system light prefix as
        /// JSON-like text holding its rotation Euler angles, RGB color and intensity.
        /// </summary>
        void spacelights(string[] args)
        {
            if (Service<SupervisorService>.GetInstance().getGameMode() == SupervisorService.GameMode.Tactical)
            {
                string text = "\"spaceLights\": [\n";
                var lights = GameObject.FindObjectsOfType<Light>();

                for (int i = 0; i < lights.Length; i++)
                {
                    // Lights without the prefix are skipped, so only the space environment's
                    // system lights appear.
                    if (lights[i].gameObject.name.StartsWith(TacticalSceneService.systemLightPrefix))
                    {
                        text += " {\n";
                        text += " \"x\" : " + lights[i].transform.rotation.eulerAngles.x + ", ";
                        text += " \"y\" : " + lights[i].transform.rotation.eulerAngles.y + ", ";
                        text += " \"z\" : " + lights[i].transform.rotation.eulerAngles.z + ", \n";
                        text += " \"r\" : " + lights[i].color.r + ", ";
                        text += " \"g\" : " + lights[i].color.g + ", ";
                        text += " \"b\" : " + lights[i].color.b + ", \n";
                        text += " \"intensity\" : " + lights[i].intensity + "\n";
                        // Each entry is closed with a trailing comma, the last one included.
                        text += " },\n";
                    }
                }
                text += " ]";

                appendLogLine(text);

                return;
            }
            else
                appendLogLine("<color=red>FAIL: This command can only be used during a battle.</color>");
        }

        /// <summary>
        /// Starmap-only command that sets the global map reveal flag; as its message says, the
        /// reveal shows up on the next turn.
        /// </summary>
        void revealmap(string[] args)
        {
            if (Service<SupervisorService>.GetInstance().getGameMode() == SupervisorService.GameMode.Manager)
            {
                if (args.Length != 0)
                {
                    if (args[0].ToLower() == "on")
                    {
                        appendLogLine("Starmap will be fully revealed on next turn");
                        DevTools.mapReveal = true;
                    }
                    else if (args[0].ToLower() == "off")
                    {
                        appendLogLine("Starmap is no longer fully revealed");
                            DevTools.mapReveal = false;
                    }
                    else
                        appendLogLine("Please specify 'on' or 'off'");

                    return;
                }
                else
                {
                    appendLogLine("Please specify 'on' or 'off'");
                    return;
                }
            }
            else
                appendLogLine("<color=red>FAIL: This command can only be used on the starmap.</color>");
        }


        /// <summary>
        /// Immutable record of one command: its name, handler, help text and whether help hides it.
        /// </summary>
        class CommandRegistration
        {
            public string command { get; private set; }
            public CommandHandler handler { get; private set; }
            public String help { get; private set; }
            public bool hide { get; private set; }

            public CommandRegistration(string command, CommandHandler handler, string help, bool hide = false)
            {
                this.command = command;
                this.handler = handler;
                this.help = help;
                this.hide = hide;
            }
        }
    }
}
