/*
 * Draws one cutting variant as a bin rectangle sized by the variant's length and width, with its
 * segment graphics and a bottom dimension over the segments' points. Update rebuilds the rectangle
 * and the segments from the observable and has to be called again after the variant changes. In an
 * evaluation activation, a message text replaces the drawing for variants beyond position five.
 */
using System.Collections.Generic;
using System.Linq;


using AlveFen.Common.App;
using AlveFen.Common.Geometry;
using AlveFen.Common.Graphics;
using AlveFen.Product.Covermat.Model;

namespace AlveFen.Product.Covermat.Graphics
{
    public class CMatGphCuttingVariant : GphObjectSet
    {
        GphRectangle bin;
        GphObjectList<CMatGphSegment> segments;

        GphDimension dimension;
        GphText evaluation;

        public CMatGphCuttingVariant(CMatCuttingVariant observable)
        {
            this.segments = new GphObjectList<CMatGphSegment>(this);
            this.bin = new GphRectangle();

            this.Observable = observable;

            this.dimension = new GphDimension(GphPosition.Bottom);
            // The selection is deferred, so the dimension reads whatever segment graphics are
            // present after Update replaces them.
            this.dimension.MultipleObjects = this.segments.Select(s => s.Points);

            if (AppController.GetInstance().Activation.IsEvaluation)
            {
                string message = AppController.GetInstance().UIMediator.GetResourceString("Message_Activation_NoFeatureE_Message");
                this.evaluation = new GphText(new DoublePoint(0, 0), message);
            }

            this.Update();
        }

        public CMatCuttingVariant Observable { get; set; }

        public void Update()
        {
            // Length runs along x and width along y: a variant 2000 long and 300 wide gives the
            // rectangle from (0,0) to (2000,300).
            this.bin.Rect = new DoubleRect(0, 0, this.Observable.Length, this.Observable.Width);

            this.segments.Clear();
            foreach (var segment in this.Observable.Segments)
            {
                this.segments.Add(new CMatGphSegment(segment));
            }
        }

        protected override IEnumerable<GphObject> GetContent()
        {
            // evaluation stays null unless the activation was an evaluation at construction. When
            // it is set, positions 1 to 5 still draw normally, and position 6 shows only the
            // message.
            if ((this.evaluation == null) || (this.Observable.Position <= 5))
            {
                return this.bin.AsSingle().Cast<GphObject>().Concat(this.segments).Concat(this.dimension.AsSingle());

            }
            else
            {
                return new[] { this.evaluation };
            }
        }
    }
}
