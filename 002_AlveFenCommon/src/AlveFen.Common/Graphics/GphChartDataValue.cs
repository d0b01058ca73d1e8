namespace AlveFen.Common.Graphics
{
    /// <summary>
    /// A data value structure.
    /// </summary>
    public struct GphChartDataValue
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GphChartDataValue"/> struct.
        /// </summary>
        /// <param name="category">The x category.</param>
        /// <param name="categoryTitle">The x category title.</param>
        /// <param name="value">The y value.</param>
        public GphChartDataValue(object category, string categoryTitle, double value) : this()
        {
            // The this() call zero-initializes the struct, which older C# compilers require before
            // auto-property setters may run in a struct constructor. The default value has a null
            // Category and title and a Value of 0, and ComputeDataValues relies on this for
            // categories it cannot find.
            this.Category = category;
            this.CategoryTitle = categoryTitle;
            this.Value = value;
        }

        /// <summary>
        /// Gets or sets the category.
        /// </summary>
        /// <value>The category.</value>
        public object Category { get; set; }

        /// <summary>
        /// Gets or sets the category title.
        /// </summary>
        /// <value>The category title.</value>
        public string CategoryTitle { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        public double Value { get; set; }
    }
}
