using AlveFen.Common.Mvc;

namespace AlveFen.Product.Covermat.ViewModel
{
    /// <summary>
    /// Visualisation de <see cref="Model.CMatNoCovering"/>
    /// </summary>
    public class CMatNoCoveringViewModel : RichViewModel
    {
    }
}
