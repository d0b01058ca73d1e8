/*
 * Gives every element that has an Id attribute an xml:id and an xml:idref attribute in the
 * reserved XML namespace, both holding the same value as Id. The existing Id attributes are left
 * in place.
 */
using System;
using System.Xml.Linq;
using System.Xml.XPath;

using AlveFen.Common.Persistence.Xml;

namespace AlveFen.Product.Covermat.Controller.Updates
{
	internal class CMatFileUpdate__1_3__1_4: CMatFileUpdate
	{
		public CMatFileUpdate__1_3__1_4()
		{
			SourceVersion = new Version(1, 3);
			DestVersion = new Version(1, 4);
		}

		protected override XDocument Execute(XDocument document)
		{
			XName xmlId = XName.Get("{http://www.w3.org/XML/1998/namespace}id"); //$NON-NLS-1$
			XName xmlIdRef = XName.Get("{http://www.w3.org/XML/1998/namespace}idref"); //$NON-NLS-1$

			foreach (var elm in document.XPathSelectElements("//*[@Id]")) //$NON-NLS-1$
			{
				var attrId = elm.Attribute("Id"); //$NON-NLS-1$
				elm.Add(new XAttribute(xmlId, attrId.Value));
				elm.Add(new XAttribute(xmlIdRef, attrId.Value));
			}
			return document;
		}
	}
}
