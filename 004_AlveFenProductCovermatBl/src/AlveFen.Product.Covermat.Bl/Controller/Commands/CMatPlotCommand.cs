/*
 * Registers one command per CMatPlotMode value, keyed as "CmdPlotMode" plus the enum name.
 * Executing a command sets the project's PlotMode to its mode. IsChecked marks the command whose
 * mode equals the current PlotMode.
 */
using System;
using AlveFen.FFrx.Mvc;
using AlveFen.FFrx.Threading;
using AlveFen.Product.Covermat.Model;

namespace AlveFen.Product.Covermat.Controller
{
	public class CMatPlotCommand : CMatBaseCommand
	{
		const string prefix = "CmdPlotMode";

		public CMatPlotCommand(string key) : base(key) { }

		public override bool IsChecked
		{
			get
			{
				CMatPlotMode mode;
				return TryCommandKeyToMode(Key, out mode) && ProjectContext != null ? ProjectContext.PlotMode == mode : false;
			}
		}

		#region ModeCommand mapping
		public static string ModeToCommandKey(CMatPlotMode mode)
		{
			return prefix + mode.ToString();
		}

		/// <summary>
		/// The prefix length is cut off and the remainder is parsed. For example, "CmdPlotMode"
		/// followed by a mode name yields that mode, and a remainder that is not a mode name
		/// returns false.
		/// </summary>
		public static bool TryCommandKeyToMode(string key, out CMatPlotMode mode)
		{
			return Enum.TryParse(key.Substring(prefix.Length), out mode);
		}
		#endregion
		
		public static void Register(MvcCommandSet commandSet)
		{
			foreach (CMatPlotMode mode in Enum.GetValues(typeof(CMatPlotMode)))
			{
				commandSet.Add(new CMatPlotCommand(ModeToCommandKey(mode)));
			}
		}

		protected override bool NeedsRefresh()
		{
			// A refresh is requested only while the dispatcher's IdleCount is at most 10.
			return UIDispatcher.GetInstance().IdleCount <= 10;
		}

		protected override bool DoCanExecute()
		{
			if (ProjectContext == null) return false;

			CMatPlotMode mode;
			if (TryCommandKeyToMode(Key, out mode))
			{
				return true;
			}

			return false;
		}

		protected override void DoExecute()
		{
			CMatPlotMode mode;
			if (TryCommandKeyToMode(Key, out mode))
			{
				ProjectContext.PlotMode = mode;
				return;
			}
		}
	}
}
