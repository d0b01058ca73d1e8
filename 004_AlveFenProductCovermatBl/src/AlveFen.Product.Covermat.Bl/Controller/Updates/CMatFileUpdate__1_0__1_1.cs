/*
 * Converts 1.0 plots, where each plot object carries its own coverings, into plots with covering
 * layers. The n-th covering of every object in a plot goes into that plot's n-th layer, which is
 * created on demand, and each moved covering keeps a copy of its object under AttachedObject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;

using AlveFen.Common.Persistence.Xml;

namespace AlveFen.Product.Covermat.Controller.Updates
{
	internal class CMatFileUpdate__1_0__1_1: CMatFileUpdate
	{
		public CMatFileUpdate__1_0__1_1()
		{
			SourceVersion = new Version(1, 0);
			DestVersion = new Version(1, 1);
		}

		protected override XDocument Execute(XDocument document)
		{
			// new layer ids follow the document's ids (the ids are document-wide from 1.4 on)
			var layerAutoId = document.XPathSelectElements("//*[@Id]").Select(e => (int)e.Attribute("Id")).DefaultIfEmpty().Max() + 1;
			// The path is relative to the document node, so plots are found only under a
			// CMatProject root.
			var plots = document.XPathSelectElements("CMatProject/Plots/CMatPlot");

			foreach (var plot in plots)
			{
				var layersElement = new XElement("Layers");
				plot.Add(layersElement);

				var plotLayers = new List<XElement>();
				var plotObjects = plot.XPathSelectElements("Objects/CMatPlotObject");

				foreach (var plotObject in plotObjects)
				{
					var layerIndex = 0;
					var coverings = plotObject.XPathSelectElements("Coverings/CMatCovering");

					foreach (var covering in coverings)
					{
						// Example: object A with two coverings and object B with three give three
						// layers; layer 0 holds the first covering of A and of B, and layer 2
						// holds only B's third.
						while (plotLayers.Count <= layerIndex)
						{
							var layer = new XElement("CMatPlotLayer");
							layersElement.Add(layer);
							layer.Add(new XAttribute("Id", layerAutoId++));
							layer.Add(new XElement("Coverings"));
							plotLayers.Add(layer);
						}

						var layerCoveringsElement = plotLayers[layerIndex].Element("Coverings");
						var newCovering = new XElement("CMatCovering");
						layerCoveringsElement.Add(newCovering);
						newCovering.Add(new XAttribute("Type", "Flooring"));
						newCovering.Add(new XAttribute("Id", covering.Attribute("Id").Value));
						// Adding elements that already have a parent copies them, so the old
						// covering stays in place and only the copies are renamed below.
						newCovering.Add(covering.Elements());
						foreach (var partition in newCovering.Descendants("CMatCoveringPartition"))
							partition.Name = "CMatFlooringPartition";

						foreach (var partition in newCovering.Descendants("CMatFlooringPartition"))
						{
							// Every partition gets the covering-level shift values; these must
							// exist on the old covering, or Value throws.
							partition.Add(new XElement("LengthShift", covering.Element("LengthShift").Value));
							partition.Add(new XElement("LengthShiftIncrement", covering.Element("LengthShiftIncrement").Value));
						}

						var attachedObjectElement = new XElement("AttachedObject");
						// The plot object already has a parent, so a copy of it, old coverings
						// included, is stored here.
						attachedObjectElement.Add(plotObject);
						newCovering.Add(attachedObjectElement);
						layerIndex++;
					}
				}
			}
			return document;
		}
	}
}
