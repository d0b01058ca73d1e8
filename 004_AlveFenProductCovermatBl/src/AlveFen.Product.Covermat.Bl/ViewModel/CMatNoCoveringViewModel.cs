using AlveFen.Common.Mvc;

namespace AlveFen.Product.Covermat.ViewModel
{
    /// <summary>
    /// The page of a layer whose selected object has no covering
    /// </summary>
    public class CMatNoCoveringViewModel : RichViewModel
    {
    }
}
