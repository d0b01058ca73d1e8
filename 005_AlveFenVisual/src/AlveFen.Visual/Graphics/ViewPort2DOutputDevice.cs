/*
 * Declares two enumerations, three output device choices and four alignment modes, with no
 * behavior.
 */
using System.Windows;
using System.Windows.Media;

namespace AlveFen.Wpf.Graphics
{
  public enum ViewPort2DOutputDevice
  {
    DrawingContext,
    DrawingContextBitmap,
    GraphicsBitmap,
  }

  public enum ViewPort2DGraphicsAlignment
  {
    Default,
    LeftTop,
    SlimToFit,
    CenterToFit,
  }
}
