/*
 * Provides commands that insert a vertex after the selected polygon vertex or delete the selected
 * vertex. An insert places the new point midway to the next vertex and then unselects the
 * original. A delete is allowed only while more than three active vertexes exist, so a polygon
 * never drops below three.
 */
using System;
using System.Linq;
using AlveFen.Common.Geometry;
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Common.Objects;
using AlveFen.FFrx.Mvc;
using AlveFen.Product.Covermat.Model;

namespace AlveFen.Product.Covermat.Controller
{
	public class CMatPlotPolygonVertexCommand : CMatBaseCommand
	{
		#region Command-Key
		public const string CmdPlotPolygonVertexNew = "CmdPlotPolygonVertexNew";
		public const string CmdPlotPolygonVertexDelete = "CmdPlotPolygonVertexDelete";
		#endregion

		public CMatPlotPolygonVertexCommand(string key) : base(key) { }

		public static void Register(MvcCommandSet commandSet)
		{
			commandSet.Add(new CMatPlotPolygonVertexCommand(CmdPlotPolygonVertexNew));
			commandSet.Add(new CMatPlotPolygonVertexCommand(CmdPlotPolygonVertexDelete));
		}

		protected override bool DoCanExecute()
		{
			if (MvcContext == null) return false;

			CMatPlotPolygonVertex vertex = MvcContext.Selected.SelectSingle<CMatPlotPolygonVertex>(typeof(CMatPlotPolygon));
			switch (Key)
			{
				case CmdPlotPolygonVertexNew: return vertex != null;
				case CmdPlotPolygonVertexDelete:
				{
					// More than three active vertexes are required. For example, with 4 vertexes a
					// delete leaves 3, and with 3 it is disabled.
					if (vertex != null) return vertex.ParentPolygon.Vertexes.Count(v => v.IsActive) > 3;
					break;
				}
				default: return false;
			}
			return false;
		}

		protected override void DoExecute()
		{
			CMatPlotPolygonVertex vertex = MvcContext.Selected.SelectSingle<CMatPlotPolygonVertex>(typeof(CMatPlotPolygon));
			switch (Key)
			{
				case CmdPlotPolygonVertexNew:
					// The new point is the centroid of the edge to the next vertex. For example,
					// (0,0) and (4,2) give (2,1).
					DoublePoint newPoint = new DoubleLine(vertex.Point, vertex.Next.Point).Centroid;

					// The insert index is the selected vertex's index plus 1, placing the new
					// vertex between the vertex and its next one.
					ProjectContext.MetaSession.InsertReferenceInstance<CMatPlotPolygonVertex>(vertex.ParentPolygon, e => { e.Point = newPoint; }, vertex.ParentPolygon.Vertexes.IndexOf(vertex) + 1);
					// The original vertex is removed from the selection once the new vertex
					// exists.
					MvcContext.UnSelect(vertex);
					break;
				case CmdPlotPolygonVertexDelete:
					vertex.Delete();
					break;
				default: return;
			}
		}
	}
}
