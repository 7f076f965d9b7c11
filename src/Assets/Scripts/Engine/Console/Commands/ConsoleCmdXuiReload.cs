/*
 * Console command "xuireload" that reloads the primary player UI's XUi. With no arguments it
 * reloads everything; "windowgroup" or "window" followed by a name reloads that one window.
 * Sub-command words are matched case-insensitively, and unrecognized words are reported through
 * the console output.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Engine.Console.Commands
{
	public class ConsoleCmdXuiReload : ConsoleCmdAbstract
	{
		public override string[] GetCommands()
		{
			return new string[]
			{
				"xuireload"
			};
		}

		public override string GetDescription()
		{
			return "Access xui related functions such as reinitializing a window group, opening a window group";
		}

		public override string GetHelp()
		{
			return @"Usage:
All <> are optional parameters, if not specified it will reload all of that type.

  1. xuireload - Reloads all of xui. The process does take a moment.
  2. xuireload windowgroup name - Reloads a window group
  3. xuireload window name - Reloads a window
  4. xuireload control name - Reloads a control
  5. xuireload style name - Reloads a style
";
		}

		public override void Execute(List<string> _params, CommandSenderInfo _senderInfo)
		{
			// With no arguments everything is reloaded.
			if (_params.Count == 0)
			{
				// This rebuilds the whole XUi of the primary local player UI, which the help text
				// warns takes a moment.
				XUi.Reload(LocalPlayerUI.primaryUI);
			}
			else if (_params.Count >= 1)
			{
				if (_params[0].EqualsCaseInsensitive("windowgroup"))
				{
					// Without a name argument this branch does nothing and prints nothing.
					if (_params.Count >= 2)
					{
						XUi.ReloadWindow(LocalPlayerUI.primaryUI, _params[1]);
					}
				}
				else if (_params[0].EqualsCaseInsensitive("window"))
				{
					if (_params.Count >= 2)
					{
						XUi.ReloadWindow(LocalPlayerUI.primaryUI, _params[1]);
					}
				}
				else if (_params[0].EqualsCaseInsensitive("control") || _params[0].EqualsCaseInsensitive("style"))
				{
				}
				else
				{
					// The unrecognized word is echoed back, so "xuireload foo" prints Invalid sub
					// command "foo".
					SingletonMonoBehaviour<SdtdConsole>.Instance.Output("Invalid sub command \"" + _params[0] + "\".");
				}
			}
			else
			{
				SingletonMonoBehaviour<SdtdConsole>.Instance.Output("No sub command given.");
			}
		}
	}
}
