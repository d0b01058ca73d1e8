/*
 * Inserts or deletes a polygon vertex, based on the single selected vertex under a ZmtPlotPolygon.
 * A new vertex is placed at the midpoint of the edge from the selected vertex to its Next, and is
 * inserted right after the selected vertex. Delete is allowed only while the polygon has more than
 * three active vertices, so it never drops below three.
 */
using System;
using System.Linq;

using AlveFen.FFrx.Common;
using AlveFen.FFrx.Common.Objects;
using AlveFen.FFrx.Mvc;

using AlveFen.Common;
using AlveFen.Common.Geometry;
using AlveFen.Common.Mvc;

using AlveFen.App.Zonemeter.Model;
using AlveFen.App.Zonemeter.ViewModel;
using AlveFen.Common.Objects;

namespace AlveFen.App.Zonemeter.Controller
{
	public class ZmtPlotPolygonVertexCommand : ZmtBaseCommand
	{
		public const string CmdPlotPolygonVertexNew = "CmdPlotPolygonVertexNew";
		public const string CmdPlotPolygonVertexDelete = "CmdPlotPolygonVertexDelete";

		public ZmtPlotPolygonVertexCommand(string key)
			: base(key)
		{
		}

		public static void Register(MvcCommandSet commandSet)
		{
			commandSet.Add(new ZmtPlotPolygonVertexCommand(ZmtPlotPolygonVertexCommand.CmdPlotPolygonVertexNew));
			commandSet.Add(new ZmtPlotPolygonVertexCommand(ZmtPlotPolygonVertexCommand.CmdPlotPolygonVertexDelete));
		}

		protected override bool DoCanExecute()
		{
			if (this.MvcContext == null)
			{
				return false;
			}

			var vertex = this.MvcContext.Selected.SelectSingle<ZmtPlotPolygonVertex>(typeof(ZmtPlotPolygon));

			switch (this.Key)
			{
				case CmdPlotPolygonVertexNew:
					return vertex != null;
				case CmdPlotPolygonVertexDelete:
					if (vertex != null)
					{
						// Example: a polygon with four active vertices may lose one; a triangle
						// may not.
						return vertex.ParentPolygon.Vertexes.Count(v => v.IsActive) > 3;
					}
					break;
			}

			return false;
		}

		protected override void DoExecute()
		{
			var vertex = this.MvcContext.Selected.SelectSingle<ZmtPlotPolygonVertex>(typeof(ZmtPlotPolygon));

			switch (this.Key)
			{
				case CmdPlotPolygonVertexNew:
					{
						// Example: vertices at (0,0) and (4,2) give a new point at (2,1).
						var newPoint = new DoubleLine(vertex.Point, vertex.Next.Point).Centroid;
						// The initializer sets the computed point on the new vertex, and IndexOf
						// plus one places it directly after the selected vertex.
						this.ProjectContext.MetaSession.InsertReferenceInstance<ZmtPlotPolygonVertex>(vertex.ParentPolygon, (e) => { e.Point = newPoint; }, vertex.ParentPolygon.Vertexes.IndexOf(vertex) + 1, "", MetaUsage.All);
						break;
					}
				case CmdPlotPolygonVertexDelete:
					vertex.Delete();
					break;
			}
		}
	}
}
