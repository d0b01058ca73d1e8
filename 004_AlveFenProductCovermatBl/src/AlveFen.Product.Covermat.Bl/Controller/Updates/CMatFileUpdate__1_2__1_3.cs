/*
 * Leaves the document unchanged; it only moves the version from 1.2 to 1.3 so the update chain can
 * continue.
 */
using System;
using System.Xml.Linq;
using System.Xml.XPath;

using AlveFen.Common.Persistence.Xml;

namespace AlveFen.Product.Covermat.Controller.Updates
{
	internal class CMatFileUpdate__1_2__1_3: CMatFileUpdate
	{
		public CMatFileUpdate__1_2__1_3()
		{
			SourceVersion = new Version(1, 2);
			DestVersion = new Version(1, 3);
		}

		protected override XDocument Execute(XDocument document)
		{
			return document;
		}
	}
}
