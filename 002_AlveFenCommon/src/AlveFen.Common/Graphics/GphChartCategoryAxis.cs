/*
 * Derives the category axis values and labels from every series' computed data values, keeping
 * first-seen order. Null categories are skipped, and when Values is set only matching categories
 * are kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlveFen.Common.Geometry;

namespace AlveFen.Common.Graphics
{
    /// <summary>
    /// A category axis in a graphic chart.
    /// </summary>
    public class GphChartCategoryAxis : GphChartAxis
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="GphChartCategoryAxis" /> class.
        /// </summary>
        public GphChartCategoryAxis() : base()
        {
        }
        #endregion

        #region Functions
        /// <summary>
        /// Computes the axis values.
        /// </summary>
        internal override void ComputeValues(GphChart chart)
        {
            var categories = new List<object>();

            // This map removes duplicates and stores each label, using the same comparer that
            // series use to group values by category.
            var valueDict = new Dictionary<object, string>(ObjectStringEqualityComparer.Instance);

            foreach (var dataValue in chart.Series.SelectMany(series => series.ComputedDataValues).Where(value => value.Category != null))
            {
                // When Values is null, every category is kept.
                if (this.Values == null || this.Values.Any(val => ObjectStringEqualityComparer.Instance.Equals(val, dataValue.Category)))
                {
                    if (!valueDict.ContainsKey(dataValue.Category))
                    {
                        categories.Add(dataValue.Category);
                        // The label is the first occurrence's CategoryTitle, or the category's
                        // ToString when the title is null or empty.
                        valueDict.Add(dataValue.Category, string.IsNullOrEmpty(dataValue.CategoryTitle) ? (dataValue.Category ?? string.Empty).ToString() : dataValue.CategoryTitle);
                    }
                }
            }

            this.ComputedValues = categories.ToArray();
            // Labels line up index for index with ComputedValues.
            this.ComputedLabels = categories.Select(value => valueDict[value]).ToArray();
        }
        #endregion
    }
}
