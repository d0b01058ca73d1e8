/*
 * A step that returns the document unchanged, so the chain can advance from version 1.0 to 1.1.
 */
using System;
using System.Xml.Linq;
using System.Xml.XPath;

namespace AlveFen.App.Zonemeter.Controller.Updates
{
	class ZmtFileUpdate__1_0__1_1 : ZmtFileUpdate
	{
		public ZmtFileUpdate__1_0__1_1()
		{
			this.SourceVersion = new Version(1, 0);
			this.DestVersion = new Version(1, 1);
		}

		protected override XDocument Execute(XDocument document)
		{
			return document;
		}
	}
}
