/*
 * Steps version 1.1 to 1.2 by copying each element's Id attribute into xml:id and xml:idref
 * attributes with the same value.
 */
using System;
using System.Xml.Linq;
using System.Xml.XPath;

namespace AlveFen.App.Zonemeter.Controller.Updates
{
	class ZmtFileUpdate__1_1__1_2 : ZmtFileUpdate
	{
		public ZmtFileUpdate__1_1__1_2()
		{
			this.SourceVersion = new Version(1, 1);
			this.DestVersion = new Version(1, 2);
		}

		protected override XDocument Execute(XDocument document)
		{
			XName idAttrName = XName.Get(@"{http://www.w3.org/XML/1998/namespace}id");
			XName idrefAttrName = XName.Get(@"{http://www.w3.org/XML/1998/namespace}idref");

			// Only elements that carry an Id attribute are selected, so idAttr is never null here,
			// and the Id attribute itself is kept.
			foreach (var element in document.XPathSelectElements(@"//*[@Id]"))
			{
				var idAttr = element.Attribute(@"Id");

				element.Add(new XAttribute(idAttrName, idAttr.Value));
				element.Add(new XAttribute(idrefAttrName, idAttr.Value));
			}

			return document;
		}
	}
}
