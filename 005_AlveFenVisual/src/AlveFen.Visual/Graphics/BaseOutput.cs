using AlveFen.Common.Graphics;

namespace AlveFen.Wpf.Graphics {
    /// <summary>
    /// Die Basisklasse
    /// </summary>
    public abstract class BaseOutput {
        public BaseOutput() {
            Scale = null;
            Visibility = GphVisibility.All;

            // With no Scale, zoom 1 and no offset, coordinates pass through unchanged.
            DeltaX = 0;
            DeltaY = 0;
            ZoomFactor = 1d;
        }

        #region Properties

        /// <summary>
        /// Die Skalierungsfunktionen
        /// </summary>
        public GphScale Scale { get; set; }

        /// <summary>
        /// Die Sichtbarkeit
        /// </summary>
        public GphVisibility Visibility { get; set; }

        /// <summary>
        /// Abweichung der Abbildung, Position von (0,0)
        /// </summary>
        public double DeltaX { get; set; }

        /// <summary>
        /// Abweichung der Abbildung, Position von (0,0)
        /// </summary>
        public double DeltaY { get; set; }

        /// <summary>
        /// Zoomfaktor
        /// </summary>
        public double ZoomFactor { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Umrechnung der Koordinaten
        /// </summary>
        protected double ConvertX(double x) {
            if (Scale != null) {
                // Order is Scale, then zoom, then shift. E.g. without Scale, x = 10, ZoomFactor 2
                // and DeltaX 5 give 25.
                return Scale.ConvertX(x) * ZoomFactor + DeltaX;
            }
            return x * ZoomFactor + DeltaX;
        }

        /// <summary>
        /// Umrechnung der Koordinaten
        /// </summary>
        protected double ConvertY(double y) {
            if (Scale != null) {
                return Scale.ConvertY(y) * ZoomFactor + DeltaY;
            }
            return y * ZoomFactor + DeltaY;
        }

        /// <summary>
        /// Umrechnung der Koordinaten
        /// </summary>
        protected double ConvertSize(double size) {
            if (Scale != null) {
                // Sizes are zoomed but never shifted, since a width or radius has no position.
                return Scale.ConvertSize(size) * ZoomFactor;
            }
            return size * ZoomFactor;
        }

        /// <summary>
        /// Umrechnung der Linienbreite
        /// </summary>
        protected double ConvertPenThickness(GphDash dash) {
            // E.g. thickness 2, StrokeFaktor 0.5 and zoom 3 give a pen 3 wide.
            return dash.Thickness * (Scale != null ? Scale.StrokeFaktor : 1.0) * ZoomFactor;
        }

        /// <summary>
        /// Erzeugen eines Brush Internes Keys
        /// </summary>
        protected string GetBrushKey(GphBrush brush) {
            // Cache key with the fields joined by "#"; "-" stands for a null brush.
            return brush != null ? brush.Color + "#" + brush.ColorTo + "#" + brush.Style : "-";
        }

        /// <summary>
        /// Erzeugen eines Dash Internes Keys
        /// </summary>
        protected string GetDashKey(GphDash dash) {
            return dash != null ? dash.Thickness + "#" + dash.Style + "#" + GetBrushKey(dash.Brush) : "-";
        }

        /// <summary>
        /// Erzeugen eines Text Internes Key
        /// </summary>
        protected string GetTextKey(GphText text) {
            // The text itself is part of the key, so every distinct string gets its own cache
            // entry.
            return text != null ? text.Text + "#" + text.Font + "#" + text.Size + "#" + text.Style + "#" + GetBrushKey(text.Brush) : "-";
        }

        #endregion
    }
}
