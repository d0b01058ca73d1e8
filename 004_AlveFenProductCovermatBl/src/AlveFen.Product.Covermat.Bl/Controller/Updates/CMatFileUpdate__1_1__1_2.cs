/*
 * Leaves the document unchanged; it only moves the version from 1.1 to 1.2 so the update chain can
 * continue.
 */
using System;
using System.Xml.Linq;
using System.Xml.XPath;

using AlveFen.Common.Persistence.Xml;

namespace AlveFen.Product.Covermat.Controller.Updates
{
	internal class CMatFileUpdate__1_1__1_2: CMatFileUpdate
	{
		public CMatFileUpdate__1_1__1_2()
		{
			SourceVersion = new Version(1, 1);
			DestVersion = new Version(1, 2);
		}

		protected override XDocument Execute(XDocument document)
		{
			return document;
		}
	}
}
