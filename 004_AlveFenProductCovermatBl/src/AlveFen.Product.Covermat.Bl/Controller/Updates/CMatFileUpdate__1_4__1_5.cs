using System;
using System.Xml.Linq;
using System.Xml.XPath;

using AlveFen.Common.Persistence.Xml;

namespace AlveFen.Product.Covermat.Controller.Updates
{
	// the file version of the program is 1.5: a 1.4 file needs no change but its version
	internal class CMatFileUpdate__1_4__1_5: CMatFileUpdate
	{
		public CMatFileUpdate__1_4__1_5()
		{
			// Without this step the chain would stop at 1.4, because no other update starts there.
			SourceVersion = new Version(1, 4);
			DestVersion = new Version(1, 5);
		}

		protected override XDocument Execute(XDocument document)
		{
			return document;
		}
	}
}
