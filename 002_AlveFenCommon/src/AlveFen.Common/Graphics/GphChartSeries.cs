using System;
using System.Linq;
using AlveFen.Common.Geometry;

namespace AlveFen.Common.Graphics
{
    /// <summary>
    /// A series of value.
    /// </summary>
    public abstract class GphChartSeries : GphObject
    {
        /// <summary>
        /// Gets or sets BorderColor in 0000AARRGGBB format.
        /// </summary>
        public abstract int Color { get; set; }

        /// <summary>
        /// Computes sizing data, that influence chart rendering.
        /// </summary>
        internal abstract void ComputeSizes(GphChart chart);

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="GphChartSeries" /> class.
        /// </summary>
        protected GphChartSeries()
        {
        }
        #endregion
        #region Properties
        /// <summary>
        /// A title for this series, if needed.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Values associated to this series.
        /// </summary>
        public GphChartDataValue[] DataValues { get; set; }

        /// <summary>
        /// Values computed for categories.
        /// </summary>
        public GphChartDataValue[] ComputedDataValues { get; private set; }

        /// <summary>
        /// Without categories, uses this series' own distinct categories. Each result sums all
        /// values with an equal category and takes the first match's title, so (A,5),(B,2),(A,3)
        /// gives (A,8),(B,2). A passed category absent from DataValues gets a null title and 0.
        /// DataValues must not be null, or the LINQ calls throw.
        /// </summary>
        internal void ComputeDataValues(GphChart chart, object[] categories = null)
        {
            if (categories == null)
            {
                categories = this.DataValues.Select(value => value.Category).Distinct().ToArray();
            }

            this.ComputedDataValues = categories.Select(category => new GphChartDataValue(category, this.DataValues.FirstOrDefault(d => ObjectStringEqualityComparer.Instance.Equals(d.Category, category)).CategoryTitle, this.DataValues.Where(d => ObjectStringEqualityComparer.Instance.Equals(d.Category, category)).Sum(d => d.Value))).ToArray();
        }

        #endregion
    }
}
