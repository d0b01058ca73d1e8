namespace AlveFen.App.Zonemeter.Model
{
    public enum ZmtCalculationOperator
    {
        Plus,
        Minus
    }
    public enum ZmtCalculationType
    {
        /// <summary>
        /// Площадь
        /// </summary>
        Area,

        /// <summary>
        /// Объем
        /// </summary>
        Volume,

        /// <summary>
        /// Длина внешнего контура
        /// </summary>
        Perimeter
    }
}
