/*
 * Annotated entity model that the metadata and persistence code reads. Columns, a component,
 * composite one-to-many collections, a cross reference and a discriminated shape hierarchy are all
 * declared through attributes. ParentProject and Position are computed from the object's Parent.
 */
using System.Collections.Generic;
using System.Linq;
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Common.Attributes;
using AlveFen.FFrx.Common.Objects;

namespace AlveFen.Common.Tests
{
    // A small annotated model, shaped like the products' project files: a project owns plots (composite set),
    // a plot owns shapes of two discriminated kinds and points at one of them (cross reference).

    [Entity]
    public class TestProject : RichObservableObject
    {
        [Column, XmlAttribute]
        public string Name { get; set; }

        [Column, InitValue(3)]
        public int Decimals { get; set; }

        [Component("Origin")]
        public TestPoint Origin { get; set; }

        [OneToMany(true, MetaUsage.All)]
        public IEnumerable<TestPlot> Plots { get; protected set; }
    }

    [Entity]
    public class TestPoint
    {
        [Column]
        public double X { get; set; }

        [Column]
        public double Y { get; set; }
    }

    [Entity]
    public class TestPlot : RichObservableObject
    {
        [Column]
        public string Caption { get; set; }

        /// <summary>
        /// The initial title is computed from the parent project, so a plot in project "A" starts
        /// with the title "A plot".
        /// </summary>
        [Column, InitValueExpression("p => p.ParentProject.Name + \" plot\"")]
        public string Title { get; set; }

        [OneToMany(true, MetaUsage.All)]
        public IEnumerable<TestShape> Shapes { get; protected set; }

        [ManyToOne]
        public TestShape Highlighted { get; set; }

        public TestProject ParentProject => Parent as TestProject;
    }

    [Entity, XmlAttribute, DiscriminatorColumn("Type")]
    public abstract class TestShape : RichObservableObject
    {
        [Column]
        public double Size { get; set; }

        /// <summary>
        /// Position is 1-based, so the second shape of its plot gives 2. A Parent that is not a
        /// TestPlot throws InvalidCastException, and a null Parent throws NullReferenceException.
        /// </summary>
        public int Position => ((TestPlot)Parent).Shapes.ToList().IndexOf(this) + 1;
    }

    [Entity, DiscriminatorValue("Circle")]
    public class TestCircle : TestShape
    {
    }

    [Entity, DiscriminatorValue("Square")]
    public class TestSquare : TestShape
    {
        [Column]
        public bool Filled { get; set; }
    }

    [Entity]
    public class TestLibrary : RichObservableObject
    {
        /// <summary>
        /// The plots are held as a string-keyed dictionary, and the attribute names Caption as its
        /// column argument.
        /// </summary>
        [OneToMany("", "Caption", true)]
        public IDictionary<string, TestPlot> PlotsByCaption { get; protected set; }
    }
}
