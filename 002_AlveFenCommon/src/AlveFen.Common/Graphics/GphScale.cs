/*
 * Holds the scale that maps model coordinates and sizes to output pixels and back, and raises
 * change notifications when a setting changes. Compute derives UnitDistance from a scale ratio and
 * the screen resolution. Every conversion then multiplies by UnitDistance / UnitSize * ZoomFactor,
 * and X and Y are also shifted by Origin. InchInPixel is read lazily from the application's UI
 * mediator, so the application controller must be available before the first conversion that needs
 * it.
 */
using System;
using System.Text;

using AlveFen.Common.App;
using AlveFen.Common.Geometry;
using AlveFen.FFrx.Binding;

namespace AlveFen.Common.Graphics
{
    /// <summary>
    /// Describes de scale for rendering a schema in output.
    /// </summary>
    public class GphScale : BindableObject
    {
        private double inchInPixel;

        public double InchInPixel
        {
            get
            {
                // Zero means the value has not been fetched yet; if the mediator itself reports 0,
                // it is asked again on every read.
                if (inchInPixel == 0d)
                {
                    inchInPixel = AppController.GetInstance().UIMediator.InchInPixel();
                }
                return inchInPixel;
            }
        }

        private double unitDistance = 3d;

        /// <summary>
        /// Unit distance in pixel to be scaled.
        /// </summary>
        public double UnitDistance
        {
            get { return unitDistance; }
            set { if (unitDistance != value) { unitDistance = value; NotifyPropertyChanged(nameof(UnitDistance)); } }
        }

        private double unitSize = 0.1;  //Stores size in centimeters, 3 pixels is 1 millimeter

        /// <summary>
        /// Size in centimeters scaled in processing.
        /// </summary>
        public double UnitSize
        {
            get { return unitSize; }
            set { if (unitSize != value) { unitSize = value; NotifyPropertyChanged(nameof(UnitSize)); } }
        }

        public int DisplayPrecision
        {
            get
            {
                // Shows fewer decimals as the whole part of UnitSize gets longer: 0.1 gives 2 - 1
                // = 1, 25 gives 0, and 250 would give -1, which is clamped to 0.
                int result = 2 - Math.Truncate(UnitSize).ToString().Length;
                if (result < 0)
                    result = 0;
                return result;
            }
        }

        private double zoomFactor = 1d;

        /// <summary>
        /// A factor for the start scale size where one millimeter is scaled by three pixels.
        /// </summary>
        public double ZoomFactor
        {
            get { return zoomFactor; }
            set { if (zoomFactor != value) { zoomFactor = value; NotifyPropertyChanged(nameof(ZoomFactor)); } }
        }

        private double strokeFaktor = 1d;

        public double StrokeFaktor
        {
            get { return strokeFaktor; }
            set { if (strokeFaktor != value) { strokeFaktor = value; NotifyPropertyChanged(nameof(StrokeFaktor)); } }
        }

        private DoublePoint origin;

        /// <summary>
        /// Defines an orgin to shift the graphic size point. Units are pixels.
        /// </summary>
        public DoublePoint Origin
        {
            get { return origin; }
            set { if (origin != value) { origin = value; NotifyPropertyChanged(nameof(Origin)); } }
        }

        public void Compute(int scaleDividend, int scaleDivisor, int scaleSize, double unitInInch)
        {
            // EndChange sits in finally, so it still runs if reading InchInPixel throws.
            BeginChange();
            try
            {
                UnitSize = scaleSize;
                // A divisor of zero or less sets UnitDistance to 0, which makes every forward
                // conversion return 0. For example, unitInInch 1, InchInPixel 96, ratio 1/1 and
                // scaleSize 1 give 1 * 96 / 10 * 1 * 10 = 96.
                if (scaleDivisor > 0)
                    UnitDistance = unitInInch * InchInPixel / 10d * ((double)scaleDividend / scaleDivisor) * (UnitSize * 10d);
                else
                    UnitDistance = 0d;
            }
            finally
            {
                EndChange();
            }
        }

        public double ConvertX(double x)
            => Convert(x, Origin.X);

        public double ConvertBackX(double x)
            => ConvertBack(x, Origin.X);

        public double ConvertY(double y)
            => Convert(y, Origin.Y);

        public double ConvertBackY(double y)
            => ConvertBack(y, Origin.Y);

        public double ConvertSize(double size)
            => Convert(size);

        public double ConvertBackSize(double size)
            => ConvertBack(size);

        public double ConvertBackSizeForOutput(double size, SizeUnitId unitId = SizeUnitId.inch)
        {
            // Converts the size to inches, then multiplies by InchInPixel divided by the pixels
            // per model unit. With InchInPixel 96 and 30 pixels per unit, ConvertSize(1000) is
            // 30000 and the factor is 3.2, so 1 inch returns 3.2.
            double computedInch = SizeUnit.GetSizeUnitById(unitId).Convert(SizeUnitId.inch, size);
            double thousandUnitsInPixel = ConvertSize(1000d);
            double factor = (InchInPixel * 1000d) / thousandUnitsInPixel;
            return computedInch * factor;
        }

        private double Convert(double value, double delta = 0d)
        {
            double result = 0;
            if (UnitSize > 0)
                result = value * (UnitDistance / UnitSize) * ZoomFactor;
            if (delta != 0)
                result += Convert(delta);
            return result;
        }

        private double ConvertBack(double value, double delta = 0d)
        {
            double result = 0;
            if (UnitSize > 0)
                result = value / (UnitDistance / UnitSize) / ZoomFactor;
            if (delta != 0)
                result -= delta;
            return result;
        }
    }
}
