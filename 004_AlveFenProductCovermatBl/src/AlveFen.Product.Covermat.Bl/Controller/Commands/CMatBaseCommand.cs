/*
 * Base for product commands. It resolves their project context: first the target object, then the
 * command's MVC context if it has a meta session; otherwise null.
 */
using AlveFen.FFrx.Mvc;
using AlveFen.Common.Mvc;


namespace AlveFen.Product.Covermat.Controller
{
  public abstract class CMatBaseCommand :
    RichCommand
  {
    public CMatBaseCommand(string key) :
      base(key)
    {
    }

    public CMatProjectContext ProjectContext
    {
      get
      {
        if (this.TargetObject is CMatProjectContext)
          return this.TargetObject as CMatProjectContext;

        if (this.MvcContext != null && this.MvcContext.MetaSession != null && this.MvcContext is CMatProjectContext)
          return (CMatProjectContext)this.MvcContext;

        return null;
      }
    }
  }
}
