/*
 * Keeps a graphical layer in step with a plot model. It holds one polygon-insert tool plus one
 * editable polygon graphic per plot polygon. UpdateObject applies add, refresh and remove
 * notifications, re-sorts the graphics by plot position and redraws. UpdateCalculation recolours
 * polygon borders according to a calculation and whether it is selected. Hit-testing clears child
 * selection when nothing lies at the taken point.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using AlveFen.App.Zonemeter.Model;
using AlveFen.Common.Geometry;
using AlveFen.Common.Graphics;
using AlveFen.FFrx.Mvc;

namespace AlveFen.App.Zonemeter.Graphics
{

    public class ZmtGphPlot : GphObjectSet
    {
        public ZmtGphPlot(ZmtPlot observable)
        {
            Observable = observable;

            PolygonInsert = new ZmtGphPolygonInsert(this, Observable);
            Objects = new GphObjectList<GphObject>(this);
        }

        public ZmtPlot Observable { get; private set; }

        public ZmtGphPolygonInsert PolygonInsert { get; private set; }

        public GphObjectList<GphObject> Objects { get; private set; }

        public void UpdateObject(ZmtPlotObject observable, MvcObservableStatus status)
        {
            switch (status)
            {
                case MvcObservableStatus.Add:
                    {
                        if (observable is ZmtPlotPolygon)
                        {
                            // Only polygons get a graphic; Refresh and Remove later look it up by
                            // this same model object.
                            Objects.Add(new ZmtGphPolygonEdit(observable as ZmtPlotPolygon));
                        }
                        else { throw new InvalidOperationException("Unknown Plot-Object!"); }
                    }
                    break;

                case MvcObservableStatus.Refresh:
                    {
                        if (observable is ZmtPlotPolygon)
                        {
                            // Graphical-Object finden und neu zeichnen
                            ((Objects.Find(observable)) as ZmtGphPolygonEdit).Update();
                        }
                        else { throw new InvalidOperationException("Unknown Plot-Object!"); }
                    }
                    break;

                case MvcObservableStatus.Remove:
                    {
                        // Graphical-Object finden und löschen
                        Objects.FindAndRemove(observable);
                    }
                    break;
            }

            // Runs after every status, so the list stays ordered. The comparer sorts by descending
            // Position: positions 1, 3, 2 become 3, 2, 1, which puts position 1 at the end of the
            // list.
            Objects.SortByTag<ZmtPlotObject>((x, y) => y.Position - x.Position); // Position 1 (the front) drawn last, located first

            Objects.Refresh();
        }

        /// <summary>
        /// Berechnungen hervorheben
        /// </summary>
        public void UpdateCalculation(ZmtCalculation observable)
        {
            // The cast holds because UpdateObject only ever adds ZmtGphPolygonEdit objects; any
            // other element would throw here.
            foreach (var polygon in Objects.Cast<ZmtGphPolygonEdit>())
            {
                // alle Rahmen auf normal zurücksetzen
                var frameColor = 0;

                // anschließend Rahmen bestimmter Figuren farbig markieren,
                // wenn in Selection enthalten
                if (observable.MvcContext.Selected.Contains(observable))
                {
                    // The attached object is checked before the steps and gets the same colour as
                    // a Plus step.
                    if (observable.AttachedObject == polygon.Observable)
                    {
                        frameColor = 32768;
                    }
                    else
                    {
                        // Only the first step that references this polygon counts. Operators other
                        // than Plus and Minus leave the colour at 0.
                        var step = observable.Steps.Where(s => s.Object == polygon.Observable).FirstOrDefault();
                        if (step != null) switch (step.Operator)
                            {
                                case ZmtCalculationOperator.Plus: frameColor = 32768; break;
                                case ZmtCalculationOperator.Minus: frameColor = 128; break;
                            }
                    }
                }

                // Every polygon is written on each call, so when the calculation is not selected,
                // all borders return to 0.
                polygon.Polygon.BorderDash.Brush.Color = frameColor;
            }

            Objects.Refresh();
        }

        #region // Overrides für Mouse-Down-handler und Content

        protected override IEnumerable<GphObject> GetContent()
        {
            // The insert tool comes first in the content, ahead of the sorted objects.
            return PolygonInsert.AsSingle<GphObject>().Union(Objects);
        }

        protected override bool DoHandleTake(DoublePoint position, GphScale scale)
        {
            // When no child is located at the point, all children are unselected before the base
            // take runs.
            if (!base.DoHandleLocate(position, scale))
            {
                // irgendein Objekt drüber?
                base.UnSelectChildren(null);
            }

            return base.DoHandleTake(position, scale);
        }

        #endregion
    }

}
