namespace AlveFen.Product.Covermat.ViewModel
{
    /// <summary>
    /// Visualisation de <see cref="Model.CMatSubStructure"/>
    /// </summary>
    /// <remarks>
    /// Voir la doc d'usage de cette classe-ViewModel dans la
    /// classe <see cref="CMatCoveringViewModel"/>
    /// </remarks>
    public class CMatSubStructureViewModel : CMatCoveringViewModel
    {
    }
}
