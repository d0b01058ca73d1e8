/*
 * Adds and deletes calculation steps through two keyed commands registered in a command set. A
 * step passed to the constructor takes priority. Without one, the step or calculation comes from
 * the single current selection under a plot. DoCanExecute checks that the needed target resolves
 * before DoExecute uses it. A new step goes right after the target step, or is inserted with index
 * -1 when no step is targeted, and is then selected.
 */
using System;
using System.Linq;

using AlveFen.FFrx.Common;
using AlveFen.FFrx.Common.Objects;
using AlveFen.FFrx.Mvc;

using AlveFen.Common;
using AlveFen.Common.Geometry;
using AlveFen.Common.Mvc;

using AlveFen.App.Zonemeter.Model;
using AlveFen.App.Zonemeter.ViewModel;
using AlveFen.Common.Objects;

namespace AlveFen.App.Zonemeter.Controller
{
	public class ZmtCalculationStepCommand : ZmtBaseCommand
	{
		public const string CmdCalculationStepNew = "CmdCalculationStepNew";
		public const string CmdCalculationStepDelete = "CmdCalculationStepDelete";

		public ZmtCalculationStepCommand(string key, ZmtCalculationStep targetStep = null)
			: base(key)
		{
			this.TargetObject = targetStep;
		}

		public ZmtCalculationStep TargetStep
		{
			get
			{
				var targetStep = this.TargetObject as ZmtCalculationStep;
				if (targetStep == null && this.MvcContext != null)
				{
					targetStep = this.MvcContext.Selected.SelectSingle<ZmtCalculationStep>(typeof(ZmtPlot));
				}
				return targetStep;
			}
		}

		public ZmtCalculation TargetCalculation
		{
			get
			{
				var targetStep = this.TargetStep;
				if (targetStep == null)
				{
					// With no step this reads MvcContext.Selected without a null check;
					// DoCanExecute returns false first when MvcContext is null.
					return this.MvcContext.Selected.SelectSingle<ZmtCalculation>(typeof(ZmtPlot));
				}
				else
				{
					return targetStep.ParentCalculation;
				}
			}
		}

		public static void Register(MvcCommandSet commandSet)
		{
			commandSet.Add(new ZmtCalculationStepCommand(ZmtCalculationStepCommand.CmdCalculationStepNew));
			commandSet.Add(new ZmtCalculationStepCommand(ZmtCalculationStepCommand.CmdCalculationStepDelete));
		}

		protected override bool DoCanExecute()
		{
			if (this.MvcContext == null)
			{
				return false;
			}

			switch (this.Key)
			{
				case ZmtCalculationStepCommand.CmdCalculationStepNew:
					return (this.TargetCalculation != null);
				case ZmtCalculationStepCommand.CmdCalculationStepDelete:
					return (this.TargetStep != null);
			}

			return false;
		}

		protected override void DoExecute()
		{
			switch (this.Key)
			{
				case ZmtCalculationStepCommand.CmdCalculationStepNew:
					{
						int index = -1;
						// TargetStep is read again here, so the selection must not change between
						// the enable check and execution.
						if (this.TargetStep != null)
						{
							// Example: if the target step sits at index 2, the new step is
							// inserted at index 3, just after it.
							index = this.TargetCalculation.Steps.IndexOf(this.TargetStep) + 1;
						}
						var step = this.MvcContext.MetaSession.InsertReferenceInstance<ZmtCalculationStep>(this.TargetCalculation, null, index, "", MetaUsage.All);

						this.MvcContext.Select(step, true);
						break;
					}
				case ZmtCalculationStepCommand.CmdCalculationStepDelete:
					{
						this.TargetStep.Delete();
						break;
					}
			}
		}
	}
}
