/*
 * Creates one command for each ZmtPlotMode value, keyed as the prefix plus the enum name. Running
 * one sets that mode on the project context. The key is parsed back into a mode for enabling, for
 * execution and for the checked state, which is on while that mode is current.
 */
using System;

using AlveFen.FFrx.Mvc;

using AlveFen.Common;
using AlveFen.Common.Mvc;
using AlveFen.App.Zonemeter.ViewModel;
using AlveFen.App.Zonemeter.Model;

namespace AlveFen.App.Zonemeter.Controller
{
	public class ZmtPlotCommand : ZmtBaseCommand
	{
		private const string prefix = "CmdPlotMode";

		public ZmtPlotCommand(string key)
			: base(key)
		{
		}

		public override bool IsChecked
		{
			get
			{
				ZmtPlotMode mode;
				return TryCommandKeyToMode(this.Key, out mode) && this.ProjectContext != null && this.ProjectContext.PlotMode == mode;
			}
		}

		public static string ModeToCommandKey(ZmtPlotMode mode)
		{
			return prefix + mode.ToString();
		}

		public static bool TryCommandKeyToMode(string key, out ZmtPlotMode mode)
		{
			// Example: a key of "CmdPlotMode" plus a mode name drops the 11-character prefix and
			// parses the name; a key shorter than the prefix makes Substring throw.
			return Enum.TryParse<ZmtPlotMode>(key.Substring(prefix.Length), out mode);
		}

		public static void Register(MvcCommandSet commandSet)
		{
			foreach (ZmtPlotMode value in Enum.GetValues(typeof(ZmtPlotMode)))
			{
				commandSet.Add(new ZmtPlotCommand(ZmtPlotCommand.ModeToCommandKey(value)));
			}
		}
		protected override bool DoCanExecute()
		{
			if (this.ProjectContext == null)
			{
				return false;
			}

			ZmtPlotMode mode;
			if (ZmtPlotCommand.TryCommandKeyToMode(this.Key, out mode))
			{
				return true;
			}

			return false;
		}

		protected override void DoExecute()
		{
			ZmtPlotMode mode;
			if (ZmtPlotCommand.TryCommandKeyToMode(this.Key, out mode))
			{
				this.ProjectContext.PlotMode = mode;
				return;
			}
		}
	}
}
