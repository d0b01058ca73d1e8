/*
 * Gives the Zonemeter commands a common base whose ProjectContext looks first at the command's
 * target object, then at its MVC context, and otherwise returns null.
 */
using AlveFen.FFrx.Mvc;

using AlveFen.Common;
using AlveFen.Common.Mvc;
using AlveFen.App.Zonemeter.ViewModel;
using AlveFen.App.Zonemeter.Model;

namespace AlveFen.App.Zonemeter.Controller
{
	public abstract class ZmtBaseCommand : RichCommand
	{
		public ZmtBaseCommand(string key)
			: base(key)
		{
		}

		public ZmtProjectContext ProjectContext
		{
			get
			{
				if (this.TargetObject is ZmtProjectContext)
				{
					return (this.TargetObject as ZmtProjectContext);
				}
				else if ((this.MvcContext != null) && (this.MvcContext.MetaSession != null) && (this.MvcContext is ZmtProjectContext))
				{
					return (this.MvcContext as ZmtProjectContext);
				}
				else
				{
					return null;
				}
			}
		}
	}
}
