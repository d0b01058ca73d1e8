namespace AlveFen.Product.Covermat.ViewModel
{
    /// <summary>
    /// The page of a <see cref="Model.CMatSubStructure"/>
    /// </summary>
    /// <remarks>
    /// All it shows is what its base class
    /// <see cref="CMatCoveringViewModel"/> gives every covering
    /// </remarks>
    public class CMatSubStructureViewModel : CMatCoveringViewModel
    {
    }
}
