/*
 * Steps through a flooring layout one segment at a time for CMatFlooring.ComputeSegments. In an
 * unrotated frame, it splits a range covering the rotated outline into vertical lines whose widths
 * come from the partitions, and splits each line along Y into segments using partition lengths and
 * gaps; line and partition shifts stagger the starts. Each segment rectangle is rotated back about
 * the outline's center, intersected with the offset outline, and reduced by the offset barriers.
 * CurrentPartition and CurrentSegments are read after each MoveNext that returns true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlveFen.Common.Geometry;

namespace AlveFen.Product.Covermat.Model
{
    class CMatFlooringClipper
        : IEnumerator<IEnumerable<IEnumerable<DoublePoint>>>
    {
        public CMatFlooringClipper(CMatFlooring flooring)
        {
            this.flooring = flooring;
            this.Reset();
        }

        IEnumerable<IEnumerable<DoublePoint>> IEnumerator<IEnumerable<IEnumerable<DoublePoint>>>.Current
        {
            get { return CurrentSegments; }
        }
        object System.Collections.IEnumerator.Current
        {
            get { return CurrentSegments; }
        }
        void IDisposable.Dispose()
        {
        }

        public CMatFlooringPartition CurrentPartition { get; private set; }

        public IEnumerable<IEnumerable<DoublePoint>> CurrentSegments
        {
            get
            {
                return this.current;
            }
        }

        /// <summary>
        /// Reads AttachedObject without a check, so it must be set; the constructor calls this.
        /// </summary>
        public void Reset()
        {
            // The outline is offset by the negative border gap, and each barrier by the positive
            // one, in the opposite direction.
            this.subjects = this.flooring.AttachedObject.Points.GetOffset(-this.flooring.BorderGap).ToList();
            this.barriers = this.flooring.BarrierObjects.SelectMany(p => p.Points.GetOffset(this.flooring.BorderGap).ToList()).ToList();

            this.bounds = this.subjects.GetBounds();
            this.range = this.bounds;
            this.center = new DoublePoint(this.bounds.Left + (this.bounds.Width / 2), this.bounds.Top + (this.bounds.Height / 2));
            this.rotation = this.flooring.AngleAsRadians;
            // When rotated, range takes the bounding size of the bounds turned by the angle. The
            // absolute degrees are folded into 0..90 while counting quarter turns, and an odd
            // count swaps width and height. Example: 4 by 2 bounds at 30 degrees give width
            // cos30*4+sin30*2 ≈ 4.46 and height cos30*2+sin30*4 ≈ 3.73; at 120 degrees the folded
            // value is 30 with one quarter turn, so the two swap.
            if (this.rotation != 0)
            {
                double value = Math.Abs(this.flooring.AngleAsDegrees);
                double quaters = 0;
                while (value > 90)
                {
                    value -= 90;
                    quaters++;
                }
                value = RightAngledTriangle.DegreesToRadians(value);
                if ((quaters % 2) == 0)
                {
                    this.range.Width = (Math.Cos(value) * this.bounds.Width) + (Math.Sin(value) * this.bounds.Height);
                    this.range.Height = (Math.Cos(value) * this.bounds.Height) + (Math.Sin(value) * this.bounds.Width);
                }
                else
                {
                    this.range.Height = (Math.Cos(value) * this.bounds.Width) + (Math.Sin(value) * this.bounds.Height);
                    this.range.Width = (Math.Cos(value) * this.bounds.Height) + (Math.Sin(value) * this.bounds.Width);
                }
                this.range = this.range.Center(this.bounds);
            }

            this.lwidth = 0;
            this.lgap = this.flooring.LengthGap;
            this.partition = null;
            this.pshiftingLookup = new Dictionary<CMatFlooringPartition, double>();
            this.pshifting = 0;
            this.lcount = 0;
            this.loffset = 0;
            this.lshifting = this.flooring.CrossShift;
            this.lfound = false;
            this.current = null;
        }

        public bool MoveNext()
        {
            return this.MoveNext(false);
        }

        /// <summary>
        /// Undoes the layout rotation and adds a quarter turn about the same center, so a vertical
        /// strip piece lies horizontal. With movetobase, the piece is shifted so its bounding box's
        /// top-left sits at 0,0.
        /// </summary>
        public IEnumerable<DoublePoint> TransformSegmentToHorizontal(IEnumerable<DoublePoint> segment, bool movetobase)
        {
            var csegment = segment.Select(p => this.TransformPointFromOriginToHorizontal(p)).ToList();
            if (movetobase == true)
            {
                var rbounds = csegment.GetBounds();
                csegment = csegment.Select(p => new DoublePoint(p.X - rbounds.Left, p.Y - rbounds.Top)).ToList();
            }
            return csegment;
        }

        private DoublePoint TransformPointToOrigin(DoublePoint point)
        {
            return point.Rotate(this.center, this.rotation);
        }

        private DoublePoint TransformPointFromOriginToHorizontal(DoublePoint point)
        {
            return point.Rotate(this.center, -this.rotation + RightAngledTriangle.DegreesToRadians(90));
        }

        /// <summary>
        /// Lines advance along X by the last partition's sequence width plus LengthGap. The first
        /// call starts at offset 0. Later calls stop when that width is 0, which would otherwise
        /// repeat the same line, or when the line would start at or past range.Right; in that case
        /// current is also cleared.
        /// </summary>
        private bool MoveNextLine()
        {
            this.lfound = false;

            if (this.lcount == 0)
            {
                this.loffset = 0;
            }
            else
            {
                if (this.lwidth == 0)
                {
                    return false;
                }
                this.loffset += this.lwidth + this.lgap;
            }

            if ((this.range.Left + this.loffset) < this.range.Right)
            {
                this.lcount++;
                return true;
            }
            else
            {
                this.current = null;
                return false;
            }
        }

        /// <summary>
        /// Moves to the next valid partition and sets plength for the coming segment. Before
        /// leaving a partition, it stores the accumulated shift under its LengthChainedRoot, so the
        /// next line in that chain resumes from it. Shifts are applied, and lwidth is taken, only
        /// on a new line.
        /// </summary>
        private CMatFlooringPartition MoveNextPartition(bool newline)
        {
            this.plength = 0;
            if (this.partition == null)
            {
                this.partition = this.flooring.ValidPartitions.FirstOrDefault();
            }
            else
            {
                this.pshiftingLookup[this.partition.LengthChainedRoot] = this.pshifting;
                this.partition = this.partition.GetNextValidPartition(newline);
            }

            if ((newline == true) && (this.partition != null))
            {
                if (this.pshiftingLookup.TryGetValue(this.partition.LengthChainedRoot, out this.pshifting) == false)
                {
                    this.pshifting = this.partition.LengthChainedRoot.LengthShift;
                }

                // On the first line, a nonzero CrossShift walks back over previous partitions to a
                // negative X offset, and the line starts with the partition reached. For example,
                // shift 0.5 with width 0.3 and gap 0 gives 0.5, then 0.2, then -0.1, so the line
                // starts 0.1 before range.Left. A partition with width 0 ends the walk at offset
                // 0.
                if ((this.lshifting != 0) && (this.lcount == 1))
                {
                    // Process line shifting:
                    this.loffset = this.lshifting;
                    while (this.loffset > 0)
                    {
                        var crossGap = this.flooring.LengthGap;
                        this.partition = this.partition.GetPreviousValidPartition(true);
                        var crossWidth = this.partition.SequenceWidth;
                        if (crossWidth > 0)
                        {
                            this.loffset -= crossWidth + crossGap;
                        }
                        else
                        {
                            this.loffset = 0;
                        }
                    }
                }

                // The same walk along Y: it steps back by each previous partition's Length plus
                // the CrossGap of the partition stepped from, ending at zero or below so the first
                // segment starts at or above range.Top. MoveNextSegment zeroes soffset before this
                // call, so this value survives. Reaching a partition with Length 0 stops the walk
                // at 0 and makes plength the shift itself.
                if ((this.pshifting != 0) && (this.partition.Length > 0))
                {
                    // Process partition shifting:
                    this.soffset = this.pshifting;
                    while (this.soffset > 0)
                    {
                        var lengthGap = this.partition.CrossGap;
                        this.partition = this.partition.GetPreviousValidPartition(false);
                        if (this.partition.Length > 0)
                        {
                            this.soffset -= this.partition.Length + lengthGap;
                        }
                        else
                        {
                            this.soffset = 0;
                            this.plength = this.pshifting;
                        }
                    }
                }

                this.lwidth = this.partition.SequenceWidth;
                // The increment accumulates per line, so each later line in the chain is shifted
                // further.
                this.pshifting += this.partition.LengthChainedRoot.LengthShiftIncrement;
            }

            this.plength = ((this.plength == 0) && (this.partition != null)) ? this.partition.Length : this.plength;
            return this.partition;
        }

        /// <summary>
        /// Builds two rectangles whose intersection is the segment. lclip is the line's strip, as
        /// wide as the material, over the full range height; sclip is a band across the full range
        /// width, starting at soffset plus gap and running for slength. The loop body always
        /// returns on its first pass, so its condition only decides whether another segment still
        /// starts inside the range height.
        /// </summary>
        private bool MoveNextSegment(bool newline)
        {
            if (this.lcount > 0)
            {
                while ((newline == true) || ((this.soffset + this.slength + this.sgap) < this.range.Height))
                {
                    if (newline == true)
                    {
                        this.scount = 1;
                        this.soffset = 0;
                        this.slength = 0;
                        this.swidth = 0;
                        this.sgap = 0;
                    }
                    else
                    {
                        this.soffset += this.slength + this.sgap;
                        this.scount++;
                    }
                    this.CurrentPartition = this.MoveNextPartition(newline);

                    if (this.CurrentPartition != null)
                    {
                        this.slength = this.plength;
                        this.swidth = this.CurrentPartition.Material.Width;
                        // A cross gap goes before a segment only once an earlier rectangle on this
                        // line has been clipped, so a line never starts with a gap.
                        if (this.lfound == true)
                        {
                            this.sgap = this.CurrentPartition.CrossGap;
                        }
                    }
                    else
                    {
                        this.slength = 0;
                        this.swidth = 0;
                        this.sgap = 0;
                    }

                    // With no partition, or a partition of Length 0, the segment runs to the
                    // bottom of the range.
                    if (this.slength == 0)
                    {
                        this.slength = this.range.Height - this.soffset;
                    }

                    this.lclip = new List<DoublePoint>();
                    this.lclip.Add(new DoublePoint(this.range.Left + this.loffset, this.range.Top));
                    this.lclip.Add(new DoublePoint(this.range.Left + this.loffset + this.swidth, this.range.Top));
                    this.lclip.Add(new DoublePoint(this.range.Left + this.loffset + this.swidth, this.range.Bottom));
                    this.lclip.Add(new DoublePoint(this.range.Left + this.loffset, this.range.Bottom));

                    this.sclip = new List<DoublePoint>();
                    this.sclip.Add(new DoublePoint(this.range.Left, this.range.Top + this.soffset + this.sgap));
                    this.sclip.Add(new DoublePoint(this.range.Right, this.range.Top + this.soffset + this.sgap));
                    this.sclip.Add(new DoublePoint(this.range.Right, this.range.Top + this.soffset + this.sgap + this.slength));
                    this.sclip.Add(new DoublePoint(this.range.Left, this.range.Top + this.soffset + this.sgap + this.slength));

                    // A null partition ends the line; when that happens at a line start, MoveNext
                    // ends the whole layout.
                    return this.CurrentPartition != null;
                }
            }
            return false;
        }

        /// <summary>
        /// Tries the next segment of the current line, then the first segment of the next line.
        /// Segments whose rectangles do not meet, or whose pieces vanish after clipping, are
        /// skipped by calling itself again. So a true result always comes with a non-empty
        /// CurrentSegments.
        /// </summary>
        private bool MoveNext(bool recursive)
        {
            if ((this.MoveNextSegment(false) == true) || ((this.MoveNextLine() == true) && (this.MoveNextSegment(true) == true)))
            {
                var segment = PolygonClipper.Execute(this.lclip, this.sclip, PolygonClipperMethod.Intersection).SelectPolygons().FirstOrDefault();
                if (segment != null)
                {
                    segment = segment.Select(p => this.TransformPointToOrigin(p)).ToList();
                }
                if (segment == null)
                {
                    return this.MoveNext(true);
                }

                // The piece is clipped by the offset outline first, then each barrier is
                // subtracted in turn.
                this.current = PolygonClipper.Execute(this.subjects, new[] { segment }, PolygonClipperMethod.Intersection).ExecuteSuccessivelyAsSubjects(this.barriers, PolygonClipperMethod.Difference).SelectPolygons();
                this.lfound = true;
                return this.current.IsEmpty() == false ? true : this.MoveNext(true);
            }
            return false;
        }

        private CMatFlooring flooring;
        private CMatFlooringPartition partition;

        private IEnumerable<IEnumerable<DoublePoint>> subjects;
        private IEnumerable<IEnumerable<DoublePoint>> barriers;

        private DoubleRect bounds;
        private DoubleRect range;
        private DoublePoint center;
        private double rotation;

        private double lwidth;
        private double lgap;
        private int lcount;
        private double loffset;
        private double lshifting;
        /// <summary>
        /// Set once a segment rectangle on the current line has been clipped; MoveNextLine clears
        /// it.
        /// </summary>
        private bool lfound;

        /// <summary>
        /// Holds the accumulated partition shift for each LengthChainedRoot between lines.
        /// </summary>
        private Dictionary<CMatFlooringPartition, double> pshiftingLookup;
        private double pshifting;
        private double plength;
        private double soffset;
        private double slength;
        private double swidth;
        private double sgap;
        private int scount;
        private List<DoublePoint> lclip;
        private List<DoublePoint> sclip;

        private IEnumerable<IEnumerable<DoublePoint>> current;
    }
}
