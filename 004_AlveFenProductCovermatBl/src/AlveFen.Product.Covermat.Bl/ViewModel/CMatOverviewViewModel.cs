using AlveFen.Common.Mvc;

namespace AlveFen.Product.Covermat.ViewModel
{
    /// <summary>
    /// The overview page of a project tab: it shows the fields of its project view model.
    /// </summary>
    public class CMatOverviewViewModel : RichViewModel
    {
    }
}
